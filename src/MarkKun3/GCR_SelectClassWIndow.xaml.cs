/*
 * Signs in to a Google account through MarkSheetDownloader_GGLCLSRM, lets the user pick a
 * Classroom course and course work, and starts downloading mark sheets into a time-named folder
 * under DownLoadDirectory. On Loaded, setReportUploader awaits the downloader's DoAsync
 * authorization. If that completes, createReportUploadEntity starts the course-list task, and
 * loadedWindow shows the teacher photo, waits for the task behind a loading ring and fills the
 * course combo box. Choosing a course fills the course-work combo box, and Download starts the
 * download and closes the window with DialogResult true. The account button and several failure
 * paths go through SetAccount_Await, which deletes the stored token folder and authorizes again.
 * Closing cancels an authorization still running through the shared tokenSource and
 * isChangingAccount.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using GoogleApiCore;
using static GoogleApiCore.MarkSheetDownloader_GGLCLSRM;

namespace MarkKun3
{
    /// <summary>
    /// GCR_SelectClassWIndow.xaml の相互作用ロジック
    /// </summary>
    public partial class GCR_SelectClassWIndow : Window
    {
        /// <summary>
        /// Set by createReportUploadEntity and read by loadedWindow and the combo handlers.
        /// loadedWindow requires it to be non-null.
        /// </summary>
        Task getCourseListTask;
        Dictionary<string, Task> getStudentListTaskDict;
        bool associatable = false;
        bool IsAssociatError;
        MainModel.numberType mem_NumberType;
        DateTime TestDate;
        string TestName;
        string OutputSettingXmlFilePath;
        string DownLoadDirectory;
        long DataUnitID;
        /// <summary>
        /// Started when the window loads.
        /// </summary>
        Stopwatch mem_sw = new Stopwatch();
        /// <summary>
        /// Created in setReportUploader. SetAccount_Await reuses it, which is why the account
        /// button stays disabled until the first authorization ends.
        /// </summary>
        public MarkSheetDownloader_GGLCLSRM markSheetDownloader { get; private set; }
        /// <summary>
        /// Becomes the DataContext after sign-in, and downloadFIle records the save folder on it.
        /// </summary>
        public Definition.DownloadDataEntity_GGLCLSRM DownloadDataEntity_GGLCLSRM { get; private set; }

        public string ConnectionString { get; private set; }

        public Core.BaseDAO.DBType DbType { get; private set; }

        public GCR_SelectClassWIndow(long dataunitID, string downLoadDirectory, string connectionString, Core.BaseDAO.DBType dbType, Definition.DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            InitializeComponent();
            DownLoadDirectory = downLoadDirectory;
            DataUnitID = dataunitID;
            ConnectionString = connectionString;
            DbType = dbType;
            DownloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;
        }

        /// <summary>
        /// Only starts the course-list task. If starting it throws, the error is logged and
        /// authorization is run again.
        /// </summary>
        private void createReportUploadEntity(DateTime testDate, string testName)
        {
            try
            {
                getCourseListTask = markSheetDownloader.GetCourseListTaskAll();
            }
            catch (Exception ex)
            {
                // The log folder is "Log" under the configured root save folder, or under the
                // desktop when the setting is null or names a folder that does not exist.
                string saveDirectory = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (saveDirectory == null || !Directory.Exists(saveDirectory))
                {
                    saveDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                saveDirectory = System.IO.Path.Combine(saveDirectory, "Log");
                Core.OutputException.OutputExceptionFile(ex, saveDirectory, true);                
                // After logging, the user is sent back through account selection.
                SetAccount_Await();
            }            
        }

        /// <summary>
        /// Shared by both authorization paths and the Closing handler. It is disposed when each
        /// using block ends, so Closing cancels it only while isChangingAccount is true.
        /// </summary>
        CancellationTokenSource tokenSource;
        bool isChangingAccount = false;
        private void ReportUploadeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            mem_sw.Start();

            // setReportUploader is async void, so Loaded returns before authorization finishes.
            setReportUploader();
        }

        private async void setReportUploader()
        {
            // Disabled so SetAccount_Await cannot start while markSheetDownloader is still
            // authorizing for the first time.
            btnAccount.IsEnabled = false;
            bool isOriginalApplication = false;
            if(mem_NumberType == MainModel.numberType.number)
            {
                isOriginalApplication = true;
            }

            // A new downloader is created each time the window loads.
            markSheetDownloader = new MarkSheetDownloader_GGLCLSRM();
            try
            {
                using (tokenSource = new CancellationTokenSource())
                {

                    isChangingAccount = true;
                    // Suspends until authorization completes, fails or is cancelled through
                    // tokenSource.
                    await markSheetDownloader.DoAsync("Digiraku2", markSheetDownloader, tokenSource.Token);
                    isChangingAccount = false;
                    if (markSheetDownloader.IsCompleted)
                    {
                        createReportUploadEntity(TestDate, TestName);
                        this.DataContext = DownloadDataEntity_GGLCLSRM;
                    }
                    if (markSheetDownloader.IsCompleted)
                    {
                        loadedWindow();
                    }
                    else
                    {
                        // If authorization did not complete, only the account button is enabled
                        // again and the combo boxes stay empty.
                        btnAccount.IsEnabled = true;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                //ユーザーが認証プロセスをキャンセルしたことを表す例外
                isChangingAccount = false;
                btnAccount.IsEnabled = true;

                Console.WriteLine("Googleアカウントの選択が取り消されました");
            }
            catch (Exception ex)
            {
                string saveDirectory = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (saveDirectory == null || !Directory.Exists(saveDirectory))
                {
                    saveDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                saveDirectory = System.IO.Path.Combine(saveDirectory, "Log");
                Core.OutputException.OutputExceptionFile(ex, saveDirectory, true);
                SetAccount_Await();
            }
        }

        private void loadedWindow()
        {
            try
            {
                // The lists are cleared first so a previous account's courses and course works are
                // not left showing.
                cmbCources.ItemsSource = null;
                cmbCourceWorks.ItemsSource = null;

                //Googleから画像取得
                string url = markSheetDownloader.GetTeacherPhotoUrl();
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                if (!System.Text.RegularExpressions.Regex.IsMatch(url, @"^https:+"))
                {
                    url = "https:" + url;
                }
                // A malformed URL throws here, and the catch below then logs it and sends the user
                // to choose an account again.
                img.UriSource = new Uri(url);
                img.EndInit();
                imgTeacherPhoto.Stretch = Stretch.Uniform;
                imgTeacherPhoto.HorizontalAlignment = HorizontalAlignment.Stretch;
                imgTeacherPhoto.Source = img;

                // If the task is still running, a modal loading ring is shown. Its work delegate
                // loops until the task reports completion.
                if (!getCourseListTask.IsCompleted)
                {
                    using (Core.FormLoadingRing frl = new Core.FormLoadingRing((sender2, e2) =>
                    {
                        do
                        {
                        } while (!getCourseListTask.IsCompleted);
                        return;
                    }, null))
                    {
                        System.Windows.Point pt = this.PointToScreen(new System.Windows.Point(0, 0));
                        // Centres the ring over this window. Top-left (100,100), size 600×400 and
                        // a 100×100 ring give (100+300-50, 100+200-50) = (350,250).
                        frl.Location = new System.Drawing.Point((int)(pt.X + this.Width / 2 - frl.Width / 2), (int)(pt.Y + this.Height / 2 - frl.Height / 2));
                        frl.ShowDialog();
                    }
                }

                //CourseList&張り付け
                DataTable dt_course = null;

                // Builds the course table from the finished task's results.
                markSheetDownloader.GetCourseDt(getCourseListTask, out dt_course, "");
                btnAccount.IsEnabled = true;

                // An empty table is told apart from a failed fetch by Exception_StudentTask: null
                // means the account has no courses.
                if (dt_course.Rows.Count > 0)
                {
                    cmbCources.ItemsSource = markSheetDownloader.GetCourseList(getCourseListTask);
                }
                else if (markSheetDownloader.Exception_StudentTask == null)
                {
                    System.Windows.MessageBox.Show("選択されているアカウントにGoogleClassRoomのコースが存在していません。"+ Environment.NewLine + 
                        "別のアカウントを選択するか、コースを作成してください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "コース情報の取得に失敗しました。", markSheetDownloader.Exception_StudentTask.ToString());
                }
            }
            catch (Exception ex)
            {
                string saveDirectory = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (saveDirectory == null || !Directory.Exists(saveDirectory))
                {
                    saveDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                saveDirectory = System.IO.Path.Combine(saveDirectory, "Log");
                Core.OutputException.OutputExceptionFile(ex, saveDirectory, true);
                SetAccount_Await();
            }            
        }

        private void CmbCources_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing ItemsSource in loadedWindow raises this event too. The guard stops that
            // from reading a course id.
            if(cmbCources.ItemsSource != null)
            {
                string course_id = markSheetDownloader.getCourseId((CmbCourse)cmbCources.SelectedItem);
                cmbCourceWorks.ItemsSource = markSheetDownloader.getCourseWorkList(course_id);
            }
        }

        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            string courseID = markSheetDownloader.getCourseId((CmbCourse)cmbCources.SelectedItem);
            string courseWorkID = markSheetDownloader.getCourseWorkId((CmbCourseWork)cmbCourceWorks.SelectedItem);
            // downloadFIle is async void and not awaited, so the window closes while the download
            // continues on a pool thread.
            downloadFIle(courseID, courseWorkID);
            this.DialogResult = true;
            this.Close();
        }

        private async void downloadFIle(string courseID, string courseWorkID)
        {
            // The downloader receives the course id first and the course-work id second.
            object[] targetIndo = { courseID, courseWorkID};

            // The folder is named from the current local time.
            string saveDirectory = System.IO.Path.Combine(DownLoadDirectory, DateTime.Now.ToString("yyyyMMddHHmmssmmm"));
            // Recorded on the entity so the caller can find the downloaded files after the dialog
            // closes.
            DownloadDataEntity_GGLCLSRM.saveFileDirectory = saveDirectory;
            if (!Directory.Exists(saveDirectory))
            {
                Directory.CreateDirectory(saveDirectory);
            }

            // Task.Run keeps the download off the UI thread.
            await Task.Run(() =>
            {
                ((IDownloadMarkSheet)markSheetDownloader).downloadmarksheet_async(saveDirectory, DataUnitID, targetIndo, DownloadDataEntity_GGLCLSRM);
            });
        }

        private void ReportUploadeWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void BtnAccount_Click(object sender, RoutedEventArgs e)
        {
            SetAccount_Await();
        }

        private async void SetAccount_Await()
        {
            btnAccount.IsEnabled = false;
            // IsEditable is turned off on both combo boxes while the account changes.
            cmbCources.IsEditable = false;
            cmbCourceWorks.IsEditable = false;

            //トークン保存ディレクトリ削除
            string tokenDirectorys = Definition.ReportUploadDefs.tokenDirectory();
            try
            {
                if (Directory.Exists(tokenDirectorys))
                {
                    Directory.Delete(tokenDirectorys, true);
                }
                using (tokenSource = new CancellationTokenSource())
                {
                    isChangingAccount = true;
                    await markSheetDownloader.DoAsync("Digiraku2", markSheetDownloader, tokenSource.Token);
                    isChangingAccount = false;
                    if (markSheetDownloader.IsCompleted)
                    {
                        createReportUploadEntity(TestDate, TestName);
                        this.DataContext = DownloadDataEntity_GGLCLSRM;
                        // A successful change reloads the photo and courses for the new account.
                        loadedWindow();
                        // associatable is reset whenever the account changes.
                        associatable = false;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Googleアカウントの選択が取り消されたか、タイムアウトしました。" + Environment.NewLine +
                            "帳票アップロー設定画面より、アカウントの選択を行ってください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        // The account button comes back so the user can try again.
                        btnAccount.IsEnabled = true;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                //ユーザーが認証プロセスをキャンセルしたことを表す例外
                isChangingAccount = false;
                btnAccount.IsEnabled = true;

                Console.WriteLine("Googleアカウントの選択が取り消されました");
            }
            catch (Exception ex)
            {
                // Reset here as well, so Closing does not cancel a source that has already been
                // disposed.
                isChangingAccount = false;
                string saveDirectory = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (saveDirectory == null || !Directory.Exists(saveDirectory))
                {
                    saveDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                saveDirectory = System.IO.Path.Combine(saveDirectory, "Log");
                Core.OutputException.OutputExceptionFile(ex, saveDirectory, true);
                btnAccount.IsEnabled = true;
            }
        }

        private void ReportUploadeWindow_Closing(object sender, CancelEventArgs e)
        {
            //認証プロセスを中止する
            if (tokenSource != null && isChangingAccount)
            {
                // The pending DoAsync then throws OperationCanceledException, which the awaiting
                // method catches.
                tokenSource.Cancel();
            }
        }
    }
}
