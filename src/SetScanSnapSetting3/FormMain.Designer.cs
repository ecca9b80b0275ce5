using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

namespace SetScanSnapSetting3
{
	public partial class FormMain : Form
	{
		public FormMain()
		{
			base.FormClosing += new FormClosingEventHandler(FormMain_FormClosing);
			base.Load += new EventHandler(FormMain_Load);
			this.isLoaded = false;
			this.dUrl = "http://scansnap.fujitsu.com/jp/downloads/";
			this.InitializeComponent();
		}

		[DebuggerNonUserCode]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && this.components != null)
				{
					this.components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		[DebuggerStepThrough]
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(FormMain));
			this.btnClose = new Button();
			this.rTbxDirectDownload = new RichTextBox();
			base.SuspendLayout();
			this.btnClose.Anchor = AnchorStyles.Bottom;
			this.btnClose.Location = new Point(219, 219);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new Size(75, 23);
			this.btnClose.TabIndex = 3;
			this.btnClose.Text = "閉じる";
			this.btnClose.UseVisualStyleBackColor = true;
			this.rTbxDirectDownload.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.rTbxDirectDownload.BackColor = Color.White;
			this.rTbxDirectDownload.Font = new Font("MS UI Gothic", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 128);
			this.rTbxDirectDownload.ImeMode = ImeMode.NoControl;
			this.rTbxDirectDownload.Location = new Point(0, 0);
			this.rTbxDirectDownload.Name = "rTbxDirectDownload";
			this.rTbxDirectDownload.ReadOnly = true;
			this.rTbxDirectDownload.Size = new Size(512, 211);
			this.rTbxDirectDownload.TabIndex = 2;
			this.rTbxDirectDownload.TabStop = false;
			this.rTbxDirectDownload.Text = "お使いのScanSnap Managerドライバでは自動連携機能を利用することができません。\n自動連携機能を利用するには下記のURLから最新版のScanSnap Managerドライバをダウンロードし、インストールを行ったうえで再度お試しください。";
			this.AutoScaleDimensions = new SizeF(6f, 12f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(511, 251);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.rTbxDirectDownload);
			this.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
			this.Name = "FormMain";
			this.Text = "ScanSnap Manager自動連携";
			base.ResumeLayout(false);
		}

		internal virtual Button btnClose
		{
			get
			{
				return this._btnClose;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler handler = new EventHandler(this.btnOk_Click);
				if (this._btnClose != null)
				{
					this._btnClose.Click -= handler;
				}
				this._btnClose = value;
				if (this._btnClose != null)
				{
					this._btnClose.Click += handler;
				}
			}
		}

		internal virtual RichTextBox rTbxDirectDownload
		{
			get
			{
				return this._rTbxDirectDownload;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				LinkClickedEventHandler handler = new LinkClickedEventHandler(this.rTbxDirectDownload_LinkClicked);
				if (this._rTbxDirectDownload != null)
				{
					this._rTbxDirectDownload.LinkClicked -= handler;
				}
				this._rTbxDirectDownload = value;
				if (this._rTbxDirectDownload != null)
				{
					this._rTbxDirectDownload.LinkClicked += handler;
				}
			}
		}

		private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (this.isLoaded)
			{
				Environment.Exit(-1);
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void FormMain_Load(object sender, EventArgs e)
        {
            try
            {
                bool isUserAnAdmin = Win32API.IsUserAnAdmin();
                if (isUserAnAdmin)
                {
                    string[] commandLineArgs = Environment.GetCommandLineArgs();
                    string extensionName = "";
                    string appPath = "";
                    string installMode = "";
                    int parentLeft = 0;
                    int parentTop = 0;
                    int parentWidth = 0;
                    int parentHeight = 0;
                    string saveFolder = "";
                    bool hasAllArgs = commandLineArgs.Length == 9;
                    if (hasAllArgs)
                    {
                        extensionName = commandLineArgs[1].ToString();
                        appPath = commandLineArgs[2].ToString();
                        installMode = commandLineArgs[3].ToString();
                        parentLeft = Conversions.ToInteger(commandLineArgs[4]);
                        parentTop = Conversions.ToInteger(commandLineArgs[5]);
                        parentWidth = Conversions.ToInteger(commandLineArgs[6]);
                        parentHeight = Conversions.ToInteger(commandLineArgs[7]);
                        saveFolder = commandLineArgs[8].ToString();
                        int left = parentLeft;
                        bool hasParentWidth = parentWidth != 0;
                        if (hasParentWidth)
                        {
                            left = checked(left + (int)Math.Round(parentWidth / 2d));
                        }
                        left = checked(left - (int)Math.Round(Width / 2d));
                        int top = parentTop;
                        bool hasParentHeight = parentHeight != 0;
                        if (hasParentHeight)
                        {
                            top = checked(top + (int)Math.Round(parentHeight / 2d));
                        }
                        top = checked(top - (int)Math.Round(Height / 2d));
                        bool isLeftNegative = left < 0;
                        if (isLeftNegative)
                        {
                            left = 0;
                        }
                        bool isTopNegative = top < 0;
                        if (isTopNegative)
                        {
                            top = 0;
                        }
                        Location = new Point(left, top);
                        bool hasRequiredArgs = extensionName != null && extensionName.Length > 0 && appPath != null && appPath.Length > 0;
                        if (hasRequiredArgs)
                        {
                            Microsoft.Win32.RegistryKey localMachine = Registry.LocalMachine;
                            Microsoft.Win32.RegistryKey subKey = localMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\PfuSsMon.exe");
                            bool isManagerMissing = subKey == null;
                            if (isManagerMissing)
                            {
                                MessageBox.Show("ScanSnap Managerのインストール情報が見つかりません。\r\nScanSnap Managerドライバのインストール有無を確認し再度お試しください。\r\n\r\nScanSnap自動連携に関するお問い合わせはサンプルシステム株式会社まで", "ScanSnap Manager自動連携設定を行えません", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                Environment.Exit(-1);
                            }
                            else
                            {
                                string managerPath = Conversions.ToString(subKey.GetValue(""));
                                subKey.Close();
                                subKey.Flush();
                                subKey.Dispose();
                                bool managerExists = managerPath.Length > 0 && File.Exists(managerPath);
                                if (managerExists)
                                {
                                    bool isInstall = Operators.CompareString(installMode, "TRUE", false) == 0;
                                    if (isInstall)
                                    {
                                        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(managerPath);
                                        bool isSupportedVersion = versionInfo.FileMajorPart > 5 || (versionInfo.FileMajorPart == 5 && versionInfo.FileMinorPart > 0) || (versionInfo.FileMajorPart == 5 && versionInfo.FileMinorPart == 0 && versionInfo.FileBuildPart > 20) || (versionInfo.FileMajorPart == 5 && versionInfo.FileMinorPart == 0 && versionInfo.FileBuildPart == 20 && versionInfo.FilePrivatePart >= 1);
                                        if (isSupportedVersion)
                                        {
                                            string settingDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Drasanor");
                                            bool settingDirMissing = !Directory.Exists(settingDir);
                                            if (settingDirMissing)
                                            {
                                                Directory.CreateDirectory(settingDir);
                                            }
                                            string sourceIni = Path.Combine(My.MyProject.Application.Info.DirectoryPath, "ScanSetting.ini");
                                            bool sourceIniMissing = !File.Exists(sourceIni);
                                            if (sourceIniMissing)
                                            {
                                                int errorCode = -4;
                                                MessageBox.Show("必要なファイルが見つかりません。\r\nScanSnap Manager自動連携機能の設定を終了します。\r\n\r\nScanSnap自動連携に関するお問い合わせはサンプルシステム株式会社まで", "Error : " + Conversions.ToString(errorCode), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                                Environment.Exit(-1);
                                            }
                                            string targetIni = Path.Combine(settingDir, "ScanSetting.ini");
                                            bool targetIniMissing = !File.Exists(targetIni);
                                            if (targetIniMissing)
                                            {
                                                File.Copy(sourceIni, targetIni, true);
                                                DirectoryInfo directoryInfo = new DirectoryInfo(settingDir);
                                                System.Security.AccessControl.DirectorySecurity accessControl = directoryInfo.GetAccessControl();
                                                System.Security.AccessControl.FileSystemAccessRule rule = new System.Security.AccessControl.FileSystemAccessRule("Users", System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.InheritanceFlags.ObjectInherit | System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow);
                                                accessControl.AddAccessRule(rule);
                                                directoryInfo.SetAccessControl(accessControl);
                                            }
                                            StreamReader streamReader = new StreamReader(sourceIni, Encoding.GetEncoding("SHIFT_JIS"));
                                            string iniContent = streamReader.ReadToEnd();
                                            streamReader.Close();
                                            streamReader.Dispose();
                                            streamReader = new StreamReader(sourceIni, Encoding.GetEncoding("SHIFT_JIS"));
                                            while (streamReader.Peek() > -1)
                                            {
                                                string line = streamReader.ReadLine();
                                                bool isSaveFolderLine = line.Contains("SaveFolder");
                                                if (isSaveFolderLine)
                                                {
                                                    iniContent = iniContent.Replace(line, "SaveFolder=" + saveFolder);
                                                    break;
                                                }
                                            }
                                            streamReader.Close();
                                            streamReader.Dispose();
                                            using (StreamWriter streamWriter = new StreamWriter(targetIni, false, Encoding.GetEncoding("SHIFT_JIS")))
                                            {
                                                streamWriter.Write(iniContent);
                                                streamWriter.Close();
                                            }
                                            localMachine = Registry.LocalMachine;
                                            Microsoft.Win32.RegistryKey registryKey = localMachine.CreateSubKey("SOFTWARE\\PFU\\ScanSnap Extension\\" + extensionName);
                                            registryKey.SetValue("", appPath);
                                            registryKey.SetValue("Config", targetIni);
                                            FileInfo fileInfo = new FileInfo(appPath);
                                            DirectoryInfo directory = fileInfo.Directory;
                                            registryKey.SetValue("Path", directory.FullName);
                                            registryKey.Close();
                                            registryKey.Dispose();
                                            Environment.Exit(0);
                                        }
                                        else
                                        {
                                            RichTextBox richTextBox = rTbxDirectDownload;
                                            richTextBox.Text = richTextBox.Text + dUrl + "\r\n\r\nScanSnap自動連携に関するお問い合わせはサンプルシステム株式会社まで";
                                        }
                                    }
                                    else
                                    {
                                        Microsoft.Win32.RegistryKey machineKey = Registry.LocalMachine;
                                        Microsoft.Win32.RegistryKey extensionRoot = machineKey.OpenSubKey("SOFTWARE\\PFU\\ScanSnap Extension", true);
                                        extensionRoot.DeleteSubKey(extensionName, false);
                                        extensionRoot.Close();
                                        extensionRoot.Dispose();
                                        Environment.Exit(0);
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("ScanSnap Managerのインストール情報が見つかりません。\r\nScanSnap Managerドライバのインストール有無を確認し再度お試しください。\r\n\r\nScanSnap自動連携に関するお問い合わせはサンプルシステム株式会社まで", "ScanSnap Manager自動連携機能の設定を行えません", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                    Environment.Exit(-1);
                                }
                            }
                        }
                        else
                        {
                            int errorCode = -2;
                            MessageBox.Show("引数が不正です。\r\nScanSnap Manager自動連携機能の設定を終了します。\r\n\r\nScanSnap自動連携に関するお問い合わせはサンプルシステム株式会社まで", "Error : " + Conversions.ToString(errorCode), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            Environment.Exit(-1);
                        }
                    }
                    else
                    {
                        int errorCode = -3;
                        MessageBox.Show("引数が不正です。\r\nScanSnap Manager自動連携機能の設定を終了します。\r\n\r\nScanSnap自動連携に関するお問い合わせはサンプルシステム株式会社まで", "Error : " + Conversions.ToString(errorCode), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        Environment.Exit(-1);
                    }
                }
                else
                {
                    MessageBox.Show("ScanSnap Manager連携機能を設定するには管理者権限が必要です。\r\nコンピュータの管理者に問い合わせてください。\r\n\r\nScanSnap自動連携に関するお問い合わせはサンプルシステム株式会社まで", "ScanSnap Manager自動連携機能の設定を行えません", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    Environment.Exit(-1);
                }
            }
            catch (System.Exception exception)
            {
                ProjectData.SetProjectError(exception);
                System.Exception ex = exception;
                int errorCode = -1;
                MessageBox.Show("ScanSnap Manager自動連携機能の設定に失敗しました。\r\n\r\nScanSnap自動連携に関するお問い合わせはサンプルシステム株式会社まで\r\n\r\n" + ex.Message + "\r\n" + ex.ToString(), "Error : " + Conversions.ToString(errorCode), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Environment.Exit(-1);
                ProjectData.ClearProjectError();
            }
            this.isLoaded = true;
        }

		private void rTbxDirectDownload_LinkClicked(object sender, LinkClickedEventArgs e)
		{
			try
			{
				ProcessStartInfo startInfo = new ProcessStartInfo
				{
					FileName = this.dUrl,
					Verb = "open"
				};
				Process.Start(startInfo);
			}
			catch (System.Exception exception)
			{
				ProjectData.SetProjectError(exception);
				System.Exception ex = exception;
				MessageBox.Show("ブラウザの起動に失敗しました。\r\nお手数ですが表示されているURLをブラウザのアドレス欄に貼り付けて接続を試してください。\r\n" + ex.Message + "\r\n" + ex.ToString(), "インターネット接続エラー", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				ProjectData.ClearProjectError();
			}
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
