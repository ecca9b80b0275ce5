/*
 * Sets up app-wide error handling and optional console logging at startup. Startup runs a process
 * check, attaches handlers for Windows Forms thread exceptions, unobserved task exceptions and
 * application exit, then may redirect Console output to a file path read from config. Every
 * exception handler routes through ShowException, which writes a log file and shows a message box
 * before ending the app. On exit the redirected console writer is flushed.
 */
using Core;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml;

namespace MarkKun3
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
		private bool ConsoleOutToFile = false;

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			//二重起動を許可しない
			ProcessManager.CheckSameProcess();

			// （Windows Form）
			System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(ThreadExceptionForWindowsForm);

			// 各スレッドでの未処理 (Joinしないで投げっぱなしにしたスレッドの未処理)
			TaskScheduler.UnobservedTaskException += new EventHandler<UnobservedTaskExceptionEventArgs>(UnobservedTaskException);

			// アプリケーションが終了するときの処理
			Current.Exit += new ExitEventHandler(Application_ApplicationExit);

			string consoleoutfile;
			try
			{
				consoleoutfile = Core.ConfigControler.GetUserConfigOrApplicationConfigValue("ConsoleOutFilePath", "");
			}
			catch (XmlException)
			{
				// 設定ファイルがが壊れている場合はスルー
				consoleoutfile = string.Empty;
			}
			// A missing, empty or whitespace setting keeps Console output at its default target.
			if (!string.IsNullOrWhiteSpace(consoleoutfile))
			{
				try
				{
					// ストリームライターを生成し、コンソールの出力先を切り替える。
					StreamWriter writer = new StreamWriter(consoleoutfile, true, Encoding.GetEncoding("UTF-8"));
					// The writer appends and stays open for the app's lifetime; without AutoFlush
					// its buffer reaches the file only when Console.Out.Flush runs on exit.
					Console.SetOut(writer);
				}
				catch
				{
					// 失敗時はConsole.WriteをスルーしてOK
				}
			}
		}

		// （WPF）
		public void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// 例外処理
			ShowException(e.Exception);

			// Marking the exception handled stops WPF's default crash handling, so the app closes
			// through Shutdown instead.
			e.Handled = true;
			Current.Shutdown();
		}

		// 例外内容表示
		public void ShowException(Exception ex)
		{
			// messeagebox用のメッセージ
			string message = string.Format(
				"大変申し訳ありません。システムエラーが発生しました。\n ({0} {1})",
				ex.GetType(), ex.Message);

			// If logging throws, the message gains a note that the log failed, and the finally
			// block still shows the box.
			try
			{
				writeExceptionLog(ex); // 例外記録
			}
			catch
			{
				// 例外処理失敗
				message = string.Format(
				"大変申し訳ありません。システムエラーが発生しました。\n（ログ書き込み失敗）\n ({0} {1})",
				ex.GetType(), ex.Message);
			}
			finally
			{
				MessageBox.Show(message, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		public static void writeExceptionLog(Exception ex)
		{
			// pathの設定（DirectoryPathが設定されていない場合はデスクトップを割り当てる）
			string path = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
			if (path == null || path.Length < 1 || !Directory.Exists(path))   // 作成場所の初期値
			{
				path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			}

			// Logs go in a Log subfolder of the chosen root or of the desktop, created if missing.
			path = Path.Combine(path, "Log");
			// ディレクトリがなければ作る
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			// 例外記録
			OutputException.OutputExceptionFile(ex, path, true);
		}

		// （Windows Form）
		public void ThreadExceptionForWindowsForm(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			// 例外処理
			ShowException(e.Exception);

			System.Windows.Forms.Application.Exit();
		}

		// 各スレッドでの未処理
		public void UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			// 例外処理
			ShowException(e.Exception);

			System.Windows.Forms.Application.Exit();
		}

		private void Application_ApplicationExit(object sender, EventArgs e)
		{
			// Writes any buffered console text to the redirect file before the process ends.
			Console.Out.Flush();
			Current.Exit -= this.Application_ApplicationExit;
		}


		private void Application_Exit(object sender, ExitEventArgs e)
		{
			Console.Out.Flush();
			Current.Exit -= this.Application_ApplicationExit;
		}
	}
}
