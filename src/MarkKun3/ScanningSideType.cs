namespace MarkKun3
{
    /// <summary>
    /// SheetInfoEntity.GetScanningSide() の値（0 が表裏の両面）
    /// </summary>
    internal enum ScanningSideType
    {
        DOUBLE = 0,
    }
}
