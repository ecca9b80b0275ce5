/*
 * Extends the license with a signed-in user and authority, keeping its own copy of every setting
 * under configuration keys ending in 2 so it does not overwrite the base license. Loading and
 * every update mirror the base class but read and write those keys, while the shared static
 * userLicense is reused, so after NewLicense or SetUserInfo the base GetLicense returns this
 * subtype. When an authority is set, administrator checks and the serial number come from it
 * instead of the license code.
 */
using Core;
using Definition;
using Definition.License;
using Definition.License.Enums;

namespace DigiRakuCore
{
    public class LicenseForPP : License
    {
        public UserAuthority Authority;
        public UserInfo UserInfo;

        /// <summary>
        /// Tells whether the shared instance has already been replaced by this subtype.
        /// </summary>
        public static bool IsLicenseForPP()
        {
            return userLicense is LicenseForPP;
        }
        /// <summary>
        /// Returns null when the shared instance is a plain License, including one lazily created
        /// by the base GetLicense, which builds the base type.
        /// </summary>
        public static LicenseForPP GetLicense()
        {
            return License.GetLicense() as LicenseForPP;
        }
        /// <summary>
        /// Hides rather than overrides the base NewLicense, so callers must name this class to
        /// install the subtype.
        /// </summary>
        public static void NewLicense()
        {
            userLicense = new LicenseForPP();
        }
        
        /// <summary>
        /// Copies the raw strings of an existing license so setProperties re-verifies the same
        /// checksum inputs.
        /// </summary>
        public LicenseForPP(UserInfo userInfo, UserAuthority authority, License license)
            : base(license.LicenseCode, license.LicenseCompany, license.LicenseCheckSum,license.LicenseOptions_org,license.LicenseOutputStr_org )
        {
            UserInfo = userInfo;
            Authority = authority;
        }

        /// <summary>
        /// Passing false skips the base keys; Authority starts null, so the base administrator rule
        /// applies until SetUserInfo supplies one.
        /// </summary>
        public LicenseForPP()
            : base(false)
        {
            Authority = null;
            string licenseCode = ConfigControler.GetUserConfigValue(LicenseDefsForPP.configKey_licenseCode, "");
            string licenseCompany = ConfigControler.GetUserConfigValue(LicenseDefsForPP.configKey_licenseCompany, "");
            string licenseCheckSum = ConfigControler.GetUserConfigValue(LicenseDefsForPP.configKey_licenseCheckSum, LicenseDefsForPP.NoCheckSum);
            string options = ConfigControler.GetUserConfigValue(LicenseDefsForPP.configKey_licenseOptions);
            string outputStr = ConfigControler.GetUserConfigValue(LicenseDefsForPP.configKey_licenseOutputStr);
            setProperties(licenseCode, licenseCompany, licenseCheckSum, options, outputStr);
        }

        public static class LicenseDefsForPP
        {
            public const string configKey_licenseCode = "LicenseCode2";
            public const string configKey_licenseCompany = "LicenseCompany2";
            public const string configKey_licenseCheckSum = "LicenseCheckSum2";
            public const string configKey_licenseOptions = "LicenseOptions2";
            public const string configKey_licenseOutputStr = "LicenseOutputStr2";
            public const string configKey_startUpDate = "StartUpDate2";
            public const string NoCheckSum = "NoCheckSum";
        }

        /// <summary>
        /// Same checks as the base version, but persists to the keys ending in 2.
        /// </summary>
        public override void UpdateLicense(string licenseCode)
        {
            setProperties(licenseCode, "", LicenseDefsForPP.NoCheckSum,"","");
            ConfigControler.SetUserConfigValue(LicenseDefsForPP.configKey_licenseCode, licenseCode);
            ConfigControler.SetUserConfigValue(LicenseDefsForPP.configKey_licenseCompany, "");
        }
        public override void UpdateLicense(string licenseCode, string licenseCompany, string licenseCheckSum, string licenseOptions, string outputStr)
        {
            setProperties(licenseCode, licenseCompany, licenseCheckSum, licenseOptions,outputStr);
            ConfigControler.SetUserConfigValue(LicenseDefsForPP.configKey_licenseCode, licenseCode);
            ConfigControler.SetUserConfigValue(LicenseDefsForPP.configKey_licenseCompany, licenseCompany);
            ConfigControler.SetUserConfigValue(LicenseDefsForPP.configKey_licenseCheckSum, licenseCheckSum);
            ConfigControler.SetUserConfigValue(LicenseDefsForPP.configKey_licenseOptions, licenseOptions);
            ConfigControler.SetUserConfigValue(LicenseDefsForPP.configKey_licenseOutputStr, outputStr);
        }
        public override void UpdateLicenseByUserConfig()
        {
            string licenseCode = ConfigControler.GetUserConfigValue(LicenseDefsForPP.configKey_licenseCode, "");
            string licenseCompany = ConfigControler.GetUserConfigValue(LicenseDefsForPP.configKey_licenseCompany, "");
            string licenseCheckSum = ConfigControler.GetUserConfigValue(LicenseDefsForPP.configKey_licenseCheckSum, LicenseDefsForPP.NoCheckSum);
            string options = ConfigControler.GetUserConfigValue(LicenseDefsForPP.configKey_licenseOptions);
            string outputStr = ConfigControler.GetUserConfigValue(LicenseDefsForPP.configKey_licenseOutputStr);
            setProperties(licenseCode, licenseCompany, licenseCheckSum, options, outputStr);
        }

        /// <summary>
        /// Updates the shared instance in place when it is already this subtype; otherwise wraps
        /// the current shared license, which must not be null, and installs the wrapper.
        /// </summary>
        public static void SetUserInfo(UserInfo userInfo, UserAuthority authority)
        {
            if (IsLicenseForPP())
            {
                LicenseForPP license = userLicense as LicenseForPP;
                license.UserInfo = userInfo;
                license.Authority = authority;
            }
            else
            {
                userLicense = new LicenseForPP(userInfo, authority, userLicense);
            }
        }

        /// <summary>
        /// Requires Authority to be set.
        /// </summary>
        public bool IsAdministrator()
        {
            return Authority.IsAdministrator;
        }
        /// <summary>
        /// With no authority, falls back to comparing license codes; with one, its IsAdministrator
        /// flag decides and adminLicense is ignored.
        /// </summary>
        public override bool IsAdministrator(License adminLicense)
        {
            if(Authority == null)
            {
                return base.IsAdministrator(adminLicense);
            }
            else
            {
                return IsAdministrator();
            }
        }

        /// <summary>
        /// Derived from the authority's user ID padded to seven digits, so 42 gives "0000042"; the
        /// setter discards values so setProperties cannot change it, and reading requires
        /// Authority.
        /// </summary>
        public override string SerialNumber
        {
            get
            {
                return Authority.UserID.ToString("0000000");
            }
            protected set
            {
            }
        }

        public override void DeleteLicense()
        {
            UpdateLicense(
                "",
                "", LicenseDefsForPP.NoCheckSum, "","");
        }

        public static void DeleteLicenseConfig()
        {
            ConfigControler.SetUserConfigValue(LicenseDefsForPP.configKey_licenseCode, "");
            ConfigControler.SetUserConfigValue(LicenseDefsForPP.configKey_licenseCompany, "");
            ConfigControler.SetUserConfigValue(LicenseDefsForPP.configKey_licenseCheckSum, LicenseDefsForPP.NoCheckSum);
            ConfigControler.SetUserConfigValue(LicenseDefsForPP.configKey_licenseOptions, "");
            ConfigControler.SetUserConfigValue(LicenseDefsForPP.configKey_licenseOutputStr, "");
        }

        /// <summary>
        /// User ID 0 is shown as administrator; any other ID shows the message naming UserName.
        /// </summary>
        public static string GetAuthorityInfoText(UserAuthority Authority)
        {
            if (Authority.UserID == (long)0)
            {
                return "管理者 として操作中です";
            }
            else
            {
                return $"採点者( {Authority.UserName} ) として操作中です";
            }
        }
    }

    public class UserAuthority
    {
        public bool IsAdministrator;
        public long UserID;
        public string UserName;
        public UserAuthority(bool isAdministrator, long userID, string userName)
        {
            IsAdministrator = isAdministrator;
            UserID = userID;
            UserName = userName;
        }
    }
}
