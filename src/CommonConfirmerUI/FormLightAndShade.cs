/*
 * Shows a scanned sheet's images beside two one-row grids, the original read values and a working
 * copy, so the user can move a slider per mark type and watch how a shifted threshold changes what
 * is read. The slider's position times a per-type step is added to a base threshold; the resulting
 * table is passed to the cell value creator, and the regenerated row is converted, encoded and
 * colour-compared with the original. A combo box picks the mark type, and per-type slider
 * positions are kept so switching types restores each slider. After an OK close, the caller reads
 * the adjusted row and the thresholds through the two getters.
 */
using CommonConfirmerIF;
using CommonReaderIF;
using Core;
using Definition;
using static Definition.Enums;
using Definition.License;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CommonConfirmerUI
{
	public partial class FormLightAndShade : Form
	{
		/// <summary>
		/// Threshold units per slider step for each mark type; digital is negative, so moving the
		/// slider right lowers its threshold.
		/// </summary>
		private const double TICKVALUE_OVAL = 30;
		private const double TICKVALUE_CHECK = 60;
		private const double TICKVALUE_DIGITAL = -5;

		/// <summary>
		/// Confirmation text shown on OK when the apply-to-other-sheets box is unchecked; null or
		/// empty skips the confirmation.
		/// </summary>
		public string AlertMessage_OnlySelectRow { get; set; }

		/// <summary>
		/// Confirmation text shown on OK when the apply-to-other-sheets box is checked.
		/// </summary>
		public string AlertMessage_ChangeOther { get; set; }

		/// <summary>
		/// Copy of the original table bound to the lower grid; only its first row is rewritten as
		/// the slider moves.
		/// </summary>
		private DataTable adjustment;

		private ScannedDataEntity scannedDataEntity;

		private ReadSettingEntity readSettingEntity;

		private DataRow[] imageFiles;

		/// <summary>
		/// Threshold each slider offset is measured from; reset replaces one type's entry with the
		/// configured default.
		/// </summary>
		private Dictionary<MarkUnitType, double> baseThreshold;

		/// <summary>
		/// Working thresholds rebuilt on every slider change and handed back by GetThreshold.
		/// </summary>
		private Dictionary<MarkUnitType, double> Threshold;

		/// <summary>
		/// Configured defaults used as the zero point of the displayed value and as the reset
		/// target.
		/// </summary>
		private Dictionary<MarkUnitType, double> defaultThreshold;

		private Dictionary<MarkUnitType, double> tickValue;

		/// <summary>
		/// Last slider position per mark type, so switching the combo box restores that type's
		/// setting.
		/// </summary>
		private Dictionary<MarkUnitType, int> trackBarPosition;

		private CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF;

		public FormLightAndShade(DataRow[] imageFiles, string currentSaveDirectoryPath, DataTable decision, ScannedDataEntity scannedDataEntity
			, ReadSettingEntity readSettingEntity, SheetSaveDirectoryPathCreator sheetSaveDirectoryPathCreator, CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF
			, SheetInfoEntity sheetInfoEntity, bool? useDistributedScoring = null)
		{
			InitializeComponent();
			AlertMessage_OnlySelectRow = null;
			AlertMessage_ChangeOther = null;
			this.commonConfirmerIF = commonConfirmerIF;
			this.readSettingEntity = readSettingEntity;
			this.scannedDataEntity = scannedDataEntity;
			// Order numbers of all shown images, used to load the thresholds stored for these
			// sheets.
			int[] sheetOrders = (from r in imageFiles.AsEnumerable()
				select (int)r.Field<long>("imageFileOrderNumber")).ToArray();
			bool noNeedToDisplayHiddenInfo = false;
			// Only data-unit based entities carry the hidden examinee option; images are masked
			// when it parses as true and the current license is not the administrator's.
			if (scannedDataEntity.GetType() == typeof(ScannedDataEntityUseDataUnit) || scannedDataEntity.GetType() == typeof(ScannedDataEntityIndividualCellValue))
			{
				string optionValue = scannedDataEntity.GetDataUnitOptionValue(((ScannedDataEntityUseDataUnit)(object)scannedDataEntity).parentDataUnitID, "HiddenExamineeData");
				if (bool.TryParse(optionValue, out var hiddenExamineeData) && hiddenExamineeData)
				{
					License license = DataFolderUserEntity.GetAdministratorLicense(scannedDataEntity.GetConnectionString(), Core.BaseDAO.DBType.SQLite);
					if (!License.GetLicense().IsAdministrator(license))
					{
						noNeedToDisplayHiddenInfo = true;
					}
				}
			}
			this.imageFiles = imageFiles;
			for (int i = 0; i < imageFiles.Length; i++)
			{
				DataRow row = imageFiles[i];
				string imageFileFullPath = CommonConfirmerMethodsIF.GetSheetImageFilePath(row, currentSaveDirectoryPath, scannedDataEntity, sheetSaveDirectoryPathCreator);
				int imageAngle = CommonConfirmerMethodsIF.GetSheetImageAngle(row, scannedDataEntity);
				PictureBox sheetImagePictureBox = null;
				if (noNeedToDisplayHiddenInfo)
				{
					int sheetOrderNumber = (int)row.Field<long>("imageFileOrderNumber");
					DataRow[] imageAdjustPointData = scannedDataEntity.GetImageAdjustPoint(sheetOrderNumber);
					int scannedDataPageID = (int)row.Field<long>("scannedDataPageID");
					DataRow scannedDataPageRow = scannedDataEntity.GetScannedDataPage(scannedDataPageID);
					DataRow sheetRow = sheetInfoEntity.GetSheet(scannedDataPageRow.Field<string>("sheetType"));
					IEnumerable<DataRow> partsIsKeyRows = sheetInfoEntity.GetPartsIsKey((int)sheetInfoEntity.GetSheetPage(row.Field<string>("identifierValue")).Field<long>("ID"));
					// Masking needs the sheet page's key parts; without any, the plain image is
					// shown even when hiding is requested.
					if (partsIsKeyRows != null && partsIsKeyRows.Any())
					{
						DataRow[] array = sheetInfoEntity.GetAdjustPoint(row.Field<string>("identifierValue"), sheetRow.Field<long>("ID"));
						DataRow sheetPage = sheetInfoEntity.GetSheetPage(scannedDataPageRow.Field<string>("identifierValue"));
						float width = Convert.ToSingle(sheetPage.Field<object>("width"));
						float height = Convert.ToSingle(sheetPage.Field<object>("height"));
						// Maps the sheet definition's adjust points onto the points found in this
						// scan, scaled by the page width and height, so masked areas line up with
						// the scanned image.
						LocationAdjuster locationAdjuster = LocationAdjuster.NewLocationAdjuster(array, imageAdjustPointData, width, height, scannedDataEntity.isFrameLess);
						sheetImagePictureBox = ImageControler.GetSheetImagePictureBox_HiddenExamineeData(imageFileFullPath, imageAngle, partsIsKeyRows, locationAdjuster);
					}
					else
					{
						sheetImagePictureBox = ImageControler.GetSheetImagePictureBox(imageFileFullPath, imageAngle);
					}
				}
				else
				{
					sheetImagePictureBox = ImageControler.GetSheetImagePictureBox(imageFileFullPath, imageAngle);
				}
				sheetImagePictureBox.SizeMode = PictureBoxSizeMode.Zoom;
				sheetImagePictureBox.Dock = DockStyle.Fill;
				string tabString = "表面";
				// The first two images get front and back labels; any later image keeps the
				// default label set above.
				switch (i)
				{
					case 0:
						tabString = "表面";
						break;
					case 1:
						tabString = "裏面";
						break;
				}
				TabPage tabPage = new TabPage(tabString);
				tabPage.AutoScroll = true;
				tabPage.Controls.Add(sheetImagePictureBox);
				tbcSheet.Controls.Add(tabPage);
			}
			dataGridViewBefore.DataSource = decision;
			adjustment = decision.Copy();
			dataGridViewAfter.DataSource = adjustment;
			this.scannedDataEntity = scannedDataEntity;
			this.readSettingEntity = readSettingEntity;
			// Two separate calls build the base and the working table from the same sheets.
			baseThreshold = CellValueCreatorIF.GetThreshold(sheetOrders, this.scannedDataEntity);
			Threshold = CellValueCreatorIF.GetThreshold(sheetOrders, this.scannedDataEntity);
			defaultThreshold = GetDefaultThreshold(baseThreshold.Keys);
			// These must run before the combo box is filled: setting its index fires
			// SelectedIndexChanged, which reads tickValue, trackBarPosition and defaultThreshold.
			setTickValue();
			setTickPosition();
			setDropDownListStr();
			SetThresholdValue();
			// In distributed scoring, only the administrator license may carry the change over to
			// later sheet reading.
			if (useDistributedScoring == true)
			{
				DataFolderUserEntity dataFolderUserEntity = DataFolderUserEntity.GetDataFolderUserEntity(this.scannedDataEntity.GetConnectionString(), Core.BaseDAO.DBType.SQLite, false);
				License administratorLicense = dataFolderUserEntity.GetAdministratorLicense();
				if (!License.GetLicense().IsAdministrator(administratorLicense))
				{
					cbxReadSheet.Enabled = false;
				}
			}
		}

		private void FormLightAndShade_Load(object sender, EventArgs e)
		{
			// Runs the slider handler once at load so the lower grid and its highlighting reflect
			// the current slider value before any user input.
			btnFillImage_Click(btnFillImage, null);
			trackBarLightAndShade_ValueChanged(sender, e);
		}

		private void setDataGridView()
		{
		}

		private void setTickValue()
		{
			tickValue = new Dictionary<MarkUnitType, double>();
			// A mark type outside the three known ones gets a step of 0.
			foreach (MarkUnitType key in baseThreshold.Keys)
			{
				double tickValue = 0.0;
				switch (key)
				{
					case MarkUnitType.oval:
						tickValue = TICKVALUE_OVAL;
						break;
					case MarkUnitType.check:
						tickValue = TICKVALUE_CHECK;
						break;
					case MarkUnitType.digital:
						tickValue = TICKVALUE_DIGITAL;
						break;
				}
				this.tickValue.Add(key, tickValue);
			}
		}

		private void setTickPosition()
		{
			trackBarPosition = new Dictionary<MarkUnitType, int>();
			foreach (MarkUnitType key in baseThreshold.Keys)
			{
				int position = 0;
				trackBarPosition.Add(key, position);
			}
		}

		/// <summary>
		/// Items are added in the key order of baseThreshold; an empty table leaves no items and
		/// setting index 0 then throws.
		/// </summary>
		private void setDropDownListStr()
		{
			foreach (MarkUnitType markUnitType in baseThreshold.Keys)
			{
				string item = "";
				switch (markUnitType)
				{
					case MarkUnitType.oval:
						item = "楕円マーク";
						break;
					case MarkUnitType.check:
						item = "チェックマーク";
						break;
					case MarkUnitType.digital:
						item = "デジタルマーク";
						break;
				}
				cmbMarkUnitType.Items.Add(item);
			}
			cmbMarkUnitType.SelectedIndex = 0;
		}

		/// <summary>
		/// Reads each type's default from app config with 0.0 as the fallback; any other mark type
		/// throws ArgumentException.
		/// </summary>
		private Dictionary<MarkUnitType, double> GetDefaultThreshold(IEnumerable<MarkUnitType> markUnitTypes)
		{
			Dictionary<MarkUnitType, double> dictionary = new Dictionary<MarkUnitType, double>();
			foreach (MarkUnitType markUnitType in markUnitTypes)
			{
				switch (markUnitType)
				{
					case MarkUnitType.oval:
						dictionary.Add(markUnitType, ConfigControler.GetAppConfigValue("ThresholdOval", 0.0));
						break;
					case MarkUnitType.check:
						dictionary.Add(markUnitType, ConfigControler.GetAppConfigValue("ThresholdCheck", 0.0));
						break;
					case MarkUnitType.digital:
						dictionary.Add(markUnitType, ConfigControler.GetAppConfigValue("ThresholdDigital", 0.0));
						break;
					default:
						throw new ArgumentException();
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Maps the combo text back to a mark type, so these strings must match those in
		/// setDropDownListStr; unmatched text falls back to oval.
		/// </summary>
		private MarkUnitType getDropDownListStr()
		{
			string text = cmbMarkUnitType.Text;
			MarkUnitType result = MarkUnitType.oval;
			switch (text)
			{
				case "楕円マーク":
					result = MarkUnitType.oval;
					break;
				case "チェックマーク":
					result = MarkUnitType.check;
					break;
				case "デジタルマーク":
					result = MarkUnitType.digital;
					break;
			}
			return result;
		}

		/// <summary>
		/// Combines the calibration with the target threshold through the cell value creator and
		/// stores the result for the given type in the passed table.
		/// </summary>
		private Dictionary<MarkUnitType, double> getChangeThresholdTable(Dictionary<MarkUnitType, double> tmpThresholdDic, double tickValue, MarkUnitType mUnitType, double targetThresholdValue)
		{
			double num = CellValueCreatorIF.getThresholdValue(tickValue, targetThresholdValue);
			tmpThresholdDic = CellValueCreatorIF.setNewThreshold(num, mUnitType, tmpThresholdDic);
			return tmpThresholdDic;
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string message;
			if (cbxOther.Checked)
			{
				message = AlertMessage_ChangeOther;
			}
			else
			{
				message = AlertMessage_OnlySelectRow;
			}
			// With no confirmation text the dialog closes as OK immediately; otherwise only a Yes
			// answer closes it, and No is the default button.
			if (string.IsNullOrEmpty(message))
			{
				base.DialogResult = DialogResult.OK;
				Close();
				return;
			}
			DialogResult dialogResult = MessageBox.Show(message, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
			if (dialogResult == DialogResult.Yes)
			{
				base.DialogResult = DialogResult.OK;
				Close();
			}
		}

		public DataTable GetResult()
		{
			return adjustment;
		}

		public Dictionary<MarkUnitType, double> GetThreshold()
		{
			return Threshold;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			base.DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// Rebuilds the first row of the adjustment table: reads cell values with the given
		/// thresholds, applies the confirmer's conversion, encodes every column with the string
		/// conversion settings, then strips question marks from numbers; this order is kept on each
		/// slider change.
		/// </summary>
		private void ChangeDataTableValue(Dictionary<MarkUnitType, double> tmpThreshold)
		{
			Dictionary<string, string> dictionary = CellValueCreatorIF.CreateCellValue(imageFiles, tmpThreshold, scannedDataEntity, readSettingEntity, true);
			foreach (DataColumn column in adjustment.Columns)
			{
				// Only columns returned by the cell value creator are overwritten; other columns
				// keep their copied values.
				if (dictionary.Keys.Contains(column.ColumnName))
				{
					adjustment.Rows[0][column] = dictionary[column.ColumnName];
				}
			}
			int orderNumber = Convert.ToInt32(imageFiles.First().Field<object>("sheetOrderNumber"));
			DataRow tmpRow = adjustment.Rows[0];
			// The two scoring confirmer types use the scoring conversion; every other confirmer
			// uses the general one.
			if (typeof(ScoringConfirmerIF) == commonConfirmerIF.GetType() || typeof(ScoringConfirmerGCR_IF) == commonConfirmerIF.GetType())
			{
				((object)commonConfirmerIF as ScoringConfirmerIF).CellValueConvert_Scoring(ref tmpRow, orderNumber);
			}
			else
			{
				commonConfirmerIF.CellValueConvert(ref tmpRow, orderNumber);
			}
			string path = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
			StringConvertor stringConvertor = new StringConvertor(path, scannedDataEntity.GetStringConvertSetting());
			foreach (DataColumn column2 in adjustment.Columns)
			{
				adjustment.Rows[0][column2] = stringConvertor.Encode(adjustment.Rows[0][column2].ToString(), column2.ColumnName);
			}
			commonConfirmerIF.RemoveQuestionMarkFromNumber(adjustment.Rows[0], orderNumber);
		}

		/// <summary>
		/// Shows the processing label and forces a repaint first, because the recalculation below
		/// runs on the UI thread and would otherwise keep the label from appearing.
		/// </summary>
		private void trackBarLightAndShade_ValueChanged(object sender, EventArgs e)
		{
			lblProcessing.Visible = true;
			Refresh();
			SetThresholdValue();
			MarkUnitType dropDownListStr = getDropDownListStr();
			setDataTableValue(dropDownListStr);
			// Records the position only after the table is rebuilt, under the type currently
			// selected in the combo box.
			trackBarPosition[dropDownListStr] = trackBarLightAndShade.Value;
			SetDataGridViewCellColour();
			lblProcessing.Visible = false;
		}

		private void trackBarLightAndShade_MouseUp(object sender, MouseEventArgs e)
		{
		}

		private void cmbMarkUnitType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Setting the slider to a different stored position fires ValueChanged and
			// recalculates; an equal position only refreshes the displayed value.
			setTrackBarPosition();
			SetThresholdValue();
		}

		/// <summary>
		/// Example: oval with the slider at 4 gives calibration 30 × 4 = 120, passed with the oval
		/// base threshold to build the new table.
		/// </summary>
		private void setDataTableValue(MarkUnitType mUnitType)
		{
			int value = trackBarLightAndShade.Value;
			double calibrationValue = getCalibrationValue(tickValue[mUnitType], value);
			Threshold = getChangeThresholdTable(Threshold, calibrationValue, mUnitType, baseThreshold[mUnitType]);
			ChangeDataTableValue(Threshold);
		}

		/// <summary>
		/// Linear offset: slider value times step, e.g. check at -3 gives 60 × -3 = -180; the
		/// slider spans -32 to 32.
		/// </summary>
		private double getCalibrationValue(double tickValue, int trackBarValue)
		{
			return tickValue * (double)trackBarValue;
		}

		private double getCalibrationValueToMultiplier(double tickValue, int trackBarValue)
		{
			double num = tickValue * Math.Pow(trackBarValue, 2.0);
			if (trackBarValue < 0)
			{
				num = 0.0 - num;
			}
			return num;
		}

		private void setTrackBarPosition()
		{
			MarkUnitType dropDownListStr = getDropDownListStr();
			trackBarLightAndShade.Value = trackBarPosition[dropDownListStr];
		}

		/// <summary>
		/// Compares row 0 of both grids by column name and marks each visible changed cell in the
		/// lower grid salmon, unchanged ones white; both grids need a first row.
		/// </summary>
		private void SetDataGridViewCellColour()
		{
			foreach (DataGridViewColumn column in dataGridViewAfter.Columns)
			{
				if (column.Visible)
				{
					DataGridViewCell dataGridViewCell = dataGridViewBefore.Rows[0].Cells[column.Name];
					DataGridViewCell dataGridViewCell2 = dataGridViewAfter.Rows[0].Cells[column.Name];
					if (dataGridViewCell.Value.ToString() == dataGridViewCell2.Value.ToString())
					{
						dataGridViewCell2.Style.BackColor = Color.White;
					}
					else
					{
						dataGridViewCell2.Style.BackColor = Color.LightSalmon;
					}
				}
			}
		}

		private void btnFillImage_Click(object sender, EventArgs e)
		{
			// Acts on the image in the selected tab only; each tab holds a single PictureBox as
			// its first control.
			PictureBox selectedImage = GetSelectedImage();
			FillImage(selectedImage);
			nudImageScale.Text = "";
		}

		private void btnRealSize_Click(object sender, EventArgs e)
		{
			PictureBox selectedImage = GetSelectedImage();
			ZoomImage(selectedImage, 100.0);
			nudImageScale.Text = "100";
		}

		private void nudImageScale_ValueChanged(object sender, EventArgs e)
		{
			PictureBox selectedImage = GetSelectedImage();
			ZoomImage(selectedImage, (double)nudImageScale.Value);
		}

		private PictureBox GetSelectedImage()
		{
			TabPage selectedTab = tbcSheet.SelectedTab;
			return selectedTab.Controls[0] as PictureBox;
		}

		private void FillImage(PictureBox targetPictureBox)
		{
			targetPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
			targetPictureBox.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// Undocks the image so an explicit size applies; e.g. 150 on an 800×1000 image gives
		/// 1200×1500, and the tab's auto scroll lets the user pan.
		/// </summary>
		private void ZoomImage(PictureBox targetPictureBox, double scale)
		{
			targetPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
			targetPictureBox.Dock = DockStyle.None;
			scale /= 100.0;
			targetPictureBox.Size = new Size((int)((double)targetPictureBox.Image.Width * scale), (int)((double)targetPictureBox.Image.Height * scale));
		}

		/// <summary>
		/// Mirrors horizontal scrolling so matching columns stay aligned between the two grids.
		/// </summary>
		private void dataGridViewBefore_Scroll(object sender, ScrollEventArgs e)
		{
			if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
			{
				dataGridViewAfter.HorizontalScrollingOffset = dataGridViewBefore.HorizontalScrollingOffset;
			}
		}

		private void dataGridViewAfter_Scroll(object sender, ScrollEventArgs e)
		{
			if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
			{
				dataGridViewBefore.HorizontalScrollingOffset = dataGridViewAfter.HorizontalScrollingOffset;
			}
		}

		private void btnReSet_Click(object sender, EventArgs e)
		{
			ReSetBaseThreshold();
		}

		/// <summary>
		/// Resets only the selected type: its base becomes the configured default and the slider
		/// returns to 0, so the displayed value becomes 0.
		/// </summary>
		private void ReSetBaseThreshold()
		{
			lblProcessing.Visible = true;
			Refresh();
			MarkUnitType key = getDropDownListStr();
			baseThreshold[key] = defaultThreshold[key];
			// If the slider was not already 0, this fires ValueChanged, which recalculates once
			// before the explicit recalculation below.
			trackBarLightAndShade.Value = 0;
			SetThresholdValue();
			setDataTableValue(key);
			trackBarPosition[key] = trackBarLightAndShade.Value;
			SetDataGridViewCellColour();
			lblProcessing.Visible = false;
		}

		/// <summary>
		/// Shows the offset from the default in slider steps: base 100, default 100, oval step 30,
		/// slider 4 gives (100 + 120 − 100) / 30 = 4.
		/// </summary>
		private void SetThresholdValue()
		{
			MarkUnitType dropDownListStr = getDropDownListStr();
			double num = baseThreshold[dropDownListStr] + getCalibrationValue(tickValue[dropDownListStr], trackBarLightAndShade.Value);
			num = (num - defaultThreshold[dropDownListStr]) / tickValue[dropDownListStr];
			tbxThresholdValue.Text = num.ToString("0");
		}

		/// <summary>
		/// Releases each tab image when the form closes and clears the reference so the PictureBox
		/// no longer holds it.
		/// </summary>
		private void FormLightAndShade_FormClosed(object sender, FormClosedEventArgs e)
		{
			foreach (TabPage tabPage in tbcSheet.TabPages)
			{
				if (tabPage.Controls[0] != null && ((PictureBox)tabPage.Controls[0]).Image != null)
				{
					((PictureBox)tabPage.Controls[0]).Image.Dispose();
					((PictureBox)tabPage.Controls[0]).Image = null;
				}
			}
		}
	}
}
