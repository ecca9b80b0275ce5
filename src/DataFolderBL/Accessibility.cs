/*
 * Decides whether the current license may open the data in a folder, using that folder's user
 * entity, and shows a message box for any refusal. Each non-expired check reads the license from
 * License.GetLicense, asks the entity about its administrator and subusers, and returns one
 * AccessiblityEnum value, where noAlert means access is allowed. The expired variants return
 * licenseExpired without reading the entity. Any result other than noAlert can be passed to the
 * static ShowAlert, which needs no entity.
 */
using System;
using System.Windows.Forms;
using Core;
using Definition;
using Definition.License;

namespace DataFolderBL
{
    public class Accessibility
    {
        /// <summary>
        /// Queried by every non-expired check; set once in the constructor and never replaced.
        /// </summary>
        private readonly DataFolderUserEntity entity;

        public Accessibility(DataFolderUserEntity entity)
        {
            this.entity = entity;
        }

        /// <summary>
        /// Data with an administrator gives ProductOrTrialData; data without one gives noAlert, so
        /// it opens without a license.
        /// </summary>
        public AccessiblityEnum CheckAccessible_NoLicense()
        {
            if (entity.CheckExistsAdministrator()) {
                return AccessiblityEnum.ProductOrTrialData;
            }
            return AccessiblityEnum.noAlert;
        }

        /// <summary>
        /// Returns licenseExpired unconditionally; the other three expired variants behave the
        /// same.
        /// </summary>
        public AccessiblityEnum CheckAccessible_Main_Trial_Expired()
        {
            return AccessiblityEnum.licenseExpired;
        }

        /// <summary>
        /// Cases are tried in order: no administrator gives freeData, a license matching the
        /// administrator goes to a PC account check, and otherwise the administrator's edition
        /// decides. Each PC account check tests for an empty option first, so an unset value lets
        /// any user in, and only a set value is compared with Environment.UserName.
        /// </summary>
        public AccessiblityEnum CheckAccessible_Main_Trial_NoExpired()
        {
            var license = License.GetLicense();

            if (entity.CheckExistsAdministrator()) {

                var administratorLicense = entity.GetAdministratorLicense();

                if (license.IsAdministrator(administratorLicense)) {  // 管理者用どうしが一致する場合

                    // Example: a stored value of "user1" with Environment.UserName "user2" passes
                    // neither test, so the result is mainuserPcAccountMismatch.
                    if (entity.CheckEmptySubusersOptionValue(license.LicenseCode, "PCアカウント名")) {
                        // 未指定
                        return AccessiblityEnum.noAlert;
                    }

                    // localUsernameが登録されている
                    if (entity.CheckContainsSubuser(license.LicenseCode, "PCアカウント名", Environment.UserName)) {
                        return AccessiblityEnum.noAlert;
                    }

                    return AccessiblityEnum.mainuserPcAccountMismatch;


                } 
                // 管理者用と採点者用が一致する場合

                if (administratorLicense.AppEdition == Definition.License.Enums.AppEdition.trial) {

                    if (entity.CheckContainsSubuser(license.LicenseCode)) {

                        if (entity.CheckEmptySubusersOptionValue(license.LicenseCode, "PCアカウント名")) {
                            // 未指定
                            return AccessiblityEnum.noAlert;
                        }

                        // localUsernameが登録されている
                        if (entity.CheckContainsSubuser(license.LicenseCode, "PCアカウント名", Environment.UserName)) {
                            return AccessiblityEnum.noAlert;
                        }

                        // This result's alert tells a subuser to ask the administrator for
                        // registration; mainuserPcAccountMismatch's alert does not.
                        return AccessiblityEnum.subuserPcAccountMismatch;

                    }
                    // Unlike the product variant, a non-trial administrator here gives
                    // productData, while a trial one that does not list this license gives
                    // otherUserData.
                    return AccessiblityEnum.otherUserData;

                }

                return AccessiblityEnum.productData;

            }

            // 無料版のデータの場合
            return AccessiblityEnum.freeData;

        }
        

        public AccessiblityEnum CheckAccessible_Main_Product_Expired()
        {
            return AccessiblityEnum.licenseExpired;
        }

        /// <summary>
        /// Same structure as the trial variant, except that the administrator's edition is never
        /// read: any license code missing from the subusers gives otherUserData, and productData is
        /// never returned.
        /// </summary>
        public AccessiblityEnum CheckAccessible_Main_Product_NoExpired()
        {
            var license = License.GetLicense();

            if (entity.CheckExistsAdministrator()) {

                var administratorLicense = entity.GetAdministratorLicense();

                if (license.IsAdministrator(administratorLicense)) {  // 管理者用どうしが一致する場合

                    if (entity.CheckEmptySubusersOptionValue(license.LicenseCode, "PCアカウント名")) {
                        // 未指定
                        return AccessiblityEnum.noAlert;
                    }

                    // localUsernameが登録されている
                    if (entity.CheckContainsSubuser(license.LicenseCode, "PCアカウント名", Environment.UserName)) {
                        return AccessiblityEnum.noAlert;
                    }

                    return AccessiblityEnum.mainuserPcAccountMismatch;

                }
                // 管理者用と採点者用が一致する場合

                if (entity.CheckContainsSubuser(license.LicenseCode)) {

                    if (entity.CheckEmptySubusersOptionValue(license.LicenseCode, "PCアカウント名")) {
                        // 未指定
                        return AccessiblityEnum.noAlert;
                    }

                    // localUsernameが登録されている
                    if (entity.CheckContainsSubuser(license.LicenseCode, "PCアカウント名", Environment.UserName)) {
                        return AccessiblityEnum.noAlert;
                    }

                    return AccessiblityEnum.subuserPcAccountMismatch;

                }
                return AccessiblityEnum.otherUserData;
                

            }

            // 無料版のデータの場合
            return AccessiblityEnum.freeData;
        }

        
        public AccessiblityEnum CheckAccessible_Sub_Trial_Expired()
        {
            return AccessiblityEnum.licenseExpired;
        }

        /// <summary>
        /// A license matching the administrator gives noAlert with no PC account check, unlike the
        /// main variants. For trial administrator data, a missing subuser entry gives
        /// notContainsSubusers instead of otherUserData.
        /// </summary>
        public AccessiblityEnum CheckAccessible_Sub_Trial_NoExpired()
        {
            var license = License.GetLicense();

            if (entity.CheckExistsAdministrator()) {

                var administratorLicense = entity.GetAdministratorLicense();

                if (license.IsAdministrator(administratorLicense)) {  // 管理者用どうしが一致する場合

                    return AccessiblityEnum.noAlert;

                } 
                // 管理者用と採点者用が一致する場合

                if (administratorLicense.AppEdition == Definition.License.Enums.AppEdition.trial) {

                    if (entity.CheckContainsSubuser(license.LicenseCode)) {

                        if (entity.CheckEmptySubusersOptionValue(license.LicenseCode, "PCアカウント名")) {
                            // 未指定
                            return AccessiblityEnum.noAlert;
                        }

                        // localUsernameが登録されている
                        if (entity.CheckContainsSubuser(license.LicenseCode, "PCアカウント名", Environment.UserName)) {
                            return AccessiblityEnum.noAlert;
                        }

                        return AccessiblityEnum.subuserPcAccountMismatch;


                    }
                    return AccessiblityEnum.notContainsSubusers;

                }

                return AccessiblityEnum.productData;

            }

            // 無料版のデータの場合
            return AccessiblityEnum.freeData;
            
        }

        
        public AccessiblityEnum CheckAccessible_Sub_Product_Expired()
        {
            return AccessiblityEnum.licenseExpired;
        }

        /// <summary>
        /// The administrator match here is found by license code in the administrator table, not
        /// through IsAdministrator, and the administrator's edition is never read.
        /// </summary>
        public AccessiblityEnum CheckAccessible_Sub_Product_NoExpired( )
        {
            var license = License.GetLicense();

            if (entity.CheckExistsAdministrator()) {

                // CheckRegistableLicenseCode_MatchAdministrator returns false when an
                // administrator row holds this code, so the negation gives noAlert exactly when
                // the code is an administrator's. Example: code "A1" in that table gives false,
                // negated to true, so the result is noAlert.
                if ( !UserRegister.CheckRegistableLicenseCode_MatchAdministrator(license.LicenseCode, entity)) {
                    return AccessiblityEnum.noAlert;
                }

                // 管理者用と採点者用が一致する場合
                if (entity.CheckContainsSubuser(license.LicenseCode)) {

                    if (entity.CheckEmptySubusersOptionValue(license.LicenseCode, "PCアカウント名")) {
                        // 未指定
                        return AccessiblityEnum.noAlert;
                    }

                    // localUsernameが登録されている
                    if (entity.CheckContainsSubuser(license.LicenseCode, "PCアカウント名", Environment.UserName)) {
                        return AccessiblityEnum.noAlert;
                    }

                    return AccessiblityEnum.subuserPcAccountMismatch;


                }
                return AccessiblityEnum.notContainsSubusers;

            }

            // 無料版のデータの場合
            return AccessiblityEnum.freeData;
            
        }


        /// <summary>
        /// noAlert is the only member that means access is allowed, and every other member has its
        /// own message in ShowAlert.
        /// </summary>
        public enum AccessiblityEnum
        {
            noAlert,
            ProductOrTrialData,
            freeData,
            otherUserData,
            productData,
            licenseExpired,
            notContainsSubusers,
            subuserPcAccountMismatch,
            mainuserPcAccountMismatch,
            differentOfflineDistributedScoringUser,
        }

        /// <summary>
        /// Shows a fixed message modally with an OK button, titled with the ApplicationDisplayName
        /// setting (passing "" as its fallback). noAlert has no case and falls to default, which
        /// throws ArgumentOutOfRangeException, so pass only refusals.
        /// </summary>
        public static void ShowAlert(AccessiblityEnum alertType)
        {
            string message = "";
            switch (alertType) {
                case AccessiblityEnum.ProductOrTrialData:
                    message = "データにアクセスできません。\r\n" +
                              "指定されているデータ保存先には、製品版、または体験版で作成したデータが存在します。\r\n" +
                              "別のデータ保存先を指定してください。";
                    break;

                case AccessiblityEnum.freeData:
                    message = "データにアクセスできません。\r\n" +
                              "指定されているデータ保存先には、無料版で作成したデータが存在します。\r\n" +
                              "別のデータ保存先を指定してください。";
                    break;

                case AccessiblityEnum.otherUserData:
                    message = "データにアクセスできません。\r\n" +
                              "指定されているデータ保存先には、他のユーザーが作成したデータが存在します。\r\n" +
                              "別のデータ保存先を指定してください。";
                    break;

                case AccessiblityEnum.productData:
                    message = "データにアクセスできません。\r\n" +
                              "指定されているデータ保存先には、製品版で作成したデータが存在します。\r\n" +
                              "別のデータ保存先を指定してください。";
                    break;

                case AccessiblityEnum.licenseExpired:
                    message = "データにアクセスできません。\r\n" +
                              "ライセンスの期限が切れています。\r\n" +
                              "別のデータ保存先を指定してください。";
                    break;

                case AccessiblityEnum.notContainsSubusers:
                    message = "データにアクセスできません。\r\n" +
                              "指定されているデータ保存先にあるデータの採点者として設定されていません。\r\n" +
                              "別のデータ保存先を指定するか、管理ユーザーに採点者登録を行ってもらって下さい。";
                    break;

                case AccessiblityEnum.subuserPcAccountMismatch:
                    message = "データにアクセスできません。\r\n" +
                              "指定されているPCアカウント名が現在使用しているPCアカウント名と異なります。\r\n" +
                              "別のデータ保存先を指定するか、管理ユーザーに採点者登録を行ってもらって下さい。";
                    break;

                case AccessiblityEnum.mainuserPcAccountMismatch:
                    message = "データにアクセスできません。\r\n" +
                              "指定されているPCアカウント名が現在使用しているPCアカウント名と異なります。\r\n" +
                              "別のデータ保存先を指定して下さい。";
                    break;
                case AccessiblityEnum.differentOfflineDistributedScoringUser:
                    message = "データにアクセスできません。\r\n" +
                              "オフライン分散採点用のデータです。\r\n" +
                              "このデータの担当採点者しかアクセスできません。\r\n" +
                              "別のデータ保存先を指定して下さい。";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            MessageBox.Show(message,ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
