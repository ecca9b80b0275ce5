namespace CommonSettingIF
{
    /// <summary>
    /// ScanSnap Home 環境で、連携方法を自動スキャンに切り替えたことを知らせる案内ダイアログ。
    /// OK で連携を続け、Cancel で ScanSnap との連携をやめる。
    /// </summary>
    public class FormScanSnapHome : FormInformation
    {
        public FormScanSnapHome()
            : base("ScanSnap Home との連携について",
                "ScanSnap Home をお使いのため、連携方法を自動スキャンに変更しました。" + System.Environment.NewLine
                + "自動スキャンで ScanSnap との連携を続けますか？",
                "連携する", "連携しない")
        {
        }
    }
}
