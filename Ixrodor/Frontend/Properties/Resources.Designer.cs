namespace Ixrodor.Frontend.Properties
{
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute (
        "System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute ()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute ()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute (
            "Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources () {
        }

        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals (resourceMan, null)) {
                    global::System.Resources.ResourceManager temp =
                        new global::System.Resources.ResourceManager (
                            "Nicort.Frontend.Properties.Resources",
                            typeof (Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべてのリソース検索に対する
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap _1279959490_pencil {
            get {
                object obj = ResourceManager.GetObject ("1279959490_pencil",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap _1281367962_preferences_system {
            get {
                object obj = ResourceManager.GetObject ("1281367962_preferences-system",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap _1281452750_pin_gray {
            get {
                object obj = ResourceManager.GetObject ("1281452750_pin-gray",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap _1281452750_pin_green {
            get {
                object obj = ResourceManager.GetObject ("1281452750_pin-green",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap _1281452761_pin_blue {
            get {
                object obj = ResourceManager.GetObject ("1281452761_pin-blue",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap _1286811401_Play {
            get {
                object obj = ResourceManager.GetObject ("1286811401_Play",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap _1286811488_Pause {
            get {
                object obj = ResourceManager.GetObject ("1286811488_Pause",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap AsciiArtBackground {
            get {
                object obj = ResourceManager.GetObject ("AsciiArtBackground",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap Bubble_blue_1 {
            get {
                object obj = ResourceManager.GetObject ("Bubble_blue_1",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap Bubble_green_1 {
            get {
                object obj = ResourceManager.GetObject ("Bubble_green_1",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap Bubble_red_2 {
            get {
                object obj = ResourceManager.GetObject ("Bubble_red_2",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap Bubble_yellow_1 {
            get {
                object obj = ResourceManager.GetObject ("Bubble_yellow_1",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap Close {
            get {
                object obj = ResourceManager.GetObject ("Close",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap Error {
            get {
                object obj = ResourceManager.GetObject ("Error",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Icon 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Icon monar_mycomputer {
            get {
                object obj = ResourceManager.GetObject ("monar_mycomputer",
                    resourceCulture);
                return ((System.Drawing.Icon) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Icon 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Icon monar_mycomputer_tray {
            get {
                object obj = ResourceManager.GetObject ("monar_mycomputer_tray",
                    resourceCulture);
                return ((System.Drawing.Icon) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap NgAlert {
            get {
                object obj = ResourceManager.GetObject ("NgAlert",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap OverlayCorner {
            get {
                object obj = ResourceManager.GetObject ("OverlayCorner",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap settings_blue {
            get {
                object obj = ResourceManager.GetObject ("settings_blue",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap settings_gray {
            get {
                object obj = ResourceManager.GetObject ("settings_gray",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap settings_orange {
            get {
                object obj = ResourceManager.GetObject ("settings_orange",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }

        /// <summary>
        ///  System.Drawing.Bitmap 型のローカライズされたリソースを検索します。
        /// </summary>
        internal static System.Drawing.Bitmap Wireless {
            get {
                object obj = ResourceManager.GetObject ("Wireless",
                    resourceCulture);
                return ((System.Drawing.Bitmap) (obj));
            }
        }
    }
}
