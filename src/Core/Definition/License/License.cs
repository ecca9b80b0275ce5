/*
 * Reads a license from user configuration or from supplied strings, verifies it against an MD5
 * checksum, and decodes a fixed-position license code into application, expiry date, user, serial
 * number and edition. setProperties is the one path every constructor and update method goes
 * through: it validates first and then fills the read-only properties, so a bad checksum throws
 * InvalidLicenseException before any property changes. The static userLicense holds the
 * process-wide instance, which GetLicense creates lazily and a subclass may replace.
 * licenseCodeMap turns each code character into an integer, and CheckDate turns a decoded date
 * into an expiry, optionally counted from a first-startup date kept in configuration.
 */
using Core;
using Definition.License.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Definition.License
{
    /// <summary>
    /// Derived classes reach the shared instance through the protected userLicense field and reuse
    /// setProperties, so any new property must be assigned there to stay consistent across every
    /// construction path.
    /// </summary>
    public class License
    {
        /// <summary>
        /// Sentinel date meaning no limit: a decoded limit date equal to it is treated as permanent
        /// by CheckDate, and LicenseOption uses it as the LimitDate of an option without a date
        /// suffix.
        /// </summary>
        public static DateTime NoLimitDate()
        {
            return Convert.ToDateTime("2001年12月31日");
        }

        /// <summary>
        /// Shared instance returned by GetLicense; it stays null until NewLicense or a subclass
        /// assigns it, and NewLicense replaces it with a new object rather than mutating it.
        /// </summary>
        protected static License userLicense;
        public static void NewLicense()
        {
            userLicense = new License();
        }

        /// <summary>
        /// Loads the stored license from user configuration; throws InvalidLicenseException when
        /// the stored checksum does not match.
        /// </summary>
        public License()
        {
            GetLicenceFromConfig();
        }

        /// <summary>
        /// Lets a subclass skip the base configuration keys and call setProperties itself with
        /// values read from its own keys.
        /// </summary>
        protected License(bool getLicence)
        {
            if(getLicence)
            {
                GetLicenceFromConfig();
            }
        }

        /// <summary>
        /// Missing keys default to empty strings and the "NoCheckSum" marker, which together make
        /// setProperties skip checksum verification and produce an unregistered license.
        /// </summary>
        private void GetLicenceFromConfig()
        {
            string licenseCode = ConfigControler.GetUserConfigValue("LicenseCode", "");
            string licenseCompany = ConfigControler.GetUserConfigValue("LicenseCompany", "");
            string licenseCheckSum = ConfigControler.GetUserConfigValue("LicenseCheckSum", "NoCheckSum");
            string licenseOptions = ConfigControler.GetUserConfigValue("LicenseOptions", "");
            string outputStr = ConfigControler.GetUserConfigValue("LicenseOutputStr", "");
            setProperties(licenseCode, licenseCompany, licenseCheckSum,licenseOptions, outputStr);
        }

        /// <summary>
        /// With no company, options or output string and the marker as checksum, setProperties
        /// verifies nothing and only decodes the code.
        /// </summary>
        public License(string licenseCode)
        {
            setProperties(licenseCode, "", "NoCheckSum","","");
        }

        public License(string licenseCode,string licenseCompany,string licenseCheckSum,string licenseOptions)
        {
            setProperties(licenseCode, licenseCompany, licenseCheckSum, licenseOptions,"");
        }
        public License(string licenseCode, string licenseCompany, string licenseCheckSum, string licenseOptions,string outputStr)
        {
            setProperties(licenseCode, licenseCompany, licenseCheckSum, licenseOptions,outputStr);
        }

        /// <summary>
        /// Verification runs whenever a checksum other than the marker, a non-empty option list or
        /// a non-empty output string is present, and the checksum must equal the MD5 of code,
        /// company, options and output string concatenated. With the marker and all three empty,
        /// the code is accepted without a check.
        /// </summary>
        protected  void setProperties(string licenseCode, string licenseCompany, string licenseCheckSum, string licenseOptions,string outputStr)
        {            
            if(!(licenseCheckSum == "NoCheckSum" && string.IsNullOrEmpty(licenseOptions) ) || !string.IsNullOrEmpty(outputStr))
            {
                if (!LicenseValueChecker.CheckSum(licenseCode, licenseCompany, licenseCheckSum, licenseOptions,outputStr))
                {
                    throw new InvalidLicenseException("ライセンス情報が不正です");
                }
            }
            else if(!(licenseCheckSum == "NoCheckSum") || !string.IsNullOrEmpty(licenseOptions))
            {
                if (!LicenseValueChecker.CheckSum(licenseCode, licenseCompany, licenseCheckSum, licenseOptions))
                {
                    throw new InvalidLicenseException("ライセンス情報が不正です");
                }
            }
            

            // A non-empty code must have at least 12 characters and each decoded position must
            // exist in licenseCodeMap, otherwise indexing or GetValue throws; a null or empty code
            // leaves the license unregistered and not expired.
            if (licenseCode != null && licenseCode.Length > 0)
            {
                LicenseCode = licenseCode;
                Application = GetApplication(LicenseCode);
                int licenseYear = GetYear(LicenseCode).Value;
                int licenseMonth = GetMonth(LicenseCode).Value;
                int licenseDay = GetDay(LicenseCode).Value;

                // Builds a Japanese-format date string: decoded values 24, 3 and 1 give
                // "2024年03月01日" for Convert.ToDateTime, and a month or day outside the calendar
                // makes the conversion throw.
                DateTime limitDate = Convert.ToDateTime("20" + licenseYear.ToString("00年") + licenseMonth.ToString("00月") + licenseDay.ToString("00日"));
                bool isPermanentLicense;
                // CheckDate may rewrite limitDate, to DateTime.MaxValue for the sentinel or
                // relative to a stored startup date, so LimitDate is taken from the adjusted
                // value.
                IsExpiredLimitDate = !CheckDate( ref limitDate,out isPermanentLicense);
                LimitDate = limitDate;
                IsPermanentLicense = isPermanentLicense;
                User = GetUser(LicenseCode);
                SerialNumber = GetSerialNumber(LicenseCode);
                AppEdition = GetAppEdition(LicenseCode);
                IsRegistedLicense = true;
            }
            else
            {
                IsRegistedLicense = false;
                IsExpiredLimitDate = false;
            }

            LicenseCompany = licenseCompany;

            // Options are pipe-separated and blank segments are dropped, so "a||b|" yields two
            // options, each parsed by LicenseOption for an optional date suffix; licenseOptions
            // must not be null.
            LicenseOptions = new List<LicenseOption>();
            foreach(var s in licenseOptions.Split(new char[] { '|' }))
            {
                if(!string.IsNullOrWhiteSpace(s))
                {
                    LicenseOptions.Add(new LicenseOption(s) );
                }
            }

            // Unlike options, empty segments are kept here, so an empty output string yields a
            // one-element array holding an empty string.
            LicenseOutputStr = outputStr.Split(new char[] { '|' });
            LicenseCheckSum = licenseCheckSum;
            // The raw strings are kept so a subclass can rebuild the same license from the same
            // checksum inputs.
            LicenseOptions_org = licenseOptions;
            LicenseOutputStr_org = outputStr;
        }

        /// <summary>
        /// Creates the shared instance from configuration on the first call; later calls return the
        /// same object until NewLicense or a subclass replaces it.
        /// </summary>
        public static License GetLicense()
        {
            if (userLicense == null) NewLicense();

            return userLicense;
        }

        public bool IsRegistedLicense { get; private set; }
        public bool IsExpiredLimitDate { get; private set; }
        public string LicenseCode { get; private set; }
        public Enums.Application Application { get; private set; }
        public DateTime LimitDate { get; private set; }
        public string LicenseCompany { get; private set; }
        public List<LicenseOption> LicenseOptions { get; private set; }
        public string[] LicenseOutputStr { get; private set; }
        public string LicenseCheckSum { get; private set; }
        public string LicenseOptions_org { get; private set; }
        public string LicenseOutputStr_org { get; private set; }

        /// <summary>
        /// Both sides are lowercased with the Visual Basic conversion under the Japanese locale
        /// 1041, so the match ignores case. An expired main license disables every option, and an
        /// option whose own date has expired does not count.
        /// </summary>
        public bool CheckExistOption(string optionString)
        {
            optionString = Microsoft.VisualBasic.Strings.StrConv(optionString, Microsoft.VisualBasic.VbStrConv.Lowercase, 1041);
            if (IsExpiredLimitDate)
            {
                return false;
            }
            else
            {
                return LicenseOptions.Any(opt => Microsoft.VisualBasic.Strings.StrConv(opt.OptionName, Microsoft.VisualBasic.VbStrConv.Lowercase, 1041) == optionString && opt.IsExpiredLimitDate == false);
            }            
        }
        
        /// <summary>
        /// DateTime.MaxValue is what CheckDate stores for the sentinel, so permanent and
        /// unregistered licenses both show the no-limit text; other dates show year, month and day
        /// without zero padding.
        /// </summary>
        public string GetLimitDateForDisplay()
        {
            if (IsRegistedLicense)
            {
                if (LimitDate == DateTime.MaxValue)
                {
                    return "期限なし";
                }
                else
                {
                    return LimitDate.ToString("yyyy年M月d日");
                }
            }
            else
            {
                return "期限なし";
            }
        }
        public bool IsPermanentLicense { get; private set; }
        public User User { get; private set; }


        /// <summary>
        /// Backing store for the base SerialNumber; an override of the property may ignore it.
        /// </summary>
        public string _serialNumber;
        public virtual string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            protected set
            {
                _serialNumber = value;
            }
        }
        public AppEdition AppEdition { get; private set; }
        /// <summary>
        /// Maps each edition to its display label; any edition value outside the listed cases
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetAppEditionForDisplay()
        {
            switch (AppEdition)
            {
                case AppEdition.free:
                    return "無料版";

                case AppEdition.trial:
                    return "体験版";

                case AppEdition.product:
                    return "製品版";

                case AppEdition.university:
                    return "大学版";

                case AppEdition.highSchool:
                    return "高校版";

                case AppEdition.single:
                    return "通常版";
                case AppEdition.multi:
                    return "複数企業対応版";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// setProperties runs before anything is written, so a rejected code leaves configuration
        /// untouched; only the code and company keys are written, and the stored checksum, options
        /// and output string keep their values.
        /// </summary>
        public virtual void UpdateLicense(string licenseCode)
        {
            setProperties(licenseCode, "", "NoCheckSum","","");
            ConfigControler.SetUserConfigValue("LicenseCode", licenseCode);
            ConfigControler.SetUserConfigValue("LicenseCompany", "");
        }
        /// <summary>
        /// Persists all five values under the base keys, again only after setProperties has
        /// accepted them.
        /// </summary>
        public virtual void UpdateLicense(string licenseCode, string licenseCompany, string licenseCheckSum, string licenseOptions,string outputStr)
        {
            setProperties(licenseCode, licenseCompany, licenseCheckSum, licenseOptions,outputStr);
            ConfigControler.SetUserConfigValue("LicenseCode", licenseCode);
            ConfigControler.SetUserConfigValue("LicenseCompany", licenseCompany);
            ConfigControler.SetUserConfigValue("LicenseCheckSum", licenseCheckSum);
            ConfigControler.SetUserConfigValue("LicenseOptions", licenseOptions);
            ConfigControler.SetUserConfigValue("LicenseOutputStr", outputStr);
        }
        /// <summary>
        /// Reloads configuration into this existing instance, so holders of the shared license see
        /// the new values without a new object.
        /// </summary>
        public virtual void UpdateLicenseByUserConfig()
        {
            string licenseCode = ConfigControler.GetUserConfigValue("LicenseCode", "");
            string licenseCompany = ConfigControler.GetUserConfigValue("LicenseCompany", "");
            string licenseCheckSum = ConfigControler.GetUserConfigValue("LicenseCheckSum", "NoCheckSum");
            string licenseOptions = ConfigControler.GetUserConfigValue("LicenseOptions");
            string outputStr = ConfigControler.GetUserConfigValue("LicenseOutputStr");
            setProperties(licenseCode, licenseCompany, licenseCheckSum, licenseOptions, outputStr);
        }

        /// <summary>
        /// When the license has expired, downgrades it in place to an unregistered free edition for
        /// the main user; LicenseCode, LimitDate and options keep their previous values.
        /// </summary>
        public void FreeLicense()
        {
            if (IsExpiredLimitDate)
            {
                IsRegistedLicense = false;
                User = User.main;
                SerialNumber = "";
                AppEdition = AppEdition.free;
                IsPermanentLicense = false;
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        static licenseCodeMap _LicenseCodeMap;
        /// <summary>
        /// Supplies the character-to-number table used by the static Get* decoders.
        /// </summary>
        private static licenseCodeMap LicenseCodeMap
        {
            get
            {
                if (_LicenseCodeMap == null)
                {
                    return new licenseCodeMap();
                }
                else
                {
                    return _LicenseCodeMap;
                }
            }
        }

        /// <summary>
        /// Each decoder reads one fixed character of the code and maps it through licenseCodeMap:
        /// position 0 application, 1 to 3 year, month and day, 4 user, 11 edition; an unknown
        /// character throws ArgumentOutOfRangeException.
        /// </summary>
        public static Enums.Application GetApplication(string licenseCode)
        {
            return (Enums.Application)LicenseCodeMap.GetValue(licenseCode[0].ToString());
        }

        public static int? GetYear(string licenseCode)
        {
            return LicenseCodeMap.GetValue(licenseCode[1].ToString());
        }

        public static int? GetMonth(string licenseCode)
        {
            return LicenseCodeMap.GetValue(licenseCode[2].ToString());
        }

        public static int? GetDay(string licenseCode)
        {
            return LicenseCodeMap.GetValue(licenseCode[3].ToString());
        }

        public static User GetUser(string licenseCode)
        {
            return (User)LicenseCodeMap.GetValue(licenseCode[4].ToString());
        }

        /// <summary>
        /// The serial number is taken verbatim rather than mapped: the five characters at positions
        /// 6 to 10.
        /// </summary>
        public static string GetSerialNumber(string licenseCode)
        {
            return licenseCode.Substring(6, 5);
        }

        public static AppEdition GetAppEdition(string licenseCode)
        {
            return (AppEdition)LicenseCodeMap.GetValue(licenseCode[11].ToString());
        }

        /// <summary>
        /// Public entry points to the internal LicenseValueChecker, hashing without and with the
        /// output string.
        /// </summary>
        public static bool CheckSum(string licenseCode,string companyName,string fileResult,string options )
        {
            return LicenseValueChecker.CheckSum(licenseCode, companyName, fileResult,options);
        }
        public static bool CheckSum(string licenseCode, string companyName, string fileResult, string options,string outputStr)
        {
            return LicenseValueChecker.CheckSum(licenseCode, companyName, fileResult, options,outputStr);
        }

        /// <summary>
        /// Returns whether limitDate is still valid and may rewrite it. The sentinel becomes
        /// DateTime.MaxValue and sets isPermanentLicense. A date in 2002 is relative: its offset
        /// from 2001-12-31 is added to a startup date from configuration, so 2002-01-31 gives a
        /// limit 31 days after that startup date. optionName selects a separate startup key per
        /// option.
        /// </summary>
        public static bool CheckDate(ref DateTime limitDate,out bool isPermanentLicense,string optionName = "")
        {
            isPermanentLicense = (limitDate == NoLimitDate());
            if (isPermanentLicense)
            {
                limitDate = DateTime.MaxValue;
            }

            if(limitDate.Year == 2002)
            {
                string configValueName = "";
                if(string.IsNullOrWhiteSpace(optionName))
                {
                    configValueName = "StartUpDate";
                }
                else
                {
                    configValueName = "StartUpDate_" + optionName;
                }
                string startUpDateString = ConfigControler.GetUserConfigValue(configValueName, "");
                DateTime startUpDate;

                // No startup date stored yet for this key: today is saved in year/month/day form
                // and used as the start.
                if (startUpDateString.Length == 0)
                {
                    startUpDate = DateTime.Now;
                    startUpDateString = startUpDate.ToString("yyyy/M/d");
                    ConfigControler.SetUserConfigValue(configValueName, startUpDateString);
                }
                else
                {
                    // The stored text is parsed with Convert.ToDateTime, which reads it using the
                    // current culture.
                    startUpDate = Convert.ToDateTime(startUpDateString);

                    if (DateTime.Today.AddDays(-1) >= startUpDate)
                    {
                        startUpDateString = startUpDate.ToString("yyyy/M/d");
                        ConfigControler.SetUserConfigValue(configValueName, startUpDateString);
                    }
                    
                }
                TimeSpan timeSpan = limitDate - Convert.ToDateTime("2001年12月31日");
                limitDate = startUpDate + timeSpan;
            }
            else if (isPermanentLicense)
            {
                limitDate = DateTime.MaxValue;
            }

            // With a limit of 2024-01-01 the license is still valid on that day, since yesterday
            // 2023-12-31 is earlier, and expires from 2024-01-02.
            return (DateTime.Today.AddDays(-1) < limitDate);   //期限があるのは毎年1月1日までなので、1日の差をつけて年をまたいでいるか判断している
        }

        /// <summary>
        /// Goes through the virtual UpdateLicense, so an override decides which configuration keys
        /// are blanked; the empty code leaves the instance unregistered.
        /// </summary>
        public virtual void DeleteLicense()
        {
            UpdateLicense(
                "",
                "","NoCheckSum","","");
        }

        /// <summary>
        /// Resets the stored base keys without touching any instance, to the values that later load
        /// as an unregistered license.
        /// </summary>
        public static void DeleteLicenseConfig()
        {
            ConfigControler.SetUserConfigValue("LicenseCode", "");
            ConfigControler.SetUserConfigValue("LicenseCompany", "");
            ConfigControler.SetUserConfigValue("LicenseCheckSum", "NoCheckSum");
            ConfigControler.SetUserConfigValue("LicenseOptions", "");
            ConfigControler.SetUserConfigValue("LicenseOutputStr", "");
        }

        /// <summary>
        /// A null admin license grants administrator rights; otherwise this license must carry the
        /// same code and belong to the main user.
        /// </summary>
        public virtual bool IsAdministrator(License adminLicense)
        {
            if (adminLicense == null)
            {
                return true;
            }
            else
            {
                if (LicenseCode == adminLicense.LicenseCode && User == User.main)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// Applies the same checksum decision as setProperties to stored configuration without building
    /// a License, returning false instead of throwing InvalidLicenseException.
    /// </summary>
    public static class LicenseUserConfigValueValidator
    {
        public static bool CheckValidLicenseUserConfigValue()
        {
            string licenseCode = ConfigControler.GetUserConfigValue("LicenseCode", "");
            string licenseCompany = ConfigControler.GetUserConfigValue("LicenseCompany", "");
            string licenseCheckSum = ConfigControler.GetUserConfigValue("LicenseCheckSum", "NoCheckSum");
            string options = ConfigControler.GetUserConfigValue("LicenseOptions");
            string outputStr = ConfigControler.GetUserConfigValue("LicenseOutputStr");
            if (!(licenseCheckSum == "NoCheckSum" && string.IsNullOrEmpty(options)) || !string.IsNullOrEmpty(outputStr))
            {
                if (!LicenseValueChecker.CheckSum(licenseCode, licenseCompany, licenseCheckSum, options, outputStr))
                {
                    return false;
                }
            }
            else if (!(licenseCheckSum == "NoCheckSum") || !string.IsNullOrEmpty(options))
            {
                if (!LicenseValueChecker.CheckSum(licenseCode, licenseCompany, licenseCheckSum, options))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Hashes the concatenated fields as Shift_JIS bytes with MD5 and compares the lowercase
    /// 32-character hex digest with the stored checksum by exact string equality, so an uppercase
    /// digest does not match.
    /// </summary>
    class LicenseValueChecker
    {
        public static bool CheckSum(string licenseCode, string companyName, string fileResult, string options)
        {
            string hashSource = licenseCode + companyName + options;

            Encoding enc = Encoding.GetEncoding("shift_jis");
            byte[] sourceBytes = enc.GetBytes(hashSource);

            using (System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
            {
                byte[] hashBytes = md5.ComputeHash(sourceBytes);

                md5.Clear();

                StringBuilder result = new StringBuilder();
                foreach (byte hashByte in hashBytes)
                {
                    result.Append(hashByte.ToString("x2"));
                }

                return fileResult == result.ToString();
            }
        }
        /// <summary>
        /// Same digest with outputStr appended after options; this is the form setProperties uses
        /// whenever it verifies.
        /// </summary>
        public static bool CheckSum(string licenseCode, string companyName, string fileResult, string options,string outputStr)
        {
            string hashSource = licenseCode + companyName + options + outputStr;

            Encoding enc = Encoding.GetEncoding("shift_jis");
            byte[] sourceBytes = enc.GetBytes(hashSource);

            using (System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
            {
                byte[] hashBytes = md5.ComputeHash(sourceBytes);

                md5.Clear();

                StringBuilder result = new StringBuilder();
                foreach (byte hashByte in hashBytes)
                {
                    result.Append(hashByte.ToString("x2"));
                }

                return fileResult == result.ToString();
            }
        }
    }

    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException(string message) : base(message)
        {

        }
    }

    /// <summary>
    /// Two-way table between single code characters and the integers 0 to 33; each character
    /// appears once, since Dictionary.Add throws on a duplicate key.
    /// </summary>
    public class licenseCodeMap
    {
        Dictionary<string, int> licenseCodeDict;

        public licenseCodeMap()
        {
            licenseCodeDict = new Dictionary<string, int>();
            licenseCodeDict.Add("6", (int)0);
            licenseCodeDict.Add("S", (int)1);
            licenseCodeDict.Add("G", (int)2);
            licenseCodeDict.Add("L", (int)3);
            licenseCodeDict.Add("A", (int)4);
            licenseCodeDict.Add("D", (int)5);

            licenseCodeDict.Add("0", (int)6);
            licenseCodeDict.Add("7", (int)7);
            licenseCodeDict.Add("5", (int)8);
            licenseCodeDict.Add("9", (int)9);
            licenseCodeDict.Add("3", (int)10);
            licenseCodeDict.Add("N", (int)11);

            licenseCodeDict.Add("Y", (int)12);
            licenseCodeDict.Add("M", (int)13);
            licenseCodeDict.Add("8", (int)14);
            licenseCodeDict.Add("2", (int)15);
            licenseCodeDict.Add("R", (int)16);
            licenseCodeDict.Add("C", (int)17);
            licenseCodeDict.Add("K", (int)18);
            licenseCodeDict.Add("H", (int)19);
            licenseCodeDict.Add("W", (int)20);
            licenseCodeDict.Add("P", (int)21);
            licenseCodeDict.Add("Z", (int)22);
            licenseCodeDict.Add("U", (int)23);
            licenseCodeDict.Add("T", (int)24);
            licenseCodeDict.Add("J", (int)25);
            licenseCodeDict.Add("B", (int)26);
            licenseCodeDict.Add("V", (int)27);
            licenseCodeDict.Add("1", (int)28);
            licenseCodeDict.Add("4", (int)29);
            licenseCodeDict.Add("F", (int)30);
            licenseCodeDict.Add("Q", (int)31);
            licenseCodeDict.Add("E", (int)32);
            licenseCodeDict.Add("X", (int)33);
        }

        /// <summary>
        /// Lookup is case-sensitive: only the listed upper-case letters and digits are accepted,
        /// and anything else throws ArgumentOutOfRangeException.
        /// </summary>
        public int GetValue(string code)
        {
            if (licenseCodeDict.ContainsKey(code))
            {
                return licenseCodeDict[code];
            }
            else throw new ArgumentOutOfRangeException();
        }
        /// <summary>
        /// Reverse lookup by linear scan; values are unique, so First finds the only match.
        /// </summary>
        public string GetCode(int value)
        {
            if (licenseCodeDict.ContainsValue(value))
            {
                return licenseCodeDict.First(x => x.Value == value).Key;
            }
            else throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// 末尾にオプションの有効期限を組み込むことができます（※Appendしてください）
    /// 例: option_system_221231
    /// </summary>
    public class LicenseOption
    {
        public string OptionName { get; private set; }
        public DateTime LimitDate { get; private set; }
        public bool IsExpiredLimitDate { get; private set; }
        public bool IsPermanentLicense { get; private set; }

        /// <summary>
        /// The text after the last underscore must contain no underscore, so "a_b_c" gives name
        /// "a_b" and date text "c", while "name_" matches nothing and keeps the whole name. A
        /// suffix that Convert.ToDateTime cannot parse throws FormatException.
        /// </summary>
        public LicenseOption( string optionName)
        {
            optionName = optionName.Trim();
            var m = System.Text.RegularExpressions.Regex.Match(optionName, "_[^_]+$");
            if(m.Success)
            {
                OptionName = optionName.Substring(0, optionName.Length - m.Length);
                DateTime limitDate = Convert.ToDateTime( m.Value.Remove(0, 1));
                bool isPermanentLicense;
                // The option name keys its own startup date, so a relative 2002 date for one
                // option counts from when that option was first checked.
                IsExpiredLimitDate = !License.CheckDate(ref limitDate, out isPermanentLicense,OptionName);
                LimitDate = limitDate;
                IsPermanentLicense = isPermanentLicense;
            }
            else
            {
                // Without a suffix the option never expires; LimitDate holds the sentinel rather
                // than the DateTime.MaxValue that CheckDate would store.
                OptionName = optionName;
                LimitDate = License.NoLimitDate();
                IsExpiredLimitDate = false;
                IsPermanentLicense = true;
            }
        }
    }
}
