using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Core;
using DigiRakuIF;
using DigitalScoringMoveMode = Definition.Enums.DigitalScoringMoveMode;
using ScoringTypeEnum = Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum;

namespace DigiRakuUI
{
    /// <summary>
    /// The answer panels (UcImagePanel) of one question, or of a group of questions one sheet a
    /// row, laid out in the window's scroll viewer: the selection (one panel, or several for
    /// questionnaires), moving it on, the panels confirmed (scored) in order, the filters, the
    /// flow order of the panels, and making the images of the panels that are in view.
    /// </summary>
    public partial class UcImagePanelContainer : UserControl
    {
        /// <summary>パネルを並べる向き</summary>
        public enum FlowOrder
        {
            Horizontal_LeftToRight,
            Horizontal_RightToLeft,
            Vertical_LeftToRight,
            Vertical_RightToLeft
        }

        /// <summary>絞り込みの項目（採点結果の記号と採点タグの色）</summary>
        [Flags]
        public enum FilterItemEnum
        {
            None = 0x000,
            Circle = 0x001,
            Cross = 0x002,
            Triangle = 0x004,
            NotScoring = 0x008,
            scoringTag_Blue = 0x010,
            scoringTag_Red = 0x020,
            scoringTag_Green = 0x040,
            scoringTag_Yellow = 0x080,
            scoringTag_None = 0x100
        }

        private const FilterItemEnum SymbolItems = FilterItemEnum.Circle | FilterItemEnum.Cross | FilterItemEnum.Triangle | FilterItemEnum.NotScoring;
        private const FilterItemEnum TagItems = FilterItemEnum.scoringTag_Blue | FilterItemEnum.scoringTag_Red | FilterItemEnum.scoringTag_Green | FilterItemEnum.scoringTag_Yellow | FilterItemEnum.scoringTag_None;

        /// <summary>選択が変わった</summary>
        public event EventHandler SelectionChanged;

        /// <summary>表示範囲が変わった（_scrollChanged）</summary>
        public event EventHandler ScrollChanged;

        private readonly List<UcImagePanel> imagePanels = new List<UcImagePanel>();
        private readonly List<UcImagePanel> selectedImagePanels = new List<UcImagePanel>();
        /// <summary>グループ表示：シートごとのパネル</summary>
        private readonly List<List<UcImagePanel>> groups = new List<List<UcImagePanel>>();
        private UcImagePanel selectedImagePanel;
        private FlowOrder imageFlowOrder = FlowOrder.Horizontal_LeftToRight;

        public UcImagePanelContainer()
        {
            InitializeComponent();
            ConfirmedImagePanels = new List<UcImagePanel>();
        }

        /// <summary>すべての解答欄パネル（表示順）</summary>
        public IList<UcImagePanel> ImagePanels
        {
            get { return imagePanels; }
        }

        /// <summary>確定（採点）したパネル（確定した順）</summary>
        public List<UcImagePanel> ConfirmedImagePanels { get; private set; }

        /// <summary>グループ（複数問をシートごとにまとめて）表示か</summary>
        public bool IsGroup { get; set; }

        /// <summary>アンケート（文字入力）の確認か</summary>
        public bool IsDigiRakuQuestionnaire { get; set; }

        #region パネルの追加

        /// <summary>Adds one answer panel (one-question mode).</summary>
        public void AddUcImagePanel_WithScrollViewer(UcImagePanel ucImagePanel)
        {
            imagePanels.Add(ucImagePanel);
            pnlImagePanel.Children.Add(ucImagePanel);
        }

        /// <summary>Adds the panels of one sheet as one group (group mode).</summary>
        public void AddGroupUcImagePanels(IList<UcImagePanel> groupPanels)
        {
            var stackPanel = new StackPanel { Orientation = Orientation.Vertical };
            foreach (UcImagePanel panel in groupPanels)
            {
                panel.IsGroup = true;
                imagePanels.Add(panel);
                stackPanel.Children.Add(panel);
            }
            var border = new Border
            {
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Margin = new Thickness(2),
                Child = stackPanel,
                FlowDirection = FlowDirection.LeftToRight
            };
            groups.Add(groupPanels.ToList());
            pnlImagePanel.Children.Add(border);
        }

        /// <summary>グループの枠の中のパネルの列</summary>
        public StackPanel getGroupStackPanel(Border border)
        {
            return border == null ? null : border.Child as StackPanel;
        }

        /// <summary>
        /// The panels from start up to (not including) end; groupIndex becomes the current group.
        /// </summary>
        public List<UcImagePanel> GetGroupUcImagePanelList(int start, int end, int groupIndex)
        {
            if (groupIndex >= 0 && groupIndex < groups.Count)
            {
                GroupStackPanelIndex = groupIndex;
            }
            start = Math.Max(0, start);
            end = Math.Min(imagePanels.Count, end);
            return start < end ? imagePanels.GetRange(start, end - start) : new List<UcImagePanel>();
        }

        #endregion

        #region 選択

        /// <summary>選択中のパネル（複数選択のときは最後に選んだパネル）</summary>
        public UcImagePanel SelectedImagePanel
        {
            get { return selectedImagePanel; }
            set
            {
                foreach (UcImagePanel panel in selectedImagePanels)
                {
                    panel.Selected = false;
                }
                selectedImagePanels.Clear();
                SetSelected(value);
            }
        }

        private void SetSelected(UcImagePanel panel)
        {
            selectedImagePanel = panel;
            if (panel != null)
            {
                if (!selectedImagePanels.Contains(panel))
                {
                    selectedImagePanels.Add(panel);
                }
                panel.Selected = true;
                if (IsGroup)
                {
                    int groupIndex = groups.FindIndex(g => g.Contains(panel));
                    if (groupIndex >= 0)
                    {
                        GroupStackPanelIndex = groupIndex;
                    }
                }
            }
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>選択中のパネル（複数）</summary>
        public IList<UcImagePanel> SelectedImagePanels
        {
            get { return selectedImagePanels; }
        }

        /// <summary>Adds a panel to the selection (Ctrl + click on questionnaires).</summary>
        public void AddSelectedImagePanel(UcImagePanel ucImagePanel)
        {
            SetSelected(ucImagePanel);
        }

        /// <summary>A panel may leave the selection only while another one stays selected.</summary>
        public bool CheckRemovable_SelectedImagePanel(UcImagePanel ucImagePanel)
        {
            return selectedImagePanels.Contains(ucImagePanel) && selectedImagePanels.Count > 1;
        }

        public void RemoveSelectedImagePanel(UcImagePanel ucImagePanel)
        {
            if (!selectedImagePanels.Remove(ucImagePanel))
            {
                return;
            }
            ucImagePanel.Selected = false;
            if (selectedImagePanel == ucImagePanel)
            {
                selectedImagePanel = selectedImagePanels.LastOrDefault();
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Leaves only the current panel selected.</summary>
        public void ClearSelectedImagePanel()
        {
            foreach (UcImagePanel panel in selectedImagePanels.Where(p => p != selectedImagePanel).ToList())
            {
                panel.Selected = false;
                selectedImagePanels.Remove(panel);
            }
        }

        /// <summary>
        /// The place of the selected panel: in one-question mode its index among all panels, in
        /// group mode its index in the current group (GroupStackPanelIndex). Setting it selects
        /// that panel.
        /// </summary>
        public int SelectedImagePanelIndex
        {
            get
            {
                if (IsGroup && GroupStackPanelIndex >= 0 && GroupStackPanelIndex < groups.Count)
                {
                    return groups[GroupStackPanelIndex].IndexOf(selectedImagePanel);
                }
                return imagePanels.IndexOf(selectedImagePanel);
            }
            set
            {
                if (IsGroup && GroupStackPanelIndex >= 0 && GroupStackPanelIndex < groups.Count)
                {
                    List<UcImagePanel> group = groups[GroupStackPanelIndex];
                    SelectedImagePanel = value >= 0 && value < group.Count ? group[value] : null;
                }
                else
                {
                    SelectedImagePanel = value >= 0 && value < imagePanels.Count ? imagePanels[value] : null;
                }
            }
        }

        /// <summary>グループ表示の現在のグループ（シート）の番号</summary>
        public int GroupStackPanelIndex { get; set; }

        /// <summary>選択中のパネルのグループ内の番号（何問目か）</summary>
        public int GroupSelectedImagePanelIndex
        {
            get
            {
                List<UcImagePanel> group = groups.FirstOrDefault(g => g.Contains(selectedImagePanel));
                return group == null ? 0 : group.IndexOf(selectedImagePanel);
            }
        }

        /// <summary>
        /// Moves the selection by step (1 forward, -1 back) over the panels that are shown; with
        /// DigitalScoringMoveMode.SkipScored the panels already scored are passed over. The
        /// selection stays where it is when there is no such panel.
        /// </summary>
        public void SelectNext(int step, DigitalScoringMoveMode moveMode)
        {
            SelectNext(step, moveMode == DigitalScoringMoveMode.SkipScored);
        }

        public void SelectNext(int step, bool skipScored = false)
        {
            if (imagePanels.Count == 0 || step == 0)
            {
                return;
            }
            int index = imagePanels.IndexOf(selectedImagePanel);
            int direction = step > 0 ? 1 : -1;
            int remaining = Math.Abs(step);
            int i = index;
            UcImagePanel found = null;
            while (remaining > 0)
            {
                i += direction;
                if (i < 0 || i >= imagePanels.Count)
                {
                    return;
                }
                UcImagePanel panel = imagePanels[i];
                if (!IsShown(panel))
                {
                    continue;
                }
                if (skipScored && IsScored(panel))
                {
                    continue;
                }
                found = panel;
                remaining--;
            }
            if (found != null)
            {
                SelectedImagePanel = found;
                SetScrollbarPosition(found);
            }
        }

        private bool IsShown(UcImagePanel panel)
        {
            if (panel.Visibility != Visibility.Visible)
            {
                return false;
            }
            if (IsGroup)
            {
                var stackPanel = panel.Parent as StackPanel;
                var border = stackPanel == null ? null : stackPanel.Parent as Border;
                return border == null || border.Visibility == Visibility.Visible;
            }
            return true;
        }

        private static bool IsScored(UcImagePanel panel)
        {
            return panel.Score != null || panel.getSymbolValueStr() != "";
        }

        #endregion

        #region 採点

        /// <summary>Gives the selected panels the score.</summary>
        public void Scoring(decimal? score)
        {
            foreach (UcImagePanel panel in selectedImagePanels.ToList())
            {
                panel.Score = score;
            }
        }

        /// <summary>Gives one panel the score.</summary>
        public void Scoring(decimal? score, UcImagePanel ucImagePanel)
        {
            if (ucImagePanel != null)
            {
                ucImagePanel.Score = score;
            }
        }

        /// <summary>Gives the selected panels a scoring result written as text (ABC scoring).</summary>
        public void Scoring(string scoreStr)
        {
            foreach (UcImagePanel panel in selectedImagePanels.ToList())
            {
                panel.ScoreStr = scoreStr;
            }
        }

        /// <summary>Makes the selected panels unscored.</summary>
        public void NotScoring()
        {
            foreach (UcImagePanel panel in selectedImagePanels.ToList())
            {
                panel.Score = null;
                panel.ScoreStr = "";
            }
        }

        /// <summary>Shows the symbol on the selected panels.</summary>
        public void setSymbolValue(string symbol)
        {
            foreach (UcImagePanel panel in selectedImagePanels.ToList())
            {
                panel.setSymbolValue(symbol);
            }
        }

        /// <summary>Records the selected panels as confirmed.</summary>
        public void ComfirmSelectedPanel()
        {
            foreach (UcImagePanel panel in selectedImagePanels.ToList())
            {
                ComfirmPanel(panel);
            }
        }

        /// <summary>Records the panel as confirmed (once, in the order confirmed).</summary>
        public void ComfirmPanel(UcImagePanel ucImagePanel)
        {
            if (ucImagePanel != null && !ConfirmedImagePanels.Contains(ucImagePanel))
            {
                ConfirmedImagePanels.Add(ucImagePanel);
            }
        }

        /// <summary>An unscored panel scored by the bulk button is confirmed.</summary>
        public void ComfirmNotScoringToScoringPanel(UcImagePanel ucImagePanel)
        {
            ComfirmPanel(ucImagePanel);
        }

        /// <summary>A panel put back to unscored is confirmed too (its blank is written).</summary>
        public void ComfirmScoringToNotScoringPanel(UcImagePanel ucImagePanel)
        {
            ComfirmPanel(ucImagePanel);
        }

        /// <summary>The panels of a sheet opened in group scoring are confirmed together.</summary>
        public void ConfirmSlectedGroupPnael(List<UcImagePanel> groupPanels)
        {
            foreach (UcImagePanel panel in groupPanels)
            {
                ComfirmPanel(panel);
            }
        }

        /// <summary>Reads each panel's scoring tag colour from the question's scoring tags.</summary>
        public void SetScoringTag(ScoringTagIF scoringTagIF)
        {
            foreach (UcImagePanel panel in imagePanels)
            {
                panel.LoadScoringTag(scoringTagIF);
            }
        }

        #endregion

        #region 絞り込み

        /// <summary>
        /// Shows only the panels whose result (○ △ × or unscored; A B C for ABC scoring) and
        /// scoring tag colour are among the checked items. With no result item (or no colour
        /// item) checked, that side does not narrow.
        /// </summary>
        public void FilterImagePanel(FilterItemEnum filterItems, ScoringTypeEnum scoringType)
        {
            foreach (UcImagePanel panel in imagePanels)
            {
                panel.Visibility = Matches(panel, filterItems, scoringType) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>Group mode: a sheet is shown when one of its panels matches.</summary>
        public void FilterImagePanel_Group(FilterItemEnum filterItems, ScoringTypeEnum scoringType)
        {
            for (int i = 0; i < groups.Count && i < pnlImagePanel.Children.Count; i++)
            {
                bool anyMatch = groups[i].Any(panel => Matches(panel, filterItems, scoringType));
                ((UIElement)pnlImagePanel.Children[i]).Visibility = anyMatch ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Questionnaires: with isFilter only the panels whose typed text equals filterString
        /// ("" for blank answers); confirmed panels only when isVisibleConfirmedImage.
        /// </summary>
        public void FilterImagePanel_Questionnaire(bool isFilter, string filterString, bool isVisibleConfirmedImage)
        {
            foreach (UcImagePanel panel in imagePanels)
            {
                bool visible = !isFilter || panel.InputTextBox.Text == filterString;
                if (!isVisibleConfirmedImage && ConfirmedImagePanels.Contains(panel))
                {
                    visible = false;
                }
                panel.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private static bool Matches(UcImagePanel panel, FilterItemEnum filterItems, ScoringTypeEnum scoringType)
        {
            bool symbolOk = true;
            if ((filterItems & SymbolItems) != FilterItemEnum.None)
            {
                symbolOk = (filterItems & ResultItem(panel, scoringType)) != FilterItemEnum.None;
            }
            bool tagOk = true;
            if ((filterItems & TagItems) != FilterItemEnum.None)
            {
                tagOk = (filterItems & TagItem(panel)) != FilterItemEnum.None;
            }
            return symbolOk && tagOk;
        }

        /// <summary>The result item of a panel: A is ○, B is × and C is △ for ABC scoring.</summary>
        private static FilterItemEnum ResultItem(UcImagePanel panel, ScoringTypeEnum scoringType)
        {
            string symbol = panel.getSymbolValueStr();
            if (scoringType == ScoringTypeEnum.judgeByUser_ABCScoring)
            {
                switch (symbol)
                {
                    case "A":
                        return FilterItemEnum.Circle;
                    case "B":
                        return FilterItemEnum.Cross;
                    case "C":
                        return FilterItemEnum.Triangle;
                    default:
                        return FilterItemEnum.NotScoring;
                }
            }
            if (panel.Score == null && symbol == "")
            {
                return FilterItemEnum.NotScoring;
            }
            if (panel.Score != null)
            {
                if (panel.Score.Value <= 0m)
                {
                    return FilterItemEnum.Cross;
                }
                if (panel.Score.Value >= panel.Allotment)
                {
                    return FilterItemEnum.Circle;
                }
                return FilterItemEnum.Triangle;
            }
            switch (symbol)
            {
                case "○":
                    return FilterItemEnum.Circle;
                case "×":
                    return FilterItemEnum.Cross;
                default:
                    return FilterItemEnum.Triangle;
            }
        }

        private static FilterItemEnum TagItem(UcImagePanel panel)
        {
            switch (panel.ScoringTagkColor)
            {
                case DigiRakuCore.ScoringTagColors.ScoringTagColorEnum.blue:
                    return FilterItemEnum.scoringTag_Blue;
                case DigiRakuCore.ScoringTagColors.ScoringTagColorEnum.red:
                    return FilterItemEnum.scoringTag_Red;
                case DigiRakuCore.ScoringTagColors.ScoringTagColorEnum.green:
                    return FilterItemEnum.scoringTag_Green;
                case DigiRakuCore.ScoringTagColors.ScoringTagColorEnum.yellow:
                    return FilterItemEnum.scoringTag_Yellow;
                default:
                    return FilterItemEnum.scoringTag_None;
            }
        }

        #endregion

        #region 並び・表示範囲

        /// <summary>
        /// The order of the panels: in rows (Horizontal_) or in columns (Vertical_), from the
        /// left or from the right.
        /// </summary>
        public FlowOrder ImageFlowOrder
        {
            get { return imageFlowOrder; }
            set
            {
                imageFlowOrder = value;
                switch (value)
                {
                    case FlowOrder.Horizontal_LeftToRight:
                        pnlImagePanel.Orientation = Orientation.Horizontal;
                        pnlImagePanel.FlowDirection = FlowDirection.LeftToRight;
                        break;
                    case FlowOrder.Horizontal_RightToLeft:
                        pnlImagePanel.Orientation = Orientation.Horizontal;
                        pnlImagePanel.FlowDirection = FlowDirection.RightToLeft;
                        break;
                    case FlowOrder.Vertical_LeftToRight:
                        pnlImagePanel.Orientation = Orientation.Vertical;
                        pnlImagePanel.FlowDirection = FlowDirection.LeftToRight;
                        break;
                    case FlowOrder.Vertical_RightToLeft:
                        pnlImagePanel.Orientation = Orientation.Vertical;
                        pnlImagePanel.FlowDirection = FlowDirection.RightToLeft;
                        break;
                }
            }
        }

        /// <summary>Gives every panel at least the width of the widest one, so the rows line up.</summary>
        public void UnificationWidth()
        {
            UnifyWidth(imagePanels.Cast<FrameworkElement>().ToList());
        }

        /// <summary>Group mode: gives every sheet's frame at least the width of the widest one.</summary>
        public void GroupUnificationWidth()
        {
            UnifyWidth(pnlImagePanel.Children.OfType<Border>().Cast<FrameworkElement>().ToList());
        }

        private static void UnifyWidth(List<FrameworkElement> elements)
        {
            foreach (FrameworkElement element in elements)
            {
                element.MinWidth = 0;
            }
            double max = 0;
            foreach (FrameworkElement element in elements)
            {
                element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                max = Math.Max(max, element.DesiredSize.Width);
            }
            if (max <= 0)
            {
                return;
            }
            // A minimum (not a fixed width) lets a panel still grow when its image turns out wider.
            foreach (FrameworkElement element in elements)
            {
                element.MinWidth = max;
            }
        }

        /// <summary>Scrolls the panel into view.</summary>
        public void SetScrollbarPosition(UcImagePanel ucImagePanel)
        {
            if (ucImagePanel != null && ucImagePanel.IsVisible)
            {
                ucImagePanel.BringIntoView();
            }
        }

        public void ScrollToSelectedImage()
        {
            SetScrollbarPosition(selectedImagePanel);
        }

        /// <summary>Tells the window that other panels came into view.</summary>
        public void _scrollChanged()
        {
            ScrollChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The panels that lie in the scroll viewer's view: the first one's index and how many
        /// follow it up to the last one in view (count 0 when none is).
        /// </summary>
        public void GetDisplayImagePanelIndex(ScrollViewer scrollViewer, out int startIndex, out int count)
        {
            startIndex = 0;
            count = 0;
            if (scrollViewer == null || !scrollViewer.IsVisible)
            {
                return;
            }
            var view = new Rect(0, 0, scrollViewer.ViewportWidth, scrollViewer.ViewportHeight);
            int first = -1, last = -1;
            for (int i = 0; i < imagePanels.Count; i++)
            {
                UcImagePanel panel = imagePanels[i];
                if (!panel.IsVisible || !scrollViewer.IsAncestorOf(panel))
                {
                    continue;
                }
                Rect bounds = panel.TransformToAncestor(scrollViewer).TransformBounds(new Rect(panel.RenderSize));
                if (bounds.IntersectsWith(view))
                {
                    if (first < 0)
                    {
                        first = i;
                    }
                    last = i;
                }
            }
            if (first >= 0)
            {
                startIndex = first;
                count = last - first + 1;
            }
        }

        /// <summary>
        /// Makes the images of the panels from startIndex (count of them), again even when made
        /// before. Runs on a worker thread: each image is made on the window's thread, and the
        /// work stops when the token is cancelled.
        /// </summary>
        public void CreateImages_OnlyDisplayImage(int startIndex, int count, CancellationToken token, Window owner, SheetImageInfo.MonoImageUse? monoImageUse, bool isGroup)
        {
            CreateImages(startIndex, count, token, owner, monoImageUse, isGroup, false);
        }

        /// <summary>As CreateImages_OnlyDisplayImage, for the panels that have no image yet.</summary>
        public void CreateImagesIfNothing_OnlyDisplayImage(int startIndex, int count, CancellationToken token, Window owner, SheetImageInfo.MonoImageUse? monoImageUse, bool isGroup)
        {
            CreateImages(startIndex, count, token, owner, monoImageUse, isGroup, true);
        }

        private void CreateImages(int startIndex, int count, CancellationToken token, Window owner, SheetImageInfo.MonoImageUse? monoImageUse, bool isGroup, bool onlyIfNothing)
        {
            for (int i = startIndex; i < startIndex + count; i++)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                int index = i;
                owner.Dispatcher.Invoke(new Action(() =>
                {
                    if (index >= imagePanels.Count)
                    {
                        return;
                    }
                    UcImagePanel panel = imagePanels[index];
                    if (onlyIfNothing && panel.IsImageCreated)
                    {
                        return;
                    }
                    panel.CreateImage(owner, 0, monoImageUse, isGroup || IsGroup);
                }));
            }
        }

        #endregion
    }
}
