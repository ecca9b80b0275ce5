/*
 * Drives a TWAIN scanner from a Windows Forms program and writes each scanned page as a JPEG into
 * a watched folder. Each public operation registers the instance as a message filter, disables the
 * parent form, and moves the TWAIN state up: open the manager, open the source, enable it.
 * TwainCloseAll then steps the state back down. A scan first saves the source's current
 * capabilities and then applies fixed settings. When the source reports a transfer or a close,
 * PreFilterMessage saves the pages, reopens the source to write the saved values back, and removes
 * the filter. The open and enabled flags are static, and Init must run before any TWAIN call.
 */
using Microsoft.VisualBasic;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using System;
using System.Linq;
using System.IO;
using System.Drawing;
using Core;

namespace CommonReaderBL
{
    /// <summary>
    /// While an operation runs, the instance is in the application's message filter chain.
    /// PreFilterMessage therefore sees every queued message and can hand the source's events to
    /// TWAIN before the form gets them.
    /// </summary>
    public class Twain : IMessageFilter
    {
        /// <summary>
        /// Destination for the final JPEG files. TransferPictures joins it with a number taken from
        /// the clock at transfer time.
        /// </summary>
        private string watchFolder;
        /// <summary>
        /// Scan options supplied through SetTwainSetting. SetSettings reads its duplex flag and its
        /// size index when it applies the scan settings.
        /// </summary>
        private NsTwSettings nstSetting;
        private Form parentForm;
        /// <summary>
        /// Identity this program presents as the origin of every TWAIN call. Init fills it.
        /// </summary>
        private TwIdentity appId;
        /// <summary>
        /// Identity of the data source. The select and default-identity calls fill it, and it is
        /// the destination of every source call. An Id of zero makes PassMessage and
        /// TransferPictures act as if no source exists.
        /// </summary>
        private TwIdentity srcds;
        /// <summary>
        /// Buffers reused to forward window messages. PassMessage copies a message into winmsg_m
        /// and marshals it into the unmanaged block at evtmsg.EventPtr. The source then writes its
        /// reply code back into evtmsg.Message.
        /// </summary>
        private WINMSG_S winmsg_m;
        private TwEvent evtmsg;
        /// <summary>
        /// Static, so every instance shares the same three flags: manager open, source open, source
        /// enabled. The Open and Close helpers check and flip these flags, so each step does
        /// nothing or fails when the flags do not match what it expects.
        /// </summary>
        public static ScannerState sState;
        /// <summary>
        /// Parent window handle, copied once the manager opens. It is used as ParentHand whenever
        /// the source is enabled.
        /// </summary>
        private IntPtr hwnd;
        /// <summary>
        /// Kept after enabling because CloseUI disables the source with this same structure.
        /// </summary>
        private TwUserInterface guif;
        /// <summary>
        /// Pending-transfer record. EndXfer fills its Count with the number of pages still waiting,
        /// and that count drives the loop in TransferPictures.
        /// </summary>
        private TwPendingXfers pxfr;
        private IntPtr parentFormsHandle;
        private TwainInfo _TwainInfo;
        /// <summary>
        /// True while this instance is registered with AddMessageFilter and the form is disabled.
        /// Every exit path tests it, so the filter is removed and the form re-enabled once only.
        /// </summary>
        private bool msgfilter;
        /// <summary>
        /// Set by StopFeeder and cleared only by Init. While it is true, the transfer loop fetches
        /// no further pages.
        /// </summary>
        private bool stopsFeeder;

        /// <summary>
        /// GDI+ encoder list, loaded once for the type. GetCodecClsid searches it for the encoder
        /// that matches a file extension.
        /// </summary>
        private static ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

        /// <summary>
        /// Each TWAIN import below binds ordinal 1 of twain_32.dll, the manager's single entry
        /// point. The imports differ only in the type of the last argument, so each signature fits
        /// one family of data-group, data-argument and message triplets. The origin is always
        /// appId. The destination is a zero pointer for manager calls and srcds for source calls.
        /// </summary>
        [DllImport("twain_32.dll", EntryPoint = "#1", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern TwRC DSMparent([In(), Out()] TwIdentity origin, IntPtr zeroptr, TwDG dg, TwDAT dat, TwMSG msg, ref IntPtr refptr);

        [DllImport("twain_32.dll", EntryPoint = "#1", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern TwRC DSMident([In(), Out()] TwIdentity origin, IntPtr zeroptr, TwDG dg, TwDAT dat, TwMSG msg, [In(), Out()] TwIdentity idds);

        [DllImport("twain_32.dll", EntryPoint = "#1", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern TwRC DSMstatus([In(), Out()] TwIdentity origin, IntPtr zeroptr, TwDG dg, TwDAT dat, TwMSG msg, [In(), Out()] TwStatus dsmstat);

        [DllImport("twain_32.dll", EntryPoint = "#1", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern TwRC DSstatus([In(), Out()] TwIdentity origin, [In()] TwIdentity dest, TwDG dg, TwDAT dat, TwMSG msg, [In(), Out()] TwStatus dsmstat);

        [DllImport("twain_32.dll", EntryPoint = "#1", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern TwRC DSuserif([In(), Out()] TwIdentity origin, [In(), Out()] TwIdentity dest, TwDG dg, TwDAT dat, TwMSG msg, TwUserInterface guif);

        [DllImport("twain_32.dll", EntryPoint = "#1", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern TwRC DSevent([In(), Out()] TwIdentity origin, [In(), Out()] TwIdentity dest, TwDG dg, TwDAT dat, TwMSG msg, ref TwEvent evt);

        [DllImport("twain_32.dll", EntryPoint = "#1", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern TwRC DSixfer([In(), Out()] TwIdentity origin, [In()] TwIdentity dest, TwDG dg, TwDAT dat, TwMSG msg, ref IntPtr hbitmap);

        [DllImport("twain_32.dll", EntryPoint = "#1", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern TwRC DSpxfer([In(), Out()] TwIdentity origin, [In()] TwIdentity dest, TwDG dg, TwDAT dat, TwMSG msg, [In(), Out()] TwPendingXfers pxfr);

        [DllImport("twain_32.dll", EntryPoint = "#1", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern TwRC DScap([In(), Out()] TwIdentity origin, [In()] TwIdentity dest, TwDG dg, TwDAT dat, TwMSG msg, [In(), Out()] TwCapability capa);

        [DllImport("twain_32.dll", EntryPoint = "#1", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern TwRC DSilayout([In(), Out()] TwIdentity origin, [In()] TwIdentity dest, TwDG dg, TwDAT dat, TwMSG msg, [In(), Out()] TwImageLayout layout);

        /// <summary>
        /// PassMessage uses these to fill the time and cursor fields of the forwarded MSG, because
        /// a Forms Message carries neither value.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern int GetMessageTime();

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern int GetMessagePos();

        /// <summary>
        /// Global-memory calls that lock and release handles from the source: capability containers
        /// in GetParam and native image handles in TransferPictures.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern IntPtr GlobalAlloc(int flags, int size);

        [DllImport("kernel32", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern IntPtr GlobalLock(IntPtr handle);

        [DllImport("kernel32", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern bool GlobalUnlock(IntPtr handle);

        [DllImport("kernel32", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern IntPtr GlobalFree(IntPtr handle);

        /// <summary>
        /// Flat GDI+ calls used by SaveDIBAs. They build a bitmap from a DIB header and a pixel
        /// pointer, save it with an encoder CLSID, and then release it.
        /// </summary>
        [DllImport("gdiplus", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern int GdipCreateBitmapFromGdiDib(IntPtr bminfo, IntPtr pixdat, ref IntPtr image);

        [DllImport("gdiplus", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int GdipSaveImageToFile(IntPtr image, string filename, [In()] ref Guid clsid, IntPtr encparams);

        [DllImport("gdiplus", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern int GdipDisposeImage(IntPtr image);

        /// <summary>
        /// SetSettings reads the stored settings while it applies values, so call this before
        /// StartScanning(true) for the duplex and size choices to take effect.
        /// </summary>
        public void SetTwainSetting(NsTwSettings nstSetting)
        {
            this.nstSetting = nstSetting;
        }

        /// <summary>
        /// StartReadersTimerEvent fires once before the first page is fetched. ReturnProcessEvent
        /// fires after each page is saved. CallReadersStopWatchingProcessEvent fires when a
        /// transfer ends, on both the normal path and the exception path.
        /// </summary>
        public event Action StartReadersTimerEvent;
        public event Action CallReadersStopWatchingProcessEvent;
        public event Action ReturnProcessEvent;

        /// <summary>
        /// Full paths of the JPEGs written by TransferPictures. Nothing in this class clears the
        /// list, so it grows across scans made with the same instance.
        /// </summary>
        ArrayList imgNameList = new ArrayList();
        /// <summary>
        /// Number of image handles collected by the latest transfer run; read through ImgCount.
        /// </summary>
        int _imgCount = 0;

        /// <summary>
        /// Only stores the form and the folder. Init must follow before any TWAIN call, because
        /// Init creates the identities and the message buffer.
        /// </summary>
        public Twain(Form parentForm, String watchFolder)
        {

            this.parentForm = parentForm;
            this.watchFolder = watchFolder;
        }

        /// <summary>
        /// Builds the program's identity, an empty source identity and the unmanaged buffer that
        /// PassMessage writes into. It then clears the shared flags and the cached source details.
        /// The flags are cleared without closing anything, so call Init only while no session is
        /// open.
        /// </summary>
        public void Init(IntPtr pFormsHandle)
        {

            appId = new TwIdentity();
            appId.Id = IntPtr.Zero;
            appId.Version.MajorNum = 1;
            appId.Version.MinorNum = 1;
            appId.Version.Language = 13;
            appId.Version.Country = 81;
            appId.Version.Info = Application.ProductVersion.ToString();
            appId.ProtocolMajor = 1;
            appId.ProtocolMinor = 9;
            // Announces the image and control groups, which are the only two groups this class
            // uses.
            appId.SupportedGroups = (int)(TwDG.Image | TwDG.Control);
            appId.Manufacturer = "Drasanor";
            appId.ProductFamily = "DrasanorE";
            appId.ProductName = "NsScnReader";

            // Id stays zero until a manager call fills in this identity. PassMessage and
            // TransferPictures read a zero Id as "no source".
            srcds = new TwIdentity();
            srcds.Id = IntPtr.Zero;

            // Allocated once, with the size of winmsg_m. PassMessage overwrites it for every
            // message and never reallocates it.
            evtmsg.EventPtr = Marshal.AllocHGlobal(Marshal.SizeOf(winmsg_m));

            sState.isOpenDSM = false; ;
            sState.isOpenDS = false;
            sState.isEnabledDS = false;

            parentFormsHandle = pFormsHandle;
            stopsFeeder = false;

            // Empty strings rather than null, so the manufacturer tests in SetSettings neither
            // throw nor match. SetSettings therefore takes its generic branch until
            // GetDataSourceDetails fills these fields.
            _TwainInfo = new TwainInfo();
            _TwainInfo.Manufacturer = "";
            _TwainInfo.ProductFamily = "";
            _TwainInfo.ProductName = "";
            _TwainInfo.ProtocolMajor = "";
            _TwainInfo.ProtocolMinor = "";
            _TwainInfo.SupportedGroups = "";
            _TwainInfo.Version = "";
        }

        /// <summary>
        /// Holds the details from the last successful GetDataSourceDetails. SetSettings uses
        /// Manufacturer and ProductName here to choose device-specific steps, and StartScanning
        /// uses ProductName to skip the paper check.
        /// </summary>
        public TwainInfo TwainInfo
        {
            get { return _TwainInfo; }
        }

        /// <summary>
        /// スキャンソースを選択する
        /// </summary>
        public NsTwainReturnCode SelectDataSource()
        {
            // Shows the manager's source-selection dialog, then closes everything again; the
            // chosen identity stays in srcds for later OpenDS calls. Each stage has its own try
            // block, so failure at that stage removes the filter, re-enables the form and returns
            // a code for that stage. OpenDSM fails when the shared flag already says open, so this
            // returns FailToOpenDSM while another session is active.
            try
            {
                if (!msgfilter)
                {
                    msgfilter = true;
                    Application.AddMessageFilter(this);
                    // The form stays disabled until an exit path calls SetParentFormsEnable(true),
                    // so the user cannot start a second operation in the meantime.
                    SetParentFormsEnable(false);
                }
            }
            catch
            {
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
                return NsTwainReturnCode.FailToOpenDSM;
            }

            try
            {
                if (!OpenDSM())
                {
                    if (msgfilter)
                    {
                        Application.RemoveMessageFilter(this);
                        msgfilter = false;
                        SetParentFormsEnable(true);
                    }
                    return NsTwainReturnCode.FailToOpenDSM;
                }
            }
            catch
            {
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
                return NsTwainReturnCode.FailToOpenDSM;
            }

            try
            {
                // SelectSource returns false on Cancel and also when the TWAIN sample source is
                // chosen. TwainCloseAll then closes the manager that was opened just above.
                if (!SelectSource())
                {
                    if (msgfilter)
                    {
                        Application.RemoveMessageFilter(this);
                        msgfilter = false;
                        SetParentFormsEnable(true);
                    }
                    TwainCloseAll();
                    return NsTwainReturnCode.FailToSlectDataSource;
                }
            }
            catch
            {
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
                TwainCloseAll();
                return NsTwainReturnCode.FailToSlectDataSource;
            }

            try
            {
                // On success the method returns with the manager and the source both closed and
                // the filter removed.
                TwainCloseAll();
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
            }
            catch
            {
                TwainCloseAll();
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
                return NsTwainReturnCode.FailToSlectDataSource;
            }
            return NsTwainReturnCode.rc_OK;
        }

        /// <summary>
        /// スキャナ情報を取得する
        /// </summary>
        public NsTwainReturnCode GetDataSourceDetails()
        {
            // Opens the manager, asks it for the default source identity and copies that identity
            // into TwainInfo, then closes again. The source itself is never opened, so closing
            // only has to deal with the manager.
            try
            {
                if (!msgfilter)
                {
                    msgfilter = true;
                    Application.AddMessageFilter(this);
                    SetParentFormsEnable(false);
                }
            }
            catch
            {
                if (msgfilter)
                {
                    msgfilter = false;
                    Application.RemoveMessageFilter(this);
                    SetParentFormsEnable(true);
                }
                return NsTwainReturnCode.FailToOpenDSM;
            }
            try
            {
                if (!OpenDSM())
                {
                    if (msgfilter)
                    {
                        Application.RemoveMessageFilter(this);
                        msgfilter = false;
                        SetParentFormsEnable(true);
                    }
                    return NsTwainReturnCode.FailToOpenDSM;
                }
            }
            catch
            {
                if (msgfilter)
                {
                    msgfilter = false;
                    Application.RemoveMessageFilter(this);
                    SetParentFormsEnable(true);
                }
                return NsTwainReturnCode.FailToOpenDSM;
            }

            try
            {
                // GetTwainInfo also returns false for the TWAIN sample source. That case reports
                // FailToGetTwainInfo, and TwainInfo keeps its earlier values.
                if (!GetTwainInfo())
                {
                    TwainCloseAll();
                    if (msgfilter)
                    {
                        Application.RemoveMessageFilter(this);
                        msgfilter = false;
                        SetParentFormsEnable(true);
                    }
                    return NsTwainReturnCode.FailToGetTwainInfo;
                }
            }
            catch
            {
                TwainCloseAll();
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
                return NsTwainReturnCode.FailToGetTwainInfo;
            }
            try
            {
                TwainCloseAll();
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
            }
            catch
            {
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
                return NsTwainReturnCode.FailToOpenDS;
            }
            return NsTwainReturnCode.rc_OK;
        }

        /// <summary>
        /// スキャン設定を反映する
        /// </summary>
        public NsTwainReturnCode StartScanning(Boolean isStartScanning)
        {
            // With true, it opens the manager and the source, saves the current capabilities into
            // lastSettings, applies the scan settings, waits for paper and enables the source. It
            // then returns with everything still open and the filter installed; pages arrive later
            // through PreFilterMessage. With false, it opens the manager and the source only to
            // write lastSettings back, closes them, and returns rc_OK without removing the filter
            // or re-enabling the form.
            try
            {
                if (!msgfilter)
                {
                    msgfilter = true;
                    Application.AddMessageFilter(this);
                    SetParentFormsEnable(false);
                }
            }
            catch
            {
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
                return NsTwainReturnCode.FailToOpenDSM;
            }
            try
            {
                if (!OpenDSM())
                {
                    if (msgfilter)
                    {
                        Application.RemoveMessageFilter(this);
                        msgfilter = false;
                        SetParentFormsEnable(true);
                    }
                    return NsTwainReturnCode.FailToOpenDSM;
                }
            }
            catch
            {
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
                return NsTwainReturnCode.FailToOpenDSM;
            }


            try
            {
                // OpenDS opens whatever identity srcds currently holds, from an earlier selection
                // or still blank. A failure closes the manager that was opened just above.
                if (!OpenDS())
                {
                    TwainCloseAll();
                    if (msgfilter)
                    {
                        Application.RemoveMessageFilter(this);
                        msgfilter = false;
                        SetParentFormsEnable(true);
                    }
                    return NsTwainReturnCode.FailToOpenDS;
                }
            }
            catch
            {
                TwainCloseAll();
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
                return NsTwainReturnCode.FailToOpenDS;
            }

            try
            {
                if (isStartScanning)
                {
                    // GetSetting must run before SetSetting. It captures the values that
                    // SetLastSetting writes back when the session ends.
                    SetSettings(SetMode.GetSetting);
                    SetSettings(SetMode.SetSetting);
                }
                else
                {
                    // The restore path used when a session ends. PreFilterMessage calls this
                    // branch while msgfilter is still true, so the filter is not added again here,
                    // and the caller removes it afterwards.
                    SetSettings(SetMode.SetLastSetting);
                    TwainCloseAll();
                    return NsTwainReturnCode.rc_OK;
                }
            }
            catch
            {
                // If applying settings throws, the method still tries the restore, closes
                // everything and reports rc_OK.
                SetSettings(SetMode.SetLastSetting);
                TwainCloseAll();
                return NsTwainReturnCode.rc_OK;
            }

            // Counts paper checks. It ends below 3 when a check finds paper or when the check is
            // skipped, and it reaches 3 after three empty checks.
            int totalRetryCounts = 0;

            try
            {
                // The feeder is not checked for the source with this product name. The count stays
                // at 0, so the source is enabled directly.
                if (_TwainInfo.ProductName != "Caminacs W NS-CA2")
                {
                    // A prompt follows every failed check, including the third. Example: the first
                    // check is empty, the prompt is shown and dismissed, and the second check
                    // finds paper. The loop breaks with the count at 1 and OpenUI runs.
                    for (totalRetryCounts = 0; totalRetryCounts < 3; totalRetryCounts++)
                    {
                        if (GetFeederLoaded())
                        {
                            break;
                        }

                        MessageBox.Show("シートがセットされていません" + "\r\n" + "シートをスキャナにセットし、OKボタンをクリックしてください"
                                           , ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                           , MessageBoxButtons.OK
                                           , MessageBoxIcon.Information);
                    }
                }
            }
            catch
            {
                TwainCloseAll();
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
                return NsTwainReturnCode.FailToOpenUI;
            }
            // On success the manager and source stay open and enabled. TwainCloseAll is left to
            // PreFilterMessage, which runs it when the source reports a transfer or a close.
            if (totalRetryCounts < 3)
            {
                if (!OpenUI())
                {
                    TwainCloseAll();
                    if (msgfilter)
                    {
                        Application.RemoveMessageFilter(this);
                        msgfilter = false;
                        SetParentFormsEnable(true);
                    }
                    return NsTwainReturnCode.FailToOpenUI;
                }
                else
                {
                    return NsTwainReturnCode.rc_OK;
                }
            }
            else
            {
                // Three empty checks in a row end the attempt. The user is told, everything is
                // closed and FailToGetFeederLoaded is returned.
                MessageBox.Show("規定回数試行しましたが、正常に動作しないためスキャンを停止します"
                                   , ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                   , MessageBoxButtons.OK
                                   , MessageBoxIcon.Information);
                TwainCloseAll();
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
                return NsTwainReturnCode.FailToGetFeederLoaded;
            }
        }

        /// <summary>
        /// TWAIN情報及びスキャン設定を表示する
        /// </summary>
        public NsTwainReturnCode ShowTwainsUserInterface()
        {
            // Enables the source's settings dialog only (EnableDSUIOnly), with ShowUI 1 and
            // ModalUI 0. It returns with the manager, source and filter still active.
            // PreFilterMessage later receives CloseDSOK or CloseDSReq and ends the session.
            if (!msgfilter)
            {
                msgfilter = true;
                Application.AddMessageFilter(this);
                SetParentFormsEnable(false);
            }

            if (!OpenDSM())
            {
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
                return NsTwainReturnCode.FailToOpenDSM;
            }

            if (!OpenDS())
            {
                TwainCloseAll();
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
                return NsTwainReturnCode.FailToOpenDS;
            }

            // When the shared flags show the source not open or already enabled, it returns
            // rc_None without closing anything.
            if (sState.isOpenDSM && sState.isOpenDS && !sState.isEnabledDS)
            {
                guif = new TwUserInterface();
                guif.ShowUI = 1;
                guif.ModalUI = 0;
                guif.ParentHand = hwnd;
                if (TwRC.Success == DSuserif(appId, srcds, TwDG.Control, TwDAT.UserInterface, TwMSG.EnableDSUIOnly, guif))
                {
                    sState.isEnabledDS = true;
                    return NsTwainReturnCode.rc_OK;
                }
                else
                {
                    TwainCloseAll();
                    if (msgfilter)
                    {
                        Application.RemoveMessageFilter(this);
                        msgfilter = false;
                        SetParentFormsEnable(true);
                    }
                    return NsTwainReturnCode.FailToEnableDSUIOnly;
                }
            }
            else return NsTwainReturnCode.rc_None;
        }

        /// <summary>
        /// スキャンUIを強制的に全て閉じる
        /// </summary>
        public void TwainCloseAll()
        {
            // Steps down in the order TWAIN's states need: disable the source, close the source,
            // close the manager. Each helper checks its own flag and swallows errors, so a step
            // that fails keeps its flag set and the later steps still run.
            try
            {
                CloseUI();
                CloseDS();
                CloseDSM();
            }
            catch { }
        }

        /// <summary>
        /// This helper and the two after it raise their events only when a handler is attached.
        /// They are virtual, so a subclass can change the notification.
        /// </summary>
        protected virtual void StartReadersTimer()
        {
            if (StartReadersTimerEvent != null)
            {
                StartReadersTimerEvent();
            }
        }

        protected virtual void CallReadersStopWatchingProcess()
        {
            if (CallReadersStopWatchingProcessEvent != null)
            {
                CallReadersStopWatchingProcessEvent();
            }
        }

        protected virtual void ReturnProcess()
        {
            if (ReturnProcessEvent != null)
            {
                ReturnProcessEvent();
            }
        }

        /// <summary>
        /// Every call that passes false is paired, on each exit path, with a call that passes true.
        /// The form stays disabled only while the filter is installed.
        /// </summary>
        protected virtual void SetParentFormsEnable(bool enable)
        {
            parentForm.Enabled = enable;
        }

        /// <summary>
        /// メッセージをフィルタするメソッド　引数のメッセージの有無に伴い戻り値を返します
        /// </summary>
        public Boolean PreFilterMessage(ref Message m)
        {
            // Called for every queued message while the filter is installed. It returns false, so
            // the form gets the message, only when the source does not claim it or forwarding
            // throws. Every claimed message is consumed, whatever command it yields. A transfer, a
            // close request or a close confirmation ends the session: close everything, restore
            // settings through StartScanning(false), then remove the filter and re-enable the
            // form.
            TwainCommand cmd;

            try
            {
                cmd = PassMessage(m);
                if (cmd == TwainCommand.Not)
                {
                    return false;
                }
            }
            catch
            {
                // If forwarding throws, the session is torn down the same way and the message goes
                // on to the form.
                TwainCloseAll();
                StartScanning(false);
                if (msgfilter)
                {
                    Application.RemoveMessageFilter(this);
                    msgfilter = false;
                    SetParentFormsEnable(true);
                }
                return false;
            }

            switch (cmd)
            {
                // The source asks to be closed. The capability values saved before the session are
                // written back unchanged.
                case TwainCommand.CloseRequest:
                    try
                    {
                        TwainCloseAll();
                        StartScanning(false);
                        if (msgfilter)
                        {
                            Application.RemoveMessageFilter(this);
                            msgfilter = false;
                            SetParentFormsEnable(true);
                        }
                    }
                    catch
                    {
                        TwainCloseAll();
                        StartScanning(false);
                        if (msgfilter)
                        {
                            Application.RemoveMessageFilter(this);
                            msgfilter = false;
                            SetParentFormsEnable(true);
                        }
                    }
                    break;
                case TwainCommand.CloseOk:
                    try
                    {
                        // The values chosen in the dialog are read first, so the write-back below
                        // keeps them.
                        CloseUI();
                        SetSettings(SetMode.GetSetting);
                        TwainCloseAll();
                        StartScanning(false);
                        if (msgfilter)
                        {
                            Application.RemoveMessageFilter(this);
                            msgfilter = false;
                            SetParentFormsEnable(true);
                        }
                    }
                    catch
                    {
                        TwainCloseAll();
                        StartScanning(false);
                        if (msgfilter)
                        {
                            Application.RemoveMessageFilter(this);
                            msgfilter = false;
                            SetParentFormsEnable(true);
                        }
                    }
                    break;
                // Device events are consumed and not acted on.
                case TwainCommand.DeviceEvent:
                    break;
                // TransferPictures runs inside the message filter, so the message loop waits until
                // every pending page is saved. Its returned code is not used.
                case TwainCommand.TransferReady:
                    try
                    {
                        String dummy = TransferPictures();
                        TwainCloseAll();
                        StartScanning(false);
                        if (msgfilter)
                        {
                            Application.RemoveMessageFilter(this);
                            msgfilter = false;
                            SetParentFormsEnable(true);
                        }
                    }
                    catch
                    {
                        TwainCloseAll();
                        StartScanning(false);
                        if (msgfilter)
                        {
                            Application.RemoveMessageFilter(this);
                            msgfilter = false;
                            SetParentFormsEnable(true);
                        }
                    }
                    break;
                default:
                    break;
            }
            return true;
        }

        private bool GetFeederLoaded()
        {
            // Reads the current paper-present value, and any nonzero short counts as loaded. If
            // the source does not reply with a one-value container, GetParam returns 0 and the
            // feeder reads as empty.
            TwCapability cap = new TwCapability(TwCap.CAP_FEEDERLOADED, 0, TwType.Int16);
            DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
            return ShortToBool(GetParam("CAP_FEEDERLOADED", cap.ConType, cap.Handle));
        }

        /// <summary>
        /// DSMを開く
        /// </summary>
        /// <returns>True：DSM正常書き込み</returns>
        private bool OpenDSM()
        {
            // Returns false when the shared flag already says open, so callers treat a second open
            // as failure. The parent handle is passed by reference and is copied to hwnd only
            // after Success.
            if (!sState.isOpenDSM)
            {
                try
                {
                    if (DSMparent(appId, System.IntPtr.Zero, TwDG.Control, TwDAT.Parent, TwMSG.OpenDSM, ref parentFormsHandle) == TwRC.Success)
                    {
                        hwnd = parentFormsHandle;
                        sState.isOpenDSM = true;
                        return true;

                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// DSMを閉じる
        /// </summary>
        /// <returns>True：DSM正常クローズ</returns>
        private bool CloseDSM()
        {
            // The flag is cleared only on Success. After a failed close the state stays marked
            // open, and every later OpenDSM fails.
            if (sState.isOpenDSM)
            {
                try
                {
                    if (DSMparent(appId, System.IntPtr.Zero, TwDG.Control, TwDAT.Parent, TwMSG.CloseDSM, ref parentFormsHandle) == TwRC.Success)
                    {
                        sState.isOpenDSM = false;
                        return true;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// TWAIN情報を取得する
        /// </summary>
        /// <returns>True：ソース情報正常取得</returns>
        private bool GetTwainInfo()
        {
            // Asks the manager for its default source, written into srcds, and copies the identity
            // fields into TwainInfo as strings. The TWAIN sample source is recognised by its
            // family and product name and returns false before the cache is changed.
            if (sState.isOpenDSM)
            {
                try
                {
                    if (DSMident(appId, System.IntPtr.Zero, TwDG.Control, TwDAT.Identity, TwMSG.GetDefault, srcds) == TwRC.Success)
                    {
                        sState.isOpenDSM = true;

                        if (srcds.ProductFamily.ToString() == "TWAIN" && srcds.ProductName.ToString() == "TWAIN_32 Sample Source")
                        {
                            return false;
                        }

                        _TwainInfo.Manufacturer = srcds.Manufacturer;
                        _TwainInfo.ProductFamily = srcds.ProductFamily;
                        _TwainInfo.ProductName = srcds.ProductName;
                        _TwainInfo.ProtocolMajor = srcds.ProtocolMajor.ToString();
                        _TwainInfo.ProtocolMinor = srcds.ProtocolMinor.ToString();
                        _TwainInfo.SupportedGroups = srcds.SupportedGroups.ToString();
                        _TwainInfo.Version = srcds.Version.ToString();

                        return true;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// スキャンソースを選択する
        /// </summary>
        /// <returns>True：ソース選択完了 False：ソース未選択 ※Cancelをクリックした場合</returns>
        private bool SelectSource()
        {
            // UserSelect shows the manager's selection dialog and fills srcds with the choice.
            // Cancel returns a code other than Success, which gives false. The sample source is
            // rejected here as in GetTwainInfo.
            if (sState.isOpenDSM)
            {
                try
                {
                    if (DSMident(appId, System.IntPtr.Zero, TwDG.Control, TwDAT.Identity, TwMSG.UserSelect, srcds) == TwRC.Success)
                    {
                        sState.isOpenDSM = true;

                        if (srcds.ProductFamily.ToString() == "TWAIN" && srcds.ProductName.ToString() == "TWAIN_32 Sample Source")
                        {
                            return false;
                        }

                        return true;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// DSを開く
        /// </summary>
        /// <returns>True：DS正常書き込み</returns>
        private bool OpenDS()
        {
            // Requires the manager to be open and the source to be closed, so repeating the call
            // without closing first returns false.
            if (sState.isOpenDSM && !sState.isOpenDS)
            {
                try
                {
                    if (DSMident(appId, System.IntPtr.Zero, TwDG.Control, TwDAT.Identity, TwMSG.OpenDS, srcds) == TwRC.Success)
                    {
                        sState.isOpenDS = true;
                        return true;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// DSを閉じる
        /// </summary>
        /// <returns>True：DS正常クローズ</returns>
        private bool CloseDS()
        {
            // The flag is cleared only on Success, so after a failed close OpenDS stays blocked
            // until a close succeeds.
            if (sState.isOpenDS)
            {
                try
                {
                    if (DSMident(appId, System.IntPtr.Zero, TwDG.Control, TwDAT.Identity, TwMSG.CloseDS, srcds) == TwRC.Success)
                    {
                        sState.isOpenDS = false;
                        return true;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// ユーザーインターフェースを開く
        /// </summary>
        /// <returns>True：ユーザーインターフェースを正常表示</returns>
        private bool OpenUI()
        {
            // ShowUI takes the local True, which holds 0, so TWAIN is asked to enable the source
            // without its own dialog. ModalUI 0 makes the request non-modal. guif is kept so
            // CloseUI disables the source with the same structure.
            short True = 0;

            if (sState.isOpenDSM && sState.isOpenDS && !sState.isEnabledDS)
            {
                try
                {
                    guif = new TwUserInterface();
                    guif.ShowUI = True;
                    guif.ModalUI = 0;
                    guif.ParentHand = hwnd;
                    if (TwRC.Success == DSuserif(appId, srcds, TwDG.Control, TwDAT.UserInterface, TwMSG.EnableDS, guif))
                    {
                        sState.isEnabledDS = true;
                        return true;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// ユーザーインターフェイスを閉じる
        /// </summary>
        /// <returns>True：ユーザーインターフェイスを閉じる</returns>
        private bool CloseUI()
        {
            // Disables an enabled source. TWAIN's state order needs this before CloseDS, so
            // TwainCloseAll calls it first.
            if (sState.isEnabledDS)
            {
                try
                {
                    if (TwRC.Success == DSuserif(appId, srcds, TwDG.Control, TwDAT.UserInterface, TwMSG.DisableDS, guif))
                    {
                        sState.isEnabledDS = false;
                        return true;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// コンディションコードを取得する
        /// </summary>
        /// <returns>True：取得した</returns>
        private bool GetConditionCode()
        {
            TwStatus currentStatus = new TwStatus();
            currentStatus.ConditionCode = 0;
            currentStatus.Reserved = 0;
            short rc = (short)DSstatus(appId, srcds, TwDG.Control, TwDAT.Status, TwMSG.Get, currentStatus);
            return true;
        }

        /// <summary>
        ///  CapabilityからTWAIN値を取得する
        /// </summary>
        /// <param name="capName">Capability の名前</param>
        /// <param name="type">Capability の型</param>
        /// <param name="hdl">Capability のhandle</param>
        /// <returns>Capability から取れた値</returns>
        private short GetParam(String capName, TwOn type, IntPtr hdl)
        {
            // Reads a capability value that the source returned in a one-value container. It locks
            // the handle, reads the 16-bit item type at offset 0 and the 32-bit item at offset 2,
            // and truncates the item to a short. Example: 300 stays 300, but 70000 becomes 4464.
            // For Fix32 values the low 16 bits are the whole part, so 150.5 reads as 150. For
            // other container types the result is 0.
            short Ret = 0;
            bool bUnlock = false;

            try
            {
                switch (type)
                {
                    case TwOn.One:
                        TwOneValue oneV = new TwOneValue();
                        IntPtr bufPtr = GlobalLock(hdl);
                        bUnlock = true;
                        oneV.ItemType = Marshal.ReadInt16(bufPtr, 0);
                        oneV.Item = Marshal.ReadInt32(bufPtr, 2);
                        Ret = (short)oneV.Item;
                        break;
                }

            }
            catch { }

            try
            {
                // Unlocking and freeing happen only after a lock, so the handle from the container
                // is released here and must not be used afterwards.
                if (bUnlock)
                {
                    GlobalUnlock(hdl);
                    GlobalFree(hdl);
                }
            }
            catch { }

            return Ret;
        }

        /// <summary>
        /// GetSetting saves values into lastSettings, SetSetting applies this class's scan values,
        /// and SetLastSetting writes the saved values back.
        /// </summary>
        private enum SetMode
        {
            GetSetting,
            SetSetting,
            SetLastSetting
        }

        /// <summary>
        /// Holds the capability values that SetSettings(GetSetting) captures and
        /// SetSettings(SetLastSetting) writes back.
        /// </summary>
        private struct TwainScannerSettingParams
        {
            public TwUN ICAP_UNITS;
            public short CAP_FEEDERENABLED;
            public short CAP_AUTOFEED;
            public short CAP_DUPLEXENABLED;
            public bool CAP_AUTOSCAN;
            public short ICAP_BITDEPTH;
            public TwBR ICAP_BITDEPTHREDUCTION;
            public short ICAP_BRIGHTNESS;
            public short ICAP_CONTRAST;
            public TwFT ICAP_FILTER;
            public TwFF ICAP_IMAGEFILEFORMAT;
            public TwLS ICAP_LIGHTSOURCE;
            public TwOR ICAP_ORIENTATION;
            public TwPT ICAP_PIXELTYPE;
            public short ICAP_ROTATION;
            public TwSS ICAP_SUPPORTEDSIZES;
            public short ICAP_THRESHOLD;
            public short ICAP_XRESOLUTION;
            public short ICAP_YRESOLUTION;
            public TwCP ICAP_COMPRESSION;
            public bool ICAP_UNDEFINEDIMAGESIZE;
            public short CCAP_CEI_AUTODESKEW;
            public short CCAP_CEI_DESKEW;
            public CTwDO CCAP_CEI_DROPOUT;
            public CTwFCD CCAP_CEI_CROPDETECT;
            public bool CAP_R_ADFLOAD;
            public TwAS CAP_R_ADFSIDE;
            public TwAB RCAP_AUTOBINARY;
            public Double gLeft;
            public Double gRight;
            public Double gTop;
            public Double gBottom;
            public short CIE_CROPDETECT;
            public short CAP_XFERCOUNT;
            public short ICAP_HALFTONES;
            public TwRA CAP_R_READHEAD;
            public TwFBG RCAP_FEEDERBACKGROUND;
            public TwADT CAP_R_AUTODETECTION;
            public TwDX CAP_DUPLEX;
        }
        /// <summary>
        /// Filled by GetSetting and read by SetLastSetting. If SetLastSetting runs before any
        /// GetSetting, it writes the struct's default zero values.
        /// </summary>
        private TwainScannerSettingParams lastSettings;

        /// <summary>
        /// 各設定内容を変更・取得する
        /// </summary>
        private void SetSettings(SetMode sMode)
        {
            // Each capability has its own try block, so a source that lacks or rejects one
            // capability does not stop the rest. Failures are silent, and ret is checked only in
            // the size and resolution fallbacks. Vendor-specific blocks are chosen from the cached
            // TwainInfo, so they apply only after GetDataSourceDetails has filled it.
            bool ret = false;
            TwCapability cap;

            // Units are captured first because TWAIN expresses resolution per unit. They are
            // restored only at the very end of a SetLastSetting pass.
            if (sMode == SetMode.GetSetting)
            {
                try
                {
                    cap = new TwCapability(TwCap.ICAP_UNITS, 0, TwType.UInt16);
                    DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                    lastSettings.ICAP_UNITS = (TwUN)GetParam("ICAP_UNITS", cap.ConType, cap.Handle);
                }
                catch { }
            }

            try
            {
                switch (sMode)
                {
                    case SetMode.GetSetting:
                        cap = new TwCapability(TwCap.CAP_FEEDERENABLED, 1, TwType.Bool);
                        DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                        lastSettings.CAP_FEEDERENABLED = GetParam("CAP_FEEDERENABLED", cap.ConType, cap.Handle);
                        break;
                    case SetMode.SetSetting:
                        // The document feeder is turned on whatever the saved value was.
                        ret = SetParam(TwCap.CAP_FEEDERENABLED, 1, TwType.Bool);
                        break;
                    case SetMode.SetLastSetting:
                        ret = SetParam(TwCap.CAP_FEEDERENABLED, lastSettings.CAP_FEEDERENABLED, TwType.Bool);
                        break;
                }
            }
            catch { }

            try
            {
                switch (sMode)
                {
                    case SetMode.GetSetting:
                        cap = new TwCapability(TwCap.CAP_AUTOFEED, 0, TwType.Bool);
                        DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                        lastSettings.CAP_AUTOFEED = GetParam("CAP_AUTOFEED", cap.ConType, cap.Handle);
                        break;
                    case SetMode.SetSetting:
                        // Automatic feeding is switched on so the source keeps drawing sheets
                        // without a prompt for each page.
                        ret = SetParam(TwCap.CAP_AUTOFEED, 1, TwType.Bool);
                        break;
                    case SetMode.SetLastSetting:
                        ret = SetParam(TwCap.CAP_AUTOFEED, lastSettings.CAP_AUTOFEED, TwType.Bool);
                        break;
                }
            }
            catch { }

            try
            {
                switch (sMode)
                {
                    case SetMode.GetSetting:
                        cap = new TwCapability(TwCap.CAP_DUPLEXENABLED, 0, TwType.Bool);
                        DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                        lastSettings.CAP_DUPLEXENABLED = GetParam("CAP_DUPLEXENABLED", cap.ConType, cap.Handle);
                        break;
                    case SetMode.SetSetting:
                        // The only choice in this block that comes from nstSetting; both sides are
                        // set explicitly, so a leftover duplex state from the source is
                        // overwritten.
                        if (nstSetting.isDuplex)
                        {
                            ret = SetParam(TwCap.CAP_DUPLEXENABLED, 1, TwType.Bool);
                        }
                        else
                        {
                            ret = SetParam(TwCap.CAP_DUPLEXENABLED, 0, TwType.Bool);
                        }
                        break;
                    case SetMode.SetLastSetting:
                        ret = SetParam(TwCap.CAP_DUPLEXENABLED, lastSettings.CAP_DUPLEXENABLED, TwType.Bool);
                        break;
                }
            }
            catch { }

            try
            {
                switch (sMode)
                {
                    case SetMode.GetSetting:
                        cap = new TwCapability(TwCap.ICAP_IMAGEFILEFORMAT, 0, TwType.UInt16);
                        DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                        lastSettings.ICAP_IMAGEFILEFORMAT = (TwFF)GetParam("ICAP_IMAGEFILEFORMAT", cap.ConType, cap.Handle);
                        break;
                    case SetMode.SetSetting:
                        // Forces the BMP file format and, in the next block, RGB pixels. Pages
                        // arrive through the native transfer and are encoded as JPEG later.
                        ret = SetParam(TwCap.ICAP_IMAGEFILEFORMAT, (short)TwFF.BMP, TwType.UInt16);
                        break;
                    case SetMode.SetLastSetting:
                        ret = SetParam(TwCap.ICAP_IMAGEFILEFORMAT, (short)lastSettings.ICAP_IMAGEFILEFORMAT, TwType.UInt16);
                        break;
                }
            }
            catch { }

            try
            {
                switch (sMode)
                {
                    case SetMode.GetSetting:
                        cap = new TwCapability(TwCap.ICAP_PIXELTYPE, 0, TwType.UInt16);
                        DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                        lastSettings.ICAP_PIXELTYPE = (TwPT)GetParam("ICAP_PIXELTYPE", cap.ConType, cap.Handle);
                        break;
                    case SetMode.SetSetting:
                        ret = SetParam(TwCap.ICAP_PIXELTYPE, (short)TwPT.RGB, TwType.UInt16);
                        break;
                    case SetMode.SetLastSetting:
                        ret = SetParam(TwCap.ICAP_PIXELTYPE, (short)lastSettings.ICAP_PIXELTYPE, TwType.UInt16);
                        break;
                }
            }
            catch { }

            try
            {
                switch (sMode)
                {
                    case SetMode.GetSetting:
                    case SetMode.SetSetting:
                        //ハーフトーンが指定されていたら、解除する
                        ret = ResetParam(TwCap.ICAP_HALFTONES, 0, TwType.Str32);
                        break;
                    // SetLastSetting does not touch halftones, so after a session they stay at the
                    // source default set by the reset.
                    case SetMode.SetLastSetting:
                        break;
                }
            }
            catch { }

            // Runs only when the cached manufacturer equals this fixed name. It reads with both
            // heads and uses a gray feeder background, and it saves and restores both values.
            if (TwainInfo.Manufacturer == "RICOH")
            {
                try
                {
                    switch (sMode)
                    {
                        case SetMode.GetSetting:
                            cap = new TwCapability(TwCap.CAP_R_READHEAD, 0, TwType.UInt16);
                            DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                            lastSettings.CAP_R_READHEAD = (TwRA)GetParam("CAP_R_READHEAD", cap.ConType, cap.Handle);
                            break;
                        case SetMode.SetSetting:
                            ret = SetParam(TwCap.CAP_R_READHEAD, (short)TwRA.TWRA_BOTH, TwType.UInt16);
                            break;
                        case SetMode.SetLastSetting:
                            ret = SetParam(TwCap.CAP_R_READHEAD, (short)lastSettings.CAP_R_READHEAD, TwType.UInt16);
                            break;
                    }
                }
                catch { }

                try
                {
                    switch (sMode)
                    {
                        case SetMode.GetSetting:
                            cap = new TwCapability(TwCap.RCAP_FEEDERBACKGROUND, 0, TwType.UInt16);
                            DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                            lastSettings.RCAP_FEEDERBACKGROUND = (TwFBG)GetParam("RCAP_FEEDERBACKGROUND", cap.ConType, cap.Handle);
                            break;
                        case SetMode.SetSetting:
                            ret = SetParam(TwCap.RCAP_FEEDERBACKGROUND, (short)TwFBG.TWFBG_GRAY, TwType.UInt16);
                            break;
                        case SetMode.SetLastSetting:
                            ret = SetParam(TwCap.RCAP_FEEDERBACKGROUND, (short)lastSettings.RCAP_FEEDERBACKGROUND, TwType.UInt16);
                            break;
                    }
                }
                catch { }
            }

            // Brightness and contrast are set to 0. Both are Fix32 values, so the saved copies
            // keep only the whole part because GetParam truncates.
            try
            {
                switch (sMode)
                {
                    case SetMode.GetSetting:
                        cap = new TwCapability(TwCap.ICAP_BRIGHTNESS, 0, TwType.Fix32);
                        DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                        lastSettings.ICAP_BRIGHTNESS = GetParam("ICAP_BRIGHTNESS", cap.ConType, cap.Handle);
                        break;
                    case SetMode.SetSetting:
                        ret = SetParam(TwCap.ICAP_BRIGHTNESS, 0, TwType.Fix32);
                        break;
                    case SetMode.SetLastSetting:
                        ret = SetParam(TwCap.ICAP_BRIGHTNESS, lastSettings.ICAP_BRIGHTNESS, TwType.Fix32);
                        break;
                }
            }
            catch { }

            try
            {
                switch (sMode)
                {
                    case SetMode.GetSetting:
                        cap = new TwCapability(TwCap.ICAP_CONTRAST, 0, TwType.Fix32);
                        DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                        lastSettings.ICAP_CONTRAST = GetParam("ICAP_CONTRAST", cap.ConType, cap.Handle);
                        break;
                    case SetMode.SetSetting:
                        ret = SetParam(TwCap.ICAP_CONTRAST, 0, TwType.Fix32);
                        break;
                    case SetMode.SetLastSetting:
                        ret = SetParam(TwCap.ICAP_CONTRAST, lastSettings.ICAP_CONTRAST, TwType.Fix32);
                        break;
                }
            }
            catch { }

            try
            {
                switch (sMode)
                {
                    case SetMode.GetSetting:
                        cap = new TwCapability(TwCap.ICAP_LIGHTSOURCE, 0, TwType.UInt16);
                        DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                        lastSettings.ICAP_LIGHTSOURCE = (TwLS)GetParam("ICAP_LIGHTSOURCE", cap.ConType, cap.Handle);
                        break;
                    case SetMode.SetSetting:
                        // Lighting is set to green; the previous light source is saved and
                        // restored like the other values.
                        ret = SetParam(TwCap.ICAP_LIGHTSOURCE, (short)TwLS.Green, TwType.UInt16);
                        break;
                    case SetMode.SetLastSetting:
                        ret = SetParam(TwCap.ICAP_LIGHTSOURCE, (short)lastSettings.ICAP_LIGHTSOURCE, TwType.UInt16);
                        break;
                }
            }
            catch { }

            // For manufacturers matched by substring, or by this exact name, the source is first
            // asked to size each page itself. A fixed page size from nstSetting.size is chosen
            // only when that Set fails. In this branch only the auto-size flag is saved and
            // restored.
            if (TwainInfo.Manufacturer.Contains("CANON") || TwainInfo.Manufacturer == "Eastman Kodak Company")
            {
                try
                {
                    switch (sMode)
                    {
                        case SetMode.GetSetting:
                            cap = new TwCapability(TwCap.ICAP_UNDEFINEDIMAGESIZE, 0, TwType.Bool);
                            DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                            lastSettings.ICAP_UNDEFINEDIMAGESIZE = ShortToBool(GetParam("ICAP_UNDEFINEDIMAGESIZE", cap.ConType, cap.Handle));
                            break;
                        case SetMode.SetSetting:
                            ret = SetParam(TwCap.ICAP_UNDEFINEDIMAGESIZE, 1, TwType.Bool);
                            if (!ret)
                            {
                                TwSS twSize;
                                // Size index mapping: 0 A4, 1 A5, 2 B5, 3 business card, 4 B4, 5
                                // A6, 6 A3. Any other value falls back to A4. The same mapping is
                                // repeated in the two branches below.
                                switch (nstSetting.size)
                                {
                                    case 0:
                                        twSize = TwSS.TWSS_A4;
                                        break;
                                    case 1:
                                        twSize = TwSS.TWSS_A5;
                                        break;
                                    case 2:
                                        twSize = TwSS.TWSS_B5;
                                        break;
                                    case 3:
                                        twSize = TwSS.TWSS_BUSINESSCARD;
                                        break;
                                    case 4:
                                        twSize = TwSS.TWSS_B4;
                                        break;
                                    case 5:
                                        twSize = TwSS.TWSS_A6;
                                        break;
                                    case 6:
                                        twSize = TwSS.TWSS_A3;
                                        break;
                                    default:
                                        twSize = TwSS.TWSS_A4;
                                        break;
                                }

                                ret = SetParam(TwCap.ICAP_SUPPORTEDSIZES, (short)twSize, TwType.UInt16);
                            }
                            break;
                        case SetMode.SetLastSetting:
                            ret = SetParam(TwCap.ICAP_UNDEFINEDIMAGESIZE, BoolToShort(lastSettings.ICAP_UNDEFINEDIMAGESIZE), TwType.Bool);
                            break;
                    }
                }
                catch { }
            }
            else if (TwainInfo.Manufacturer == "RICOH")
            {
                // Same pattern as the branch above, with the source's automatic-detection setting
                // in place of the undefined-size flag. Only that setting is saved and restored.
                try
                {
                    switch (sMode)
                    {
                        case SetMode.GetSetting:
                            cap = new TwCapability(TwCap.CAP_R_AUTODETECTION, 0, TwType.UInt16);
                            DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                            lastSettings.CAP_R_AUTODETECTION = (TwADT)GetParam("CAP_R_AUTODETECTION", cap.ConType, cap.Handle);
                            break;
                        case SetMode.SetSetting:
                            ret = SetParam(TwCap.CAP_R_AUTODETECTION, (short)TwADT.TWADT_BOTHAREA, TwType.UInt16);
                            if (!ret)
                            {
                                TwSS twSize;
                                switch (nstSetting.size)
                                {
                                    case 0:
                                        twSize = TwSS.TWSS_A4;
                                        break;
                                    case 1:
                                        twSize = TwSS.TWSS_A5;
                                        break;
                                    case 2:
                                        twSize = TwSS.TWSS_B5;
                                        break;
                                    case 3:
                                        twSize = TwSS.TWSS_BUSINESSCARD;
                                        break;
                                    case 4:
                                        twSize = TwSS.TWSS_B4;
                                        break;
                                    case 5:
                                        twSize = TwSS.TWSS_A6;
                                        break;
                                    case 6:
                                        twSize = TwSS.TWSS_A3;
                                        break;
                                    default:
                                        twSize = TwSS.TWSS_A4;
                                        break;
                                }

                                ret = SetParam(TwCap.ICAP_SUPPORTEDSIZES, (short)twSize, TwType.UInt16);
                            }
                            break;
                        case SetMode.SetLastSetting:
                            ret = SetParam(TwCap.CAP_R_AUTODETECTION, (short)lastSettings.CAP_R_AUTODETECTION, TwType.UInt16);
                            break;
                    }
                }
                catch { }
            }
            else
            {
                try
                {
                    switch (sMode)
                    {
                        case SetMode.GetSetting:
                            // Generic sources get the fixed size directly, and their earlier size
                            // is saved and restored.
                            cap = new TwCapability(TwCap.ICAP_SUPPORTEDSIZES, 0, TwType.UInt16);
                            DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                            lastSettings.ICAP_SUPPORTEDSIZES = (TwSS)GetParam("ICAP_SUPPORTEDSIZES", cap.ConType, cap.Handle);
                            break;
                        case SetMode.SetSetting:
                            TwSS twSize;
                            switch (nstSetting.size)
                            {
                                case 0:
                                    twSize = TwSS.TWSS_A4;
                                    break;
                                case 1:
                                    twSize = TwSS.TWSS_A5;
                                    break;
                                case 2:
                                    twSize = TwSS.TWSS_B5;
                                    break;
                                case 3:
                                    twSize = TwSS.TWSS_BUSINESSCARD;
                                    break;
                                case 4:
                                    twSize = TwSS.TWSS_B4;
                                    break;
                                case 5:
                                    twSize = TwSS.TWSS_A6;
                                    break;
                                case 6:
                                    twSize = TwSS.TWSS_A3;
                                    break;
                                default:
                                    twSize = TwSS.TWSS_A4;
                                    break;
                            }
                            ret = SetParam(TwCap.ICAP_SUPPORTEDSIZES, (short)twSize, TwType.UInt16);
                            // Two product-specific extras. One product gets automatic border
                            // detection when the business-card size is chosen. The other tries
                            // undefined size plus border detection when the fixed size was
                            // refused.
                            if (TwainInfo.ProductName == "Caminacs W NS-CA2" && twSize == TwSS.TWSS_BUSINESSCARD)
                            {
                                ret = SetParam(TwCap.AutomaticBorderDetection, 1, TwType.Bool);
                            }
                            else if (!ret && TwainInfo.ProductName == "EPSON ES-D400")
                            {
                                ret = SetParam(TwCap.ICAP_UNDEFINEDIMAGESIZE, 1, TwType.Bool);
                                ret = SetParam(TwCap.AutomaticBorderDetection, 1, TwType.Bool);
                            }
                            break;
                        case SetMode.SetLastSetting:
                            ret = SetParam(TwCap.ICAP_SUPPORTEDSIZES, (short)lastSettings.ICAP_SUPPORTEDSIZES, TwType.UInt16);
                            break;
                    }
                }
                catch { }
            }

            try
            {
                switch (sMode)
                {
                    case SetMode.GetSetting:
                        cap = new TwCapability(TwCap.ICAP_ORIENTATION, 0, TwType.UInt16);
                        DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                        lastSettings.ICAP_ORIENTATION = (TwOR)GetParam("ICAP_ORIENTATION", cap.ConType, cap.Handle);
                        break;
                    case SetMode.SetSetting:
                        // Orientation and rotation are both set to 0. Each previous value is saved
                        // and written back after the session.
                        ret = SetParam(TwCap.ICAP_ORIENTATION, 0, TwType.UInt16);
                        break;
                    case SetMode.SetLastSetting:
                        ret = SetParam(TwCap.ICAP_ORIENTATION, (short)lastSettings.ICAP_ORIENTATION, TwType.UInt16);
                        break;
                }
            }
            catch { }

            try
            {
                switch (sMode)
                {
                    case SetMode.GetSetting:
                        cap = new TwCapability(TwCap.ICAP_ROTATION, 0, TwType.Fix32);
                        DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                        lastSettings.ICAP_ROTATION = GetParam("ICAP_ROTATION", cap.ConType, cap.Handle);
                        break;
                    case SetMode.SetSetting:
                        ret = SetParam(TwCap.ICAP_ROTATION, 0, TwType.Fix32);
                        break;
                    case SetMode.SetLastSetting:
                        ret = SetParam(TwCap.ICAP_ROTATION, lastSettings.ICAP_ROTATION, TwType.Fix32);
                        break;
                }
            }
            catch { }

            // Further settings only for manufacturer names that contain this substring: crop
            // detection, transfer count, auto-scan and two deskew values.
            if (TwainInfo.Manufacturer.Contains("CANON"))
            {
                try
                {
                    switch (sMode)
                    {
                        case SetMode.GetSetting:
                            cap = new TwCapability(TwCap.CCAP_CEI_CROPDETECT, 0, TwType.UInt32);
                            DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                            lastSettings.CCAP_CEI_CROPDETECT = (CTwFCD)GetParam("CCAP_CEI_CROPDETECT", cap.ConType, cap.Handle);
                            break;
                        case SetMode.SetSetting:
                            ret = SetParam(TwCap.CCAP_CEI_CROPDETECT, (short)CTwFCD.CEI_CROP_CROP, TwType.UInt32);
                            break;
                        case SetMode.SetLastSetting:
                            ret = SetParam(TwCap.CCAP_CEI_CROPDETECT, (short)lastSettings.CCAP_CEI_CROPDETECT, TwType.UInt32);
                            break;
                    }
                }
                catch { }

                try
                {
                    switch (sMode)
                    {
                        case SetMode.GetSetting:
                            cap = new TwCapability(TwCap.CAP_XFERCOUNT, 0, TwType.Int16);
                            DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                            lastSettings.CAP_XFERCOUNT = GetParam("CAP_XFERCOUNT", cap.ConType, cap.Handle);
                            break;
                        case SetMode.SetSetting:
                            // -1 in TWAIN's transfer count asks for every available page in one
                            // session.
                            ret = SetParam(TwCap.CAP_XFERCOUNT, -1, TwType.Int16);
                            break;
                        case SetMode.SetLastSetting:
                            ret = SetParam(TwCap.CAP_XFERCOUNT, lastSettings.CAP_XFERCOUNT, TwType.Int16);
                            break;
                    }
                }
                catch { }

                try
                {
                    switch (sMode)
                    {
                        case SetMode.GetSetting:
                            cap = new TwCapability(TwCap.CAP_AUTOSCAN, 0, TwType.Bool);
                            DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                            lastSettings.CAP_AUTOSCAN = ShortToBool(GetParam("CAP_AUTOSCAN", cap.ConType, cap.Handle));
                            break;
                        case SetMode.SetSetting:
                            ret = SetParam(TwCap.CAP_AUTOSCAN, 1, TwType.Bool);
                            break;
                        case SetMode.SetLastSetting:
                            ret = SetParam(TwCap.CAP_AUTOSCAN, BoolToShort(lastSettings.CAP_AUTOSCAN), TwType.Bool);
                            break;
                    }
                }
                catch { }

                try
                {
                    switch (sMode)
                    {
                        case SetMode.GetSetting:
                            cap = new TwCapability(TwCap.CCAP_CEI_AUTODESKEW, 0, TwType.Int32);
                            DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                            lastSettings.CCAP_CEI_AUTODESKEW = GetParam("CCAP_CEI_AUTODESKEW", cap.ConType, cap.Handle);
                            break;
                        case SetMode.SetSetting:
                            ret = SetParam(TwCap.CCAP_CEI_AUTODESKEW, 128, TwType.UInt32);
                            break;
                        case SetMode.SetLastSetting:
                            ret = SetParam(TwCap.CCAP_CEI_AUTODESKEW, lastSettings.CCAP_CEI_AUTODESKEW, TwType.UInt32);
                            break;
                    }
                }
                catch { }

                try
                {
                    switch (sMode)
                    {
                        case SetMode.GetSetting:
                            cap = new TwCapability(TwCap.CCAP_CEI_DESKEW, 0, TwType.Int32);
                            DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                            lastSettings.CCAP_CEI_DESKEW = GetParam("CCAP_CEI_DESKEW", cap.ConType, cap.Handle);
                            break;
                        case SetMode.SetSetting:
                            ret = SetParam(TwCap.CCAP_CEI_DESKEW, 0, TwType.Int32);
                            break;
                        case SetMode.SetLastSetting:
                            ret = SetParam(TwCap.CCAP_CEI_DESKEW, lastSettings.CCAP_CEI_DESKEW, TwType.Int32);
                            break;
                    }
                }
                catch { }
            }

            try
            {
                switch (sMode)
                {
                    case SetMode.GetSetting:
                        cap = new TwCapability(TwCap.ICAP_THRESHOLD, 0, TwType.Fix32);
                        DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                        lastSettings.ICAP_THRESHOLD = GetParam("ICAP_THRESHOLD", cap.ConType, cap.Handle);
                        break;
                    case SetMode.SetSetting:
                        ret = SetParam(TwCap.ICAP_THRESHOLD, 168, TwType.Fix32);
                        break;
                    case SetMode.SetLastSetting:
                        ret = SetParam(TwCap.ICAP_THRESHOLD, lastSettings.ICAP_THRESHOLD, TwType.Fix32);
                        break;
                }
            }
            catch { }

            try
            {
                switch (sMode)
                {
                    case SetMode.GetSetting:
                        cap = new TwCapability(TwCap.ICAP_XRESOLUTION, 0, TwType.Fix32);
                        DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                        lastSettings.ICAP_XRESOLUTION = GetParam("ICAP_XRESOLUTION", cap.ConType, cap.Handle);

                        cap = new TwCapability(TwCap.ICAP_YRESOLUTION, 0, TwType.Fix32);
                        DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.GetCurrent, cap);
                        lastSettings.ICAP_YRESOLUTION = GetParam("ICAP_YRESOLUTION", cap.ConType, cap.Handle);
                        break;
                    case SetMode.SetSetting:
                        // Units are switched to inches first because resolution is per unit. If
                        // that Set fails, no resolution is tried.
                        ret = SetParam(TwCap.ICAP_UNITS, (short)TwUN.Inches, TwType.UInt16);

                        // Candidate resolutions, tried in the order 150, 200, 300. Each round sets
                        // both axes, but ret keeps only the Y result, so the loop stops at the
                        // first value the source accepts for Y. Example: Y rejects 150 and accepts
                        // 200, so the loop ends after two rounds at 200.
                        int[] flags = new int[] { 150, 200, 300 };
                        if (ret)
                        {
                            int nCount = 0;
                            ret = false;
                            while (!ret && nCount < 3)
                            {
                                ret = SetParam(TwCap.ICAP_XRESOLUTION, (short)flags[nCount], TwType.Fix32);
                                ret = SetParam(TwCap.ICAP_YRESOLUTION, (short)flags[nCount], TwType.Fix32);
                                nCount++;
                            }
                        }
                        break;
                    case SetMode.SetLastSetting:
                        // The saved resolutions are written back while the units are still inches.
                        // The units are restored only afterwards, below.
                        ret = SetParam(TwCap.ICAP_XRESOLUTION, lastSettings.ICAP_XRESOLUTION, TwType.Fix32);
                        ret = SetParam(TwCap.ICAP_YRESOLUTION, lastSettings.ICAP_YRESOLUTION, TwType.Fix32);
                        break;
                }
            }
            catch { }

            // Units are restored last, after every other capability.
            if (sMode == SetMode.SetLastSetting)
            {
                try
                {
                    ret = SetParam(TwCap.ICAP_UNITS, (short)lastSettings.ICAP_UNITS, TwType.UInt16);
                }
                catch { }
            }
        }

        /// <summary>
        /// 各設定内容を変更する
        /// </summary>
        /// <param name="capIn">Capability平文</param>
        /// <param name="value">Capability 値</param>
        /// <param name="type">Capability の型</param>
        private bool SetParam(TwCap capIn, short value, TwType type)
        {
            // Sends MSG_SET for one capability, built with the given value and type. It returns
            // true only when the source answers Success, and an exception counts as failure.
            try
            {
                TwCapability cap = new TwCapability(capIn, value, type);
                TwRC rc = DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.Set, cap);
                if (TwRC.Success == rc)
                {
                    return true;
                }

            }
            catch { }
            return false;
        }

        private bool ResetParam(TwCap capIn, short value, TwType type)
        {
            try
            {
                // Sends MSG_RESET, which returns the capability to the source's default. The value
                // is used only to build the container.
                TwCapability cap = new TwCapability(capIn, value, type);
                TwRC rc = DScap(appId, srcds, TwDG.Control, TwDAT.Capability, TwMSG.Reset, cap);
                if (TwRC.Success == rc)
                {
                    return true;
                }

            }
            catch { }
            return false;
        }

        /// <summary>
        /// TWAIN DIB pointer から画素データの位置を計算する
        /// </summary>
        /// <param name="bmpptr">TWAIN DIB pointer ポインタ</param>
        /// <returns>画素データのポインタ</returns>
        private IntPtr GetPixelInfo(IntPtr bmpptr)
        {
            Rectangle size;

            // Copies the header out of the locked DIB so its fields can be read.
            BITMAPINFOHEADER bitmapinfoheader = new BITMAPINFOHEADER();
            bitmapinfoheader = new BITMAPINFOHEADER();
            Marshal.PtrToStructure(bmpptr, bitmapinfoheader);

            size = new Rectangle(0, 0, 0, 0);
            size.Y = 0;
            size.X = size.Y;
            size.Width = bitmapinfoheader.biWidth / 210 * 148;
            size.Height = bitmapinfoheader.biHeight / 297 * 210;
            if (bitmapinfoheader.biSizeImage == 0)
            {
            }

            // The pixels follow the header (biSize bytes) and the colour table of 4-byte entries.
            // The entry count is biClrUsed, or 2^biBitCount when biClrUsed is 0 and the depth is 8
            // bits or less. Example: 8-bit with biClrUsed 0 and biSize 40 gives 256×4 + 40 = 1064
            // bytes. 24-bit with biClrUsed 0 gives 40.
            int colorsize = bitmapinfoheader.biClrUsed;
            if ((colorsize == 0 & bitmapinfoheader.biBitCount <= 8))
            {
                colorsize = (int)System.Math.Pow(2, bitmapinfoheader.biBitCount);
            }

            colorsize = (colorsize * 4) + bitmapinfoheader.biSize + bmpptr.ToInt32();

            return new IntPtr(colorsize);

        }

        /// <summary>
        /// Takes effect at the next pass of the transfer loop, for example when called from a
        /// ReturnProcessEvent handler. The flag stays set until Init runs again, so later scans on
        /// this instance also stop before fetching.
        /// </summary>
        public void StopFeeder() { 
            stopsFeeder = true;
        }

        private int ImgCount
        {
            get { return _imgCount; }
        }

        /// <summary>
        /// 取得した画像ファイル名を配列に格納する
        /// </summary>
        /// <returns>スキャンしたファイル名のエラーコード</returns>
        private string TransferPictures()
        {
            // Pulls pending pages from the source with native transfers until EndXfer reports none
            // left. Each page is a global handle to a packed DIB. It is locked, saved through GDI+
            // as a temporary JPEG, passed to ImageControler.SetResolution with the watch-folder
            // path and 150 by 150, then unlocked and freed. Returns the last transfer code as
            // text, "" without a source, or Failure after an exception.
            string errorCode = "";
            IntPtr lockedBuf = IntPtr.Zero;

            try
            {
                ArrayList imgGDIHandList = new ArrayList();

                //dsがnullになったので取り込みしない
                if (object.Equals(srcds.Id, IntPtr.Zero))
                {
                    return "";
                }

                TwRC twrc;
                IntPtr hbitmap = IntPtr.Zero;

                pxfr = new TwPendingXfers();

                int imgGDIListCount = 0;
                // Page file names are this number plus the page index. Example: a transfer at
                // 10:23:45.67 gives 10234567, so the pages are 10234567.jpg, 10234568.jpg and so
                // on. hh is the 12-hour clock.
                int num = int.Parse(DateTime.Now.ToString("hhmmssff"));
                StartReadersTimer();

                do
                {
                    // Count is cleared at the top of every pass. When stopsFeeder is set and
                    // nothing is fetched, the loop condition sees 0 and ends.
                    pxfr.Count = 0;
                    if (!stopsFeeder)
                    {
                        hbitmap = IntPtr.Zero;

                        TwRC transRc = DSixfer(appId, srcds, TwDG.Image, TwDAT.ImageNativeXfer, TwMSG.Get, ref hbitmap);

                        bool turnFlg = false;
                        // Failure and Cancel leave the loop and keep their code. XferDone means a
                        // page arrived. Any other code falls through, and page handling continues.
                        switch (transRc)
                        {
                            case TwRC.Failure:
                                errorCode = transRc.ToString();

                                turnFlg = true;
                                break;
                            case TwRC.Cancel:
                                errorCode = transRc.ToString();

                                turnFlg = true;
                                break;
                            case TwRC.XferDone:
                                errorCode = transRc.ToString();
                                break;
                        }

                        if (turnFlg)
                        {
                            break;
                        }

                        // EndXfer acknowledges the page and puts the number of pages still waiting
                        // into pxfr.Count. The condition reduces to "EndXfer returned a nonzero
                        // code". In that case the pending transfers are reset, which under TWAIN
                        // sets Count to 0 and ends the loop.
                        if (!ShortToBool((short)DSpxfer(appId, srcds, TwDG.Control, TwDAT.PendingXfers, TwMSG.EndXfer, pxfr)) == ShortToBool(0))
                        {
                            twrc = DSpxfer(appId, srcds, TwDG.Control, TwDAT.PendingXfers, TwMSG.Reset, pxfr);
                        }
                        imgGDIHandList.Add(hbitmap);
                        // The index equals the number of pages handled so far, so this reads back
                        // the hbitmap that was just added.
                        IntPtr bufPtr = (IntPtr)imgGDIHandList[imgGDIListCount];
                        IntPtr handle = GlobalLock(bufPtr);
                        // Remembered so the catch block can unlock and free the handle if saving
                        // throws.
                        lockedBuf = bufPtr;
                        // handle points at the BITMAPINFOHEADER. mem_size holds the pixel-data
                        // pointer that GetPixelInfo computes from it.
                        IntPtr mem_size = GetPixelInfo(handle);

                        //画像保存
                        String jpegfile = Path.Combine(watchFolder, (num + imgGDIListCount) + ".jpg");
                        // GetTempFileName creates an empty file at tempbase. The image is written
                        // next to it as tempbase plus ".jpg", and both files are deleted once
                        // SetResolution returns.
                        String tempbase = Path.GetTempFileName();
                        String tempfile = tempbase + ".jpg";
                        SaveDIBAs(tempfile, handle, mem_size);

                        //解像度変更
                        ImageControler.SetResolution(tempfile, jpegfile, 150, 150);

                        //テンポラリファイル削除
                        File.Delete(tempfile);
                        File.Delete(tempbase);

                        // The final path is recorded, then the handle is unlocked before
                        // GlobalFree releases it.
                        imgNameList.Add(jpegfile);
                        GlobalUnlock(bufPtr);
                        GlobalFree(bufPtr);
                        lockedBuf = IntPtr.Zero;
                        // ReturnProcessEvent fires once for each saved page, before the next
                        // transfer.
                        ReturnProcess();
                        imgGDIListCount++;
                    }

                } while (pxfr.Count != 0);

                // Discards any pages still pending. This covers exits through Failure, Cancel and
                // stopsFeeder.
                twrc = DSpxfer(appId, srcds, TwDG.Control, TwDAT.PendingXfers, TwMSG.Reset, pxfr);

                // Counts the handles collected in this run, which is the number of pages that
                // reached the save step.
                _imgCount = imgGDIHandList.Count;

                CallReadersStopWatchingProcess();
            }
            catch
            {
                // Releases a handle still locked when the failure happened, discards pending
                // pages, sends the end notification and closes everything. The Failure code is
                // returned.
                errorCode = TwRC.Failure.ToString();
                if (lockedBuf != IntPtr.Zero)
                {
                    GlobalUnlock(lockedBuf);
                    GlobalFree(lockedBuf);
                }
                if (pxfr != null)
                {
                    DSpxfer(appId, srcds, TwDG.Control, TwDAT.PendingXfers, TwMSG.Reset, pxfr);
                }
                CallReadersStopWatchingProcess();
                TwainCloseAll();
            }
            return errorCode;
        }


        /// <summary>
        /// WindowsのMSGをTWAINが処理できるように変更するメソッド
        /// </summary>
        private TwainCommand PassMessage(Message m)
        {
            // Wraps a window message in the Windows MSG layout and asks the source whether the
            // message belongs to it. Without a source Id, every message passes through untouched.
            if (object.Equals(srcds.Id, IntPtr.Zero))
            {
                return TwainCommand.Not;
            }

            int pos = GetMessagePos();

            winmsg_m.hwnd = m.HWnd;
            winmsg_m.message = m.Msg;
            winmsg_m.wParam = m.WParam;
            winmsg_m.lParam = m.LParam;
            winmsg_m.time = GetMessageTime();
            winmsg_m.x = pos;
            // y takes the high 16 bits of the packed position by dividing by 2^16. A position of
            // 0x00C80064 gives a y of 200.
            winmsg_m.y = (int)((pos / System.Math.Pow(2, 16)));
            // Writes into the buffer allocated in Init. Passing false overwrites the old contents
            // without freeing anything they point to.
            Marshal.StructureToPtr(winmsg_m, evtmsg.EventPtr, false);
            // Cleared so that a reply left over from the previous message is not read as a new
            // one.
            evtmsg.Message = 0;

            TwRC rc = DSevent(appId, srcds, TwDG.Control, TwDAT.Event, TwMSG.ProcessEvent, ref evtmsg);

            // NotDSEvent means the message is not for the source, so it continues to the form.
            // Otherwise the source's reply code picks the command, and a claimed message with no
            // reply code yields Null, which PreFilterMessage still consumes.
            if (rc == TwRC.NotDSEvent)
            { return TwainCommand.Not; }
            else if (evtmsg.Message == (short)TwMSG.XFerReady)
            { return TwainCommand.TransferReady; }
            else if (evtmsg.Message == (short)TwMSG.CloseDSReq)
            { return TwainCommand.CloseRequest; }
            else if (evtmsg.Message == (short)TwMSG.CloseDSOK)
            { return TwainCommand.CloseOk; }
            else if (evtmsg.Message == (short)TwMSG.DeviceEvent)
            { return TwainCommand.DeviceEvent; }

            return TwainCommand.Null;
        }


        private bool GetCodecClsid(string filename, out Guid clsid)
        {
            // Builds a pattern such as "*.JPG" and returns the first encoder whose extension list
            // contains it, so ".jpg" finds the JPEG encoder. A name with no extension gives "",
            // making the pattern "*", which matches the first encoder.
            clsid = Guid.Empty;
            var extension = Path.GetExtension(filename);
            if (IsNothing(extension))
            {
                return false;
            }
            extension = "*" + extension.ToUpper();

            foreach (ImageCodecInfo ici in codecs)
            {
                if (ici.FilenameExtension.IndexOf(extension) >= 0)
                {
                    clsid = ici.Clsid;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// TWAIN DIB ハンドラから画像ファイルを作成し保存する
        /// </summary>
        /// <param name="picname">保存する画像ファイルの名前</param>
        /// <param name="bminfo">TWAIN DIB header ポインタ</param>
        /// <param name="pixdat">TWAIN DIB data ポインタ</param>
        /// <returns>True：新しい画像ファイルを保存した False：保存できないならFalse</returns>
        public bool SaveDIBAs(string picname, IntPtr bminfo, IntPtr pixdat)
        {

            // bminfo is the DIB header and pixdat the first pixel, as computed by GetPixelInfo. An
            // unknown extension shows a message box and returns false. Otherwise GDI+ builds a
            // bitmap, saves it with the matching encoder and default parameters, and disposes it
            // whether or not the save succeeded.
            Guid ClsID;
            if (!GetCodecClsid(picname, out ClsID))
            {
                MessageBox.Show("Unknown picture format for extension " + Path.GetExtension(picname)
                                    , ConfigControler.GetAppConfigValue("ApplicationDisplayName", "")
                                    , MessageBoxButtons.OK
                                    , MessageBoxIcon.Information);
                return false;
            }

            IntPtr img = IntPtr.Zero;

            int stat = GdipCreateBitmapFromGdiDib(bminfo, pixdat, ref img);
            // A nonzero GDI+ status or a missing image means nothing was created, so there is
            // nothing to dispose.
            if (stat != 0 | object.Equals(img, IntPtr.Zero))
            {
                return false;
            }

            stat = GdipSaveImageToFile(img, picname, ref ClsID, IntPtr.Zero);
            GdipDisposeImage(img);

            return stat == 0;
        }

        /// <summary>
        /// Any nonzero short is true, so both 1 and -1 read as set.
        /// </summary>
        private bool ShortToBool(short val)
        {
            return (val != 0);
        }

        private short BoolToShort(bool val)
        {
            // True becomes -1 (all bits set) and false becomes 0. ShortToBool accepts either form
            // when values are read back.
            return (short)(val ? -1 : 0);
        }

        private bool IsNothing(string val)
        {
            // Tests for a null reference only. An empty string does not count as nothing.
            return (object)val == null;
        }
    }
}
