using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// The tests share the working folder, the registry store and the open forms.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QQCleaner.Tests
{
	/// <summary>
	/// Drives the real form as Main makes it, on install folders laid out in temporary folders.
	/// </summary>
	public class CleanerTests : IDisposable
	{
		const string Key = @"SOFTWARE\TENCENT\QQ";
		readonly string home = Environment.CurrentDirectory;
		Cleaner form;

		static CleanerTests()
		{
			// No test reads or writes the machine's own registry store.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
		}

		public CleanerTests()
		{
			Registry.LocalMachine.DeleteSubKeyTree(Key, false);
		}

		public void Dispose()
		{
			if(form != null) form.Dispose();
			Environment.CurrentDirectory = home;
		}

		static string NewFolder()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		}

		// A folder holding a file and a sub-folder with a file, as the client leaves its caches.
		static void Fill(string dir)
		{
			Directory.CreateDirectory(Path.Combine(dir, "sub"));
			File.WriteAllText(Path.Combine(dir, "a.dat"), "x");
			File.WriteAllText(Path.Combine(dir, "sub", "b.dat"), "x");
		}

		// An install folder with the shipped settings' folders; the root ends in a separator.
		static string Install(params string[] accounts)
		{
			string root = NewFolder() + "/";
			foreach(string dir in new[] { "Temp", "Update", "Log" })
				Fill(root + dir);
			foreach(string num in accounts)
				foreach(string dir in new[] { "Image", "Audio", "CustomFace" })
					Fill(root + num + "/" + dir);
			return root;
		}

		static bool Emptied(string dir)
		{
			return Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any();
		}

		static void Register(string root)
		{
			Registry.LocalMachine.CreateSubKey(Key).SetValue("Install", root);
		}

		void Start()
		{
			form = new Cleaner();
			form.Show();
		}

		T Get<T>(string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		string Log { get { return Get<TextBox>("txtMsg").Text; } }

		void Click(string button)
		{
			Get<Button>(button).PerformClick();
		}

		// Raises a protected On... event method, as a click of the user would.
		static void Raise(Control control, string method, EventArgs e)
		{
			control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
		}

		// Answers the next dialog that the form opens, once its modal loop runs.
		void Answer(Action<Form> act)
		{
			var timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
				if(dialog == null) return;
				timer.Dispose();
				act(dialog);
			};
			timer.Start();
		}

		static void Press(Form dialog, string text)
		{
			dialog.Controls.Cast<Control>().OfType<Button>().First(b => b.Text == text).PerformClick();
		}

		static string[] Items(CheckedListBox list)
		{
			return Enumerable.Range(0, list.Items.Count).Select(i => list.Items[i] + (list.GetItemChecked(i) ? "+" : "-")).ToArray();
		}

		[Fact]
		public void StartsWithoutClientAndLoadsShippedSettings()
		{
			Start();
			Assert.Contains("读取QQ路径异常", Log);
			Assert.Equal("", Get<TextBox>("txtQQPath").Text);
			Assert.Contains("加载目录信息完成!", Log);
			Assert.Equal(new[] { "临时文件+", "更新缓存+", "日志文件-" }, Items(Get<CheckedListBox>("chkListMain")));
			Assert.Equal(new[] { "图片缓存+", "音频缓存+", "自定义表情-" }, Items(Get<CheckedListBox>("chkListNum")));
		}

		[Fact]
		public void SettingsRules()
		{
			// selected matches "true" in any letter case.
			Environment.CurrentDirectory = NewFolder();
			File.WriteAllText("QQCleaner.xml", "<QQPaths><MainPath><Path name='a' value='A' selected='TRUE'/><Path name='b' value='B' selected='yes'/>"
				+ "<Path name='c' value='C'/></MainPath><NumPath><Path name='d' value='D' selected='True'/></NumPath></QQPaths>");
			Start();
			Assert.Equal(new[] { "a+", "b-", "c-" }, Items(Get<CheckedListBox>("chkListMain")));
			Assert.Equal(new[] { "d+" }, Items(Get<CheckedListBox>("chkListNum")));
			form.Dispose();

			// A missing file is logged, and the program goes on with empty lists.
			File.Delete("QQCleaner.xml");
			Start();
			Assert.Contains("读取目录信息异常", Log);
			Assert.Empty(Get<CheckedListBox>("chkListMain").Items);
			Assert.True(form.Visible);
		}

		[Fact]
		public void RegistryFoundListsAccountFolders()
		{
			string root = Install("12345", "987654321", "1234", "123456789012");
			Directory.CreateDirectory(root + "All Users");
			Register(root);
			Start();
			Assert.Equal(root, Get<TextBox>("txtQQPath").Text);
			ComboBox accounts = Get<ComboBox>("ddlQQNum");
			Assert.Equal(new[] { "12345", "987654321" }, accounts.Items.Cast<string>().OrderBy(n => n.Length));
			Assert.Equal(0, accounts.SelectedIndex);
			Assert.Equal(3, Get<CheckedListBox>("chkListMain").Items.Count);
			Assert.Equal(3, Get<CheckedListBox>("chkListNum").Items.Count);
		}

		[Fact]
		public void BrowseSetsFolderWithSeparatorAndListsAccounts()
		{
			string root = Install("12345");
			string chosen = root.TrimEnd('/');
			Start();
			Answer(dialog =>
			{
				// Opens the tree from My Computer's first drive ("/") down to the folder, as a user
				// clicks through it, then presses OK.
				TreeView tree = dialog.Controls.Cast<Control>().OfType<TreeView>().First();
				TreeNode node = tree.Nodes[0].Nodes[1];
				node.Expand();
				node = node.Nodes[0];
				foreach(string part in chosen.Substring(1).Split('/'))
				{
					node.Expand();
					node = node.Nodes.Cast<TreeNode>().First(n => n.Text == part);
				}
				tree.SelectedNode = node;
				Press(dialog, "OK");
			});
			Raise(Get<Label>("lblQQPath"), "OnClick", EventArgs.Empty);
			Assert.Equal(chosen + "\\", Get<TextBox>("txtQQPath").Text);
			Assert.Equal(new[] { "12345" }, Get<ComboBox>("ddlQQNum").Items.Cast<string>());
		}

		[Fact]
		public void CleanMainEmptiesCheckedFolders()
		{
			string root = Install();
			Directory.Delete(root + "Update", true);
			Register(root);
			Start();
			Click("btnCleanMain");
			Assert.True(Emptied(root + "Temp"));
			Assert.False(Directory.Exists(root + "Update"));
			Assert.Contains("未发现 更新缓存 文件夹", Log);
			Assert.True(File.Exists(root + "Log/sub/b.dat"));
			Assert.Contains("清理完毕！", Log);

			// With no install folder set, it asks for one and touches nothing.
			Fill(root + "Temp");
			Get<TextBox>("txtQQPath").Text = "";
			Click("btnCleanMain");
			Assert.Contains("请先选择QQ所在路径", Log);
			Assert.True(File.Exists(root + "Temp/a.dat"));
		}

		[Fact]
		public void CleanNumEmptiesCheckedFoldersOfSelectedAccount()
		{
			string root = Install("12345", "987654321");
			Register(root);
			Start();
			string num = (string)Get<ComboBox>("ddlQQNum").SelectedItem;
			string other = num == "12345" ? "987654321" : "12345";
			Click("btnCleanNum");
			Assert.True(Emptied(root + num + "/Image"));
			Assert.True(Emptied(root + num + "/Audio"));
			Assert.True(File.Exists(root + num + "/CustomFace/a.dat"));
			Assert.True(File.Exists(root + other + "/Image/sub/b.dat"));
		}

		[Fact]
		public void DeleteNumAsksFirst()
		{
			string root = Install("12345");
			Register(root);
			Start();
			Answer(dialog => Press(dialog, "No"));
			Click("BtnDelNum");
			Assert.True(Directory.Exists(root + "12345"));

			Answer(dialog => Press(dialog, "Yes"));
			Click("BtnDelNum");
			Assert.False(Directory.Exists(root + "12345"));
			Assert.Contains("删除目录成功", Log);
			Assert.Empty(Get<ComboBox>("ddlQQNum").Items);

			// A root registered without a trailing separator still names the account folder.
			root = Install("12345");
			Register(root.TrimEnd('/'));
			form.Dispose();
			Start();
			Answer(dialog => Press(dialog, "Yes"));
			Click("BtnDelNum");
			Assert.False(Directory.Exists(root + "12345"));
		}

		[Fact]
		public void AuthorLinkWithoutBrowserRaisesAndLogsNothing()
		{
			Start();
			string log = Log;
			LinkLabel link = Get<LinkLabel>("linkbratevex");
			Raise(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links[0]));
			Assert.Equal(log, Log);
		}
	}
}
