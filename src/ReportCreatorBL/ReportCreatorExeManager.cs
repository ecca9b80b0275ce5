/*
 * Launches an external report-creation executable, passes it a command line assembled from an XML
 * settings file, and blocks until it exits. getArgumentString reads the XML into a DataTable, and
 * each row's argumentName decides which value is appended, in row order. quoteArgument wraps every
 * value in quotes and escapes backslashes and quotes, so values with spaces stay single arguments.
 * Execute then maps the child's exit code to AppExitCode and returns success, userCancel or
 * failure. Any other code throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Definition;
using Core;


namespace ReportCreatorBL
{
	/// <summary>
	/// 設問レポート作成用exeを起動する処理
	/// </summary>
	public class ReportCreatorExeManager
	{
		/// <summary>
		/// Each helper builds tempDirectoryPath\bin\&lt;name&gt;.exe. Execute does not call them;
		/// it launches whatever exePath it is given.
		/// </summary>
		public static string GetReportCreatorExeFilePath(string tempDirectoryPath)
		{
			return Path.Combine(Path.Combine(tempDirectoryPath, "bin"), "ReportCreator.exe");
		}

		public static string GetReportCreatorExeFilePathBefore(string tempDirectoryPath)
		{
			return Path.Combine(Path.Combine(tempDirectoryPath, "bin"), "ReportCreatorBefore.exe");
		}

        public static string GetReportCreatorExeFilePathWindow(string tempDirectoryPath)
        {
            return Path.Combine(Path.Combine(tempDirectoryPath, "bin"), "ReportCreatorWindow.exe");
        }


        /// <summary>
        /// 設問レポート作成用exeを起動し、終了コードを返す。
        /// </summary>
        public AppExitCode Execute(string connectionString, long parentId, SheetInfoEntity sheetInfoEntity, DataunitEntity dataUnitEntity, BaseDAO.DBType dbType, Dictionary<long, string> directoryPathDictionary, long dataUnitId,
			string settingXMLFilePath, string templateFileDir, string connectionString_SheetInfo, BaseDAO.DBType dbType_SheetInfo, string customSheetInfoDirectoryPath
            ,string exePath,
            string outputFileDir = "" ,string outPutFileName = "")
		{
			// The XML file, not this parameter list, decides which values are sent and in what
			// order.
			string argumentString = getArgumentString(connectionString, parentId, sheetInfoEntity, dataUnitEntity, dbType, directoryPathDictionary, dataUnitId, settingXMLFilePath, templateFileDir, connectionString_SheetInfo, dbType_SheetInfo, customSheetInfoDirectoryPath, outputFileDir ,outPutFileName);

			//コマンドライン引数にスペースを含む場合問題が起こるかもしれないので要注意
			string exeFilePath = exePath;

			// The using block releases the process handle only after the exit code has been read.
			using (System.Diagnostics.Process p = new System.Diagnostics.Process())
			{
				p.StartInfo.FileName = exeFilePath;
				p.StartInfo.Arguments = argumentString;
				p.StartInfo.CreateNoWindow = true;
				// With UseShellExecute off, the file is started directly instead of through the
				// shell. CreateNoWindow keeps a console window from appearing.
				p.StartInfo.UseShellExecute = false;
				p.Start();
				// Waits with no timeout, so the caller stays blocked until the child exits.
				// ExitCode can only be read after that.
				p.WaitForExit();

				// Any integer that does not match a handled member falls through to default.
				var exitCode = (AppExitCode)p.ExitCode;
				switch (exitCode)
				{
					case AppExitCode.success:
					case AppExitCode.userCancel:
						return exitCode;
					case AppExitCode.failure:
						//標準出力にエラー内容が流れているはずなのでそのまま返す
						return exitCode;
					// Unexpected codes, such as a crash code, throw NotImplementedException
					// instead of being returned.
					default:
						throw (new NotImplementedException());
				}
			}
		}
        /// <summary>
        /// exeに渡す引数を作る
        /// </summary>
        private string getArgumentString(string connectionString, long parentId, SheetInfoEntity sheetInfoEntity, DataunitEntity dataUnitEntity, BaseDAO.DBType dbType, Dictionary<long, string> directoryPathDictionary, long dataUnitId,
			string settingXMLFilePath, string templateFileDir, string connectionString_SheetInfo, BaseDAO.DBType dbType_SheetInfo, string customSheetInfoDirectoryPath,
            string outputFileDir = "", string outPutFileName = "")
		{

			// Values are joined by single spaces, and the first value gets no leading space.
			string argumentString = string.Empty;
			using (System.Data.DataTable xmlDt = new System.Data.DataTable())
			{
				// Each row must have an argumentName column, or the lookup below throws. Row order
				// sets argument order.
				xmlDt.ReadXml(settingXMLFilePath);

				for (int i = 0; i < xmlDt.Rows.Count; i++)
				{
					System.Data.DataRow row = xmlDt.Rows[i];

					string arg = row["argumentName"].ToString();
					switch (arg)
					{
                        // examID and dataUnitId both send the same dataUnitId value.
                        case "examID":
                            if (argumentString.Length > 0) { argumentString += " "; }
                            argumentString += quoteArgument(dataUnitId.ToString());
                            break;
                        case "ParentExamName":
                            // Only type3 data units send a parent name. Others send an explicit
                            // empty "" so every later argument keeps its position.
                            if (dataUnitEntity.GetDataunitType(dataUnitId) == DataunitType.type3)
                            {
                                if (argumentString.Length > 0) { argumentString += " "; }
                                // The parent's id is resolved first, then its name is fetched and
                                // passed through Normalization before quoting.
                                string tempParentExamName = Core.Normalization.ToSafetyNameWithoutBackQuart(dataUnitEntity.GetDataunitName(dataUnitEntity.GetParentDataunitID(dataUnitId)));
                                argumentString += quoteArgument(tempParentExamName);
                            }
                            else
                            {
                                if (argumentString.Length > 0) { argumentString += " "; }
                                argumentString += "\"\"";//空文字を明示的に格納
                            }
                            break;
                        case "testName":
                            if (argumentString.Length > 0) { argumentString += " "; }
                            string tempTestName = Core.Normalization.ToSafetyNameWithoutBackQuart(dataUnitEntity.GetDataunitName(dataUnitId));
                            argumentString += quoteArgument(tempTestName);
                            break;
                        case "outputFileDir":
                            if (argumentString.Length > 0) { argumentString += " "; }
                            argumentString += quoteArgument(outputFileDir);
                            break;
                        case "outputFileName":
                            if (argumentString.Length > 0) { argumentString += " "; }
                            argumentString += quoteArgument(outPutFileName);
                            break;
                        case "connectionString":
                            if (argumentString.Length > 0) { argumentString += " "; }
							argumentString += quoteArgument(connectionString);
							break;
						case "parentId":
                            if (argumentString.Length > 0) { argumentString += " "; }
                            argumentString += quoteArgument(parentId.ToString());
							break;
						case "dataUnitId":
                            if (argumentString.Length > 0) { argumentString += " "; }
                            argumentString += quoteArgument(dataUnitId.ToString());
							break;
						case "connectionString_SheetInfo":
                            if (argumentString.Length > 0) { argumentString += " "; }
                            argumentString += quoteArgument(connectionString_SheetInfo);
							break;
						case "customSheetInfoDirectoryPath":
                            if (argumentString.Length > 0) { argumentString += " "; }
                            argumentString += quoteArgument(customSheetInfoDirectoryPath);
							break;
						case "settingXMLFilePath":
                            if (argumentString.Length > 0) { argumentString += " "; }
                            argumentString += quoteArgument(settingXMLFilePath);
							break;
						case "templateFileDir":
                            if (argumentString.Length > 0) { argumentString += " "; }
                            argumentString += quoteArgument(templateFileDir);
							break;
						case "userConfigPath":
                            if (argumentString.Length > 0) { argumentString += " "; }
                            // Sends the full path of user.config inside the directory returned by
                            // ConfigControler.
                            argumentString += quoteArgument(Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "user.config"));
							break;
						case "parentProcessId":
                            if (argumentString.Length > 0) { argumentString += " "; }
                            // Gives the child this process's id.
                            argumentString += quoteArgument(System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
							break;
                      
						default:
                            // Any argumentName not listed above stops the build with an exception.
                            throw (new ArgumentOutOfRangeException());
					}
				}
				// The string is returned from inside the using block, and the DataTable is
				// disposed afterwards.
				return argumentString;
			}
		}

		/// <summary>
		/// 引数を引用符で囲み、引用符と直前の円記号をエスケープする
		/// </summary>
		private static string quoteArgument(string value)
		{
			StringBuilder sb = new StringBuilder("\"");
			// Counts a run of backslashes not yet written, because how they are escaped depends on
			// the next character.
			int backslashCount = 0;
			// A null value is treated as empty and becomes "".
			foreach (char ch in value ?? string.Empty)
			{
				if (ch == '\\')
				{
					backslashCount++;
					continue;
				}
				if (ch == '"')
				{
					// Backslashes before a quote are doubled, plus one more to escape the quote,
					// so a\"b becomes "a\\\"b".
					sb.Append('\\', backslashCount * 2 + 1);
				}
				else
				{
					// Backslashes not followed by a quote stay literal and are copied unchanged.
					sb.Append('\\', backslashCount);
				}
				sb.Append(ch);
				backslashCount = 0;
			}
			// Trailing backslashes are doubled so the closing quote is not escaped, so C:\dir\
			// becomes "C:\dir\\".
			sb.Append('\\', backslashCount * 2);
			sb.Append('"');
			return sb.ToString();
		}
		
	}
}
