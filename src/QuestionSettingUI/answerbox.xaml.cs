/*
 * A WPF user control that shows one answer cell and exposes its question name, value, collection
 * and answer type as dependency properties. On load and on every layout update it picks the
 * "NumCell" template for numeric-input questions and "OthCell" for all others. Edits in the text
 * box or combo box save the answer text into static properties shared by every instance, but only
 * while keyboard focus is inside this control. Each edit then raises ValueChanged.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace QuestionSettingUI
{
    /// <summary>
    /// AnswerBox.xaml の相互作用ロジック
    /// </summary>
    public partial class AnswerBox : UserControl
    {
        /// <summary>
        /// 質問名プロパティ
        /// </summary>
        public static readonly DependencyProperty QuestionNameProperty = DependencyProperty.Register("QuestionName", typeof(String), typeof(AnswerBox));

        /// <summary>
        /// 値プロパティ
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(String), typeof(AnswerBox));
        /// <summary>
        /// コレクションプロパティ
        /// </summary>
        public static readonly DependencyProperty collectionProperty = DependencyProperty.Register("collection", typeof(String), typeof(AnswerBox));

        /// <summary>
        /// タイププロパティ
        /// </summary>
        public static readonly DependencyProperty answerTypeProperty = DependencyProperty.Register("answerType", typeof(int), typeof(AnswerBox));

        public event EventHandler<EventArgs> ValueChanged;

        public void RaiseValueChanged()
        {
            // Listeners get this control as the sender and empty event args.
            ValueChanged(this, new EventArgs());
        }

        public AnswerBox()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Static, so all AnswerBox instances share it and the last focused edit overwrites earlier
        /// ones.
        /// </summary>
        public static string answerText { get; set; }
        /// <summary>
        /// Both handlers set this to false first and to true only when focus was inside the
        /// control.
        /// </summary>
        public static bool isFocus { get; set; }
        /// <summary>
        /// プロパティ設定、取得（質問名）
        /// </summary>
        public String QuestionName
        {
            get
            {
                return (this.GetValue(QuestionNameProperty) as String);
            }
            set
            {
                this.SetValue(QuestionNameProperty, value);
            }
        }

        /// <summary>
        /// プロパティ設定、取得（値）
        /// </summary>
        public String Value
        {
            get
            {
                return (this.GetValue(ValueProperty) as String);
            }
            set
            {
                this.SetValue(ValueProperty, value);
            }
        }
        /// <summary>
        /// プロパティ設定、取得（コレクション）
        /// </summary>
        public String collection
        {
            get
            {
                return (this.GetValue(collectionProperty) as String);
            }
            set
            {
                this.SetValue(collectionProperty, value);
            }
        }

        /// <summary>
        /// プロパティ設定、取得（タイプ）
        /// </summary>
        public int answerType
        {
            get
            {
                // If answerType was never set, this returns the int default of 0.
                return (int)this.GetValue(answerTypeProperty);
            }
            set
            {
                this.SetValue(answerTypeProperty, value);
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SelectTemplate();
        }
        /// <summary>
        /// 二つのタイプで選択肢のテンプレートを変更するには
        /// 一つだけでは選択式回答の数値設問がどちらかのテンプレートに固定されてしまうので
        /// LayoutUpdated で表示が更新された場合と、Loaded で読み込まれた場合でテンプレートを変更する
        /// </summary>
        # region selectTemplete
        public void SelectTemplate()
        {
            // The else-if test is the exact opposite of this one, so each call assigns exactly one
            // of the two templates.
            if (answerType != (int)QuestionType.NumInput)
            {
                cc.ContentTemplate = (DataTemplate)FindResource("OthCell");
            }
            else if (answerType == (int)QuestionType.NumInput)
            {
                cc.ContentTemplate = (DataTemplate)FindResource("NumCell");
            }
        }
        #endregion
        private void tbxScore_TextChanged(object sender, TextChangedEventArgs e)
        {
            // It is reset before the focus check, so a text change that comes from a binding
            // rather than from typing leaves isFocus false and answerText unchanged.
            isFocus = false;
            if(this.IsKeyboardFocusWithin)
            {
                isFocus = true;
                TextBox textBox = sender as TextBox;
               answerText = textBox.Text;
            }
          
            // This is raised even when the change did not come from user focus.
            RaiseValueChanged();
        }

        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires many times, so the template follows answerType if it changes
            // after loading.
            SelectTemplate();
        }

        private void cmbCategoryGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combobox = sender as ComboBox;

            // Same focus rule as the text box handler.
            isFocus = false;
            if (combobox.SelectedItem != null)
            {
                if (this.IsKeyboardFocusWithin)
                {
                    isFocus = true;
                    answerText = combobox.SelectedItem.ToString();
                }
            }
            else
            {
                // A cleared selection empties the shared text, whether or not focus is inside.
                answerText = "";
            }
          
            RaiseValueChanged();
        }
    }
}
