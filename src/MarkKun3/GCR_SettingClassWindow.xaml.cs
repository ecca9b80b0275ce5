/*
 * Signs in to a Google account through `MarkSheetDownloader_GGLCLSRM`, lists that account's
 * Classroom courses in a grid with an `IsTarget` check column, and reports the checked course IDs
 * back to the caller as a '|'-joined string. On load, `setReportUploader` runs authorization. On
 * success, `createReportUploadEntity` starts the course-list task and `loadedWindow` fills the
 * grid, pre-checking the IDs passed to the constructor. The account button and the error paths
 * call `SetAccount_Await`, which deletes the stored token so that the same downloader authorizes
 * again and reloads the grid. Closing cancels any authorization in progress and writes the
 * selection and the name-list checkbox state into the public properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MarkKun3
{
    /// <summary>
    /// GCR_SettingClassWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class GCR_SettingClassWindow : Window
    {
        public GoogleApiCore.MarkSheetDownloader_GGLCLSRM markSheetDownloader { get; private set; }
        public string dataunitOptionValue_couseId { get; private set; }
        /// <summary>
        /// Holds the '|'-joined course-work IDs produced by `createCourseWork`, in the same order
        /// as the course IDs.
        /// </summary>
        public string dataunitOptionValue_couseWorkId { get; private set; }
        public bool isCheckedUsedNameList_GoogleClassroom { get; private set; }

        /// <summary>
        /// Started in `createReportUploadEntity` and handed to `GetCourseDt` in `loadedWindow`, so
        /// authorization must complete before it is used.
        /// </summary>
        private System.Threading.Tasks.Task getCourseListTask;

        private Dictionary<string, System.Threading.Tasks.Task> getStudentListTaskDict;

        private bool associatable; //必要

        /// <summary>
        /// Stays null until a load returns at least one course, and is reset to null at the start
        /// of every reload.
        /// </summary>
        public DataTable CourseDt { get; private set; }
        /// <summary>
        /// `BtnNext_Click` reads this only while `btnNext` is enabled. The button is enabled only
        /// after `CourseDt` has been assigned a non-empty table.
        /// </summary>
        public bool IsExistsTargetCourses { get { return (from x in CourseDt.AsEnumerable() where (bool)x["IsTarget"] == true select x).Count() > 0; } }

        /// <summary>
        /// Shared by both authorization paths. It is disposed when each `using` block ends, which
        /// is why `Closing` catches `ObjectDisposedException`.
        /// </summary>
        private CancellationTokenSource tokenSource;

        //アカウントの変更（空のTokenを作成する）実行中の可否
        private bool isChangingAccount;

        //Window読込完了後の可否
        private bool isLoadedWindow;

        //GoogleClassroomのNameListを使用するかのチェックボックスを表示するかどうか
        private bool isVisible_CbxIsUsedNameList_GoogleClassroom = true;

        /// <summary>
        /// Starts as true, so the checkbox handlers ignore events until `loadedWindow` has filled
        /// the grid.
        /// </summary>
        private bool isSettingCbxCheckByApplication = true;//アプリケーションがCbxにチェックを入れているかどうか

        /// <summary>クラスメンバー初期化（INIT関数）</summary>
        /// <param name="courseIdStr">「データ単元：選択コース」オプション項目の取得値</param>
        /// <param name="isChecked_UsedNameList">「名簿を使用する」チェックボックスの状態</param>
        /// <param name="isVisible_useGoogleClassroomNameList">「名簿を使用する」チェックボックスを表示するかのフラグ</param>
        public GCR_SettingClassWindow(string courseIdStr, bool isChecked_UsedNameList, bool isVisible_useGoogleClassroomNameList)
        {
            InitializeComponent();
            dataunitOptionValue_couseId = courseIdStr;
            // Only the initial checked state is set here. Visibility is applied in `Loaded`,
            // because `setReportUploader` has to start from there.
            this.cbxIsUsedNameList_GoogleClassroom.IsChecked = isChecked_UsedNameList;
            isVisible_CbxIsUsedNameList_GoogleClassroom = isVisible_useGoogleClassroomNameList;
        }


        private void BtnAccount_Click(object sender, RoutedEventArgs e)
        {
            SetAccount_Await();
        }

        private void GCR_SettingClassWindow_Loaded(object sender, RoutedEventArgs e)
        {
            isLoadedWindow = false;
            // `setReportUploader` is `async void` and returns at its first `await`.
            // `isLoadedWindow` therefore becomes true before authorization finishes.
            setReportUploader();
            isLoadedWindow = true;
            if (isVisible_CbxIsUsedNameList_GoogleClassroom)
            {
                cbxIsUsedNameList_GoogleClassroom.Visibility = Visibility.Visible;
            }
            else
            {
                cbxIsUsedNameList_GoogleClassroom.Visibility = Visibility.Collapsed;
                // A hidden checkbox is forced off, so `Closing` reports false for the name-list
                // option.
                cbxIsUsedNameList_GoogleClassroom.IsChecked = false;
            }
        }

        /// <summary>使用するアカウント情報作成メソッド</summary>
        private async void setReportUploader()
        {
            //非活性にしておく
            btnAccount.IsEnabled = false;
            dgCourse.IsEnabled = false;
            btnAllCheck.IsEnabled = false;
            btnAllUnCheck.IsEnabled = false;
            btnNext.IsEnabled = false;
            btnReturn.IsEnabled = false;

            // A new downloader is created only here. `SetAccount_Await` reuses this instance.
            this.markSheetDownloader = new GoogleApiCore.MarkSheetDownloader_GGLCLSRM();

            try
            {
                using (tokenSource = new CancellationTokenSource())
                {
                    isChangingAccount = true;
                    await markSheetDownloader.DoAsync("Digiraku2", markSheetDownloader, tokenSource.Token);
                    isChangingAccount = false;
                    // `createReportUploadEntity` must run before `loadedWindow`, because it
                    // creates the course-list task that `loadedWindow` reads.
                    if (markSheetDownloader.IsCompleted)
                    {
                        createReportUploadEntity();
                    }

                    if (markSheetDownloader.IsCompleted)
                    {
                        loadedWindow();
                    }
                    else
                    {
                        Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "エラーが発生しました。" + Environment.NewLine + "Googleアカウントの権限を確認してください。", markSheetDownloader.Exception_StudentTask.ToString());
                        // On failure, only the account button is re-enabled, so the user can try
                        // another account.
                        btnAccount.IsEnabled = true;
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                btnAccount.IsEnabled = true;
                Console.WriteLine("Googleアカウントの選択が取り消されました");

            }
            catch (Exception ex)
            {
                string saveDir = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if ((saveDir == null) || (!System.IO.Directory.Exists(saveDir)))
                {
                    saveDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                saveDir = System.IO.Path.Combine(saveDir, "Log");
                // `SetAccount_Await` clears the token and starts a new authorization. It returns
                // at its first `await`, so the error window appears without waiting for that
                // authorization to finish.
                SetAccount_Await();
                Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "エラーが発生しました。" + Environment.NewLine + "Googleアカウントの権限を確認してください。", ex.ToString());
            }
        }

        /// <summary>ウィンドウに値を反映するメソッド</summary>
        private void loadedWindow()
        {

            try
            {
                //更新前にDataGridのDataContextをクリアしないと「追加された行を編集、追加、または削除できません。編集後、BindingGroup.CommitEditを呼び出して行を編集してください。」という致命的なエラーが出る
                dgCourse.DataContext = null;

                //更新する前にnullにしないと、イメージを更新しても反映されないことがあったので追加
                CourseDt = null;

                isSettingCbxCheckByApplication = true;
                string teacherPhotoUrl = markSheetDownloader.GetTeacherPhotoUrl();

                BitmapImage imgBtAccount = new BitmapImage();
                imgBtAccount.BeginInit();
                // A photo URL that does not begin with "https:", such as one starting with "//",
                // gets "https:" put in front so that `Uri` can parse it as absolute.
                if (!Regex.IsMatch(teacherPhotoUrl, "^https:+"))
                {
                    teacherPhotoUrl = "https:" + teacherPhotoUrl;
                }
                imgBtAccount.UriSource = new Uri(teacherPhotoUrl);
                imgBtAccount.EndInit();
                imgTeacherPhoto.Stretch = Stretch.Uniform;
                imgTeacherPhoto.HorizontalAlignment = HorizontalAlignment.Stretch;
                imgTeacherPhoto.Source = imgBtAccount;

                DataTable tmpcourseDt = null;

                // The course table is filled from the task started in `createReportUploadEntity`,
                // with an empty string as the third argument.
                markSheetDownloader.GetCourseDt(getCourseListTask, out tmpcourseDt, "");

                // The account button is enabled whether or not courses are found, so the user can
                // switch accounts. The other buttons stay disabled when the list is empty.
                btnAccount.IsEnabled = true;
                if (tmpcourseDt.Rows.Count > 0)
                {
                    CourseDt = tmpcourseDt;

                    dgCourse.DataContext = CourseDt;
                    if (dataunitOptionValue_couseId != null && dataunitOptionValue_couseId != "" && dataunitOptionValue_couseId.Length > 0)
                    {
                        string[] courseIdArray = dataunitOptionValue_couseId.Split('|');
                        // The saved string is split on '|', so "A|B" checks the rows whose
                        // `CourseId` is A or B. `ToList` is needed because `Select` is lazy, and
                        // without it the assignments would never run.
                        tmpcourseDt.AsEnumerable().Where(r => courseIdArray.Contains(r.Field<string>("CourseId"))).Select(r => r["IsTarget"] = true).ToList();
                    }
                    dgCourse.IsEnabled = true;
                    btnAllCheck.IsEnabled = true;
                    btnAllUnCheck.IsEnabled = true;
                    btnNext.IsEnabled = true;
                    btnReturn.IsEnabled = true;
                    // Checkbox events start propagating to selected rows only after the
                    // pre-checking above is done.
                    isSettingCbxCheckByApplication = false;
                }
                else
                {
                    // An empty list is reported as a failure only when the downloader recorded an
                    // exception. Otherwise it is reported as an account with no courses.
                    if (markSheetDownloader.Exception_StudentTask != null)
                    {
                        Core.Forms.ErrorMessageWindow.Show(Window.GetWindow(this), Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "コース情報の取得に失敗しました。", markSheetDownloader.Exception_StudentTask.ToString());
                    }
                    else
                    {
                        MessageBox.Show("選択されているアカウントにGoogleClassRoomのコースが存在していません。" + Environment.NewLine + "別のアカウントを選択するか、コースを作成してください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                string saveDir = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if ((saveDir == null) || (!System.IO.Directory.Exists(saveDir)))
                {
                    saveDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                saveDir = System.IO.Path.Combine(saveDir, "Log");
                // The exception is logged under "Log" in the user's root save folder, or under the
                // Desktop when that folder is unset or missing.
                Core.OutputException.OutputExceptionFile(ex, saveDir, true);

                //エラーが発生したら、アカウント切り替えできるように（ここに）アカウントを作る。
                SetAccount_Await();

                Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "エラーが発生しました。" + Environment.NewLine + "Googleアカウントの権限を確認してください。", ex.ToString());
            }
        }

        private void createReportUploadEntity()
        {
            try
            {
                // Only the task is started here, and its result is consumed later in
                // `loadedWindow`.
                getCourseListTask = markSheetDownloader.GetCourseListTaskAll();
            }
            catch (Exception ex)
            {
                string saveDir = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if ((saveDir == null) || (!System.IO.Directory.Exists(saveDir)))
                {
                    saveDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                saveDir = System.IO.Path.Combine(saveDir, "Log");
                Core.OutputException.OutputExceptionFile(ex, saveDir, true);

                //エラーが発生したら、アカウント切り替えできるように（ここに）アカウントを作る。
                SetAccount_Await();

                Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "エラーが発生しました。" + Environment.NewLine + "Googleアカウントの権限を確認してください。", ex.ToString());
            }
        }

        /// <summary>アカウント情報作成メソッド</summary>
        private async void SetAccount_Await()
        {
            //非活性にしておく
            btnAccount.IsEnabled = false;
            dgCourse.IsEnabled = false;
            btnAllCheck.IsEnabled = false;
            btnAllUnCheck.IsEnabled = false;
            btnNext.IsEnabled = false;

            try
            {
                //データを取得しなおす場合は
                //ユーザー認証データのトークンを削除する。
                string tokenDirPath = Definition.ReportUploadDefs.tokenDirectory();
                if (System.IO.Directory.Exists(tokenDirPath))
                {
                    // Deleting the token folder recursively forces `DoAsync` to ask for an account
                    // again instead of reusing the saved sign-in.
                    System.IO.Directory.Delete(tokenDirPath, true);//Token全削除
                }

                try
                {
                    using (tokenSource = new CancellationTokenSource())
                    {
                        isChangingAccount = true;
                        // The same downloader created in `setReportUploader` is authorized again,
                        // so this must not run before the first `Loaded`.
                        await markSheetDownloader.DoAsync("Digiraku2", markSheetDownloader, tokenSource.Token);
                        isChangingAccount = false;
                        if (markSheetDownloader.IsCompleted)
                        {
                            createReportUploadEntity();
                            loadedWindow();
                        }
                        else
                        {
                            MessageBox.Show("Googleアカウントの選択が取り消されたか、タイムアウトしました。" + Environment.NewLine + "帳票アップロー設定画面より、アカウントの選択を行ってください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            btnAccount.IsEnabled = true;
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    btnAccount.IsEnabled = true;
                    Console.WriteLine("Googleアカウントの選択が取り消されました");
                }
            }
            catch (Exception ex)
            {
                string saveDir = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath");
                if ((saveDir == null) || (!System.IO.Directory.Exists(saveDir)))
                {
                    saveDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                saveDir = System.IO.Path.Combine(saveDir, "Log");
                Core.OutputException.OutputExceptionFile(ex, saveDir, true);

                btnAccount.IsEnabled = true;

                Core.Forms.ErrorMessageWindow.Show(this, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), "エラーが発生しました。" + Environment.NewLine + "Googleアカウントの権限を確認してください。", ex.ToString());
            }
        }


        private void GCR_SettingClassWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
        }

        private void GCR_SettingClassWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The source is cancelled only while `DoAsync` is awaited, so closing the window also
            // stops a pending account selection.
            if ((tokenSource != null) && isChangingAccount) { try { tokenSource.Cancel(); } catch (ObjectDisposedException) { } }//アカウント変更中に閉じた時にトークンキャンセル

            // The selection is written back on every close. When no courses were loaded, the
            // property becomes empty and replaces the value passed to the constructor.
            setDataunitOptionValue_couseId();
            isCheckedUsedNameList_GoogleClassroom = cbxIsUsedNameList_GoogleClassroom.IsChecked.Value;

        }


        /// <summary>編集開始を出来なくするメソッド</summary>
        protected virtual void dgScoringResullt_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Only the `IsTarget` column may be edited. Edits to every other column are cancelled.
            if (e.Column.Header.ToString() != "IsTarget") e.Cancel = true;
        }
        /// <summary>自動生成を細かく指定するメソッド</summary>
        private void dgScoringResullt_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            foreach (DataColumn column in CourseDt.Columns)
            {
                if (e.PropertyName == column.ColumnName)
                {
                    if (column.ExtendedProperties.ContainsKey("Visible"))
                    {
                        // A column is hidden when its "Visible" extended property is the string
                        // "False", which is what `false.ToString()` yields.
                        if (column.ExtendedProperties["Visible"].ToString() == false.ToString())
                        {
                            //非表示カラムの設定を行う。
                            e.Column.Visibility = Visibility.Hidden;
                        }
                    }
                    break;
                }
            }
            e.Column.CanUserSort = false; //ソートできないようにする。（ソートを可能にするなら、列ヘッダーのクリックイベントを処理する必要あり)
        }

        /// <summary>全チェックボタンクリック</summary>
        private void btnAllCheck_Click(object sender, RoutedEventArgs e)
        {
            DataTable checkCourseListDt = (DataTable)dgCourse.DataContext;
            // `ToList` forces the lazy `Select`, so every row's `IsTarget` is actually set.
            checkCourseListDt.AsEnumerable().Select(r => r["IsTarget"] = true).ToList();
        }
        /// <summary>全解除ボタンクリック</summary>
        private void btnAllUnCheck_Click(object sender, RoutedEventArgs e)
        {
            DataTable checkCourseListDt = (DataTable)dgCourse.DataContext;
            checkCourseListDt.AsEnumerable().Select(r => r["IsTarget"] = false).ToList();
        }



        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            if (!IsExistsTargetCourses)
            {
                MessageBox.Show(this, "対象のコースを一つ以上選択してください。", Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Setting `DialogResult` to true tells the caller that at least one course was chosen.
            this.DialogResult = true;
            this.Close();
        }
        /// <summary>
        /// Returns without setting `DialogResult`, but the current checks are still written to
        /// `dataunitOptionValue_couseId`.
        /// </summary>
        private void BtnReturn_Click(object sender, RoutedEventArgs e)
        {
            setDataunitOptionValue_couseId();
            Close();
        }


        /// <summary>
        /// Checked `CourseId` values are joined with '|' in row order. For example, rows A
        /// (checked), B and C (checked) give "A|C". The result is empty when nothing is checked or
        /// `CourseDt` is null. This is the format that `loadedWindow` splits.
        /// </summary>
        private void setDataunitOptionValue_couseId()
        {
            dataunitOptionValue_couseId = "";
            if (CourseDt != null)
            {
                foreach (DataRow row in CourseDt.Rows)
                {
                    if ((bool)row["IsTarget"])
                    {
                        string courseIdStr = row["CourseId"].ToString();
                        if (dataunitOptionValue_couseId.Length > 0) { dataunitOptionValue_couseId += "|"; }
                        dataunitOptionValue_couseId += courseIdStr;
                    }
                }
            }
        }

        private void CbxOutputStudent_Checked(object sender, RoutedEventArgs e)
        {
            // Only a checkbox change made by the user, while grid cells are selected, is copied to
            // all selected rows.
            if (!isSettingCbxCheckByApplication && dgCourse.SelectedCells.Count > 0)
            {
                setCbxCheck(true);
            }
        }

        private void CbxOutputStudent_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!isSettingCbxCheckByApplication && dgCourse.SelectedCells.Count > 0)
            {
                setCbxCheck(false);
            }
        }

        //選択セル(複数可)の行データのisTargetを手動で連動させる
        private void setCbxCheck(bool isChecked)
        {
            //プログラムによる設定だと、処理を複数回通るので、一時的にtrueにしておく
            isSettingCbxCheckByApplication = true;
            List<DataRow> checkedDrList = getSelectedDrList();
            foreach (DataRow dr in checkedDrList)
            {
                // Writing `IsTarget` updates the bound checkboxes, which raise
                // `Checked`/`Unchecked` again. The flag set above makes those nested events do
                // nothing.
                dr["IsTarget"] = isChecked;
            }
            isSettingCbxCheckByApplication = false;
        }
        private List<DataRow> getSelectedDrList()
        {
            List<DataRow> checkDrList = new List<DataRow>();
            foreach (DataGridCellInfo cellInfo in dgCourse.SelectedCells)
            {
                DataRowView dataRowView = (DataRowView)cellInfo.Item;
                // Several selected cells can belong to one row, so rows are deduplicated. For
                // example, three cells spread over two rows yield two rows.
                if (!checkDrList.Contains(dataRowView.Row))
                {
                    checkDrList.Add(dataRowView.Row);
                }
            }
            return checkDrList;
        }

        public void createCourseWork(string TestName)
        {
            dataunitOptionValue_couseId = "";
            dataunitOptionValue_couseWorkId = "";
            foreach (DataRow courseDr in CourseDt.Rows)
            {
                if ((bool)courseDr["IsTarget"])
                {
                    string courseIdStr = courseDr["CourseId"].ToString();
                    // A course work named `TestName` is created in each checked course, and the ID
                    // it returns is recorded.
                    string courseWorkIdStr = markSheetDownloader.createCourseWork(courseIdStr, TestName);

                    if (dataunitOptionValue_couseId.Length > 0) { dataunitOptionValue_couseId += "|"; }
                    dataunitOptionValue_couseId += courseIdStr;

                    // Both strings are appended in the same iteration, so the n-th course-work ID
                    // belongs to the n-th course ID.
                    if (dataunitOptionValue_couseWorkId.Length > 0) { dataunitOptionValue_couseWorkId += "|"; }
                    dataunitOptionValue_couseWorkId += courseWorkIdStr;
                }
            }
        }

        /// <summary>
        /// courseDt名を取得する
        /// </summary>
        /// <returns>対象のコース名を「、」で繋いで返す</returns>
        public string getCourseNameString()
        {
            string retCourseNameStr = "";
            // Returns an empty string when the table is null, empty, or has no checked rows.
            if (CourseDt != null && CourseDt.Rows.Count > 0)
            {
                foreach (DataRow courseDr in CourseDt.Rows)
                {
                    if ((bool)courseDr["IsTarget"])
                    {
                        if (retCourseNameStr.Length > 0) { retCourseNameStr += "、"; }
                        // Names come from the "クラス名" column and are joined with "、", for example
                        // "1組、3組".
                        retCourseNameStr += courseDr["クラス名"].ToString();
                    }
                }
            }
            return retCourseNameStr;
        }
    }
}
