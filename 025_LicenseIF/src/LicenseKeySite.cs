using Definition.License.Enums;

namespace LicenseIF
{
    /// <summary>
    /// Maps an application to the site that issues its licence key.
    /// </summary>
    public class LicenseKeySite
    {
        public static void ShowWebSite(Application application)
        {
            switch (application)
            {
                case Application.CocorochanEnterprise:
                    LicenseBL.LicenseKeySite.ShowWebSite_cocorochan();
                    break;
                case Application.CourseEval:
                    LicenseBL.LicenseKeySite.ShowWebSite_courseeval();
                    break;
                case Application.Election:
                    LicenseBL.LicenseKeySite.ShowWebSite_election();
                    break;
                default:
                    // An application with no site listed here throws instead of silently doing
                    // nothing.
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
