/*
 * A Windows Forms tool that finds a root folder, lists its numeric subfolders as account numbers,
 * and empties chosen subfolders by deleting and recreating them. On load, LoadQQPath reads the
 * root from the registry into txtQQPath, LoadQQNumPath fills ddlQQNum from that root, and
 * LoadPathConfig reads QQCleaner.xml into htMain and htNum and into the two checked lists. The
 * clean handlers join txtQQPath with the relative folder stored for each checked item; the number
 * clean also inserts the selected number's folder. Every outcome is logged to txtMsg, and each
 * handler catches its own exceptions.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace QQCleaner
{
	public class Cleaner : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.TextBox txtQQPath;
		private System.Windows.Forms.TextBox txtMsg;
		private System.Windows.Forms.ComboBox ddlQQNum;
		private System.Windows.Forms.CheckedListBox chkListMain;
		private System.Windows.Forms.CheckedListBox chkListNum;
		private System.Windows.Forms.Button BtnDelNum;
		private System.Windows.Forms.Label lblNum;
		private System.Windows.Forms.Label lblQQPath;
		private System.Windows.Forms.Button btnCleanNum;
		private System.Windows.Forms.Button btnCleanMain;
		private System.Windows.Forms.LinkLabel linkbratevex;
		/// 必需的设计器变量。
		///
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Maps each display name shown in chkListMain to a folder path relative to the root. The
		/// list items are these same keys, so btnCleanMain_Click looks them up directly. A
		/// duplicate name makes Add throw, which ends config loading at that entry.
		/// </summary>
		Hashtable htMain = new Hashtable();
		/// <summary>
		/// Same mapping for chkListNum, but its paths are relative to a number folder rather than
		/// to the root.
		/// </summary>
		Hashtable htNum = new Hashtable();
		public Cleaner()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 － 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnCleanMain = new System.Windows.Forms.Button();
            this.btnCleanNum = new System.Windows.Forms.Button();
            this.BtnDelNum = new System.Windows.Forms.Button();
            this.ddlQQNum = new System.Windows.Forms.ComboBox();
            this.lblNum = new System.Windows.Forms.Label();
            this.txtQQPath = new System.Windows.Forms.TextBox();
            this.lblQQPath = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chkListMain = new System.Windows.Forms.CheckedListBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.chkListNum = new System.Windows.Forms.CheckedListBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.txtMsg = new System.Windows.Forms.TextBox();
            this.linkbratevex = new System.Windows.Forms.LinkLabel();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.linkbratevex);
            this.groupBox1.Controls.Add(this.btnCleanMain);
            this.groupBox1.Controls.Add(this.btnCleanNum);
            this.groupBox1.Controls.Add(this.BtnDelNum);
            this.groupBox1.Controls.Add(this.ddlQQNum);
            this.groupBox1.Controls.Add(this.lblNum);
            this.groupBox1.Controls.Add(this.txtQQPath);
            this.groupBox1.Controls.Add(this.lblQQPath);
            this.groupBox1.Location = new System.Drawing.Point(208, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(152, 240);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "控制台";
            // 
            // btnCleanMain
            // 
            this.btnCleanMain.Location = new System.Drawing.Point(16, 160);
            this.btnCleanMain.Name = "btnCleanMain";
            this.btnCleanMain.Size = new System.Drawing.Size(56, 23);
            this.btnCleanMain.TabIndex = 6;
            this.btnCleanMain.Text = "←清除";
            this.btnCleanMain.Click += new System.EventHandler(this.btnCleanMain_Click);
            // 
            // btnCleanNum
            // 
            this.btnCleanNum.Location = new System.Drawing.Point(80, 160);
            this.btnCleanNum.Name = "btnCleanNum";
            this.btnCleanNum.Size = new System.Drawing.Size(56, 23);
            this.btnCleanNum.TabIndex = 5;
            this.btnCleanNum.Text = "清除→";
            this.btnCleanNum.Click += new System.EventHandler(this.btnCleanNum_Click);
            // 
            // BtnDelNum
            // 
            this.BtnDelNum.Location = new System.Drawing.Point(16, 120);
            this.BtnDelNum.Name = "BtnDelNum";
            this.BtnDelNum.Size = new System.Drawing.Size(120, 23);
            this.BtnDelNum.TabIndex = 4;
            this.BtnDelNum.Text = "删除此号码";
            this.BtnDelNum.Click += new System.EventHandler(this.BtnDelNum_Click);
            // 
            // ddlQQNum
            // 
            this.ddlQQNum.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlQQNum.Location = new System.Drawing.Point(16, 88);
            this.ddlQQNum.Name = "ddlQQNum";
            this.ddlQQNum.Size = new System.Drawing.Size(120, 20);
            this.ddlQQNum.TabIndex = 3;
            // 
            // lblNum
            // 
            this.lblNum.Location = new System.Drawing.Point(16, 72);
            this.lblNum.Name = "lblNum";
            this.lblNum.Size = new System.Drawing.Size(56, 16);
            this.lblNum.TabIndex = 2;
            this.lblNum.Text = "号码：";
            // 
            // txtQQPath
            // 
            this.txtQQPath.Location = new System.Drawing.Point(16, 40);
            this.txtQQPath.Name = "txtQQPath";
            this.txtQQPath.ReadOnly = true;
            this.txtQQPath.Size = new System.Drawing.Size(120, 21);
            this.txtQQPath.TabIndex = 1;
            this.txtQQPath.Text = "";
            // 
            // lblQQPath
            // 
            this.lblQQPath.Location = new System.Drawing.Point(16, 24);
            this.lblQQPath.Name = "lblQQPath";
            this.lblQQPath.Size = new System.Drawing.Size(128, 16);
            this.lblQQPath.TabIndex = 0;
            this.lblQQPath.Text = "QQ目录［浏览］";
            this.lblQQPath.Click += new System.EventHandler(this.lblQQPath_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chkListMain);
            this.groupBox2.Location = new System.Drawing.Point(8, 8);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(192, 240);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "QQ目录";
            // 
            // chkListMain
            // 
            this.chkListMain.Location = new System.Drawing.Point(8, 16);
            this.chkListMain.Name = "chkListMain";
            this.chkListMain.Size = new System.Drawing.Size(176, 212);
            this.chkListMain.TabIndex = 0;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.chkListNum);
            this.groupBox3.Location = new System.Drawing.Point(368, 8);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(192, 240);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "号码目录";
            // 
            // chkListNum
            // 
            this.chkListNum.Location = new System.Drawing.Point(8, 14);
            this.chkListNum.Name = "chkListNum";
            this.chkListNum.Size = new System.Drawing.Size(176, 212);
            this.chkListNum.TabIndex = 1;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.txtMsg);
            this.groupBox4.Location = new System.Drawing.Point(8, 256);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(552, 136);
            this.groupBox4.TabIndex = 3;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "信息台";
            // 
            // txtMsg
            // 
            this.txtMsg.Location = new System.Drawing.Point(8, 16);
            this.txtMsg.MaxLength = 0;
            this.txtMsg.Multiline = true;
            this.txtMsg.Name = "txtMsg";
            this.txtMsg.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtMsg.Size = new System.Drawing.Size(536, 112);
            this.txtMsg.TabIndex = 0;
            this.txtMsg.Text = "";
            // 
            // linkbratevex
            // 
            this.linkbratevex.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkbratevex.Location = new System.Drawing.Point(8, 208);
            this.linkbratevex.Name = "linkbratevex";
            this.linkbratevex.Size = new System.Drawing.Size(136, 16);
            this.linkbratevex.TabIndex = 7;
            this.linkbratevex.TabStop = true;
            this.linkbratevex.Text = "SampleStudio @ 2007 @ Author";
            this.linkbratevex.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.linkbratevex.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkbratevex_LinkClicked);

            // 
            // Cleaner
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(570, 400);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Cleaner";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "QQ清洁器 1.0";
            this.Load += new System.EventHandler(this.Cleaner_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.ResumeLayout(false);
        }

		#endregion

		/// <summary>
		/// 应用程序的主入口点。
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new Cleaner());

		}

		/// <summary>
		/// The order matters: the number scan needs the root path, so it runs only after the path
		/// is found. The config loads whether or not a path was found.
		/// </summary>
		private void Cleaner_Load(object sender, System.EventArgs e)
		{
			//读取QQ路径信息
			LoadQQPath();
			//读取QQ号码目录
			if(this.txtQQPath.Text!="")
				LoadQQNumPath();
			//装载目录设置
			LoadPathConfig();
		}

		//提示消息
		private void ShowMessage(string title, string message)
		{
			MessageBox.Show(message, title);
		}
		//记录消息
		private void WriteMessage(string message)
		{
			// Each log line is prefixed with the local time, for example "[14:05:09] message", and
			// ends with CRLF.
			txtMsg.AppendText(string.Format("[{0}] {1}{2}", DateTime.Now.ToString("HH:mm:ss"), message, "\r\n"));
		}

		//读取QQ路径信息
		private void LoadQQPath()
		{
			string path = "";
			try{
				// If the key is missing, OpenSubKey returns null. Reading from it then throws, and
				// the catch below logs that failure.
				using(RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TENCENT\QQ"))
					path = (string)key.GetValue("Install");

				if(path!=null && path!="")
				{
					// As in the browse handler, a trailing "\" is added, as folder paths are joined
					// straight onto this root.
					if(!path.EndsWith("\\") && !path.EndsWith("/"))
						path += "\\";
					this.txtQQPath.Text	= path;
					WriteMessage("读取QQ路径成功!");
				}
				else
				{
					WriteMessage("读取QQ路径异常: 未能在注册表中发现相应的路径.请手动选择!");
				}
			}
			catch(Exception ex)
			{
				WriteMessage("读取QQ路径异常: " + ex.Message);
			}
			
		}

		//读取QQ号目录
		private void LoadQQNumPath()
		{
			try{
				if(this.txtQQPath.Text!="")
				{
					ddlQQNum.Items.Clear();
					string[] dirs = Directory.GetDirectories(this.txtQQPath.Text);
					for(int i=0; i<dirs.Length; i++)
					{
						// GetDirectories returns full paths, so only the folder's own name
						// (Path.GetFileName) is kept as the number.
						string QQNum = Path.GetFileName(dirs[i]);
						// Only folder names of 5 to 11 digits count as numbers. For example,
						// "12345" is kept, while "1234" or "All Users" is skipped.
						if(Regex.IsMatch(QQNum, @"^\d{5,11}$"))
						{
							ddlQQNum.Items.Add(QQNum);
						}
					}
					// Selecting the first entry gives the delete and number-clean handlers a
					// SelectedItem to work with.
					if(ddlQQNum.Items.Count>0)
						ddlQQNum.SelectedIndex = 0;
					WriteMessage("读取QQ号码目录成功!");
				}
				else
				{
					WriteMessage("QQ目录未设置，请先设置。");
				}
			}
			catch(Exception ex)
			{
				WriteMessage("读取QQ号码目录异常: " + ex.Message);
			}
			
		}

		//装载目录设置
		private void LoadPathConfig()
		{
			try{
				XmlDocument xd = new XmlDocument();
				// With no resolver, external DTDs and entities referenced by the file are not
				// fetched.
				xd.XmlResolver = null;
				// The relative file name is resolved against the process's current working
				// directory.
				xd.Load(@"QQCleaner.xml");
				// The expected layout is a QQPaths root with MainPath and NumPath children. Each
				// holds Path elements with name and value attributes and an optional selected
				// attribute. If a node is missing, an exception is thrown and logged, and any
				// items added before it stay in the lists.
				XmlNode xn = xd.SelectSingleNode("QQPaths");

				//处理Main信息
				XmlNodeList xnlMain = xn.SelectSingleNode("MainPath").ChildNodes;		//获取listNode集合
				foreach(XmlNode xnItem in xnlMain)
				{
					XmlElement xe = ((XmlElement)xnItem);	//将值转换成lement类型，便于取值
					if(xe.LocalName=="Path")
					{
						htMain.Add(xe.GetAttribute("name"), xe.GetAttribute("value"));
						// The selected attribute is compared in upper case, so "true" and "True"
						// both check the item.
						if(xe.HasAttribute("selected") && xe.GetAttribute("selected").ToUpper()=="TRUE")
						{
							chkListMain.Items.Add(xe.GetAttribute("name"), CheckState.Checked);
						}
						else
						{
							chkListMain.Items.Add(xe.GetAttribute("name"), CheckState.Unchecked);
						}
					}
				}
			
				//处理Num信息
				XmlNodeList xnlNum = xn.SelectSingleNode("NumPath").ChildNodes;		//获取listNode集合
				foreach(XmlNode xnItem in xnlNum)
				{
					XmlElement xe = ((XmlElement)xnItem);	//将值转换成lement类型，便于取值
					if(xe.LocalName=="Path")
					{
						htNum.Add(xe.GetAttribute("name"), xe.GetAttribute("value"));
						if(xe.HasAttribute("selected") && xe.GetAttribute("selected").ToUpper()=="TRUE")
						{
							chkListNum.Items.Add(xe.GetAttribute("name"), CheckState.Checked);
						}
						else
						{
							chkListNum.Items.Add(xe.GetAttribute("name"), CheckState.Unchecked);
						}
					}
				}
			
				WriteMessage("加载目录信息完成!");
			}
			catch(Exception ex)
			{
				WriteMessage("读取目录信息异常: " + ex.Message);
			}
		}

		//删除号码目录
		private void BtnDelNum_Click(object sender, System.EventArgs e)
		{
			try{
				string strQQNum = ddlQQNum.SelectedItem.ToString();
				if(strQQNum == "")
				{ 
					ShowMessage("提示", "请先选择号码");
				}
				else
				{
					DialogResult dr = MessageBox.Show("确定要删除号码[" + strQQNum + "]整个目录吗？", "注意", MessageBoxButtons.YesNo);
					if(dr== DialogResult.Yes)
					{
						// The root always ends in a separator, so "C:\App\" + "12345" gives
						// "C:\App\12345". After the delete, the list is reloaded so the removed
						// number drops out of the dropdown.
						string dir = this.txtQQPath.Text + strQQNum;
						Directory.Delete(dir, true);		//删除整个目录

						WriteMessage("删除目录成功");
						LoadQQNumPath();		//重读加载号码目录
					}
				}
			}
			catch(Exception ex)
			{
				WriteMessage("删除号码目录异常: " + ex.Message);
			}
		}

		//选择QQ所在路径
		private void lblQQPath_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog folderBrowserDialog1 = null;
			
			try{
				folderBrowserDialog1 = new FolderBrowserDialog();
				
				DialogResult dr = folderBrowserDialog1.ShowDialog();
				if(dr == DialogResult.OK)
				{
					string selectedPath = folderBrowserDialog1.SelectedPath;
					// An empty selection gets no separator; any other path gets one so that later
					// concatenation works.
					if(selectedPath != "" && !selectedPath.EndsWith("\\"))
						selectedPath += "\\";
					this.txtQQPath.Text = selectedPath;
					LoadQQNumPath();		//重读加载号码目录
				}
			}
			catch(Exception ex)
			{
				WriteMessage("选择QQ目录异常: " + ex.Message);
			}
			finally
			{
				// The dialog is disposed in finally, so it is released even if the scan throws.
				if(folderBrowserDialog1!=null)folderBrowserDialog1.Dispose();
				
			}
		}

		//清除QQ目录
		private void btnCleanMain_Click(object sender, System.EventArgs e)
		{
			try{
				if(this.txtQQPath.Text=="")
				{
					WriteMessage("请先选择QQ所在路径");
				}
				else
				{
					for(int i=0; i < chkListMain.Items.Count; i++)
					{
						if(chkListMain.GetItemChecked(i))
						{
							// For example, root "C:\App\" plus value "Temp" gives "C:\App\Temp".
							// Deleting and then recreating the folder leaves it empty but present.
							// An exception stops the loop, so checked items after it are not
							// processed.
							string dir = this.txtQQPath.Text + htMain[this.chkListMain.Items[i]].ToString();
							if(Directory.Exists(dir))
							{
								WriteMessage("删除 " + this.chkListMain.Items[i].ToString() + "[" + dir + "]");
								//删除文件夹
								Directory.Delete(dir, true);
								//重建文件夹
								Directory.CreateDirectory(dir);
							}
							else
							{
								WriteMessage("未发现 " + this.chkListMain.Items[i].ToString() + " 文件夹");
							}
						}
					}
					WriteMessage("清理完毕！");
				}
			}
			catch(Exception ex)
			{
				WriteMessage("删除目录异常: " + ex.Message);
			}
		}

		//清理QQ号码目录
		private void btnCleanNum_Click(object sender, System.EventArgs e)
		{
			try{
				if(this.txtQQPath.Text=="")
				{
					WriteMessage("请先选择QQ所在路径");
				}
				else if(ddlQQNum.SelectedItem.ToString()=="")
				{
					WriteMessage("请先选择号码");
				}
				else
				{
					for(int i=0; i < chkListNum.Items.Count; i++)
					{
						if(chkListNum.GetItemChecked(i))
						{
							// For example, "C:\App\" + "12345" + "\" + "Image" gives
							// "C:\App\12345\Image".
							string dir = this.txtQQPath.Text + ddlQQNum.SelectedItem.ToString() + "\\" + htNum[this.chkListNum.Items[i]].ToString();
							if(Directory.Exists(dir))
							{
								WriteMessage("删除 " + this.chkListNum.Items[i].ToString() + "[" + dir + "]");
								//删除文件夹
								Directory.Delete(dir, true);
								//重建文件夹
								Directory.CreateDirectory(dir);
							}
							else
							{
								WriteMessage("未发现 " + this.chkListNum.Items[i].ToString() + " 文件夹");
							}
						}
					}
					WriteMessage("清理完毕！");
				}
			}
			catch(Exception ex)
			{
				WriteMessage("删除目录异常: " + ex.Message);
			}
		}

		private void linkbratevex_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// Any failure to open the link is ignored silently.
				System.Diagnostics.Process.Start("http://www.sample-studio.example/");
			}
			catch
			{}
		}
	}

}
