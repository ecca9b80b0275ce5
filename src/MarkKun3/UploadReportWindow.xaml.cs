/*
 * Prepares a report upload to Google Classroom: on load it signs in, lists the account's courses
 * and lets the user tick targets. signInAsync keeps the signed-in client in signIn and fills
 * courseDt, which BtnUpload_Click reads later, so upload stays disabled until a course list has
 * loaded. BtnUpload_Click decides between new and existing coursework, fetches the students of the
 * ticked courses and has UploadReportAssociation.Fill link roster rows to addresses before
 * returning true. Closing cancels a sign-in still in progress. UploadReportAssociation is also
 * used by the Teams window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Core;
using Definition;
using Definition.QuestionSetting;
using GoogleApiCore;

namespace MarkKun3
{
    /// <summary>
    /// 帳票をGoogle Classroomへアップロードする前の設定画面。
    /// Googleアカウントでサインインし、アップロード先のクラス（コース）を選ぶ。
    /// OKで閉じると、uploader（そのアカウントのDrive・Classroom）とReportUploadEntity（クラス、
    /// 生徒、名簿との対応、テスト名）ができ、isUploadNewCourseWork に新しい課題を作るかどうかが入る。
    /// </summary>
    public partial class UploadReportWindow : Window
    {
        private readonly DateTime testStartDate;
        private readonly string testName;
        private readonly string xmlPass;
        private readonly List<string> namelistKeyList;
        private readonly QuestionSettingEntity questionSettingEntity;
        private readonly MainModel.numberType numberType;

        /// <summary>
        /// Replaced on each sign-in; BtnUpload_Click uses the latest one to fetch students.
        /// </summary>
        private MarkSheetDownloader_GGLCLSRM signIn;
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// True only while DoAsync is awaited, so Closing cancels only a sign-in in progress.
        /// </summary>
        private bool isSigningIn;
        private DataTable courseDt;

        public ReportUploader uploader { get; private set; }
        public ReportUploadEntity ReportUploadEntity { get; private set; }
        public DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM { get; private set; }

        /// <summary>新しい課題（コースワーク）を作ってアップロードするか</summary>
        public bool isUploadNewCourseWork { get; private set; }

        public UploadReportWindow(DateTime testStartDate, string testName, string xmlPass, List<string> namelistKeyList, QuestionSettingEntity questionSettingEntity, MainModel.numberType numberType, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            InitializeComponent();
            this.testStartDate = testStartDate;
            this.testName = testName;
            this.xmlPass = xmlPass;
            this.namelistKeyList = namelistKeyList;
            this.questionSettingEntity = questionSettingEntity;
            this.numberType = numberType;
            this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;
            this.tbkTestName.Text = testStartDate.ToString("yyyy年M月d日") + " " + testName;
        }

        private void UploadReportWindow_Loaded(object sender, RoutedEventArgs e)
        {
            signInAsync(false);
        }

        private void BtnAccount_Click(object sender, RoutedEventArgs e)
        {
            signInAsync(true);
        }

        /// <summary>サインインしてクラスを表示する。changeAccount なら保存済みのトークンを消して選び直す。</summary>
        private async void signInAsync(bool changeAccount)
        {
            // Both buttons stay off during sign-in, so no second sign-in starts and upload cannot
            // read a half-loaded course list.
            btnAccount.IsEnabled = false;
            btnUpload.IsEnabled = false;
            string appName = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
            // Only the account button passes true; the sign-in on load reuses any saved token.
            if (changeAccount && Directory.Exists(ReportUploadDefs.tokenDirectory()))
            {
                Directory.Delete(ReportUploadDefs.tokenDirectory(), true);
            }
            signIn = new MarkSheetDownloader_GGLCLSRM();
            try
            {
                // The source is disposed once the await ends; Closing still sees the field then,
                // but isSigningIn is false, so Cancel is not called on it.
                using (tokenSource = new CancellationTokenSource())
                {
                    isSigningIn = true;
                    await signIn.DoAsync("Digiraku2", signIn, tokenSource.Token);
                    isSigningIn = false;
                }
            }
            catch (OperationCanceledException)
            {
                // A cancel from Closing ends here without re-enabling the buttons.
                isSigningIn = false;
                return;
            }
            btnAccount.IsEnabled = true;
            // A sign-in that did not complete leaves upload disabled, while the account button
            // stays on for a retry.
            if (!signIn.IsCompleted)
            {
                MessageBox.Show(this, "Googleアカウントにサインインできませんでした。" + Environment.NewLine + "アカウントを選び直してください。", appName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            try
            {
                uploader = new ReportUploader(signIn.DriveService, signIn.ClassroomService);
                string photoUrl = signIn.GetTeacherPhotoUrl();
                if (photoUrl.Length > 0)
                {
                    imgTeacherPhoto.Source = new BitmapImage(new Uri(Regex.IsMatch(photoUrl, "^https?:") ? photoUrl : "https:" + photoUrl));
                }
                Task courseTask = signIn.GetCourseListTaskAll();
                // The test's stored course IDs are joined with "|", so ["a","b"] gives "a|b", and
                // no IDs give an empty string.
                string courseIds = string.Join("|", downloadDataEntity_GGLCLSRM.dataunitOptionValue_CouseIdArray ?? new string[0]);
                DataTable dt;
                signIn.GetCourseDt(courseTask, out dt, courseIds);
                // An empty list shows an error when the student task failed and a plain notice
                // otherwise; either way upload stays disabled.
                if (dt.Rows.Count == 0)
                {
                    if (signIn.Exception_StudentTask != null)
                    {
                        Core.Forms.ErrorMessageWindow.Show(this, appName, "コース情報の取得に失敗しました。", signIn.Exception_StudentTask.ToString());
                    }
                    else
                    {
                        MessageBox.Show(this, "選択されているアカウントにGoogleClassRoomのコースが存在していません。", appName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    return;
                }
                courseDt = dt;
                dgCourse.DataContext = courseDt;
                // Upload is enabled only after courseDt is set, so BtnUpload_Click can rely on it.
                btnUpload.IsEnabled = true;
            }
            catch (Exception ex)
            {
                App.writeExceptionLog(ex);
                Core.Forms.ErrorMessageWindow.Show(this, appName, "エラーが発生しました。" + Environment.NewLine + "Googleアカウントの権限を確認してください。", ex.ToString());
            }
        }

        private void DgCourse_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // A column is hidden when its "Visible" extended property holds the text of false,
            // that is "False".
            DataColumn column = courseDt == null ? null : courseDt.Columns[e.PropertyName];
            if (column != null && column.ExtendedProperties.ContainsKey("Visible") && column.ExtendedProperties["Visible"].ToString() == false.ToString())
            {
                e.Column.Visibility = Visibility.Collapsed;
            }
            e.Column.IsReadOnly = true;
            e.Column.CanUserSort = false;
        }

        private void BtnUpload_Click(object sender, RoutedEventArgs e)
        {
            string appName = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
            // Field<bool> throws on DBNull, so every row needs a true or false IsTarget value.
            List<DataRow> targets = courseDt.AsEnumerable().Where(r => r.Field<bool>(ReportUploadDefs.Columnname_course_IsTarget)).ToList();
            if (targets.Count == 0)
            {
                MessageBox.Show(this, "アップロード先のクラスを一つ以上選択してください。", appName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // テストに課題が設定されていれば、その課題に付けるか新しく作るかを選ぶ
            string[] courseWorkIds = downloadDataEntity_GGLCLSRM.dataunitOptionValue_CouseWorkIdArray;
            // When the test already has coursework, the explanation window decides: choice 1 means
            // new coursework. Closing that window without OK cancels and leaves this dialog open.
            if (courseWorkIds != null && courseWorkIds.Length > 0)
            {
                GCR_UploadExplanationWindow explanation = new GCR_UploadExplanationWindow();
                explanation.Owner = this;
                explanation.Title = appName;
                if (explanation.ShowDialog() != true)
                {
                    return;
                }
                isUploadNewCourseWork = explanation.selectedCourceType == 1;
            }
            else
            {
                isUploadNewCourseWork = true;
            }

            try
            {
                ReportUploadEntity entity = new ReportUploadEntity();
                entity.TestName = testName;
                entity.CourseDt = courseDt;
                // Students come only from the ticked courses, looked up by course ID.
                entity.StudentDt = signIn.GetStudentDt(targets.Select(r => r.Field<string>(ReportUploadDefs.Columnname_course_CourseId)));
                UploadReportAssociation.Fill(entity, downloadDataEntity_GGLCLSRM, questionSettingEntity);
                // Assigned only after Fill succeeds, so callers never see a half-filled entity.
                ReportUploadEntity = entity;
            }
            catch (Exception ex)
            {
                App.writeExceptionLog(ex);
                Core.Forms.ErrorMessageWindow.Show(this, appName, "生徒の情報を取得できませんでした。", ex.ToString());
                return;
            }
            // Setting DialogResult closes the window; every earlier return leaves the dialog open
            // for another try.
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void UploadReportWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (tokenSource != null && isSigningIn)
            {
                tokenSource.Cancel();
            }
        }
    }

    /// <summary>
    /// 名簿（NAMELISTID）とクラスの生徒のメールアドレスを対応させる（ReportUploadEntity.AssociateDt）。
    /// Classroomの名簿を使うテストはその名簿、それ以外はテストの名簿の、名前に「メールアドレス」を含む列を使う。
    /// </summary>
    internal static class UploadReportAssociation
    {
        /// <summary>
        /// Uses the Classroom roster when the test uses it and it is loaded, otherwise the test's
        /// own roster. Takes the first column whose name contains "メールアドレス", and returns with
        /// AssociateDt unchanged if there is none. Otherwise it adds one association row per roster
        /// row, holding its NAMELISTID and the matched student address or "".
        /// </summary>
        public static void Fill(ReportUploadEntity entity, DownloadDataEntity_GGLCLSRM downloadDataEntity, QuestionSettingEntity questionSettingEntity)
        {
            DataTable namelistDt = null;
            if (downloadDataEntity.dataunitOptionValue_isUsedNamelist_GoogleClassroom && downloadDataEntity.NamelistEntity_GoogleClassroom != null)
            {
                namelistDt = downloadDataEntity.NamelistEntity_GoogleClassroom.DisplayNamelistDt;
            }
            else
            {
                namelistDt = new NamelistEntity(questionSettingEntity.ConnectionString, questionSettingEntity.ParentID, (DataTable)null, BaseDAO.DBType.SQLite).DisplayNamelistDt;
            }
            DataColumn mailColumn = namelistDt.Columns.Cast<DataColumn>().FirstOrDefault(c => c.ColumnName.Contains("メールアドレス"));
            if (mailColumn == null)
            {
                return;
            }
            // 生徒のアドレスは大文字小文字を区別せずに探し、見つかればクラス側の表記で記録する
            Dictionary<string, string> studentMails = entity.StudentDt.AsEnumerable()
                .Select(r => r.Field<string>(ReportUploadDefs.Columnname_student_ProfileMailAddress) ?? "")
                .Where(m => m.Length > 0)
                .GroupBy(m => m, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in namelistDt.Rows)
            {
                string mail;
                studentMails.TryGetValue(row[mailColumn].ToString().Trim(), out mail);
                DataRow associate = entity.AssociateDt.NewRow();
                // NAMELISTID must hold a number, since Convert.ToInt64 throws on DBNull.
                associate[ReportUploadDefs.Columnname_namelist_NamelistID] = Convert.ToInt64(row["NAMELISTID"]);
                // Unmatched rows are still added with an empty address, so AssociateDt has exactly
                // one row per roster row.
                associate[ReportUploadDefs.Columnname_associated_MailAddress_google] = mail ?? "";
                entity.AssociateDt.Rows.Add(associate);
            }
        }
    }
}
