/*
 * Window for assigning scorers to questions. The constructor makes a QuestionScorerWindowModel
 * over the data grid and layout grid, sets it as DataContext and routes the grid's cell-edit-end
 * events to it. The add-row button appends a grid row and inserts a new assignment control.
 */
namespace DataFolderUI {
    using DataFolderIF;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary> QuestionScorerWindow.xaml の相互作用ロジック </summary>
    public partial class QuestionScorerWindow : Window {
        public QuestionScorerWindow() {
            this.InitializeComponent();
            this.DataContext = new QuestionScorerWindowModel(this.dgScorer, this.scorerGrid);
            this.dgScorer.CellEditEnding += (this.DataContext as QuestionScorerWindowModel).dgScorer_CellEditEnding;
        }

        private void btnAddRow_Click(object sender, RoutedEventArgs e) {
            RowDefinition rDefinition = new RowDefinition();
            this.scorerGrid.RowDefinitions.Add(rDefinition);
            DigiRakuUI.UcSetQuestionScorerAssign qs = new DigiRakuUI.UcSetQuestionScorerAssign();
            // The new control is inserted at the child index equal to the new row count minus one.
            this.scorerGrid.Children.Insert(this.scorerGrid.RowDefinitions.Count - 1, qs);
        }


    }
}
