/*
 * User control for the digital-scoring name list: it builds on the base name-list control, passing
 * true as the base's fourth argument, and shows the add-to-name-list checkbox only to an
 * administrator under a registered license.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Forms;
using CommonConfirmerIF;
using CommonSettingUI;
using Definition;
using Definition.License;

namespace CommonConfirmerUI
{
    /// <summary>
    /// デジタル採点用名簿一覧用のユーザーコントロールクラスです。
    /// </summary>
    public class UcNamelistForDigitalScoring : UcNamelist
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dt">名簿一覧データテーブル</param>
        /// <param name="settingConnectionString">設定データベースの接続文字列</param>
        /// <param name="tbxList">テキストボックスリスト</param>
        public UcNamelistForDigitalScoring(DataTable dt, string settingConnectionString, List<TextBox> tbxList = null, string hiddenExamineeDataStr = "", License adminLicense = null)
            : base(dt, settingConnectionString, tbxList, true)
        {
            License license = License.GetLicense();
            // With an unregistered license the checkbox keeps whatever visibility the base control
            // gave it.
            if (license.IsRegistedLicense)
            {
                this.chkAddToNameList.Visible = license.IsAdministrator(adminLicense);
                if (this.chkAddToNameList.Visible)
                {
                    // An administrator starts with the checkbox unchecked.
                    this.chkAddToNameList.Checked = false;
                }
            }
        }

    }

}
