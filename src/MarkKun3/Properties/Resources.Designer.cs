namespace MarkKun3.Properties {
    /// <summary>
    ///   Properties/Resources.resx の画像（ロゴ、アンケートのアイコン）を読むクラス。
    ///   埋め込みリソース MarkKun3.Properties.Resources.resources から読む。
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("MarkKun3.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>バージョン情報画面のロゴ（256x256）</summary>
        internal static System.Drawing.Bitmap logo_256x256 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("logo_256x256", resourceCulture)));
            }
        }

        /// <summary>アンケートの画面のアイコン</summary>
        internal static System.Drawing.Bitmap Enquete {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Enquete", resourceCulture)));
            }
        }
    }
}
