/*
 * Keeps the answer-image grid and the scoring controls in step with what the user picks, and runs
 * per-image scoring in a modal dialog. The flow-order toggle handlers each uncheck the other
 * buttons and then call ToggleButton_Checked. That method sets the container's FlowOrder, the
 * scrollbars and each panel's RightToLeft, redoes the layout and rescales. When the selection
 * changes, the selected panel's score and tag colour are pushed into the side controls with their
 * change handlers detached. GoScoringMode opens the scoring dialog for one panel, writes the
 * result back, attaches ink and stamp images, and may start an auto-save thread. It loops while
 * the dialog asks for the previous or next image. UI handlers that fail log the exception, show an
 * error window and close this window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DigiRakuBL;
using DigiRakuCore;
using CommonReaderUI;
using System.Data;
using Definition;
using QuestionSetting = Definition.QuestionSetting;
using DigiRakuIF;
using Core;
using Core.Forms;
using DigitalScoring;
using System.Windows.Threading;
using Microsoft.VisualBasic;
using System.Windows.Controls.Primitives;
using Microsoft.CSharp.RuntimeBinder;
using Tategaki;
using CommonConfirmerIF;

namespace DigiRakuUI
{
	/// <summary>
	/// FormHandWritingScoring.xaml の相互作用ロジック
	/// </summary>
	public partial class FormHandWritingScoring : Window
	{
		/// <summary>
		/// 全リスト横右->左
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tbtnHorizontalRightToLeft_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				// Input stays disabled while the panels are re-laid out; the finally block turns
				// it back on even when the relayout throws.
				IsEnabled = false;

				// Unchecking the other direction buttons leaves this one as the only checked
				// button, so the if/else chain in ToggleButton_Checked picks this direction. The
				// null checks let this run even if a button field has not been assigned yet.
				if (tbtnHorizontalLeftToRight != null)
				{
					tbtnHorizontalLeftToRight.IsChecked = false;
				}

				if (tbtnVerticalLeftToRight != null)
				{
					tbtnVerticalLeftToRight.IsChecked = false;
				}

				if (tbtnVerticalRightToLeft != null)
				{
					tbtnVerticalRightToLeft.IsChecked = false;
				}

				ToggleButton_Checked();
			}
			catch (Exception exception)
			{
				// 採点処理を終了
				String log_path = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				// The log folder is "Log" under the configured root save directory, for example
				// "D:\Scores\Log". If that setting is null or the folder does not exist, the
				// Desktop is used as the root instead.
				if (log_path == null || !Directory.Exists(log_path))
				{
					log_path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				log_path = Path.Combine(log_path, "Log");
				OutputException.OutputExceptionFile(exception, log_path, true);
				ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "まとめて採点の処理に失敗しました。", exception.ToString());
				// Any failure ends the whole scoring window once the error window has been
				// dismissed.
				Close();
			}
			finally
			{
				IsEnabled = true;
				// After the relayout, the scroll position is reset to keep the selected panel in
				// view. This is skipped when nothing is selected.
				if (ucImagePanelContainer != null && ucImagePanelContainer.SelectedImagePanel != null)
				{
					this.ucImagePanelContainer.SetScrollbarPosition(ucImagePanelContainer.SelectedImagePanel);
				}
			}
		}

		/// <summary>
		/// Same steps as the horizontal right-to-left handler, but it clears the other buttons so
		/// that vertical left-to-right is the one applied.
		/// </summary>
		private void tbtnVerticalLeftToRight_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				IsEnabled = false;

				if (tbtnHorizontalLeftToRight != null)
				{
					tbtnHorizontalLeftToRight.IsChecked = false;
				}

				if (tbtnHorizontalRightToLeft != null)
				{
					tbtnHorizontalRightToLeft.IsChecked = false;
				}

				if (tbtnVerticalRightToLeft != null)
				{
					tbtnVerticalRightToLeft.IsChecked = false;
				}

				ToggleButton_Checked();
			}
			catch (Exception exception)
			{
				// 採点処理を終了
				String log_path = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				if (log_path == null || !Directory.Exists(log_path))
				{
					log_path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				log_path = Path.Combine(log_path, "Log");
				OutputException.OutputExceptionFile(exception, log_path, true);
				ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "まとめて採点の処理に失敗しました。", exception.ToString());
				Close();
			}
			finally
			{
				IsEnabled = true;
				if (ucImagePanelContainer != null && ucImagePanelContainer.SelectedImagePanel != null)
				{
					this.ucImagePanelContainer.SetScrollbarPosition(ucImagePanelContainer.SelectedImagePanel);
				}
			}
		}

		/// <summary>
		/// Same steps again, this time leaving vertical right-to-left as the only checked
		/// direction.
		/// </summary>
		private void tbtnVerticalRightToLeft_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				IsEnabled = false;

				if (tbtnHorizontalLeftToRight != null)
				{
					tbtnHorizontalLeftToRight.IsChecked = false;
				}

				if (tbtnHorizontalRightToLeft != null)
				{
					tbtnHorizontalRightToLeft.IsChecked = false;
				}

				if (tbtnVerticalLeftToRight != null)
				{
					tbtnVerticalLeftToRight.IsChecked = false;
				}

				ToggleButton_Checked();
			}
			catch (Exception exception)
			{
				// 採点処理を終了
				String log_path = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				if (log_path == null || !Directory.Exists(log_path))
				{
					log_path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				log_path = Path.Combine(log_path, "Log");
				OutputException.OutputExceptionFile(exception, log_path, true);
				ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "まとめて採点の処理に失敗しました。", exception.ToString());
				Close();
			}
			finally
			{
				IsEnabled = true;
				if (ucImagePanelContainer != null && ucImagePanelContainer.SelectedImagePanel != null)
				{
					this.ucImagePanelContainer.SetScrollbarPosition(ucImagePanelContainer.SelectedImagePanel);
				}
			}
		}

		private void ToggleButton_Checked()
		{
			// Checked events raised before the window has loaded are ignored, so nothing is laid
			// out twice during startup.
			if (this.IsLoaded == true)
			{
				// This flag is cleared only inside the changeNow branch below, after the panels
				// have been rearranged.
				_imageLayoutChanging = true;
				bool changeNow = false;
				bool rightToLeft = true;
				bool changeTransForm = false;
				// preSort holds the flow order in effect before this call, so the switch below can
				// tell whether the reading direction flipped.
				var preSort = ucImagePanelContainer.ImageFlowOrder;

				if (fristSort)
				{
					preSort = ucImagePanelContainer.ImageFlowOrder;
				}
				if (tbtnHorizontalLeftToRight.IsChecked == true)
				{
					if (this.ucImagePanelContainer.ImageFlowOrder != UcImagePanelContainer.FlowOrder.Horizontal_LeftToRight)
					{
						ucImagePanelContainer.ImageFlowOrder = UcImagePanelContainer.FlowOrder.Horizontal_LeftToRight;
					}

					// Horizontal flows wrap panels into rows, so only vertical scrolling is
					// allowed. The vertical branches below do the reverse.
					scrlImagePanels.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
					scrlImagePanels.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

					rightToLeft = false;
					changeNow = true;
				}
				else if (tbtnHorizontalRightToLeft.IsChecked == true)
				{
					if (this.ucImagePanelContainer.ImageFlowOrder != UcImagePanelContainer.FlowOrder.Horizontal_RightToLeft)
					{
						ucImagePanelContainer.ImageFlowOrder = UcImagePanelContainer.FlowOrder.Horizontal_RightToLeft;
					}

					scrlImagePanels.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
					scrlImagePanels.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

					rightToLeft = true;
					changeNow = true;
				}
				else if (tbtnVerticalLeftToRight.IsChecked == true)
				{
					if (this.ucImagePanelContainer.ImageFlowOrder != UcImagePanelContainer.FlowOrder.Vertical_LeftToRight)
					{
						ucImagePanelContainer.ImageFlowOrder = UcImagePanelContainer.FlowOrder.Vertical_LeftToRight;
					}

					scrlImagePanels.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
					scrlImagePanels.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

					rightToLeft = false;
					changeNow = true;
				}
				else if (tbtnVerticalRightToLeft.IsChecked == true)
				{
					if (this.ucImagePanelContainer.ImageFlowOrder != UcImagePanelContainer.FlowOrder.Vertical_RightToLeft)
					{
						ucImagePanelContainer.ImageFlowOrder = UcImagePanelContainer.FlowOrder.Vertical_RightToLeft;
					}

					scrlImagePanels.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
					scrlImagePanels.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

					rightToLeft = true;
					changeNow = true;
				}

				// On the very first pass, preSort is replaced with the new order, so the switch
				// compares that order with itself. changeTransForm then comes only from the
				// !fristSort term.
				if (!fristSort)
				{
					preSort = ucImagePanelContainer.ImageFlowOrder;	//preSortにnow取得
				}

				// After the first pass, changeTransForm is set only when the direction flips
				// between left-to-right and right-to-left. Example: Horizontal_LeftToRight to
				// Vertical_LeftToRight gives false, while Horizontal_LeftToRight to
				// Horizontal_RightToLeft gives true.
				switch (preSort)
				{
					case UcImagePanelContainer.FlowOrder.Horizontal_LeftToRight:
					case UcImagePanelContainer.FlowOrder.Vertical_LeftToRight:
						if (ucImagePanelContainer.ImageFlowOrder == UcImagePanelContainer.FlowOrder.Horizontal_RightToLeft
					  || ucImagePanelContainer.ImageFlowOrder == UcImagePanelContainer.FlowOrder.Vertical_RightToLeft
					 || !fristSort)
						{
							changeTransForm = true;
						}
						break;
					case UcImagePanelContainer.FlowOrder.Horizontal_RightToLeft:
					case UcImagePanelContainer.FlowOrder.Vertical_RightToLeft:
						//左QSから右QSにトグルボタン変更
						if (ucImagePanelContainer.ImageFlowOrder == UcImagePanelContainer.FlowOrder.Vertical_LeftToRight
						 || ucImagePanelContainer.ImageFlowOrder == UcImagePanelContainer.FlowOrder.Horizontal_LeftToRight
						 || !fristSort)
						{
							//  左へのトグルボタンをクリック
							changeTransForm = true;
							if (!fristSort)
							{
								// On the first pass with a right-to-left order, TransformScale
								// runs here once and again in the changeNow branch below.
								TransformScale(scale, true, changeTransForm);
							}
						}
						break;
				}

				// Once set, later calls keep the previous order in preSort instead of overwriting
				// it.
				if (!fristSort)
				{
					fristSort = true;
				}

				// changeNow is true only when one of the direction buttons is checked. With all of
				// them unchecked, the panels are left as they are.
				if (changeNow)
				{
					foreach (UcImagePanel imagePanel in this.ucImagePanelContainer.ImagePanels)
					{
						imagePanel.RightToLeft = rightToLeft;
					}
					// The layout pass is forced before MoveElementIfOverlap so the overlap check
					// sees the panels' new positions.
					this.ucImagePanelContainer.UpdateLayout();

					this.ucImagePanelContainer.ImagePanels.ToList().ForEach(imagepanel =>
						imagepanel.MoveElementIfOverlap());

					// Marks the panel images for regeneration now that the arrangement has
					// changed.
					_needCreateImage = true;
					_imageLayoutChanging = false;
					// Rescaling is skipped when the container holds no panels.
					if (this.ucImagePanelContainer.ImagePanels.Count > 0)
					{
						TransformScale(scale, true, changeTransForm);
					}
				}


			}
		}

		/// <summary>
		/// Runs when a different answer image becomes selected, and copies that panel's score and
		/// tag colour into the side controls.
		/// </summary>
		private void UcImagePanelContainer_SelectionChanged(object sender, EventArgs e)
		{
			// 別のスコアリング画像を選択したとき
			try
			{
				// スコア文字列を作成
				SetScoreToScoringControl();
				SetScoringTagColorToControl();
			}
			catch (Exception exception)
			{
				// 採点処理を終了
				String log_path = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				if (log_path == null || !Directory.Exists(log_path))
				{
					log_path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				log_path = Path.Combine(log_path, "Log");
				OutputException.OutputExceptionFile(exception, log_path, true);
				ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "まとめて採点の処理に失敗しました。", exception.ToString());
				Close();
			}
		}

		private void SetScoreToScoringControl()
		{
			// The ValueChanged handler is detached while the value is assigned. This keeps the
			// assignment from triggering UcHandWritingScoring_OXTriangle_Changed, and the handler
			// is attached again afterwards.
			UcImagePanel imagePanel = ucImagePanelContainer.SelectedImagePanel;

			if (imagePanel == null)
			{
				// 画像が選択されていないとき

				return;
			}

			// スコア変更イベントを一時的に解除
			ucHandWritingScoring.ValueChanged -= UcHandWritingScoring_OXTriangle_Changed;

			// For group questions, Allotment is set before Score so the control has the allotment
			// before it receives the score. ABC scoring uses the string form, and every other type
			// uses the numeric Score.
			if (IsGroup == true)
			{
				ucHandWritingScoring.Allotment = Allotment;
				ucHandWritingScoring.Score = imagePanel.Score;
			}
			else if (scoringType == QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring)
			{
				ucHandWritingScoring.ScoreStr = imagePanel.ScoreStr;
			}
			else
			{
				ucHandWritingScoring.Score = imagePanel.Score;
			}

			// スコア変更イベントを再度付加
			ucHandWritingScoring.ValueChanged += UcHandWritingScoring_OXTriangle_Changed;
		}

		private void SetScoringTagColorToControl()
		{
			// Does nothing when no panel is selected. Otherwise it mirrors the score method,
			// detaching UcScoringTag_ValueChanged around the colour assignment.
			UcImagePanel imagePanel = ucImagePanelContainer.SelectedImagePanel;

			if (imagePanel == null)
			{
				// 画像が選択されていないとき

				return;
			}

			// スコア変更イベントを一時的に解除
			ucScoringTag.ValueChanged -= UcScoringTag_ValueChanged;

			ucScoringTag.ScoringTagColor = imagePanel.ScoringTagkColor;

			// スコア変更イベントを再度付加
			ucScoringTag.ValueChanged += UcScoringTag_ValueChanged;
		}

		private void GoScoringMode(UcImagePanel targetImagePanel)
		{
			// nextAction starts at none. The loop repeats only while the dialog returns prev or
			// next and the selection actually moves to another panel.
			FormHandWritingScoring_GroupOneAnswer.NextActionEnum nextAction = FormHandWritingScoring_GroupOneAnswer.NextActionEnum.none;
			do
			{
				int sheetOrderNumber = 0;
				// The panel's position in ImageInfoAnswer is the index used for all the parallel
				// lists: partRects, ImageFilePathAnswer, StrokesFilePaths, inkImageList and
				// stampImageList. If the panel is not found, sheetOrderNumber stays 0.
				int index = ImageInfoAnswer.IndexOf(targetImagePanel.ImageInfo);

				if (index >= 0)
				{
					SheetImageInfo panelinfo = ImageInfoAnswer[index];
					sheetOrderNumber = (int)panelinfo.SheetOrderNumber;
				}

				ucImagePanelContainer.ComfirmSelectedPanel();  // 画像が小さい場合とデフォルトで小さく所を指定する	(ScoringStampShapesの初期化)

				// 現在の画像のスコアリング情報を取得
				DataTable _scoringCriteriaTable = scoringCriteriaTable == null ? null : scoringCriteriaTable.Copy();
				// The criteria table is copied so the dialog works on its own instance. The copy
				// is disposed after each pass of the loop.
				int originalImageWidth;
				int originalImageHeight;
				float imageResolutionLandscape;
				float imageResolutionPortrait;

				// For group questions, the size and resolution come from the first entry of the
				// group image path lists at this index.
				if (IsGroup == true)
				{
					// 該当する列の解答中の画像より
					ImageControler.GetImageProperty(GroupImageFilePathAnswer[0][index], out originalImageWidth, out originalImageHeight, out imageResolutionLandscape, out imageResolutionPortrait);
				}
				else
				{
					// 解答中の画像より
					ImageControler.GetImageProperty(ImageFilePathAnswer[index], out originalImageWidth, out originalImageHeight, out imageResolutionLandscape, out imageResolutionPortrait);
				}

				// スコア記号
				string symbolCorrect = this.symbolCorrect;
				string symbolPartial = this.symbolPartial;
				string symbolIncorrect = this.symbolIncorrect;
				// ABC scoring replaces the configured symbols: A for correct, C for partial and B
				// for incorrect. These same symbols are later used to convert the score string.
				if (scoringType == QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring)
				{
					symbolCorrect = "A";
					symbolPartial = "C";
					symbolIncorrect = "B";
				}

				// 採点モードダイアログを作成
				FormHandWritingScoring_GroupOneAnswer dialog = new FormHandWritingScoring_GroupOneAnswer(symbolCorrect, symbolPartial, symbolIncorrect, scoringType, ImageInfoCorrectAnswer, 0, new List<IList<Rect>> { new List<Rect> { this.partRects[index] } }, isVerticallyLong, targetImagePanel, _scoringCriteriaTable, new List<string> { questionName });
				// The dialog is owned by this window and shown modally, so the loop waits here
				// until the user closes it.
				dialog.Owner = this;
				dialog.UseNextAndPrevButton = true;
				dialog.Allotment = Allotment;
				dialog.AllotmentPartial = AllotmentPartial;
				dialog.InputScore = InputScore;
				dialog.ShowGroupQuestionName = ShowGroupQuestionName;
				dialog.tbxQuestionAnswerName.Text = ShowGroupQuestionName;
				dialog.ImageInfoCorrectAnswer = ImageInfoCorrectAnswer;

				IList<Rect> secretPartRects = null;
				// The secret part rects are optional. The hidden-examinee rects are passed only
				// when that list is long enough for this index; otherwise null is passed.
				if (this.secretPartRects != null)
				{
					secretPartRects = this.secretPartRects[index];
				}
				List<Rect> partRects_HiddenExamineeData = null;
				if (this.partRects_HiddenExamineeData != null && this.partRects_HiddenExamineeData.Count > index)
				{
					partRects_HiddenExamineeData = this.partRects_HiddenExamineeData[index];
				}

				// Builds the dialog's answer info from the colour image path plus the panel's mono
				// image path, light flag and extension area. This is what lets the mono choice
				// made in the dialog be read back afterwards.
				dialog.ImageInfoAnswer = new SheetImageInfo(ImageFilePathAnswer[index], targetImagePanel.ImageInfo.MonoImageFilePath, this.partRects[index], imageResolutionLandscape, imageResolutionPortrait, SheetImageInfo.Type.Type1, questionName, targetImagePanel.ImageInfo.IsUsedMonoImage, targetImagePanel.ImageInfo.IsLight, 0, secretPartRects, targetImagePanel.ImageInfo.ExtensionArea_mm, partRects_HiddenExamineeData);
				dialog.ScoreStr = scoreStringDict[targetImagePanel];
				dialog.questionName = questionName;

				dialog.StrokesFilePath = StrokesFilePaths[index];

				dialog.PartRect = this.partRects[index];
				dialog.rotateAngle = this.rotateAngle;
				if (scoringType == QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring)
				{
					dialog.IsABCscoring = true;
				}
				bool? dialogResult = null;
				// The dialog can already be closed after construction. In that case ShowDialog is
				// skipped and the null result is treated like a cancel: nothing is written back
				// and the loop ends.
				if (!dialog.isClosed)
					dialogResult = dialog.ShowDialog();
				if (dialogResult == true)
				{
					nextAction = dialog.NextAction;

					// The returned score string is always stored. judgeByUser also converts it to
					// a numeric Score using the allotment and symbols, ABC scoring keeps it as
					// text, and other types store only the string.
					scoreStringDict[targetImagePanel] = dialog.ScoreStr;
					switch (scoringType)
					{
						case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
							targetImagePanel.Score = DigitalScoringIF.CreateCellValueToScore(scoreStringDict[targetImagePanel], Allotment, symbolCorrect, symbolPartial, symbolIncorrect);

							break;
						case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
							targetImagePanel.ScoreStr = scoreStringDict[targetImagePanel];
							break;
						default:
							break;
					}

					// スタンプ
					if (index < StrokesFilePaths.Count)
					{
						// ファイルパスに変換
						String tempfileforQuestionName = Normalization.ToSafetyName(questionName);

						// The ink image path comes from the strokes file name. For example,
						// "C:\x\001.isf" with a safe question name of "Q1" becomes
						// "C:\x\001_Q1.png", which InkImagePathGetterIF then resolves; an empty
						// result skips this step.
						String inkImagePath = StrokesFilePaths[index].Replace(".isf", "_" + tempfileforQuestionName + ".png");
						inkImagePath = InkImagePathGetterIF.GetFilePath(inkImagePath);
						if (!String.IsNullOrEmpty(inkImagePath))
						{
							// The first time, a new Image child is added to the panel and cached
							// by index. Later passes only replace the cached image's Source, so
							// overlays do not pile up.
							Image outImage = inkImageList[index];
							if (outImage == null)
							{
								// 解答記録欄画像を貼り付け
								var imageSource = ImageControler.GetImageSouceNotLock(inkImagePath);
								// If no image source can be loaded, no child element is added and
								// the cache entry stays null.
								if (imageSource != null)
								{
									Image image;
									targetImagePanel.AddChildElement(imageSource, out image);
									inkImageList[index] = image;
								}
							}
							else
							{
								// 貼り付け済みのとき
								ImageSource imageSource = ImageControler.GetImageSouceNotLock(inkImagePath);
								Image newImage = new Image();
								outImage.Source = imageSource;
							}
						}
						// 解答記録欄回転している場合
						String inkStampPath = StrokesFilePaths[index].Replace(".isf", "_" + tempfileforQuestionName + "_stamp.png");
						// The stamp overlay follows the same naming with "_stamp" added, for
						// example "C:\x\001_Q1_stamp.png", and the same add-once, then
						// replace-source caching.
						inkStampPath = InkImagePathGetterIF.GetFilePath(inkStampPath);
						if (!String.IsNullOrEmpty(inkStampPath))
						{
							var stampImage = stampImageList[index];
							if (stampImage == null)
							{
								// 解答記録欄画像を貼り付け
								var imageSource = ImageControler.GetImageSouceNotLock(inkStampPath);
								Image outStampImage;
								targetImagePanel.AddChildElement(imageSource, out outStampImage);
								stampImageList[index] = outStampImage;
							}
							else
							{
								// 貼り付け済みのとき
								ImageSource imageSource = ImageControler.GetImageSouceNotLock(inkStampPath);
								Image newImage = new Image();
								(stampImage as Image).Source = imageSource;
							}
						}
					}

					// Copies the mono-image choice made in the dialog back to the panel's own
					// image info.
					if (dialog.ImageInfoAnswer.IsUsedMonoImage)
					{
						targetImagePanel.ImageInfo.SetMonoImageUse(SheetImageInfo.MonoImageUse.Use);
					}
					else
					{
						targetImagePanel.ImageInfo.SetMonoImageUse(SheetImageInfo.MonoImageUse.NotUse);
					}
					// In individual mono mode the panel image is rebuilt so that choice shows at
					// once.
					if (rbtnUseMonoImage_Individually.IsChecked.GetValueOrDefault())
					{
						targetImagePanel.CreateImage(this, (byte)0, null, false);
					}


					// With none, the selection advances only if the panel now has a score or
					// symbol string, using the move mode from user config (default 2). With prev
					// or next, if SelectNext leaves the index unchanged at the start or end of the
					// list, the loop stops; otherwise the newly selected panel becomes the next
					// target.
					switch (nextAction)
					{
						case FormHandWritingScoring_GroupOneAnswer.NextActionEnum.none:

							if (targetImagePanel.Score != null || targetImagePanel.getSymbolValueStr() != "")
							{
								moveMode = (Enums.DigitalScoringMoveMode)ConfigControler.GetUserConfigValue<int>("DigitalScoringMoveMode", 2);
								ucImagePanelContainer.SelectNext(1, moveMode);
							}

							break;

						case FormHandWritingScoring_GroupOneAnswer.NextActionEnum.prev:
							int tmpSelectedImagePanelIndex = ucImagePanelContainer.SelectedImagePanelIndex;
							ucImagePanelContainer.SelectNext(-1, false);
							if (ucImagePanelContainer.SelectedImagePanelIndex == tmpSelectedImagePanelIndex)
							{
								nextAction = FormHandWritingScoring_GroupOneAnswer.NextActionEnum.none;
							}
							else
							{
								targetImagePanel = ucImagePanelContainer.SelectedImagePanel;
							}

							break;

						case FormHandWritingScoring_GroupOneAnswer.NextActionEnum.next:
							tmpSelectedImagePanelIndex = ucImagePanelContainer.SelectedImagePanelIndex;
							ucImagePanelContainer.SelectNext(1, false);
							if (ucImagePanelContainer.SelectedImagePanelIndex == tmpSelectedImagePanelIndex)
							{
								nextAction = FormHandWritingScoring_GroupOneAnswer.NextActionEnum.none;
							}
							else
							{
								targetImagePanel = ucImagePanelContainer.SelectedImagePanel;
							}

							break;

					}

					// The last input score is carried over from the dialog. Convert.ToDecimal
					// throws on text that is not a number, and this method does not catch it.
					InputScore = Convert.ToDecimal(dialog.ucHandWritingScoring.tbxInputScore.Text);


					visibilityNotScoring();
				}

				// 解放
				if (_scoringCriteriaTable != null)
				{
					// Releases this pass's copy of the criteria table. A new copy is made on the
					// next pass.
					_scoringCriteriaTable.Dispose();
					_scoringCriteriaTable = null;
				}

				// 自動保存する場合
				if (useAutoSave == true)
				{
					// The values the thread needs are captured into locals before it starts,
					// because the dialog is released and set to null right after.
					SheetImageInfo _autoSaveSheetImageInfo = dialog.ImageInfoAnswer;
					String _columName = dialog.questionName;
					String _cellValue = dialog.ScoreStr;

					// 自動保存
					Thread t = new Thread(new ThreadStart(() =>
					{
						try
						{
							// If an auto-save is already running, this save is skipped rather than
							// queued.
							if (commonConfirmerIF.NowAutoSaving == false)
							{
								try
								{
									startAutoSave(index + 2, _cellValue, _columName, _autoSaveSheetImageInfo, sheetOrderNumber); ;
								}
								catch (Exception exception)
								{
									// When the save fails, the exception is logged and the scanned
									// data is exported with exportScannedDataEToXml instead.
									String log_path = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
									if (log_path == null || !Directory.Exists(log_path))
									{
										log_path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
									}
									log_path = Path.Combine(log_path, "Log");
									OutputException.OutputExceptionFile(exception, log_path, true);

									exportScannedDataEToXml();
								}
							}
						}
						catch (Exception ex)
						{
							// The outer catch logs any other failure. Its inner empty catch stops
							// a logging error from escaping the thread.
							try
							{
								String log_path = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
								if (log_path == null || !Directory.Exists(log_path))
								{
									log_path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
								}
								log_path = Path.Combine(log_path, "Log");
								OutputException.OutputExceptionFile(ex, log_path, true);
							}
							catch (Exception)
							{
							}
						}
					}));
					// The thread is not joined, so saving runs alongside the rest of the loop and
					// the next dialog.
					t.Start();


				}// end : if(useAutoSave == true)

				// Dialog images are released and the garbage collector is forced twice, with
				// finalizers run in between, to free image memory before the next dialog opens.
				dialog.DisposeImage();
				dialog = null;
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();

			} while (nextAction != FormHandWritingScoring_GroupOneAnswer.NextActionEnum.none);
			// Runs once the loop ends: the main control shows the last input score and the
			// settings are reloaded from user config.
			ucHandWritingScoring.tbxInputScore.Text = InputScore.ToString();
			GetValueFromUserConfig();


			// 領域を詰める
			UpdateExtensionArea();
			return;
		}

		private void GoScoringMode()
		{
			// Does nothing when no panel is selected. Group questions use the group dialog, and
			// single questions use the loop above.
			UcImagePanel targetImagePanel = ucImagePanelContainer.SelectedImagePanel;
			if (targetImagePanel == null)
			{
				return;
			}

			if (IsGroup == true)
			{
				// グループ問題採点のとき
				GoGroupScoringMode(targetImagePanel, true);
			}
			else
			{
				// 小問のとき
				GoScoringMode(targetImagePanel);
			}
		}

		//スタンプ入力欄が縦横により変更
		private void btnSettingSymbolAndScoreDrawing_Click(object sender, RoutedEventArgs e)
		{
			// Opens the drawing-symbol settings dialog and, when it returns OK, reapplies symbol
			// and score placement to every panel.
			try
			{
				WindowDrawSymbolSetting dialog = new WindowDrawSymbolSetting();
				dialog.Owner = this;
				bool? dialogResult = dialog.ShowDialog();

				if (dialogResult == true)
				{
					GetDrawingSymbolSettingFromUserConfig();
				}
			}
			catch (Exception exception)
			{
				// 採点処理を終了
				String log_path = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				if (log_path == null || !Directory.Exists(log_path))
				{
					log_path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				log_path = Path.Combine(log_path, "Log");
				OutputException.OutputExceptionFile(exception, log_path, true);
				ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "まとめて採点の処理に失敗しました。", exception.ToString());
				Close();
			}
		}

		private void btnSettingKeyBinding_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Reloads user-config values only when the key-binding dialog returns OK. The
				// timer, if one exists, is stopped in either case.
				FormSettingKeyBinding dialog = new FormSettingKeyBinding();
				dialog.Owner = this;
				bool? dialogResult = dialog.ShowDialog();

				if (dialogResult == true)
				{
					GetValueFromUserConfig();
				}
				if (timer != null)
				{
					timer.Stop();
				}
			}
			catch (Exception exception)
			{
				// 採点処理を終了
				String log_path = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
				if (log_path == null || !Directory.Exists(log_path))
				{
					log_path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				}
				log_path = Path.Combine(log_path, "Log");
				OutputException.OutputExceptionFile(exception, log_path, true);
				ErrorMessageWindow.Show(this, ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "まとめて採点の処理に失敗しました。", exception.ToString());
				Close();
			}
		}

		private void GetDrawingSymbolSettingFromUserConfig()
		{
			// In the code shown, placement depends only on rotateAngle, so the symbol and score
			// corners turn with the image. Right0 puts the symbol top-left and the score
			// bottom-left. Right90 puts them top-right and top-left, Left90 bottom-left and
			// bottom-right, and Right180 bottom-right and top-right.
			foreach (UcImagePanel imagePanel in this.ucImagePanelContainer.ImagePanels)
			{
				switch (rotateAngle)
				{
					case Enums.RotateEnum.Right0:
						imagePanel.SymbolHorizontalAlignment = HorizontalAlignment.Left;
						imagePanel.SymbolVerticalAlignment = VerticalAlignment.Top;
						imagePanel.ScoreHorizontalAlignment = HorizontalAlignment.Left;
						imagePanel.ScoreVerticalAlignment = VerticalAlignment.Bottom;
						break;

					case Enums.RotateEnum.Right90:
						imagePanel.SymbolHorizontalAlignment = HorizontalAlignment.Right;
						imagePanel.SymbolVerticalAlignment = VerticalAlignment.Top;
						imagePanel.ScoreHorizontalAlignment = HorizontalAlignment.Left;
						imagePanel.ScoreVerticalAlignment = VerticalAlignment.Top;
						break;

					case Enums.RotateEnum.Left90:
						imagePanel.SymbolHorizontalAlignment = HorizontalAlignment.Left;
						imagePanel.SymbolVerticalAlignment = VerticalAlignment.Bottom;
						imagePanel.ScoreHorizontalAlignment = HorizontalAlignment.Right;
						imagePanel.ScoreVerticalAlignment = VerticalAlignment.Bottom;
						break;

					case Enums.RotateEnum.Right180:
						imagePanel.SymbolHorizontalAlignment = HorizontalAlignment.Right;
						imagePanel.SymbolVerticalAlignment = VerticalAlignment.Bottom;
						imagePanel.ScoreHorizontalAlignment = HorizontalAlignment.Right;
						imagePanel.ScoreVerticalAlignment = VerticalAlignment.Top;
						break;

					default:
						// Any other rotation value throws. When called from the settings button,
						// that exception reaches its catch, which logs it and closes the window.
						throw new ArgumentException();
				}

				// Both font sizes are fixed at 18 whatever the rotation.
				imagePanel.SymbolFontSize = 18;
				imagePanel.ScoreFontSize = 18;
			}
		}
	}
}
