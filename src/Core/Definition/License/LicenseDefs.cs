/*
 * String constants, namely the configuration key names prefixed configKey_ and the NoCheckSum
 * marker. Being const, their values are compiled into every assembly that uses them.
 */
using System.Xml.Serialization;

namespace Definition.License
{
    public static class LicenseDefs
    {
        public const string configKey_licenseCode = "LicenseCode";
        public const string configKey_licenseCompany = "LicenseCompany";
        public const string configKey_licenseCheckSum = "LicenseCheckSum";
        public const string configKey_licenseOptions = "LicenseOptions";
        public const string configKey_licenseOutputStr = "LicenseOutputStr";
        public const string configKey_startUpDate = "StartUpDate";

        public const string NoCheckSum = "NoCheckSum";
    }
}
