/*
 * Wraps one user config file for repeated reads and writes through a single XControler that stays
 * open for the life of the object. Setting a value marks the instance as changed. Dispose then
 * saves the document before releasing the XControler, so a session that only reads leaves the file
 * untouched. Changes reach the file only when Dispose runs.
 */
using System;
using System.IO;

namespace Core
{
    /// <summary>
    /// ユーザコンフィグファイルを制御するクラスです。
    /// </summary>
    public class UserConfig : IDisposable
    {
        private XControler xControler;

        /// <summary>
        /// ユーザコンフィグファイルの設定値がなんらかの形で変更されたかどうかの情報。
        /// </summary>
        private bool _changedConfigValue = false;

        /// <summary>
        /// 新しいインスタンス初期化し、ユーザコンフィグファイルから得られた値を取得できるようにします。
        /// </summary>
        /// <param name="configFilepath">ユーザコンフィグファイルのパス。</param>
        public UserConfig(string configFilepath)
        {
            // A missing file fails immediately with a FileNotFoundException. No default file is
            // created here.
            if (!File.Exists(configFilepath))
            {
                throw new FileNotFoundException();
            }
            xControler = new XControler(configFilepath);
        }

        /// <summary>
        /// ユーザコンフィグファイルから値を取得します。
        /// </summary>
        /// <param name="targetKey">値を指定するキー値。</param>
        /// <param name="defaultValue">キー値が見つからない場合に返す値。指定しない場合は空文字を返します。</param>
        /// <returns>見つかった場合はconfigファイルから得られた値、見つからなかった場合は引数で設定した値。</returns>
        public string GetConfigValue(string targetKey, string defaultValue = "")
        {
            return xControler.GetStringBy(targetKey, defaultValue);
        }

        /// <summary>
        /// ユーザコンフィグファイルに値を書き込みます。
        /// </summary>
        /// <param name="targetKey">値を指定するキー値。</param>
        /// <param name="newValue">新しく書き込む値。</param>
        public void SetConfigValue(string targetKey, string newValue)
        {
            // The flag is set only after SetStringBy returns, so a throwing write does not mark
            // the instance as changed.
            xControler.SetStringBy(targetKey, newValue);
            _changedConfigValue = true;
        }

        public void Dispose()
        {
            if (xControler != null)
            {
                //値が変更された場合のみ保存する
                if (_changedConfigValue)
                {
                    // Saving happens before the XControler is disposed, so the save still has an
                    // open instance to write from.
                    xControler.xmlSave();
                }
                xControler.Dispose();
            }
        }
    }
}
