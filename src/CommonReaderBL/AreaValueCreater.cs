/*
 * Supplies the step that turns a region's unit values into one identifier string. Subclasses
 * implement GetAreaValue, which receives the unit value rows, a threshold per MarkUnitType, and
 * the scan and read-setting entities. NewAreaValueCreater picks the subclass from a
 * MarkAreaValueType. Callers get a creator from the factory first, then call GetAreaValue on it.
 */
using System;
using System.Collections.Generic;
using Definition;
using static Definition.Enums;

namespace CommonReaderBL
{
    /// <summary>
    /// 囲み領域から印字種別ごとに識別値を取得するクラス
    /// </summary>
    public abstract class AreaValueCreater
    {
        /// <summary>
        /// 印字種別ごとに識別値を取得する
        /// </summary>
        /// <param name="unitValueRows">単位エリアの値情報クラス群</param>
        /// <param name="threshold">マークカテゴリIDと判定閾値の集合(各マークカテゴリで取得した閾値が設定されている)</param>
        /// <param name="ScannedDataEntity">スキャンデータ情報クラスの実体</param>
        /// <param name="readSettingEntity">読取設定クラスの実体</param>
        public abstract string GetAreaValue(IEnumerable<UnitValue> unitValueRows, Dictionary<MarkUnitType, double> threshold, ScannedDataEntity ScannedDataEntity, ReadSettingEntity readSettingEntity);


        /// <summary>
        /// 印字種別ごとのクラスを取得
        /// </summary>
        /// <param name="valueType">印字種別</param>
        /// <returns>印字種別ごとクラス</returns>
        public static AreaValueCreater NewAreaValueCreater(MarkAreaValueType valueType)
        {
            // Each call returns a new instance, so callers share no state. A value type without a
            // case here throws an ArgumentException that carries no message.
            switch (valueType)
            {
                case MarkAreaValueType.Normal1:
                    return new AreaValueCreaterNormal1();
                case MarkAreaValueType.Normal2:
                    return new AreaValueCreaterNormal2();
                case MarkAreaValueType.digitalMark:
                    return new AreaValueCreaterDigitalMark();
                case MarkAreaValueType.kana:
                    return new AreaValueCreaterKana();
                case MarkAreaValueType.kana2:
                    return new AreaValueCreaterKana2();
                case MarkAreaValueType.kana3:
                    return new AreaValueCreaterKana3();
                case MarkAreaValueType.kana4:
                    return new AreaValueCreaterKana4();
                case MarkAreaValueType.freeField:
                    return new AreaValueCreatorFreeField();
                default:
                    throw new ArgumentException();
            }
        }
    }
}
