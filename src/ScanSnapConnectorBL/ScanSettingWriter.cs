/*
 * Builds the automatic-scan settings file as INI-style text in four sections (Info, Launch,
 * Application, SCANNING) plus a SCANNINGPHOTO section. It then writes the text to the path that
 * Defs.GetAutoScanSettingFilePath derives from the executable path. Only the save folder, display
 * name, executable file name, window class, interface version and blank-page choice come from the
 * arguments; every other entry is a fixed value.
 */
using System.Text;
using System.IO;
using SSCore;

namespace ScanSnapConnectorBL
{
    public class ScanSettingWriter
    {
        public void WriteSetting(string saveFolder, string applicationDisplayName, string executableFilePath,
            string parentWindowClassName, int readSideCount, string ifVersion)
        {
            // The same path derivation is used by ScanSettingFile, so both classes work on the
            // same file for a given executable.
            var path = Defs.GetAutoScanSettingFilePath(executableFilePath);

            var strBldr = new StringBuilder();

            strBldr.AppendLine("[Info]");
            strBldr.Append("IFVersion="); strBldr.AppendLine(ifVersion);
            strBldr.AppendLine();

            strBldr.AppendLine("[Launch]");
            strBldr.Append("Label="); strBldr.AppendLine(applicationDisplayName);
            strBldr.AppendLine("Description=スキャネットシート®をスキャンします。");
            strBldr.AppendLine("HideAppList=1");
            strBldr.AppendLine("ProfileIcon=34");
            strBldr.Append("ProfileName="); strBldr.AppendLine(applicationDisplayName);
            strBldr.AppendLine("ProfileDescription=スキャネットシート®をスキャンします。");
            strBldr.AppendLine("WithoutLaunch=1");
            strBldr.AppendLine("AlwaysAutoConnect=1");
            // Only the file name is written, not the full path, so the two AutoConnectExe entries
            // match any executable with that name.
            strBldr.Append("AlwaysAutoConnectExe="); strBldr.AppendLine(Path.GetFileName(executableFilePath));
            strBldr.AppendLine("AutoConnect=1");
            strBldr.Append("AutoConnectExe="); strBldr.AppendLine(Path.GetFileName(executableFilePath));
            // The window class given by the caller is written as AutoConnectWndClass.
            strBldr.Append("AutoConnectWndClass="); strBldr.AppendLine(parentWindowClassName);
            strBldr.AppendLine();

            strBldr.AppendLine("[Application]");
            strBldr.AppendLine("AppSetting=0");
            strBldr.AppendLine();

            strBldr.AppendLine("[SCANNING]");
            strBldr.AppendLine("DocTypeDetection=4");
            strBldr.AppendLine("NotRegisterToHome=1");
            // Blank-page skipping is on only when readSideCount is exactly 1: a count of 1 writes
            // "1", while 2 or any other value writes "0".
            strBldr.Append("BlankPageSkip=");
            if (readSideCount == 1) strBldr.AppendLine("1");
            else strBldr.AppendLine("0");
            strBldr.AppendLine("BWBrightness=-5");
            strBldr.AppendLine("ColorMode=2");
            strBldr.AppendLine("Compression=3");
            strBldr.AppendLine("ContinueScan=0");
            strBldr.AppendLine("Deskew=0");
            strBldr.AppendLine("FaceUp=0");
            strBldr.AppendLine("FileCounterDigits=6");
            strBldr.AppendLine("FileName=belvara");
            strBldr.AppendLine("FileNameFormat=2");
            strBldr.AppendLine("Format=2");
            strBldr.AppendLine("MultiPreCorrection=0");
            strBldr.AppendLine("PaperSize=0");
            strBldr.AppendLine("Rename=0");
            strBldr.AppendLine("Rotation=0");
            // The folder is written verbatim, so a line break inside it would split the entry into
            // two lines.
            strBldr.Append("SaveFolder="); strBldr.AppendLine(saveFolder);
            strBldr.AppendLine("ScanMode=1");
            strBldr.AppendLine("ScanningSide=0");
            strBldr.AppendLine("TextOnlyDocument=0");
            strBldr.AppendLine("ReduceStraightLine=1");
            strBldr.AppendLine();
            
            strBldr.AppendLine("[SCANNINGPHOTO]");
            strBldr.AppendLine("FileName=belvara");
            strBldr.AppendLine("FileNameFormat=2");
            strBldr.AppendLine("Format=2");
            // Same rule as the SCANNING section, so both sections always agree on blank-page
            // skipping.
            strBldr.Append("BlankPageSkip=");
            if (readSideCount == 1) strBldr.AppendLine("1");
            else strBldr.AppendLine("0");
            strBldr.AppendLine("ColorMode=2");
            strBldr.AppendLine("Deskew=0");            
            strBldr.AppendLine("Rotation=0");
            strBldr.AppendLine("ScanMode=1");
            strBldr.AppendLine("ScanningSide=0");
            strBldr.AppendLine("TextOnlyDocument=0");
            strBldr.AppendLine("Compression=3");
            
            // The file is overwritten rather than appended to, and it is written as UTF-16, which
            // StreamWriter prefixes with a byte-order mark.
            using (var sw = new StreamWriter(path, false, Encoding.GetEncoding("utf-16")))
            {
                sw.Write(strBldr.ToString());
                sw.Close();
            }
        }
    }
}
