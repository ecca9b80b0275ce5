/*
 * Backs the manual license entry window, where the key is typed across several text boxes. Each
 * text change re-checks the concatenated key with CheckRegistable, enables the register button
 * when the key passes and moves focus to that button. RegistLicense sends the same concatenated
 * text to License.UpdateLicense.
 */
using LicenseBL;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using Definition.License;
using License = Definition.License.License;

namespace LicenseIF
{
    public class RegistLicenseWindowModel:INotifyPropertyChanged
    {
        private Button btnRegist;
        private UIElementCollection textBoxes;
        private bool btnRegistIsEnabled;

        public RegistLicenseWindowModel(Button btnRegist, UIElementCollection textBoxes)
        {
            this.btnRegist = btnRegist;
            this.textBoxes = textBoxes;
        }
        public bool BtnRegistIsEnabled
        {
            get { return btnRegistIsEnabled; }
            private set { btnRegistIsEnabled = value; OnPropertyChanged("BtnRegistIsEnabled"); }
        }

        /// <summary>
        /// Any non-empty text moves focus to the next control. TextBoxEnd_TextChanged does the same
        /// check without moving focus.
        /// </summary>
        public void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBox targetTextBox = sender as TextBox;
            if (targetTextBox.Text.Length > 0)
            {
                targetTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            this.setBtnEnabledAndFocus();
        }

        public void TextBoxEnd_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.setBtnEnabledAndFocus();
        }

        private void setBtnEnabledAndFocus()
        {
            this.BtnRegistIsEnabled = LicenseCodeErrorChecker.CheckRegistable(this.getLicenseCode());
            if (this.BtnRegistIsEnabled)
            {
                this.btnRegist.Focus();
            }
        }

        /// <summary>
        /// Joins the boxes in collection order, casting every element in the collection to TextBox.
        /// For example, boxes holding "AB" and "CD" give "ABCD".
        /// </summary>
        private string getLicenseCode()
        {
            string code = "";
            foreach (TextBox textBox in this.textBoxes)
            {
                code += textBox.Text;
            }
            return code;
        }

        public void RegistLicense()
        {
            License.GetLicense().UpdateLicense(this.getLicenseCode());
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
