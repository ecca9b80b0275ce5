/*
 * Saves and restores window placement (left, top, width, height and the maximized flag) for WPF
 * windows and WinForms forms. Each value is kept under a key made of the window name, an
 * underscore and a fixed suffix. SetToWindow reads the values through ConfigControler, using the
 * window's current values as defaults, then places the window. It re-centres the window on the
 * primary screen when a point 30 pixels inside its top-left corner lies outside the screen found
 * for that point. SaveToConfigFile writes the same keys back as strings, either through
 * ConfigControler or into a given UserConfig. Wpf32Window exposes a WPF window's handle as a
 * WinForms IWin32Window.
 */
using System;
using System.Drawing;
using System.Windows;
using WF = System.Windows.Forms;
using System.Windows.Interop;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Core
{
    public class WindowControler
    {
        /// <summary>
        /// The key suffixes are shared by the read and write paths, so a window name of "Main" is
        /// stored as "Main_LEFT", "Main_TOP" and so on.
        /// </summary>
        private const string KEYNAME_LEFT = "LEFT";
        private const string KEYNAME_TOP = "TOP";
        private const string KEYNAME_WIDTH = "WIDTH";
        private const string KEYNAME_HEIGHT = "HEIGHT";
        private const string KEYNAME_MAXIMIZED = "MAXIMIZED";
        public static void SetToWindow(Window window, string windowName)
        {
            // The current window values are passed as defaults, so a missing key leaves that
            // property as it is.
            double left = ConfigControler.GetUserConfigValue<double>(windowName + "_" + KEYNAME_LEFT, window.Left);
            double top = ConfigControler.GetUserConfigValue<double>(windowName + "_" + KEYNAME_TOP, window.Top);
            double width = ConfigControler.GetUserConfigValue<double>(windowName + "_" + KEYNAME_WIDTH, window.Width);
            double height = ConfigControler.GetUserConfigValue<double>(windowName + "_" + KEYNAME_HEIGHT, window.Height);
            bool maximized = ConfigControler.GetUserConfigValue<bool>(windowName + "_" + KEYNAME_MAXIMIZED, window.WindowState == WindowState.Maximized);
            window.Left = left;
            window.Top = top;
            // The offset of 30 pixels tests a point just inside the corner rather than the corner
            // itself. In the off-screen branch the stored width and height are not applied. For
            // example, a 1920x1080 primary screen and an 800x600 window give top 240 and left 560.
            // Math.Max clamps the result to 0 when the window is larger than the screen.
            if (isLocateOut((int)window.Left + 30, (int)window.Top + 30))
            {
                double monitorWidth = SystemParameters.PrimaryScreenWidth;
                double monitorHeight = SystemParameters.PrimaryScreenHeight;
                top = (monitorHeight - window.Height) / 2;
                left = (monitorWidth - window.Width) / 2;
                window.Top = Math.Max(top, 0);
                window.Left = Math.Max(left, 0);
            }
            else
            {
                window.Width = width;
                window.Height = height;
            }
            // The maximized state is set last, after the normal position and size are in place.
            window.WindowState = maximized ? WindowState.Maximized : WindowState.Normal;
        }
        private static bool isLocateOut(int locateX, int locateY)
        {
            var checkPoint = new Point(locateX, locateY);
            WF.Screen workScreen = WF.Screen.FromPoint(checkPoint);

            // Screen.FromPoint returns the nearest screen when the point is on none, so this
            // bounds test catches points beyond every monitor. A point exactly on the right or
            // bottom edge still counts as inside.
            if (workScreen.Bounds.X > checkPoint.X || (workScreen.Bounds.X + workScreen.Bounds.Width) < checkPoint.X)
            {
                return true;
            }
            else if (workScreen.Bounds.Y > checkPoint.Y || (workScreen.Bounds.Y + workScreen.Bounds.Height) < checkPoint.Y)
            {
                return true;
            }

            return false;
        }
        public static void SaveToConfigFile(Window window, string windowName)
        {
            bool isMaximized = window.WindowState == WindowState.Maximized;
            ConfigControler.SetUserConfigValue(windowName + "_" + KEYNAME_MAXIMIZED, isMaximized.ToString());

            ConfigControler.SetUserConfigValue(windowName + "_" + KEYNAME_LEFT, window.Left.ToString());
            ConfigControler.SetUserConfigValue(windowName + "_" + KEYNAME_TOP, window.Top.ToString());
            // Width and height are written when the window is not maximized, or when both differ
            // from the rendered size. Otherwise the previously saved size stays in the config.
            if (isMaximized == false || ((window.Width != window.RenderSize.Width) && (window.Height != window.RenderSize.Height)))
            {
                ConfigControler.SetUserConfigValue(windowName + "_" + KEYNAME_WIDTH, window.Width.ToString());
                ConfigControler.SetUserConfigValue(windowName + "_" + KEYNAME_HEIGHT, window.Height.ToString());
            }
        }
        /// <summary>
        /// Works the same as the overload above, but writes into the supplied UserConfig instead of
        /// going through ConfigControler.
        /// </summary>
        public static void SaveToConfigFile(Window window, string windowName, UserConfig userConfig)
        {
            bool isMaximized = window.WindowState == WindowState.Maximized;
            userConfig.SetConfigValue(windowName + "_" + KEYNAME_MAXIMIZED, isMaximized.ToString());

            userConfig.SetConfigValue(windowName + "_" + KEYNAME_LEFT, window.Left.ToString());
            userConfig.SetConfigValue(windowName + "_" + KEYNAME_TOP, window.Top.ToString());
            if (isMaximized == false || ((window.Width != window.RenderSize.Width) && (window.Height != window.RenderSize.Height)))
            {
                userConfig.SetConfigValue(windowName + "_" + KEYNAME_WIDTH, window.Width.ToString());
                userConfig.SetConfigValue(windowName + "_" + KEYNAME_HEIGHT, window.Height.ToString());
            }
        }

        /// <summary>
        /// Restore window size and locate.
        /// </summary>
        /// <param name="form">Window form for control</param>
        /// <param name="windowName">Window's name for read config file.</param>
        public static void SetToWindow(WF.Form form, string windowName)
        {
            int left = ConfigControler.GetUserConfigValue<int>(windowName + "_" + KEYNAME_LEFT, form.Location.X);
            int top = ConfigControler.GetUserConfigValue<int>(windowName + "_" + KEYNAME_TOP, form.Location.Y);
            int width = ConfigControler.GetUserConfigValue<int>(windowName + "_" + KEYNAME_WIDTH, form.Width);
            int height = ConfigControler.GetUserConfigValue<int>(windowName + "_" + KEYNAME_HEIGHT, form.Height);
            bool maximized = ConfigControler.GetUserConfigValue<bool>(windowName + "_" + KEYNAME_MAXIMIZED, form.WindowState == WF.FormWindowState.Maximized);
            // need mutiple step to prevent link size change action
            form.Location = new Point(left, top);
            // The form's Left and Top are read after Location is assigned, so the check uses the
            // position just applied.
            if (isLocateOut(form.Left + 30, form.Top + 30))
            {
                int monitorWidth = (int)SystemParameters.PrimaryScreenWidth;
                int monitorHeight = (int)SystemParameters.PrimaryScreenHeight;
                top = (monitorHeight - form.Height) / 2;
                left = (monitorWidth - form.Width) / 2;
                form.Top = Math.Max(top, 0);
                form.Left = Math.Max(left, 0);
            }
            else
            {
                // The stored size is applied only when the restored position is on a screen.
                form.Size = new Size(width, height);
            }
            form.WindowState = maximized ? WF.FormWindowState.Maximized : WF.FormWindowState.Normal;
        }
        public static void SaveToConfigFile(WF.Form form, string windowName)
        {
            bool isMaximized = form.WindowState == WF.FormWindowState.Maximized;
            ConfigControler.SetUserConfigValue(windowName + "_" + KEYNAME_MAXIMIZED, isMaximized.ToString());

            // The form is switched to Normal for a moment, so that Location and size are read from
            // the restored bounds rather than the maximized ones. The maximized flag has already
            // been saved above, and the old state is put back at the end.
            WF.FormWindowState oldState = form.WindowState;
            form.WindowState = WF.FormWindowState.Normal;

            ConfigControler.SetUserConfigValue(windowName + "_" + KEYNAME_LEFT, form.Location.X.ToString());
            ConfigControler.SetUserConfigValue(windowName + "_" + KEYNAME_TOP, form.Location.Y.ToString());
            ConfigControler.SetUserConfigValue(windowName + "_" + KEYNAME_WIDTH, form.Width.ToString());
            ConfigControler.SetUserConfigValue(windowName + "_" + KEYNAME_HEIGHT, form.Height.ToString());

            form.WindowState = oldState;
        }
    }

    /// <summary>
    /// Lets a WPF window be passed wherever WinForms expects an IWin32Window owner.
    /// </summary>
    public class Wpf32Window : WF.IWin32Window
    {
        public IntPtr Handle { get; private set; }
        public Wpf32Window(Window wpfWindow)
        {
            // The handle is read once in the constructor, so later changes to the window's handle
            // are not reflected.
            Handle = new WindowInteropHelper(wpfWindow).Handle;
        }
    }
}
