/*
 * Stores and reads per-question character-recognition settings and recognition results for a
 * parent ID. The constructor loads CharacterRecognitionQuery.sssetting from beside the assembly
 * and immediately runs the two table-creation queries before any other call. Settings are replaced
 * as a whole: SetCharacterRecognitionSetting deletes the parent's rows, then inserts each setting
 * and writes its correct answer. Reads map DbDataReader rows into CharacterRecognitionSetting
 * objects, and the methods ending in 2 reuse the stored query of their base name but go through
 * ExecuteReader2 or ExecuteNonQuery2.
 */
using System;
using System.Collections.Generic;

using System.Data.Common;
using System.IO;
using System.Reflection;

using Core;
using static Core.CharacterRecognition;

namespace CommonXDAO
{
    public class CharacterRecognitionDAO : BaseDAO
    {
        private XControler xc;

        public CharacterRecognitionDAO(string connString, DBType targetDB) : base(connString, targetDB)
        {
            // Table creation runs on every construction, after the XControler exists, because both
            // creation methods read their SQL from it.
            xc = new XControler(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "CharacterRecognitionQuery.sssetting"));
            this.CreateCharacterRecognitionSettingTable();
            this.CreateCharacterRecognitionValueTable();
        }

        /// <summary>
        /// 内部リソースの解放を行います
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.disposed == false)
            {
                if (disposing == true)
                {
                    this.xc.Dispose();
                }
                base.Dispose(disposing);
            }
        }
        public void CreateCharacterRecognitionSettingTable()
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            base.ExecuteNonQuery(queryStr);
        }
        public void CreateCharacterRecognitionValueTable()
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            base.ExecuteNonQuery(queryStr);
        }

        /// <summary>
        /// パラメータで指定した設問の文字認識設定を取得する
        /// </summary>
        /// <returns>設問の文字認識設定</returns>
        public List<CharacterRecognitionSetting> GetCharacterRecognitionSetting(long parentID)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, parentID);

            List<CharacterRecognitionSetting> charRecSettings = new List<CharacterRecognitionSetting>();
            // Each row becomes one setting. characterRecognitionType is read as a number and cast
            // to the enum as is, so an undefined number gives an unnamed enum value, and a DBNull
            // CORRECT becomes an empty string through ToString. The connection is closed once the
            // reader has been disposed.
            using (DbDataReader dataReader = base.ExecuteReader(queryStr))
            {
                while (dataReader.Read())
                {
                    CharacterRecognitionSetting charRecSetting = new CharacterRecognitionSetting();
                    charRecSetting.CharacterRecognitionSettingID = Convert.ToInt64(dataReader["characterRecognitionSettingID"]);
                    charRecSetting.QuestionName = dataReader["questionName"].ToString();
                    charRecSetting.CharacterRecognitionType = (CharacterRecognitionTypeEnum)Convert.ToInt64(dataReader["characterRecognitionType"]);
                    charRecSetting.CorrectAnswer = dataReader["CORRECT"].ToString();
                    charRecSettings.Add(charRecSetting);
                }
            }
            base.ConnectionClose();

            return charRecSettings;
        }

        /// <summary>
        /// パラメータで指定した設問の文字認識設定を取得する(正解以外のGetに不具合のため作成)
        /// </summary>
        /// <returns>設問の文字認識設定</returns>
        public List<CharacterRecognitionSetting> GetCharacterRecognitionSetting_NotGetCorrect(long parentID)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, parentID);

            List<CharacterRecognitionSetting> charRecSettings = new List<CharacterRecognitionSetting>();
            using (DbDataReader dataReader = base.ExecuteReader(queryStr))
            {
                while (dataReader.Read())
                {
                    CharacterRecognitionSetting charRecSetting = new CharacterRecognitionSetting();
                    charRecSetting.CharacterRecognitionSettingID = Convert.ToInt64(dataReader["characterRecognitionSettingID"]);
                    charRecSetting.QuestionName = dataReader["questionName"].ToString();
                    charRecSetting.CharacterRecognitionType = (CharacterRecognitionTypeEnum)Convert.ToInt64(dataReader["characterRecognitionType"]);
                    // The CORRECT column is not read here, so the stored query need not return it;
                    // every setting gets an empty answer.
                    charRecSetting.CorrectAnswer = "";
                    charRecSettings.Add(charRecSetting);
                }
            }
            base.ConnectionClose();

            return charRecSettings;
        }

        /// <summary>
        /// パラメータで指定した設問の文字認識設定を取得する
        /// </summary>
        /// <returns>設問の文字認識設定</returns>
        public List<CharacterRecognitionSetting> GetCharacterRecognitionSetting2(long parentID)
        {
            string queryStr;
            // Uses the query stored for GetCharacterRecognitionSetting by its literal name, reads
            // through ExecuteReader2, and makes no ConnectionClose call afterwards.
            queryStr = xc.GetStringBy("GetCharacterRecognitionSetting", "");
            queryStr = String.Format(queryStr, parentID);

            List<CharacterRecognitionSetting> charRecSettings = new List<CharacterRecognitionSetting>();
            using (DbDataReader dataReader = base.ExecuteReader2(queryStr))
            {
                while (dataReader.Read())
                {
                    CharacterRecognitionSetting charRecSetting = new CharacterRecognitionSetting();
                    charRecSetting.CharacterRecognitionSettingID = Convert.ToInt64(dataReader["characterRecognitionSettingID"]);
                    charRecSetting.QuestionName = dataReader["questionName"].ToString();
                    charRecSetting.CharacterRecognitionType = (CharacterRecognitionTypeEnum)Convert.ToInt64(dataReader["characterRecognitionType"]);
                    charRecSetting.CorrectAnswer = dataReader["CORRECT"].ToString();
                    charRecSettings.Add(charRecSetting);
                }
            }
            return charRecSettings;
        }

        /// <summary>
        /// パラメータで指定した設問の文字認識設定を設定する
        /// </summary>
        public void SetCharacterRecognitionSetting(long parentID, IEnumerable<CharacterRecognitionSetting> charRecSettings)
        {
            // Replaces rather than merges: every setting for parentID is deleted first, so an
            // empty sequence just clears them. For each setting, the insert must come before
            // UpdateCorrectAnswer, which finds the row by parentID and question name. Quotes are
            // doubled here because those private methods format the text as given, so Q'1 becomes
            // Q''1. A null CorrectAnswer is stored as an empty string, while a null QuestionName
            // throws NullReferenceException.
            this.DeleteCharacterRecognitionSetting(parentID);
            foreach (CharacterRecognitionSetting charRecSetting in charRecSettings)
            {
                this.InsertCharacterRecognitionSetting(parentID, charRecSetting.QuestionName.Replace("'", "''"), charRecSetting.CharacterRecognitionType);

                this.UpdateCorrectAnswer(parentID, charRecSetting.QuestionName.Replace("'", "''"), (charRecSetting.CorrectAnswer ?? "").Replace("'", "''"));


            }
        }

        /// <summary>
        /// パラメータで指定した設問の文字認識設定を挿入する
        /// </summary>
        private void InsertCharacterRecognitionSetting(long parentID, string questionName, CharacterRecognitionTypeEnum charRecType)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // The enum is written as its long value into {2}, which matches how the readers
            // convert it back with Convert.ToInt64.
            queryStr = String.Format(queryStr, parentID, questionName, (long)charRecType);
            base.ExecuteNonQuery(queryStr);
        }

        private void UpdateCorrectAnswer(long parentID, string questionName, string correctAnswer)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // The argument order differs from the parameters: the answer is {0}, parentID is {1}
            // and questionName is {2}.
            queryStr = String.Format(queryStr, correctAnswer, parentID, questionName);
            base.ExecuteNonQuery(queryStr);
        }

        /// <summary>
        /// パラメータで指定した設問の文字認識設定を削除する
        /// </summary>
        public void DeleteCharacterRecognitionSetting(long parentID)
        {
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, parentID);
            base.ExecuteNonQuery(queryStr);
        }

        /// <summary>
        /// パラメータで設問の画像ファイルの文字認識結果を設定する
        /// </summary>
        public void InsertCharacterRecognitionValue(long parentID, long sheetOrderNumber,
                                                      String questionName, String value, long difference)
        {
            // INSERT INTO CHARACTERRECOGNITIONVALUETABLE【設問の文字認識結果テーブル】 (親ID【ParentID】，
            //【SheetID】，設問名【QuestionName】，認識結果【VALUE】，差分【difference】)
            //VALUES (parentID, sheetOrderNumber, questionName, value, difference ) ;
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            // questionName and value are escaped here through EscapeLiteral, so callers pass raw
            // text, unlike the private setting writers.
            queryStr = String.Format(queryStr, parentID, sheetOrderNumber, EscapeLiteral(questionName), EscapeLiteral(value), difference);
            base.ExecuteNonQuery(queryStr);
        }
        public void InsertCharacterRecognitionValue2(long parentID, long sheetOrderNumber,
                                                      String questionName, String value, long difference)
        {
            // INSERT INTO CHARACTERRECOGNITIONVALUETABLE【設問の文字認識結果テーブル】 (親ID【ParentID】，
            //【SheetID】，設問名【QuestionName】，認識結果【VALUE】，差分【difference】)
            //VALUES (parentID, sheetOrderNumber, questionName, value, difference ) ;
            string queryStr;
            // Uses the InsertCharacterRecognitionValue template by its literal name and runs it
            // through ExecuteNonQuery2 instead of ExecuteNonQuery.
            queryStr = xc.GetStringBy("InsertCharacterRecognitionValue", "");
            queryStr = String.Format(queryStr, parentID, sheetOrderNumber, EscapeLiteral(questionName), EscapeLiteral(value), difference);
            base.ExecuteNonQuery2(queryStr);
        }

        public void DeleteCharacterRecognitionValue(long parentID)
        {
            // DELETE FROM CHARACTERRECOGNITIONVALUETABLE【設問の文字認識結果テーブル】
            //WHERE parentID = ???【試験ID】;
            string queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, parentID);
            // Removes the recognition results for the whole parentID in one statement.
            base.ExecuteNonQuery(queryStr);
        }


        public Object getCharacterRecognitionValue(long parentID, long sheetOrderNumber, string questionName)
        {
            String queryStr;
            queryStr = xc.GetStringBy(MethodBase.GetCurrentMethod().Name, "");
            queryStr = String.Format(queryStr, parentID, sheetOrderNumber, EscapeLiteral(questionName));
            // Returns the raw scalar, so the caller deals with null, DBNull and the value's type.
            return base.ExecuteScalar(queryStr);
        }

        /// <summary>
        /// SQL文字列リテラル内の引用符を二重化する
        /// </summary>
        private static string EscapeLiteral(string text)
        {
            // Unlike EscapeSqlText in AttendanceDAO, a null input becomes an empty string: null
            // gives "", and "it's" gives "it''s".
            return (text ?? "").Replace("'", "''");
        }
    }// class
}// namespace
