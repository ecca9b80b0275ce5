/*
 * Prepares a report upload to Microsoft Teams through GraphHelper. signInAsync fetches the user
 * and their education classes and builds courseDt itself, using the column names of the Google
 * window so the same hiding logic and UploadReportAssociation.Fill apply. BtnUpload_Click builds
 * StudentDt from the members of each ticked class, adding one column per class to mark membership.
 * It then links roster rows to addresses and closes with true. No cancellation source is kept, so
 * Closing has nothing to stop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Core;
using Definition;
using Definition.QuestionSetting;
using GoogleApiCore;
using GraphAPI;

namespace MarkKun3
{
    /// <summary>
    /// 帳票をMicrosoft Teamsへアップロードする前の設定画面。
    /// Microsoftアカウント（Graph）でサインインし、アップロード先のクラスを選ぶ。
    /// OKで閉じると、uploader_Teams とReportUploadEntity（クラス、生徒、名簿との対応、テスト名）ができる。
    /// Teamsでは毎回新しい課題を作るので isUploadNewCourseWork は true。
    /// このビルドにはMicrosoftのサインイン（トークンの取得）がないため、Graphは要求を受け付けない。
    /// </summary>
    public partial class UploadReportWindow_Teams : Window
    {
        private readonly DateTime testStartDate;
        private readonly string testName;
        private readonly string xmlPass;
        private readonly List<string> namelistKeyList;
        private readonly QuestionSettingEntity questionSettingEntity;
        private readonly MainModel.numberType numberType;
        private DataTable courseDt;

        public ReportUploader uploader_Teams { get; private set; }
        public ReportUploadEntity ReportUploadEntity { get; private set; }
        public DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM { get; private set; }
        public bool isUploadNewCourseWork { get; private set; }

        public UploadReportWindow_Teams(DateTime testStartDate, string testName, string xmlPass, List<string> namelistKeyList, QuestionSettingEntity questionSettingEntity, MainModel.numberType numberType, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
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
            signInAsync();
        }

        private void BtnAccount_Click(object sender, RoutedEventArgs e)
        {
            signInAsync();
        }

        /// <summary>サインインしてクラスを表示する。</summary>
        private async void signInAsync()
        {
            string appName = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
            btnAccount.IsEnabled = false;
            btnUpload.IsEnabled = false;
            // Runs before every sign-in, including repeats from the account button.
            GraphHelper.Initialize(null, string.Empty);
            Microsoft.Graph.User me = await GraphHelper.GetMeAsync();
            btnAccount.IsEnabled = true;
            // With no user, upload stays disabled while the account button is back on for a retry.
            if (me == null)
            {
                MessageBox.Show(this, "Microsoftアカウントにサインインできませんでした。", appName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            tbkAccount.Text = me.DisplayName;
            uploader_Teams = new ReportUploader(null);

            List<Microsoft.Graph.EducationClass> classes = await GraphHelper.GetEducationClassesAsync();
            DataTable dt = new DataTable("Course");
            dt.Columns.Add(ReportUploadDefs.Columnname_course_IsTarget, typeof(bool));
            dt.Columns.Add(ReportUploadDefs.Columnname_course_CourseId, typeof(string));
            dt.Columns.Add(ReportUploadDefs.Columnname_course_CourseName, typeof(string));
            // Both IsTarget and CourseId are marked hidden for DgCourse_AutoGeneratingColumn, so
            // only the class name column is shown.
            dt.Columns[ReportUploadDefs.Columnname_course_IsTarget].ExtendedProperties["Visible"] = false.ToString();
            dt.Columns[ReportUploadDefs.Columnname_course_CourseId].ExtendedProperties["Visible"] = false.ToString();
            foreach (Microsoft.Graph.EducationClass educationClass in classes)
            {
                // Every class starts unticked, so the user must choose at least one.
                dt.Rows.Add(false, educationClass.Id, educationClass.DisplayName);
            }
            // An account with no classes leaves upload disabled and courseDt unset.
            if (dt.Rows.Count == 0)
            {
                MessageBox.Show(this, "サインインしたアカウントにTeamsのクラスが存在していません。", appName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            courseDt = dt;
            dgCourse.DataContext = courseDt;
            btnUpload.IsEnabled = true;
        }

        private void DgCourse_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            DataColumn column = courseDt == null ? null : courseDt.Columns[e.PropertyName];
            if (column != null && column.ExtendedProperties.ContainsKey("Visible") && column.ExtendedProperties["Visible"].ToString() == false.ToString())
            {
                e.Column.Visibility = Visibility.Collapsed;
            }
            e.Column.IsReadOnly = true;
            e.Column.CanUserSort = false;
        }

        private async void BtnUpload_Click(object sender, RoutedEventArgs e)
        {
            string appName = ConfigControler.GetAppConfigValue("ApplicationDisplayName", "");
            List<DataRow> targets = courseDt.AsEnumerable().Where(r => r.Field<bool>(ReportUploadDefs.Columnname_course_IsTarget)).ToList();
            if (targets.Count == 0)
            {
                MessageBox.Show(this, "アップロード先のクラスを一つ以上選択してください。", appName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Disabled while members are fetched, so a second click cannot build a second entity;
            // it is turned back on only when Fill fails.
            btnUpload.IsEnabled = false;

            // クラスの生徒（クラスごとの在籍の列つき）
            ReportUploadEntity entity = new ReportUploadEntity();
            entity.TestName = testName;
            entity.CourseDt = courseDt;
            foreach (DataRow target in targets)
            {
                string classId = target.Field<string>(ReportUploadDefs.Columnname_course_CourseId);
                // Each ticked class adds a column named by its ID; Columns.Add throws on a
                // repeated name, so class IDs must be unique.
                entity.StudentDt.Columns.Add(classId, typeof(string));
                foreach (Microsoft.Graph.User member in await GraphHelper.GetClassMembersAsync(classId))
                {
                    // A student found in an earlier class reuses that row. For example, a member
                    // of classes A and B gets one row with "True" in both columns, while a member
                    // of only A has DBNull in B.
                    DataRow row = entity.StudentDt.AsEnumerable().FirstOrDefault(r => r.Field<string>(ReportUploadDefs.Columnname_student_UserId) == member.Id);
                    if (row == null)
                    {
                        row = entity.StudentDt.NewRow();
                        row[ReportUploadDefs.Columnname_student_UserId] = member.Id;
                        row[ReportUploadDefs.Columnname_student_ProfileName] = member.DisplayName;
                        // When no mail is set, the user principal name is used instead; Fill
                        // matches this value against the roster.
                        row[ReportUploadDefs.Columnname_student_ProfileMailAddress] = member.Mail ?? member.UserPrincipalName;
                        entity.StudentDt.Rows.Add(row);
                    }
                    row[classId] = true.ToString();
                }
            }
            try
            {
                UploadReportAssociation.Fill(entity, downloadDataEntity_GGLCLSRM, questionSettingEntity);
            }
            catch (Exception ex)
            {
                App.writeExceptionLog(ex);
                Core.Forms.ErrorMessageWindow.Show(this, appName, "名簿の情報を取得できませんでした。", ex.ToString());
                btnUpload.IsEnabled = true;
                return;
            }
            ReportUploadEntity = entity;
            // Set only on success, just before the window closes.
            isUploadNewCourseWork = true;
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Nothing is cancelled here, because this window holds no token source.
        /// </summary>
        private void UploadReportWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
