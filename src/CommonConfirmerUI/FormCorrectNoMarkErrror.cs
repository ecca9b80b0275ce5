/*
 * Pages through picture panels a page of dispCount at a time in one image panel, so the user can
 * review blank-mark errors together and mark the cells they show as confirmed. The constructor
 * fills the first page. Load lays out the panel and starts loading images for the first two pages.
 * Next and Prev rebuild the panel from startIndex, update the remaining count and button
 * visibility, then ask the loading manager to preload or release images around the new page.
 * Confirming walks every panel shown during the session and marks its cells confirmed in the
 * grid's DataTable, and any close clears the user-checked blank areas.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace CommonConfirmerUI {
    public partial class FormCorrectNoMarkErrror: Form {
        string hiddenExamineeDataStr = "";
        private bool isLoaded;
        private CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF;

        private DataTable dgvSourceTable;

        private string currentSaveDataDirectory;

        private IEnumerable<Definition.PicturePanelItemBase> pixBoxPanels;

        /// <summary>
        /// Number of panels per page, and the step by which Next and Prev move startIndex.
        /// </summary>
        private int dispCount;

        /// <summary>
        /// Index in pixBoxPanels of the first panel on the current page; it starts at 0 by default.
        /// </summary>
        private int startIndex;

        /// <summary>
        /// Smallest count of panels after the current page seen so far; it only ever decreases, see
        /// UpdateRemainderCount.
        /// </summary>
        private int remainderCount;

        private DataGridView sourceDataView;

        /// <summary>
        /// Every panel added to the image panel in this session, across all pages; it is never
        /// cleared, so confirming also covers pages already left.
        /// </summary>
        private List<Definition.PicturePanelItemBase> displayedPanels;

        private ShowFormCorrectCellValue delegateShowFormCorrectCellValue;

        private CommonConfirmerIF.PicturePanelImageLoadingManagerIF PicturePanelImageLoadingManagerIF;

        private Definition.License.License adminLicense;

        public delegate DialogResult ShowFormCorrectCellValue(
            Form parentForm, DataGridView sourceGridView,
            int sheetOrderNumber, string columnName, string currentSaveDirectoryPath,
            CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF);

        public FormCorrectNoMarkErrror(string currentSaveDataDirectory, CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF, DataGridView dgvSource,
            int dispCount, IEnumerable<Definition.PicturePanelItemBase> pixBoxPanels, Definition.SheetInfoEntity sheetInfoEntity, ShowFormCorrectCellValue delegateShowFormCorrectCellValue, string hiddenExamineeDataStr = "", Definition.License.License adminLicense = null) {
            InitializeComponent();

            ucImagePanel1.SetMargin(15, 5);

            this.commonConfirmerIF = commonConfirmerIF;
            this.pixBoxPanels = pixBoxPanels;
            this.delegateShowFormCorrectCellValue = delegateShowFormCorrectCellValue;
            this.sourceDataView = dgvSource;

            var dt = (DataTable)dgvSource.DataSource;
            this.dgvSourceTable = dt;
            this.dispCount = dispCount;
            isLoaded = false;
            displayedPanels = new List<Definition.PicturePanelItemBase>();
            this.currentSaveDataDirectory = currentSaveDataDirectory;

            PicturePanelImageLoadingManagerIF = new CommonConfirmerIF.PicturePanelImageLoadingManagerIF(this);

            // Starting at int.MaxValue lets the first UpdateRemainderCount call take the computed
            // value, since that method only lowers it.
            remainderCount = int.MaxValue;
            UpdateRemainderCount();
            tbxRemainderCount.Text = remainderCount.ToString();
            SetButtonVisible();

            SetImageToPanel(0, dispCount);

            this.hiddenExamineeDataStr = hiddenExamineeDataStr;
            this.adminLicense = adminLicense;
        }

        private void FormCorrectNoMarkErrror_Load(object sender, EventArgs e) {
            isLoaded = true;
            ucImagePanel1.ReSetControl();
            // Starts loading images for two pages, so the page that Next moves to is already being
            // loaded.
            PicturePanelImageLoadingManagerIF.StartLoadImage(pixBoxPanels, 0, dispCount * 2);
        }

        private void FormCorrectNoMarkErrror_SizeChanged(object sender, EventArgs e) {
            // Layout is redone only after Load, once ReSetControl has first run there.
            if (isLoaded) {
                ucImagePanel1.ReSetControl();
            }
        }

        private void btnExit_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void SetImageToPanel(int startIndex, int count) {
            // Clamps the count on the last page: with 25 panels, startIndex 20 and count 10, it
            // becomes 5.
            if (pixBoxPanels.Count() < startIndex + count) {
                count = pixBoxPanels.Count() - startIndex;
            }
            for (int i = startIndex; i < startIndex + count; i++) {
                var targetP = pixBoxPanels.ElementAt(i);
                var picControl = targetP.GetPictureControl();
                ucImagePanel1.AddControl(picControl);
                displayedPanels.Add(targetP);

                // A panel whose first target cell the user already checked is still added to
                // displayedPanels, but its picture is hidden.
                var firstTargetCell = targetP.GetTargetCells().FirstOrDefault();
                if (commonConfirmerIF.CheckContains_UserCheckedNomarkAreas(firstTargetCell.Item1, firstTargetCell.Item2)) {
                    picControl.Visible = false;
                }
            }
        }

        private void btnNext_Click(object sender, EventArgs e) {
            startIndex += dispCount;
            ucImagePanel1.ClearControls();
            SetImageToPanel(startIndex, dispCount);

            UpdateRemainderCount();
            tbxRemainderCount.Text = remainderCount.ToString();
            SetButtonVisible();

            // Preloads the page after this one and releases the images of every page before it.
            PicturePanelImageLoadingManagerIF.StartLoadImage(pixBoxPanels, startIndex + dispCount, dispCount);
            PicturePanelImageLoadingManagerIF.StartDisposeImage(pixBoxPanels, 0, startIndex);
        }

        private void btnPrev_Click(object sender, EventArgs e) {
            // Waits on the loading manager before going back, because btnNext_Click released the
            // earlier pages' images; they are loaded again below.
            PicturePanelImageLoadingManagerIF.WaitAll();

            startIndex -= dispCount;
            ucImagePanel1.ClearControls();
            SetImageToPanel(startIndex, dispCount);

            UpdateRemainderCount();
            tbxRemainderCount.Text = remainderCount.ToString();
            SetButtonVisible();

            PicturePanelImageLoadingManagerIF.StartLoadImage(pixBoxPanels, startIndex, dispCount);
        }

        private void UpdateRemainderCount() {
            // Counts the panels after the current page, floored at 0: with 25 panels and dispCount
            // 10 this gives 15, then 5, then 0 on the last page; going back to startIndex 10 gives
            // 5, but the stored value stays 0.
            var val = pixBoxPanels.Count() - (startIndex + dispCount);
            if (val < 0) val = 0;

            if (val < remainderCount) {
                remainderCount = val;
            }
        }

        private void SetButtonVisible() {
            // Prev shows only when a full page fits before startIndex, and Next only while panels
            // remain after the current page.
            btnPrev.Visible = 0 <= startIndex - dispCount;
            btnNext.Visible = startIndex + dispCount < pixBoxPanels.Count();
        }

        private void btnCheckedAndClose_Click(object sender, EventArgs e) {
            // Marks each target cell of every panel shown in this session as confirmed, including
            // panels whose pictures were hidden, then returns OK.
            foreach (var panel in displayedPanels) {
                var targetCells = panel.GetTargetCells();

                foreach (var targetCell in targetCells) {
                    int sheetOrderNumber = targetCell.Item1;
                    string columnName = targetCell.Item2;
                    commonConfirmerIF.ChangeToConfirmed((DataTable)sourceDataView.DataSource, sheetOrderNumber, columnName);
                }
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void FormCorrectNoMarkErrror_FormClosed(object sender, FormClosedEventArgs e) {
            // Runs on every close, whichever button or window control closed the form.
            commonConfirmerIF.Clear_UserCheckedNomarkAreas();
        }
    }
}
