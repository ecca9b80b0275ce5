using System;
using System.Runtime.InteropServices;

namespace CommonReaderBL
{
    // TWAIN interop declarations used by Twain.cs. Values are the constants of the public TWAIN
    // specification (twain.h). The entry points themselves are declared in Twain.cs.

    /// <summary>Return codes of DSM_Entry (TWRC_xxx).</summary>
    public enum TwRC : short
    {
        Success = 0x0000,
        Failure = 0x0001,
        CheckStatus = 0x0002,
        Cancel = 0x0003,
        DSEvent = 0x0004,
        NotDSEvent = 0x0005,
        XferDone = 0x0006,
        EndOfList = 0x0007,
        InfoNotSupported = 0x0008,
        DataNotAvailable = 0x0009
    }

    /// <summary>Data groups (DG_xxx).</summary>
    [Flags]
    public enum TwDG : int
    {
        Control = 0x0001,
        Image = 0x0002,
        Audio = 0x0004
    }

    /// <summary>Data argument types (DAT_xxx).</summary>
    public enum TwDAT : short
    {
        Null = 0x0000,
        Capability = 0x0001,
        Event = 0x0002,
        Identity = 0x0003,
        Parent = 0x0004,
        PendingXfers = 0x0005,
        SetupMemXfer = 0x0006,
        SetupFileXfer = 0x0007,
        Status = 0x0008,
        UserInterface = 0x0009,
        XferGroup = 0x000a,
        ImageInfo = 0x0101,
        ImageLayout = 0x0102,
        ImageMemXfer = 0x0103,
        ImageNativeXfer = 0x0104,
        ImageFileXfer = 0x0105
    }

    /// <summary>Messages (MSG_xxx).</summary>
    public enum TwMSG : short
    {
        Null = 0x0000,
        Get = 0x0001,
        GetCurrent = 0x0002,
        GetDefault = 0x0003,
        GetFirst = 0x0004,
        GetNext = 0x0005,
        Set = 0x0006,
        Reset = 0x0007,
        QuerySupport = 0x0008,
        XFerReady = 0x0101,
        CloseDSReq = 0x0102,
        CloseDSOK = 0x0103,
        DeviceEvent = 0x0104,
        CheckStatus = 0x0201,
        OpenDSM = 0x0301,
        CloseDSM = 0x0302,
        OpenDS = 0x0401,
        CloseDS = 0x0402,
        UserSelect = 0x0403,
        DisableDS = 0x0501,
        EnableDS = 0x0502,
        EnableDSUIOnly = 0x0503,
        ProcessEvent = 0x0601,
        EndXfer = 0x0701,
        StopFeeder = 0x0702
    }

    /// <summary>Item types of a capability container (TWTY_xxx).</summary>
    public enum TwType : short
    {
        Int8 = 0x0000,
        Int16 = 0x0001,
        Int32 = 0x0002,
        UInt8 = 0x0003,
        UInt16 = 0x0004,
        UInt32 = 0x0005,
        Bool = 0x0006,
        Fix32 = 0x0007,
        Frame = 0x0008,
        Str32 = 0x0009,
        Str64 = 0x000a,
        Str128 = 0x000b,
        Str255 = 0x000c
    }

    /// <summary>Capability container types (TWON_xxx).</summary>
    public enum TwOn : short
    {
        Array = 0x0003,
        Enum = 0x0004,
        One = 0x0005,
        Range = 0x0006,
        DontCare = -1
    }

    /// <summary>
    /// Capabilities (CAP_xxx / ICAP_xxx). The CAP_R_/RCAP_ and CCAP_CEI_ members are custom
    /// capabilities of single manufacturers: the specification only reserves their range
    /// (CAP_CUSTOMBASE 0x8000 and up) and does not publish their numbers, so they stand here as
    /// distinct numbers in that range; a source that does not know one answers TWRC_FAILURE.
    /// </summary>
    public enum TwCap : ushort
    {
        CAP_XFERCOUNT = 0x0001,
        ICAP_COMPRESSION = 0x0100,
        ICAP_PIXELTYPE = 0x0101,
        ICAP_UNITS = 0x0102,
        ICAP_XFERMECH = 0x0103,
        CAP_FEEDERENABLED = 0x1002,
        CAP_FEEDERLOADED = 0x1003,
        CAP_AUTOFEED = 0x1007,
        CAP_AUTOSCAN = 0x1010,
        CAP_DUPLEX = 0x1012,
        CAP_DUPLEXENABLED = 0x1013,
        ICAP_BRIGHTNESS = 0x1101,
        ICAP_CONTRAST = 0x1103,
        ICAP_FILTER = 0x1106,
        ICAP_HALFTONES = 0x1109,
        ICAP_IMAGEFILEFORMAT = 0x110c,
        ICAP_LIGHTSOURCE = 0x110e,
        ICAP_ORIENTATION = 0x1110,
        ICAP_XRESOLUTION = 0x1118,
        ICAP_YRESOLUTION = 0x1119,
        ICAP_ROTATION = 0x1121,
        ICAP_SUPPORTEDSIZES = 0x1122,
        ICAP_THRESHOLD = 0x1123,
        ICAP_BITDEPTH = 0x112b,
        ICAP_BITDEPTHREDUCTION = 0x112c,
        ICAP_UNDEFINEDIMAGESIZE = 0x112d,
        AutomaticBorderDetection = 0x1150,
        CAP_R_READHEAD = 0x8001,
        CAP_R_AUTODETECTION = 0x8002,
        RCAP_FEEDERBACKGROUND = 0x8003,
        CCAP_CEI_AUTODESKEW = 0x8011,
        CCAP_CEI_DESKEW = 0x8012,
        CCAP_CEI_CROPDETECT = 0x8013
    }

    /// <summary>ICAP_SUPPORTEDSIZES values (TWSS_xxx).</summary>
    public enum TwSS : short
    {
        TWSS_NONE = 0,
        TWSS_A4 = 1,
        TWSS_B5 = 2,
        TWSS_USLETTER = 3,
        TWSS_USLEGAL = 4,
        TWSS_A5 = 5,
        TWSS_B4 = 6,
        TWSS_B6 = 7,
        TWSS_A3 = 11,
        TWSS_A6 = 13,
        TWSS_BUSINESSCARD = 53
    }

    /// <summary>ICAP_UNITS values (TWUN_xxx).</summary>
    public enum TwUN : short
    {
        Inches = 0,
        Centimeters = 1,
        Picas = 2,
        Points = 3,
        Twips = 4,
        Pixels = 5
    }

    /// <summary>ICAP_IMAGEFILEFORMAT values (TWFF_xxx).</summary>
    public enum TwFF : short
    {
        TIFF = 0,
        PICT = 1,
        BMP = 2,
        XBM = 3,
        JFIF = 4,
        FPX = 5,
        TIFFMULTI = 6,
        PNG = 7
    }

    /// <summary>ICAP_PIXELTYPE values (TWPT_xxx).</summary>
    public enum TwPT : short
    {
        BW = 0,
        Gray = 1,
        RGB = 2,
        Palette = 3,
        CMY = 4,
        CMYK = 5
    }

    /// <summary>ICAP_LIGHTSOURCE values (TWLS_xxx).</summary>
    public enum TwLS : short
    {
        Red = 0,
        Green = 1,
        Blue = 2,
        None = 3,
        White = 4,
        UV = 5,
        IR = 6
    }

    /// <summary>ICAP_ORIENTATION values (TWOR_xxx).</summary>
    public enum TwOR : short
    {
        Rot0 = 0,
        Rot90 = 1,
        Rot180 = 2,
        Rot270 = 3
    }

    /// <summary>ICAP_BITDEPTHREDUCTION values (TWBR_xxx).</summary>
    public enum TwBR : short
    {
        Threshold = 0,
        Halftone = 1,
        CustHalftone = 2,
        Diffusion = 3
    }

    /// <summary>ICAP_FILTER values (TWFT_xxx).</summary>
    public enum TwFT : short
    {
        Red = 0,
        Green = 1,
        Blue = 2,
        None = 3,
        White = 4
    }

    /// <summary>ICAP_COMPRESSION values (TWCP_xxx).</summary>
    public enum TwCP : short
    {
        None = 0,
        PackBits = 1,
        Group31D = 2,
        Group31DEol = 3,
        Group32D = 4,
        Group4 = 5,
        JPEG = 6
    }

    /// <summary>CAP_DUPLEX values (TWDX_xxx).</summary>
    public enum TwDX : short
    {
        None = 0,
        OnePassDuplex = 1,
        TwoPassDuplex = 2
    }

    /// <summary>Values of the manufacturer's CAP_R_READHEAD.</summary>
    public enum TwRA : short
    {
        TWRA_FRONT = 0,
        TWRA_BACK = 1,
        TWRA_BOTH = 2
    }

    /// <summary>Values of the manufacturer's RCAP_FEEDERBACKGROUND.</summary>
    public enum TwFBG : short
    {
        TWFBG_WHITE = 0,
        TWFBG_GRAY = 1,
        TWFBG_BLACK = 2
    }

    /// <summary>Values of the manufacturer's CAP_R_AUTODETECTION.</summary>
    public enum TwADT : short
    {
        TWADT_NONE = 0,
        TWADT_SIZE = 1,
        TWADT_BOTHAREA = 2
    }

    /// <summary>Values of the manufacturer's ADF side setting (kept in the saved settings only).</summary>
    public enum TwAS : short
    {
        Front = 0,
        Back = 1,
        Both = 2
    }

    /// <summary>Values of the manufacturer's automatic binarisation setting (kept in the saved settings only).</summary>
    public enum TwAB : short
    {
        Off = 0,
        On = 1
    }

    /// <summary>Values of the manufacturer's drop-out colour setting (kept in the saved settings only).</summary>
    public enum CTwDO : short
    {
        None = 0,
        Red = 1,
        Green = 2,
        Blue = 3
    }

    /// <summary>Values of the manufacturer's CCAP_CEI_CROPDETECT.</summary>
    public enum CTwFCD : short
    {
        CEI_CROP_NONE = 0,
        CEI_CROP_CROP = 1
    }

    /// <summary>Results of the public Twain operations.</summary>
    public enum NsTwainReturnCode
    {
        rc_OK,
        rc_None,
        rc_Cancel,
        FailToOpenDSM,
        FailToSlectDataSource,
        FailToOpenDS,
        FailToGetTwainInfo,
        FailToOpenUI,
        FailToEnableDSUIOnly,
        FailToGetFeederLoaded
    }

    /// <summary>What a window message meant to the data source (PassMessage).</summary>
    public enum TwainCommand
    {
        Not = -1,
        Null = 0,
        TransferReady = 1,
        CloseRequest = 2,
        CloseOk = 3,
        DeviceEvent = 4
    }

    /// <summary>TW_VERSION.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2, CharSet = CharSet.Ansi)]
    public struct TwVersion
    {
        public short MajorNum;
        public short MinorNum;
        public short Language;
        public short Country;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
        public string Info;
    }

    /// <summary>TW_IDENTITY.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2, CharSet = CharSet.Ansi)]
    public class TwIdentity
    {
        public IntPtr Id;
        public TwVersion Version;
        public short ProtocolMajor;
        public short ProtocolMinor;
        public int SupportedGroups;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
        public string Manufacturer;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
        public string ProductFamily;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
        public string ProductName;
    }

    /// <summary>TW_USERINTERFACE.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class TwUserInterface
    {
        public short ShowUI;
        public short ModalUI;
        public IntPtr ParentHand;
    }

    /// <summary>TW_STATUS.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class TwStatus
    {
        public short ConditionCode;
        public short Reserved;
    }

    /// <summary>TW_EVENT.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TwEvent
    {
        public IntPtr EventPtr;
        public short Message;
    }

    /// <summary>TW_PENDINGXFERS.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class TwPendingXfers
    {
        public short Count;
        public int EOJ;
    }

    /// <summary>TW_FIX32.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TwFix32
    {
        public short Whole;
        public ushort Frac;
    }

    /// <summary>TW_FRAME.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TwFrame
    {
        public TwFix32 Left;
        public TwFix32 Top;
        public TwFix32 Right;
        public TwFix32 Bottom;
    }

    /// <summary>TW_IMAGELAYOUT.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class TwImageLayout
    {
        public TwFrame Frame;
        public int DocumentNumber;
        public int PageNumber;
        public int FrameNumber;
    }

    /// <summary>TW_ONEVALUE as read back from a capability's container.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class TwOneValue
    {
        public short ItemType;
        public int Item;
    }

    /// <summary>
    /// TW_CAPABILITY. The constructor puts the value into a TW_ONEVALUE container in global memory
    /// (ItemType at offset 0, the value at offset 2).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class TwCapability
    {
        public ushort Cap;
        public TwOn ConType;
        public IntPtr Handle;

        public TwCapability(TwCap cap, short sval, TwType type)
        {
            Cap = (ushort)cap;
            ConType = TwOn.One;
            Handle = Twain.GlobalAlloc(0x42, 6);
            IntPtr pv = Twain.GlobalLock(Handle);
            Marshal.WriteInt16(pv, 0, (short)type);
            Marshal.WriteInt32(pv, 2, (int)sval);
            Twain.GlobalUnlock(Handle);
        }
    }

    /// <summary>Windows MSG, handed to the data source through TW_EVENT.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct WINMSG_S
    {
        public IntPtr hwnd;
        public int message;
        public IntPtr wParam;
        public IntPtr lParam;
        public int time;
        public int x;
        public int y;
    }

    /// <summary>Which TWAIN states are open: DSM open, DS open, DS enabled.</summary>
    public struct ScannerState
    {
        public bool isOpenDSM;
        public bool isOpenDS;
        public bool isEnabledDS;
    }

    /// <summary>The chosen source's identity, as text.</summary>
    public class TwainInfo
    {
        public string Manufacturer { get; set; }
        public string ProductFamily { get; set; }
        public string ProductName { get; set; }
        public string ProtocolMajor { get; set; }
        public string ProtocolMinor { get; set; }
        public string SupportedGroups { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// BITMAPINFOHEADER of the DIB a native transfer delivers. A class, so that
    /// Marshal.PtrToStructure(ptr, object) can fill it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class BITMAPINFOHEADER
    {
        public int biSize;
        public int biWidth;
        public int biHeight;
        public short biPlanes;
        public short biBitCount;
        public int biCompression;
        public int biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public int biClrUsed;
        public int biClrImportant;
    }
}
