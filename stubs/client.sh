#!/usr/bin/env bash
# Stand-in for the chat client, which is not on these machines. It lays out what the client
# leaves on disk (DIR with two account folders, and the cache folders that src/QQCleaner.xml
# names, each holding a file and a sub-folder with a file) and registers DIR the way the
# client's installer does, in Mono's registry store in the folder MONO_REGISTRY_PATH names.
# Usage: MONO_REGISTRY_PATH=/tmp/client-registry stubs/client.sh DIR
set -eu
dir=${1:?usage: stubs/client.sh DIR}
store=${MONO_REGISTRY_PATH:?set MONO_REGISTRY_PATH to the registry folder}
xml="$(dirname "$0")/../src/QQCleaner.xml"
mkdir -p "$dir"
dir=$(cd "$dir" && pwd)

# The value attributes of the Path elements under MainPath or NumPath.
values() { sed -n "/<$1>/,/<\/$1>/s/.*value=\"\([^\"]*\)\".*/\1/p" "$xml"; }
fill() { mkdir -p "$1/缓存"; echo cache > "$1/cache.dat"; echo cache > "$1/缓存/cache.dat"; }

for v in $(values MainPath); do fill "$dir/$v"; done
for num in 12345 987654321; do
	for v in $(values NumPath); do fill "$dir/$num/$v"; done
done

# HKLM\SOFTWARE\TENCENT\QQ, value Install; the code joins names straight onto the root.
key="$store/LocalMachine/software/tencent/qq"
mkdir -p "$key"
cat > "$key/values.xml" <<XML
<values>
<value name="Install" type="string">$dir/</value>
</values>
XML
echo "client laid out in $dir/, registered in $store"
