/*
 * Wraps one application config file for repeated reads. The constructor rejects a missing path and
 * opens an XControler once. Every GetConfigValue call then reads through that same instance, and
 * Dispose releases it. Nothing in this class writes or saves values.
 */
using System;
using System.IO;

namespace Core
{
    /// <summary>
    /// アプリケーションコンフィグファイルを制御するクラスです。
    /// </summary>
    public class ApplicationConfig : IDisposable
    {
        private XControler xControler;

        /// <summary>
        /// 新しいインスタンス初期化し、アプリケーションコンフィグファイルから得られた値を取得できるようにします。
        /// </summary>
        /// <param name="configFilepath">アプリケーションコンフィグファイルのパス。</param>
        public ApplicationConfig(string configFilepath)
        {
            // The existence check comes before opening, so a wrong path fails here with a
            // FileNotFoundException that carries no file name.
            if (!File.Exists(configFilepath))
            {
                throw new FileNotFoundException();
            }
            xControler = new XControler(configFilepath);
        }

        /// <summary>
        /// アプリケーションコンフィグファイルから値を取得します。
        /// </summary>
        /// <param name="targetKey">値を指定するキー値。</param>
        /// <param name="defaultValue">キー値が見つからない場合に返す値。指定しない場合は空文字を返します。</param>
        /// <returns>見つかった場合はconfigファイルから得られた値、見つからなかった場合は引数で設定した値。</returns>
        public string GetConfigValue(string targetKey, string defaultValue = "")
        {
            return xControler.GetStringBy(targetKey, defaultValue);
        }

        public void Dispose()
        {
            if (xControler != null)
            {
                xControler.Dispose();
            }
        }
    }
}
