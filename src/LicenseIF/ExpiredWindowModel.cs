/*
 * Picks the message and the visibility of the free button for the expiry window from the current
 * license's edition and user kind. Both values are set once, in the constructor, through private
 * setters that raise PropertyChanged for data binding. An edition other than trial or product, or
 * a combination the branches don't list, throws ArgumentOutOfRangeException before the window can
 * use the model.
 */
using Definition.License;
using License = Definition.License.License;
using Definition.License.Enums;
using System;
using System.ComponentModel;
using System.Windows;

namespace LicenseIF
{
    public class ExpiredWindowModel:INotifyPropertyChanged
    {
        private Visibility btnFreeVisiblity;

        private string lblMessage = "";

        public ExpiredWindowModel()
        {
            // The message depends only on the edition: trial gets the trial-ended text and product
            // gets the expired text.
            if (License.GetLicense().AppEdition == AppEdition.trial)
            {
                LabelMessage = "体験期間が終了しました。";
            }
            else if (License.GetLicense().AppEdition == AppEdition.product)
            {
                LabelMessage = "有効期限が切れました。";
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }

            // The branches are checked in order. Trial with main gets Visible and trial with sub
            // gets Collapsed. Product with main gets Visible only when the configured
            // ApplicationDisplayName equals one of the two listed names. Any other product with
            // main or sub gets Collapsed. Anything else, such as a user value other than main or
            // sub, throws.
            if (License.GetLicense().AppEdition == AppEdition.trial && License.GetLicense().User == User.main)
            {
                BtnFreeVisiblity = Visibility.Visible;
            }
            else if (License.GetLicense().AppEdition == AppEdition.trial && License.GetLicense().User == User.sub)
            {
                BtnFreeVisiblity = Visibility.Collapsed;
            }
            else if (License.GetLicense().AppEdition == AppEdition.product &&
                     (Core.ConfigControler.GetAppConfigValue(
                         "ApplicationDisplayName", "") ==
                     "らく点マークくん3" || Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "MarkKun3") &&
                     License.GetLicense().User == User.main)
            {
                BtnFreeVisiblity = Visibility.Visible;
            }
            else if (License.GetLicense().AppEdition == AppEdition.product &&
                     License.GetLicense().User == User.main)
            {
                BtnFreeVisiblity = Visibility.Collapsed;
            }
            else if (License.GetLicense().AppEdition == AppEdition.product &&
                     License.GetLicense().User == User.sub)
            {
                BtnFreeVisiblity = Visibility.Collapsed;
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// The setter is private, so only the constructor decides this value.
        /// </summary>
        public Visibility BtnFreeVisiblity
        {
            get{return btnFreeVisiblity;}
            private set { btnFreeVisiblity = value; OnPropertyChanged("BtnFreeVisiblity"); }
        }

        public string LabelMessage
        {
            get{return lblMessage;}
            private set { lblMessage = value; OnPropertyChanged("LabelMessage"); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            // Handlers are copied first and null-checked because the constructor sets properties
            // before any view can subscribe.
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
