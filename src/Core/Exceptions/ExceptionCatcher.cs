/*
 * Handles exceptions that nothing else caught. The two event handlers pass the exception to
 * WriteException and then end the process with exit code -1. WriteException picks a log folder,
 * writes the exception there through OutputException, and can then show a message box. The static
 * fields messageboxOwner and LogDirectoryPath are shared by every call and must be set before an
 * error occurs to have any effect.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Windows.Forms;

namespace Core.Exceptions
{
	public class ExceptionCatcher
	{
		public static IWin32Window messageboxOwner = null;
		public static string LogDirectoryPath = null;

		/// <summary>捕捉していない例外が発生したときに発生するイベント
		/// UnhandledException クラスに保存される発する例外の情報。
		/// ExceptionObject プロパティ：発生した例外のオブジェクト
		/// IsTerminating プロパティ：CLRがスレッドを終了させるかどうかを示す値。
		/// CLRがスレッドを終了させる場合はTrue。CLRがスレッドを終了させない場合False。
		/// </summary>
		public static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
		{
			WriteException((Exception)args.ExceptionObject);

			// The process exits here even when IsTerminating is false, so no handled-but-reported
			// path exists.
			Environment.Exit((int)Core.AppExitCode.failure);
		}

		/// <summary>メッセージボックスにExceptionの内容を表示するメソッド。</summary>
		/// <remarks>メッセージボックス表示の親フォームが指定されていなければ親フォームなしで表示する。</remarks>
		public static void ShowMessage(Exception ex)
		{
			if (messageboxOwner == null)
			{
				System.Windows.Forms.MessageBox.Show(string.Format("大変申し訳ありません。システムエラーが発生しました。\n ({0} {1})", ex.GetType(), ex.Message));
			}
			else
			{
				System.Windows.Forms.MessageBox.Show(messageboxOwner, string.Format("大変申し訳ありません。システムエラーが発生しました。\n ({0} {1})", ex.GetType(), ex.Message));
			}
		}

		public static void WriteException(Exception ex, bool showsMessageDialog=true)
		{
			try
			{
				string logFolderPath = "";

				// The folder is chosen in this order: RootSaveDirectoryPath\Log when the user
				// config file exists, then LogDirectoryPath, then Desktop\Log.
				string userConfigFilePath = ConfigControler.GetUserConfigFilePath();
				if (File.Exists(userConfigFilePath))
				{
					string rootSaveDirectory = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

					// A null setting or a folder that no longer exists falls back to the Desktop,
					// still with Log appended.
					if (rootSaveDirectory == null || !Directory.Exists(rootSaveDirectory))
					{
						rootSaveDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
					}

					logFolderPath = Path.Combine(rootSaveDirectory, "Log");
				}
				else if (!string.IsNullOrEmpty(LogDirectoryPath))
				{
					logFolderPath = LogDirectoryPath;
				}
				else
				{
					logFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Log");
				}

				OutputException.OutputExceptionFile(ex, logFolderPath, true);

				if (showsMessageDialog)
				{
					ShowMessage(ex);
				}
			}
			catch (Exception innerEx)
			{
				// If choosing the folder or writing the log throws, the inner exception is shown
				// in place of the original, even when showsMessageDialog is false.
				ShowMessage(innerEx);
			}
		}

		/// <summary>非同期タスク内の未監視の例外を捕捉したときに発生するイベント。
		/// UnobservedTaskExceptionEventArgs クラスには、発生した例外の情報が含まれる。
		/// </summary>
		public static void UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
				WriteException(e.Exception);

				Environment.Exit((int)Core.AppExitCode.failure);
		}
	}
}
