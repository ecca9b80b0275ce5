namespace DigiRakuUI
{
    /// <summary>
    /// The pen settings of a hand-written comment as the comment history stores them.
    /// </summary>
    public static class ClassHandWritePenInfoIF
    {
        /// <summary>
        /// 書き方向（コメント履歴の2番目の値：WindowInputText が縦書き "1"、横書き "2" で書きます）
        /// </summary>
        public enum enumDirection
        {
            Tategaki = 1,
            Yokogaki = 2
        }
    }
}
