/*
 * Collects the state of seven weekday boxes, ten numbered boxes (h1 to h10) and a text box into
 * two string lists. It passes them to the static MainWindow.callFillterRowDayAndHour, together
 * with the owning window and a long value held as year. The two lists are fields that persist
 * between events: a change in one group rebuilds only that group's list and reuses the other as
 * last stored, while setFillterRowDayAndHour and btnReset_Click rebuild or empty both. Clicks on
 * the text blocks only flip a box's checked state, and the reset buttons clear boxes and lists.
 * The constructor must receive the window, because every filter call passes it along.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MarkKun3 {
    /// <summary>
    /// ucSubjectFillterPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class ucSubjectFillterPanel : UserControl {
        /// <summary>
        /// Window reference, set once in the constructor and handed to every MainWindow static
        /// call; protected so derived classes can reach it.
        /// </summary>
        protected MainWindow w;

        /// <summary>
        /// InitializeComponent runs first so the named boxes and the text box exist before any
        /// handler reads them; the window is stored afterwards and must be present before the first
        /// filter event.
        /// </summary>
        public ucSubjectFillterPanel(MainWindow _w) {
            this.InitializeComponent();
            w = _w;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            OperatingSystem os = System.Environment.OSVersion;
        }

        /// <summary>
        /// Selected weekday characters in Monday-to-Sunday order. It starts empty, so a filter call
        /// made before any day is chosen passes an empty list, and it is kept as a field so the
        /// hour handler can reuse the last day selection.
        /// </summary>
        public List<string> checkList_Days = new List<string>();
        /// <summary>
        /// Selected numbers as the strings "1" to "10" in ascending box order; plays the same role
        /// as checkList_Days for the numbered boxes.
        /// </summary>
        public List<string> checkList_Hour = new List<string>();

        /// <summary>
        /// Rebuilds only the day list from scratch, then filters with it, the stored hour list and
        /// the current text. Example: with tue and fri checked and only h3 stored earlier, the call
        /// receives ["火","金"], ["3"], the text box contents and the year value.
        /// </summary>
        private void cbxGroupNameDays_Checked(object sender, RoutedEventArgs e) {
            // A new list is assigned instead of clearing the old one, so a list reference handed
            // out by an earlier call keeps its earlier contents.
            this.checkList_Days = new List<string>();

            // The cast to bool needs IsChecked to be true or false; a null (indeterminate) state
            // makes the cast throw InvalidOperationException. The fixed order of these checks sets
            // the list order, whatever order the boxes were clicked in.
            if ((bool)mon.IsChecked) {
                this.checkList_Days.Add("月");
            }
            if ((bool)tue.IsChecked) {
                this.checkList_Days.Add("火");
            }
            if ((bool)wed.IsChecked) {
                this.checkList_Days.Add("水");
            }
            if ((bool)thu.IsChecked) {
                this.checkList_Days.Add("木");
            }
            if ((bool)fri.IsChecked) {
                this.checkList_Days.Add("金");
            }
            if ((bool)sat.IsChecked) {
                this.checkList_Days.Add("土");
            }
            if ((bool)sun.IsChecked) {
                this.checkList_Days.Add("日");
            }

            // The year value comes from MainWindow.GetSelectedParentID, read at the moment of the
            // event.
            long year = MainWindow.GetSelectedParentID(this.w);
            MainWindow.callFillterRowDayAndHour(this.w, this.checkList_Days, this.checkList_Hour, this.tbxSubjectFillter.Text, year);
        }

        /// <summary>
        /// Mirror of the day handler: rebuilds only the hour list and reuses checkList_Days as last
        /// stored.
        /// </summary>
        private void cbxGroupNameHour_Checked(object sender, RoutedEventArgs e) {
            this.checkList_Hour = new List<string>();

            // Checking h2 and h10, for example, yields ["2","10"]: strings are added in box order,
            // not sorted as text.
            if ((bool)h1.IsChecked) {
                this.checkList_Hour.Add("1");
            }
            if ((bool)h2.IsChecked) {
                this.checkList_Hour.Add("2");
            }
            if ((bool)h3.IsChecked) {
                this.checkList_Hour.Add("3");
            }
            if ((bool)h4.IsChecked) {
                this.checkList_Hour.Add("4");
            }
            if ((bool)h5.IsChecked) {
                this.checkList_Hour.Add("5");
            }
            if ((bool)h6.IsChecked) {
                this.checkList_Hour.Add("6");
            }
            if ((bool)h7.IsChecked) {
                this.checkList_Hour.Add("7");
            }
            if ((bool)h8.IsChecked) {
                this.checkList_Hour.Add("8");
            }
            if ((bool)h9.IsChecked) {
                this.checkList_Hour.Add("9");
            }
            if ((bool)h10.IsChecked) {
                this.checkList_Hour.Add("10");
            }

            long year = MainWindow.GetSelectedParentID(this.w);
            MainWindow.callFillterRowDayAndHour(this.w, this.checkList_Days, this.checkList_Hour, this.tbxSubjectFillter.Text, year);
        }

        /// <summary>
        /// Public entry point that rebuilds both lists from the current box states before
        /// filtering, so its result does not depend on which handler ran last; the Filter button
        /// calls it.
        /// </summary>
        public void setFillterRowDayAndHour() {
            this.checkList_Days = new List<string>();

            if ((bool)mon.IsChecked) {
                this.checkList_Days.Add("月");
            }
            if ((bool)tue.IsChecked) {
                this.checkList_Days.Add("火");
            }
            if ((bool)wed.IsChecked) {
                this.checkList_Days.Add("水");
            }
            if ((bool)thu.IsChecked) {
                this.checkList_Days.Add("木");
            }
            if ((bool)fri.IsChecked) {
                this.checkList_Days.Add("金");
            }
            if ((bool)sat.IsChecked) {
                this.checkList_Days.Add("土");
            }
            if ((bool)sun.IsChecked) {
                this.checkList_Days.Add("日");
            }

            // The hour list is built after the day list, so both are complete before the single
            // filter call below.
            this.checkList_Hour = new List<string>();

            if ((bool)h1.IsChecked) {
                this.checkList_Hour.Add("1");
            }
            if ((bool)h2.IsChecked) {
                this.checkList_Hour.Add("2");
            }
            if ((bool)h3.IsChecked) {
                this.checkList_Hour.Add("3");
            }
            if ((bool)h4.IsChecked) {
                this.checkList_Hour.Add("4");
            }
            if ((bool)h5.IsChecked) {
                this.checkList_Hour.Add("5");
            }
            if ((bool)h6.IsChecked) {
                this.checkList_Hour.Add("6");
            }
            if ((bool)h7.IsChecked) {
                this.checkList_Hour.Add("7");
            }
            if ((bool)h8.IsChecked) {
                this.checkList_Hour.Add("8");
            }
            if ((bool)h9.IsChecked) {
                this.checkList_Hour.Add("9");
            }
            if ((bool)h10.IsChecked) {
                this.checkList_Hour.Add("10");
            }

            // Unlike the box handlers, this reads the year value from the window's
            // selectDataUnitID_Year field instead of calling GetSelectedParentID.
            long year = this.w.selectDataUnitID_Year;
            MainWindow.callFillterRowDayAndHour(this.w, this.checkList_Days, this.checkList_Hour, this.tbxSubjectFillter.Text, year);
        }




        private void btnFillter_Click(object sender, RoutedEventArgs e) {
            this.setFillterRowDayAndHour();
        }





        /// <summary>
        /// Unchecks all seven day boxes and replaces the stored day list with an empty one. No
        /// filter call is made here, so the filter runs again only when another handler or
        /// setFillterRowDayAndHour next passes the lists.
        /// </summary>
        private void btnReset_Days_Click(object sender, RoutedEventArgs e) {
            mon.IsChecked = false;
            tue.IsChecked = false;
            wed.IsChecked = false;
            thu.IsChecked = false;
            fri.IsChecked = false;
            sat.IsChecked = false;
            sun.IsChecked = false;
            this.checkList_Days = new List<string>();
            long year = MainWindow.GetSelectedParentID(this.w);
        }

        /// <summary>
        /// Same as the day reset for the ten numbered boxes; the emptied checkList_Hour is what the
        /// next day change or filter call sends.
        /// </summary>
        private void btnReset_Hour_Click(object sender, RoutedEventArgs e) {
            h1.IsChecked = false;
            h2.IsChecked = false;
            h3.IsChecked = false;
            h4.IsChecked = false;
            h5.IsChecked = false;
            h6.IsChecked = false;
            h7.IsChecked = false;
            h8.IsChecked = false;
            h9.IsChecked = false;
            h10.IsChecked = false;
            this.checkList_Hour = new List<string>();
            long year = MainWindow.GetSelectedParentID(this.w);
        }

        /// <summary>
        /// Clears both groups, both lists and the text box, then filters once with two empty lists
        /// and an empty string. The year value is taken from GetSelectedParentID before the
        /// numbered boxes are cleared.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            mon.IsChecked = false;
            tue.IsChecked = false;
            wed.IsChecked = false;
            thu.IsChecked = false;
            fri.IsChecked = false;
            sat.IsChecked = false;
            sun.IsChecked = false;
            this.checkList_Days = new List<string>();
            long year = MainWindow.GetSelectedParentID(this.w);
            h1.IsChecked = false;
            h2.IsChecked = false;
            h3.IsChecked = false;
            h4.IsChecked = false;
            h5.IsChecked = false;
            h6.IsChecked = false;
            h7.IsChecked = false;
            h8.IsChecked = false;
            h9.IsChecked = false;
            h10.IsChecked = false;
            this.checkList_Hour = new List<string>();
            // The text box is emptied as well; the call below passes "" directly rather than
            // reading the box back.
            this.tbxSubjectFillter.Text = "";

            MainWindow.callFillterRowDayAndHour(this.w, this.checkList_Days, this.checkList_Hour, "", year);
        }

        /// <summary>
        /// Lets a click on a text block toggle mon. Only an exact true takes the first branch, so
        /// true becomes false, while false or null becomes true.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp_mon(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (mon.IsChecked == true) {
                mon.IsChecked = false;
            }
            else {
                mon.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_tue(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (tue.IsChecked == true) {
                tue.IsChecked = false;
            }
            else {
                tue.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_wed(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (wed.IsChecked == true) {
                wed.IsChecked = false;
            }
            else {
                wed.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_thu(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (thu.IsChecked == true) {
                thu.IsChecked = false;
            }
            else {
                thu.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_fri(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (fri.IsChecked == true) {
                fri.IsChecked = false;
            }
            else {
                fri.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_sat(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (sat.IsChecked == true) {
                sat.IsChecked = false;
            }
            else {
                sat.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_sun(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (sun.IsChecked == true) {
                sun.IsChecked = false;
            }
            else {
                sun.IsChecked = true;
            }
        }

        /// <summary>
        /// Same toggle for h1; the other text block handlers differ only in the box they flip.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp_h1(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (h1.IsChecked == true) {
                h1.IsChecked = false;
            }
            else {
                h1.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h2(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (h2.IsChecked == true) {
                h2.IsChecked = false;
            }
            else {
                h2.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h3(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (h3.IsChecked == true) {
                h3.IsChecked = false;
            }
            else {
                h3.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h4(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (h4.IsChecked == true) {
                h4.IsChecked = false;
            }
            else {
                h4.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h5(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (h5.IsChecked == true) {
                h5.IsChecked = false;
            }
            else {
                h5.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h6(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (h6.IsChecked == true) {
                h6.IsChecked = false;
            }
            else {
                h6.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h7(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (h7.IsChecked == true) {
                h7.IsChecked = false;
            }
            else {
                h7.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h8(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (h8.IsChecked == true) {
                h8.IsChecked = false;
            }
            else {
                h8.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h9(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (h9.IsChecked == true) {
                h9.IsChecked = false;
            }
            else {
                h9.IsChecked = true;
            }
        }

        private void TextBlock_MouseLeftButtonUp_h10(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (h10.IsChecked == true) {
                h10.IsChecked = false;
            }
            else {
                h10.IsChecked = true;
            }
        }
    }
}
