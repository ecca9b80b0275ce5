/*
 * WPF view model for importing a .sssetting file, either dropped on the window or picked in a file
 * dialog. Both paths check the file with ImporterModel.JudgeImportable and then call
 * RemoveAndImport. Failures are reported in message boxes owned by the window passed in. The
 * bindable State text is rebuilt by SetState from the imported status and version. Window_Loaded
 * fills it first, and a successful dialog import refreshes it.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using Core;
using CustomSettingBL;
using Microsoft.Win32;

namespace CustomSettingIF {
	public class ImporterViewModel : INotifyPropertyChanged {
		private ImporterModel importer;
		private string applicationDisplayName;
		private Window ownerWindow;

		public ImporterViewModel( string applicationRootSaveDirectory, string appDisplayName, Window ownerWindow ) {
			importer = new ImporterModel( applicationRootSaveDirectory );
			applicationDisplayName = appDisplayName;
			this.ownerWindow = ownerWindow;
		}

		public bool Drop( DragEventArgs e ) {
			// The cast throws if the drop data is not a string array, and GetData yields null when
			// no file list is present. Only the first dropped path is used.
			string[] data = ( string[] )e.Data.GetData( DataFormats.FileDrop );
			if( data == null || data.Length == 0 ) {
				return false;
			}
			string filePath = data[ 0 ];
			if( importer.JudgeImportable( filePath ) ) {
				// Unlike Import, this path does not call SetState, so State keeps its previous
				// text after a drop.
				bool result = importer.RemoveAndImport( filePath );
				if( !result ) {
					// An empty errorStr means the import failed but no message box is shown.
					if( importer.errorStr != "" ) {
						MessageBox.Show( ownerWindow, importer.errorStr, applicationDisplayName, MessageBoxButton.OK, MessageBoxImage.Asterisk );
					}
				}
				return result;
			} else {
				MessageBox.Show( ownerWindow, "ファイルを開けません。\r\n指定されたファイルが正しいフォーマットでない可能性があります。", applicationDisplayName, MessageBoxButton.OK, MessageBoxImage.Asterisk );
				return false;
			}
		}

		public void Window_DragOver( object sender, DragEventArgs e ) {
			string[] data = ( string[] )e.Data.GetData( DataFormats.FileDrop );
			if( data == null || data.Length == 0 ) {
				return;
			}
			string filePath = data[ 0 ];
			if( importer.JudgeImportable( filePath ) ) {
				// Effects is changed only for importable files; for any other file the value
				// already in the event args stays.
				e.Effects = DragDropEffects.Copy;
			}
		}

		public bool Import() {
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "設定ファイル|*.sssetting";
			// The dialog opens in the last folder that held an accepted file, stored under this
			// config key, or on the Desktop when nothing is stored.
			dialog.InitialDirectory = ConfigControler.GetUserConfigValue( "ImportCustomSettingDirectory", System.Environment.GetFolderPath( System.Environment.SpecialFolder.Desktop ) );
			if( dialog.ShowDialog() == true ) {
				if( importer.JudgeImportable( dialog.FileName ) ) {
					// The folder is saved once the file passes JudgeImportable, even if the import
					// later fails.
					ConfigControler.SetUserConfigValue( "ImportCustomSettingDirectory", Path.GetDirectoryName( dialog.FileName ) );
					bool result = importer.RemoveAndImport( dialog.FileName );
					if( result ) {
						SetState();
					} else {
						if( importer.errorStr != "" ) {
							MessageBox.Show( ownerWindow, importer.errorStr, applicationDisplayName, MessageBoxButton.OK, MessageBoxImage.Asterisk );
						}
					}
					return result;
				} else {
					MessageBox.Show( ownerWindow, "ファイルを開けません。\r\n指定されたファイルが正しいフォーマットでない可能性があります。", applicationDisplayName, MessageBoxButton.OK, MessageBoxImage.Asterisk );
					return false;
				}
			}

			// Cancelling the dialog returns false with no message.
			return false;
		}

		public void Window_Loaded( object sender, RoutedEventArgs e ) {
			SetState();
		}

		void SetState() {
			if( importer.IsImported() ) {
				CustomSettingInfo settingInfo = new CustomSettingInfo();
				string setStr = "取り込み済み";
				// The version line is appended only when it is non-empty, so Version "1.2" gives
				// the status plus "\r\nVersion: 1.2".
				if( settingInfo.Version.Length > 0 ) {
					setStr += "\r\nVersion: " + settingInfo.Version;
				}
				State = setStr;
			} else {
				State = "";
			}
		}

		string state;
		public string State {
			get { return state; }
			set {
				// Assigning the same string raises no PropertyChanged, so bindings are notified
				// only on real changes.
				if( state != value ) {
					state = value;
					OnPropertyChanged( "State" );
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged( string propertyname ) {
			if( PropertyChanged != null ) {
				PropertyChanged( this, new PropertyChangedEventArgs( propertyname ) );
			}
		}
	}
}
