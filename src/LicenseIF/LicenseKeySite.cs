/*
 * Maps an Application value to the LicenseBL method that shows its license-key site. Any value not
 * listed in the switch throws ArgumentOutOfRangeException.
 */
using Definition.License.Enums;

namespace LicenseIF
{
    public class LicenseKeySite
    {
        public static void ShowWebSite(Application application)
        {
            switch (application)
            {
                case Application.cocorochan:
                    LicenseBL.LicenseKeySite.ShowWebSite_cocorochan();
                    break;
                case Application.jugyou:
                    LicenseBL.LicenseKeySite.ShowWebSite_courseeval();
                    break;
                case Application.electionManagement:
                    LicenseBL.LicenseKeySite.ShowWebSite_election();
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
