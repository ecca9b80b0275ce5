using System;
using System.Diagnostics;
using System.Reflection;

namespace Core
{
    /// <summary>
    /// このプログラムのアセンブリ情報(会社名・製品名・バージョン)を取得するクラスです。
    /// </summary>
    public static class AssemblyInfoGetter
    {
        private static Assembly ProgramAssembly
        {
            // Reads the assembly that contains this class, not the entry executable, so a host
            // program's attributes are not used.
            get { return typeof(AssemblyInfoGetter).Assembly; }
        }

        /// <summary>
        /// 会社名。属性がなければ空文字を返します。
        /// </summary>
        public static string GetCompany()
        {
            var attribute = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(ProgramAssembly, typeof(AssemblyCompanyAttribute));
            return attribute == null ? "" : attribute.Company;
        }

        /// <summary>
        /// 製品名。属性がなければアセンブリ名を返します。
        /// </summary>
        public static string GetProductName()
        {
            var attribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(ProgramAssembly, typeof(AssemblyProductAttribute));
            // Falls back to the assembly's simple name when the product attribute is missing or
            // empty.
            return (attribute == null || string.IsNullOrEmpty(attribute.Product)) ? ProgramAssembly.GetName().Name : attribute.Product;
        }

        /// <summary>
        /// 著作権表示。属性がなければ空文字を返します。
        /// </summary>
        public static string GetCopyright()
        {
            var attribute = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(ProgramAssembly, typeof(AssemblyCopyrightAttribute));
            return attribute == null ? "" : attribute.Copyright;
        }

        /// <summary>
        /// 製品バージョン("メジャー.マイナー.ビルド.リビジョン")。ファイルバージョン情報、なければアセンブリのバージョンを返します。
        /// </summary>
        public static string GetProductVersion()
        {
            // The file version attribute is free text and is preferred when set. The fallback
            // AssemblyName.Version always has four parts, e.g. 1.2.0.0.
            var attribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(ProgramAssembly, typeof(AssemblyFileVersionAttribute));
            if (attribute != null && !string.IsNullOrEmpty(attribute.Version))
            {
                return attribute.Version;
            }
            return ProgramAssembly.GetName().Version.ToString();
        }
    }
}
