/*
 * Static checks on names and license codes for registering a user; each returns true when the
 * value is allowed and false at the first conflict found.
 */
using Definition;

namespace DataFolderBL
{
    public class UserRegister
    {
        /// <summary>
        /// Rejects only the empty string; a null name throws NullReferenceException on Length.
        /// </summary>
        public static bool CheckRegistableUserName_Digit(string userName)
        {
            return userName.Length > 0;
        }

        public static string SpecialChars
        {
            get { return "( ) { } [ ] < > \" ' , . / ; : ^ ~ = * + - $ & % ! ? ¥ @"; }
        }

        public static bool CheckRegistableUserName_SpecialChars(string userName)
        {
            return ! Core.SpecialCharacterChecker.ExistSpecialCharacter(userName);
        }

        /// <summary>
        /// Compares each subuser row's scorer-name column by exact, case-sensitive string equality;
        /// a DBNull cell becomes "", so it matches only an empty name.
        /// </summary>
        public static bool CheckRegistableSubuserName_Duplication(string userName, DataFolderUserEntity entity)
        {
            foreach (var subuser in entity.GetSubusersDt().Rows) {
                if (((System.Data.DataRow) subuser)["採点者名"].ToString() == userName) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false when any administrator row holds the code, so true means the code is not
        /// an administrator's; Accessibility negates this result.
        /// </summary>
        public static bool CheckRegistableLicenseCode_MatchAdministrator(string licenseCode, DataFolderUserEntity entity)
        {
            foreach (var administrator in entity.GetAdministratorDt().Rows) {
                if (((System.Data.DataRow) administrator)["ライセンスコード"].ToString() == licenseCode) {
                    return false;
                }
            }
            return true;
        }

        public static bool CheckRegistableLicenseCode_Duplication(string licenseCode, DataFolderUserEntity entity)
        {
            foreach (var subuser in entity.GetSubusersDt().Rows) {
                if (((System.Data.DataRow) subuser)["ライセンスコード"].ToString() == licenseCode) {
                    return false;
                }
            }
            return true;
        }
    }
}
