/*
 * Exam button for the digital-scoring main window that overrides the output click: it opens the
 * digital-scoring output window and, if that throws, logs the exception and shows an error dialog.
 */
using System;
using System.IO;
using System.Windows;
using Core;
using Core.Forms;
using MarkKun3;

namespace DigitalScoring {
	public class UcMainExamButtonForDigitalScoring : UcMainExamButton {
		public UcMainExamButtonForDigitalScoring(MainWindow _w, MarkKunSetting markKunSetting) : base(_w, markKunSetting) { }

		/// <summary>
		/// GUIでの帳票出力
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		override protected void btnOutput_Click(object sender, RoutedEventArgs e) {
			try {
				// The as cast passes null when w is not a DigitalScoringMainWindow.
				DigitalScoringMainWindow.CallOutputWindowForDigitalScoring(w as DigitalScoringMainWindow);
			} catch (Exception ex) {
				string rootFolderPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				// If no root folder is configured, or the configured folder does not exist, the
				// Log folder goes under the desktop instead.
				if(rootFolderPath == null || !Directory.Exists(rootFolderPath)) {
					rootFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				rootFolderPath = Path.Combine(rootFolderPath, @"Log");
				Core.OutputException.OutputExceptionFile(ex, rootFolderPath, true);
				ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "帳票出力に失敗しました。", ex.ToString());
			}
		}
	}
}
