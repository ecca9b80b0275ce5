/*
 * Contract for screens that move values between their controls and a ScannedDataEntity: one method
 * fills controls from the entity and settings, the other writes controls back through ref.
 */
using Definition;

namespace CommonSettingUI
{
    /// <summary>
    /// 画面のコントロールとスキャンデータのエンティティの間で
    /// 値を受け渡す
    /// </summary>
    public interface ISetScannedDataEntity
    {
        void SetValueEntityToControl(
            ScannedDataEntity scannedDataEntity,
            MarkErrorSettingEntity markErrorSettingEntity,
            SheetInfoEntity sheetInfoEntity);

        void SetValueControlToEntity(
          ref ScannedDataEntity scannedDataEntity,
            MarkErrorSettingEntity markErrorSettingEntity);
    }
}
