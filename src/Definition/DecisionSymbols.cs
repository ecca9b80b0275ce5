/*
 * Loads a per-directory table of judgement symbols from DecisionSymbols.xml and returns the symbol
 * text for a decision type. The constructor seeds a missing file from the application base
 * directory, so it must succeed before GetSymbol scans the loaded rows.
 */
using System;
using System.Data;
using System.IO;

namespace Definition
{
    class DecisionSymbols
    {
        // 判定記号の種類
        public enum decisionType
        {
            correct = 0, // 正解
            partial = 1, // 部分点
            incorrect = 2  // 不正解
        }

        private DataTable dt;

        public DecisionSymbols(string directoryPath)
        {
            // 例外処理
            if(string.IsNullOrEmpty(directoryPath))
            {
                throw new ArgumentNullException();
            }
            if(!Directory.Exists(directoryPath))
            {
                throw  new DirectoryNotFoundException();
            }

            // ファイルパスの解決
            string filePath = Path.Combine(directoryPath, "DecisionSymbols.xml");
            // A missing file is seeded by copying the one beside the executable; File.Copy throws
            // if that source file is also absent.
            if(!File.Exists(filePath))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DecisionSymbols.xml"), filePath);
            }

            // ファイルを読み込む
            dt = new DataTable();
            dt.ReadXml(filePath);
        }
        /// <summary>
        /// 判定記号を取得する
        /// </summary>
        /// <param name="decisionType">判定記号の種類</param>
        public string GetSymbol(decisionType decisionType)
        {
            foreach (DataRow dr in dt.Rows)
            {
                // The decisionType column is compared as an integer with the enum value, so
                // partial matches a row holding 1. The first matching row wins, and no match
                // throws ArgumentOutOfRangeException.
                if (int.Parse(dr["decisionType"].ToString()) == (int)decisionType)
                {
                    return dr["symbol"].ToString();
                }
            }
            throw new ArgumentOutOfRangeException();
        }
    }
}
