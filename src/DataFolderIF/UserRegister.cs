/*
 * Builds the validation text shown when registering a sub user; an empty result means the
 * registration may go ahead. Every check runs instead of stopping at the first failure, and each
 * failure message after the first is preceded by CR LF, so all problems can be shown at once. The
 * _PP pair checks only the name and applies no license code rules.
 */
using Definition;
using LicenseBL;

namespace DataFolderIF
{
    public class UserRegister
    {
        public static bool CheckRegistableSubuser(string userName, string licenseCode, DataFolderUserEntity entity)
        {
            // True exactly when no check produced a message.
            return GetRegistSubuserAlert(userName, licenseCode, entity).Length == 0;
        }

        public static string GetRegistSubuserAlert(string userName, string licenseCode, DataFolderUserEntity entity)
        {
            // Example: an empty name with an invalid license code gives two lines, the
            // missing-name message and then the invalid-code message, plus any duplicate or
            // administrator messages that also apply.
            var message = "";

            if (!DataFolderBL.UserRegister.CheckRegistableUserName_Digit(userName))
            {
                message += "採点者名が入力されていません。";
            }
            if(!DataFolderBL.UserRegister.CheckRegistableUserName_SpecialChars(userName))
            {
                if(message.Length > 0)
                {
                    message += "\r\n";
                }
                // The list of forbidden characters follows on its own line, separated by
                // Environment.NewLine rather than the fixed CR LF used between messages.
                message += "採点者名には次の文字は使用できません。" + System.Environment.NewLine + DataFolderBL.UserRegister.SpecialChars;
            }
            if (!DataFolderBL.UserRegister.CheckRegistableSubuserName_Duplication(userName, entity))
            {
                if (message.Length > 0)
                {
                    message += "\r\n";
                }
                message += "既に同一の採点者名が登録されています。";
            }
            if(!LicenseCodeErrorChecker.CheckRegistable(licenseCode))
            {
                if (message.Length > 0)
                {
                    message += "\r\n";
                }
                message += "ライセンスコードが不正です。";
            }
            // Beyond its format, the license code must not be the administrator's and must not
            // already be registered in the entity.
            if(!DataFolderBL.UserRegister.CheckRegistableLicenseCode_MatchAdministrator(licenseCode, entity))
            {
                if (message.Length > 0)
                {
                    message += "\r\n";
                }
                message += "データの管理者は採点者として登録できません。";
            }
            if(!DataFolderBL.UserRegister.CheckRegistableLicenseCode_Duplication(licenseCode, entity))
            {
                if (message.Length > 0)
                {
                    message += "\r\n";
                }
                message += "既に同一のライセンスコードが登録されています。";
            }
            return message;
        }
        public static bool CheckRegistableSubuser_PP(string userName, DataFolderUserEntity entity)
        {
            return GetRegistSubuserAlert_PP(userName, entity).Length == 0;
        }

        /// <summary>
        /// Runs the same three name checks as GetRegistSubuserAlert with the same joining, but
        /// leaves out every license code check.
        /// </summary>
        public static string GetRegistSubuserAlert_PP(string userName, DataFolderUserEntity entity)
        {
            var message = "";

            if (!DataFolderBL.UserRegister.CheckRegistableUserName_Digit(userName))
            {
                message += "採点者名が入力されていません。";
            }
            if (!DataFolderBL.UserRegister.CheckRegistableUserName_SpecialChars(userName))
            {
                if (message.Length > 0)
                {
                    message += "\r\n";
                }
                message += "採点者名には次の文字は使用できません。" + System.Environment.NewLine + DataFolderBL.UserRegister.SpecialChars;
            }
            if (!DataFolderBL.UserRegister.CheckRegistableSubuserName_Duplication(userName, entity))
            {
                if (message.Length > 0)
                {
                    message += "\r\n";
                }
                message += "既に同一の採点者名が登録されています。";
            }            
            return message;
        }
    }
}
