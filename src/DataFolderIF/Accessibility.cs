/*
 * Decides whether the data store chosen on screen may be opened under the current license, and
 * lets the user take over a store that belongs to another user or PC. CheckAccessible asks
 * GetAccessiblityEnum for a verdict. That method first uses
 * IsDifferentOfflineDistributedScoringUser to test whether the store holds offline distributed
 * scoring data made under another license, then picks one DataFolderBL.Accessibility check from
 * the license's user kind, edition and expiry. The otherUserData and mainuserPcAccountMismatch
 * verdicts can be resolved by overwriteAdministrator, which checks for a working user before
 * rewriting the entity's administrator. Every other verdict except noAlert is shown through
 * ShowAlert and gives false.
 */
using System;
using System.Data;
using System.Windows;
using DataFolderBL;
using CommonXDAO;
using Core;
using Definition;
using DigiRakuCore;
using Definition.License;
using Enums = Definition.License.Enums;

namespace DataFolderIF
{
    public class Accessibility
    {
        /// <summary>
        /// 画面から入力されたデータ保存先へのアクセス可否を判断
        /// </summary>
        public static bool CheckAccessible(DataFolderUserEntity entity, string scannedDataConnectionString)
        {
            // For any PP license the verdict is noAlert, so such callers get true without seeing a
            // dialog.
            var enumValue = GetAccessiblityEnum(entity, scannedDataConnectionString);

            switch (enumValue)
            {
                // noAlert is the only verdict that succeeds with no prompt and no rewrite.
                case DataFolderBL.Accessibility.AccessiblityEnum.noAlert:
                    return true;

                case DataFolderBL.Accessibility.AccessiblityEnum.otherUserData:
                    // With a PP license the || short-circuits, so no confirmation is shown and the
                    // administrator is overwritten directly. Otherwise only a Yes answer leads to
                    // the overwrite.
                    if (License.GetLicense() is LicenseForPP ||
                        MessageBox.Show("指定されているデータ保存先には、他のユーザーが作成したデータが存在します。\r\nデータの管理ユーザー情報を書き換えますか。\r\n\r\nこの操作を実行すると元の管理ユーザーはデータにアクセスできなくなります。\r\n実行してもよろしいですか。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        // This can still be false if the user refuses overwriteAdministrator's
                        // working-user prompt, so a Yes above does not guarantee access.
                        return overwriteAdministrator(entity, scannedDataConnectionString);
                    }
                    else
                    {
                        // Refusing the takeover shows the standard alert for this verdict before
                        // access is denied.
                        DataFolderBL.Accessibility.ShowAlert(enumValue);
                        return false;
                    }

                // Handled like otherUserData; only the question's wording differs, speaking of
                // data made on another PC.
                case DataFolderBL.Accessibility.AccessiblityEnum.mainuserPcAccountMismatch:
                    if (License.GetLicense() is LicenseForPP ||
                        MessageBox.Show("指定されているデータ保存先には、別のPCで作成したデータが存在します。\r\nデータの管理ユーザー情報を書き換えますか。\r\n\r\nこの操作を実行すると元の管理ユーザーはデータにアクセスできなくなります。\r\n実行してもよろしいですか。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        return overwriteAdministrator(entity, scannedDataConnectionString);
                    }
                    else
                    {
                        DataFolderBL.Accessibility.ShowAlert(enumValue);
                        return false;
                    }
                // Any other verdict, including differentOfflineDistributedScoringUser, is reported
                // and denied, with no takeover offered.
                default:
                    DataFolderBL.Accessibility.ShowAlert(enumValue);
                    return false;
            }
        }

        /// <summary>
        /// Replaces the data's administrator with the current license code, after an optional
        /// second confirmation, and returns false only when the user declines that confirmation.
        /// The DAO is used just for the working-user check and is disposed before the entity is
        /// changed.
        /// </summary>
        private static bool overwriteAdministrator(DataFolderUserEntity entity, string scannedDataConnectionString)
        {
            using (ScannedDataDAO dao = new ScannedDataDAO(scannedDataConnectionString, Core.BaseDAO.DBType.SQLite, false))
            {
                bool existsWorkingUser;

                // PP licenses check without a license code and pass 0. Other licenses check
                // against the administrator license recorded in the entity.
                if (LicenseForPP.IsLicenseForPP())
                {
                    long dummy = 0;
                    existsWorkingUser = DataFolderBL.WorkingUser.CheckExistsWorkingUser_PP(dao, dummy);
                }
                else
                {
                    string licenseCode = entity.GetAdministratorLicense().LicenseCode;
                    existsWorkingUser = DataFolderBL.WorkingUser.CheckExistsWorkingUser(dao, licenseCode);
                }

                // With no working user, the overwrite goes ahead without a further prompt.
                if (existsWorkingUser)
                {
                    if (MessageBox.Show("データの管理ユーザーが作業中です。\r\n\r\nデータの管理ユーザー情報を本当に書き換えてしまってよろしいですか。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    {
                        return false;
                    }
                }
            }

            // The new administrator is the current license's code, not the code read from the
            // entity.
            entity.OverwriteAdministrator(License.GetLicense().LicenseCode);

            return true;
        }

        /// <summary>
        /// Maps the current license to a verdict in a fixed order: PP first, then registered
        /// licenses, then unregistered ones. For a registered license, the offline-data check runs
        /// before the edition and expiry checks, so a store made under another license is reported
        /// as differentOfflineDistributedScoringUser even when the license itself would pass.
        /// </summary>
        private static DataFolderBL.Accessibility.AccessiblityEnum GetAccessiblityEnum(DataFolderUserEntity entity, string scannedDataConnectionString)
        {
            DataFolderBL.Accessibility accessibility = new DataFolderBL.Accessibility(entity);
            License license = License.GetLicense();

            // DigiRakuPP?
            if (license is LicenseForPP)
            {
                return DataFolderBL.Accessibility.AccessiblityEnum.noAlert;
            }
            // 登録済みライセンス?
            else if (license.IsRegistedLicense)
            {
                // 現在のライセンスとは別のライセンスにて作成されたオフライン分散採点データかどうか確認
                if (IsDifferentOfflineDistributedScoringUser(scannedDataConnectionString, license))
                {
                    return DataFolderBL.Accessibility.AccessiblityEnum.differentOfflineDistributedScoringUser;
                }
                else if (license.User == Enums.User.main && license.AppEdition == Enums.AppEdition.trial && license.IsExpiredLimitDate)
                {
                    return accessibility.CheckAccessible_Main_Trial_Expired();
                }
                else if (license.User == Enums.User.main && license.AppEdition == Enums.AppEdition.trial && !license.IsExpiredLimitDate)
                {
                    return accessibility.CheckAccessible_Main_Trial_NoExpired();
                }
                else if (license.User == Enums.User.main && license.AppEdition == Enums.AppEdition.product && license.IsExpiredLimitDate)
                {
                    return accessibility.CheckAccessible_Main_Product_Expired();
                }
                else if (license.User == Enums.User.main && license.AppEdition == Enums.AppEdition.product && !license.IsExpiredLimitDate)
                {
                    return accessibility.CheckAccessible_Main_Product_NoExpired();
                }
                else if (license.User == Enums.User.sub && license.AppEdition == Enums.AppEdition.trial && license.IsExpiredLimitDate)
                {
                    return accessibility.CheckAccessible_Sub_Trial_Expired();
                }
                else if (license.User == Enums.User.sub && license.AppEdition == Enums.AppEdition.trial && !license.IsExpiredLimitDate)
                {
                    return accessibility.CheckAccessible_Sub_Trial_NoExpired();
                }
                else if (license.User == Enums.User.sub && license.AppEdition == Enums.AppEdition.product && license.IsExpiredLimitDate)
                {
                    return accessibility.CheckAccessible_Sub_Product_Expired();
                }
                else if (license.User == Enums.User.sub && license.AppEdition == Enums.AppEdition.product && !license.IsExpiredLimitDate)
                {
                    return accessibility.CheckAccessible_Sub_Product_NoExpired();
                }
                else
                {
                    // Reached only when User or AppEdition holds a value outside main/sub or
                    // trial/product; the message carries the license code.
                    throw
                        new Exception(
                            "ライセンス情報が不正です。" + Environment.NewLine +
                            "（" + license.LicenseCode + "）");
                }
            }
            // 未登録ライセンス
            else
            {
                // Unregistered licenses skip the offline-data check entirely.
                return accessibility.CheckAccessible_NoLicense();
            }
        }

        /// <summary>
        /// 現在のライセンスと異なるライセンスにて作成された分散データかどうか確認
        /// </summary>
        public static bool IsDifferentOfflineDistributedScoringUser(string connectionString, License myLicense)
        {
            // True only when the store has an offline distributed scoring info table with at least
            // one row whose sub-user license differs from myLicense. A missing or empty table
            // gives false.
            bool returnValue;

            using (ScannedDataDAO dao = new ScannedDataDAO(connectionString, Core.BaseDAO.DBType.SQLite, false))
            {
                if (dao.ExistTableOfflineDistributedScoringDataInfo())
                {
                    DataTable dt = dao.GetOfflineDistributedScoringDataInfo();
                    if (dt.Rows.Count > 0)
                    {
                        // Only the first row is consulted. Its license code is parsed into a
                        // License so that its parts can be compared.
                        License subLicense = new License(dt.Rows[0]["subUserLicenceCode"].ToString());

                        // PP licenses must match on the whole license code. Others match only on
                        // serial number, so different codes that share a serial number count as
                        // the same user and give false.
                        if (LicenseForPP.IsLicenseForPP())
                        {
                            returnValue = myLicense.LicenseCode != subLicense.LicenseCode;
                        }
                        else
                        {
                            returnValue = myLicense.SerialNumber != subLicense.SerialNumber;
                        }
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
                else
                {
                    returnValue = false;
                }
            }

            return returnValue;
        }
    }
}
