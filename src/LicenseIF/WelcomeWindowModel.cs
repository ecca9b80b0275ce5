/*
 * Keeps the user setting that decides whether the welcome window opens at startup. The window's
 * checkbox shows the inverse of the stored value and writes it back when the window closes.
 */
using System;
using System.ComponentModel;
using Core;
using Definition.License;
using License = Definition.License.License;

namespace LicenseIF
{
    public class WelcomeWindowModel:INotifyPropertyChanged
    {
        private const string configKey = "showsWelcomeWindowOnStartup";
        
        public event PropertyChangedEventHandler PropertyChanged;
        private bool? dontShowWindowAfter = true;

        public WelcomeWindowModel()
        {
            // A missing setting defaults to "true", which leaves the checkbox unchecked.
            dontShowWindowAfter = !Boolean.Parse(ConfigControler.GetUserConfigValue(configKey, "true"));
        }

        public bool? DontShowWindowAfter
        {
            get{return dontShowWindowAfter;}
            set { dontShowWindowAfter = value; OnPropertyChanged("dontShowWindowAfter"); }
        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {
            // The checkbox value is inverted before it is stored, so a checked box saves "False".
            ConfigControler.SetUserConfigValue(configKey, (!dontShowWindowAfter).ToString());
        }

        public static bool ShowsWelcomeWindowOnStartup()
        {
            // The welcome window opens only for an unregistered license whose stored setting
            // parses as true.
            return !License.GetLicense().IsRegistedLicense && Boolean.Parse(ConfigControler.GetUserConfigValue(configKey, "true"));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
