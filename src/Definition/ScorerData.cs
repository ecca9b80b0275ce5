/*
 * Holds one scorer's user ID, name, license code and level, set once in the constructor and
 * read-only from outside.
 */
using System.Net.NetworkInformation;
using static Definition.Enums;

namespace Definition
{
    public class ScorerData
    {
        public long DataFolderUserID { get; private set; }
        public string UserName { get; private set; }
        public string LicenseCode { get; private set; }
        public DataFolderUserLevel UserLevel { get; private set; }

        /// <summary>
        /// Returns just the user name, which ScorerDataList joins into its cell text.
        /// </summary>
        public override string ToString()
        {
            return UserName;
        }

        /// <summary>
        /// Takes the license code before the user name, opposite to the property order.
        /// </summary>
        public ScorerData(long dataFolderUserID, string licenseCode, string userName, DataFolderUserLevel userLevel)
        {
            DataFolderUserID = dataFolderUserID;
            UserName = userName;
            LicenseCode = licenseCode;
            UserLevel = userLevel;
        }
    }
}
