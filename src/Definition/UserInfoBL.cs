/*
 * Creates, stores and reads user identity data, and encrypts and decrypts stored passwords.
 * Identity is a machine name, an account name, a first-launch time and a random hex number. Only
 * the first-launch time and the random number are stored in the user config. The machine and
 * account names are always taken from the current environment. DB access opens a UserInfoDAO per
 * call and disposes it. Password strings read from the DB are passed through Decrypt, and Encrypt
 * produces the matching Base64 form.
 */
using CommonXDAO;
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Security.Cryptography;

namespace Definition
{
    public class UserInfoBL
    {
        /// <summary>
        /// Encrypt and Decrypt use these as the AES IV and key. With a 128-bit key and block size,
        /// each must encode to exactly 16 UTF-8 bytes or the assignment throws.
        /// </summary>
        private const string AES_IV = "PLACEHOLDER_IV16";
        private const string AES_Key = "PLACEHOLDER_KEY1";

        /// <summary>
        /// Configにユーザー情報が存在しているか
        /// </summary>
        /// <returns></returns>
        public static bool ExistUserConfigAtConfig()
        {
            // User info counts as present when the first-launch time setting is non-empty.
            string userAccountName = Core.ConfigControler.GetUserConfigValue("UserInfo_FirstLaunchTime", "");

            return userAccountName != "";
        }

        /// <summary>
        /// ユーザー情報を新規作成する
        /// </summary>
        /// <returns></returns>
        public static UserInfo CreateUserInfo()
        {
            string machineName = System.Environment.MachineName;
            string accountName = System.Environment.UserName;
            string firstLaunchTime = DateTime.Now.ToString("yyyy/MM/dd_HH:mm:ss.fff");

            string randomNumberStr;
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                // 4byte格納のバイト配列を用意
                //   (32bit = 4byte = 符号有りIntで受け取るとすると正の範囲は"2147483647")
                byte[] inMaxRange = new byte[4];

                rng.GetBytes(inMaxRange);
                // Four random bytes become an unsigned 32-bit value, from 0 to 4294967295.
                uint i = BitConverter.ToUInt32(inMaxRange, 0);

                // Formats the value as lowercase hex without leading zeros, so it is 1 to 8
                // characters long; e.g. 255 gives "ff".
                randomNumberStr = Convert.ToString(i, 16);
            }

            // A newly created user has an empty password.
            UserInfo userInfo = new UserInfo(machineName, accountName, firstLaunchTime, randomNumberStr, "");

            return userInfo;
        }

        /// <summary>
        /// DBから出カードユーザー情報を取得する
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static UserInfo GetUserInfoFromDB(string connectionString)
        {
            UserInfo userInfo = null;
            using (UserInfoDAO userInfoDAO = new UserInfoDAO(connectionString))
            {
                userInfo=GetUserInfoFromDB(userInfoDAO);
            }

            return userInfo;
        }

        /// <summary>
        /// DBから出カードユーザー情報を取得する
        /// </summary>
        public static UserInfo GetUserInfoFromDB(UserInfoDAO dao)
        {
            UserInfo userInfo = null;
            using (DbDataReader dataReader = dao.GetUserInfo())
            {
                // Only the first row is read, and null is returned when the reader has no rows.
                if (dataReader.Read() == true)
                {
                    string password = dataReader["PASSWORD"].ToString();
                    string pass = "";
                    if (!string.IsNullOrEmpty(password))
                    {
                        pass = Decrypt(password);
                    }

                    userInfo = new UserInfo(dataReader["MACHINENAME"].ToString(), dataReader["ACCOUNTNAME"].ToString(), dataReader["FIRSTLAUNCHTIME"].ToString()
                        , dataReader["RANDOMNUMBER"].ToString(), pass);
                }
            }
            // Runs after the reader is disposed, so the connection closes on every path that does
            // not throw.
            dao.ConnectionClose();

            return userInfo;
        }

        /// <summary>
        /// Configからユーザー情報を取得する
        /// </summary>
        /// <returns></returns>
        public static UserInfo GetUserInfoFromConfig()
        {
            // Only the first-launch time and the random number come from config. The names reflect
            // whoever is running now.
            string machineName = System.Environment.MachineName;
            string accountName = System.Environment.UserName;

            string firstLaunchTime = Core.ConfigControler.GetUserConfigValue("UserInfo_FirstLaunchTime", "");
            string randomNumber = Core.ConfigControler.GetUserConfigValue("UserInfo_RandomNumber", "");

            UserInfo userInfo = new UserInfo(machineName, accountName, firstLaunchTime, randomNumber, "");

            return userInfo;
        }

        /// <summary>
        /// Configにユーザー情報を保存する
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public static void SetUserInfoToConfig(UserInfo userInfo)
        {
            // Writes exactly the two values that GetUserInfoFromConfig reads back.
            Core.ConfigControler.SetUserConfigValue("UserInfo_FirstLaunchTime", userInfo.FirstLaunchTime);
            Core.ConfigControler.SetUserConfigValue("UserInfo_RandomNumber", userInfo.RandomNumber);
        }

        /// <summary>
        /// 採点者情報を取得する
        /// </summary>
        /// <returns></returns>
        public static DataTable GetScorerInfo(string connectionString)
        {
            DataTable dt;
            using (UserInfoDAO userInfoDAO = new UserInfoDAO(connectionString))
            {
                dt = userInfoDAO.GetScorerInfo();
            }
            return dt;
        }

        public static void Decrypt_ScorerInfoDt(ref DataTable datatable)
        {
            foreach (DataRow dr in datatable.Rows)
            {
                string str = dr["Password"].ToString();
                if (!string.IsNullOrEmpty(str))
                {
                    // Decrypts the Password column in place and leaves empty values untouched. A
                    // value that is not valid Base64 throws FormatException.
                    dr["Password"] = Decrypt(str);
                }
            }
        }

        public static void Decrypt_DataFolderUserDt(ref DataTable datatable)
        {
            // Expects the same Password column as the scorer table.
            Decrypt_ScorerInfoDt(ref datatable);
        }

        public static void SetPassword_Admin(string connectionString, string password)
        {
            using (UserInfoDAO userInfoDAO = new UserInfoDAO(connectionString))
            {
                // The password is passed to the DAO unchanged, so any encryption has to happen
                // before this call.
                userInfoDAO.SetPassword_Admin(password);
            }
        }

        public static void SetPassword_Scorer(string connectionString, string password, long userID)
        {
            using (UserInfoDAO userInfoDAO = new UserInfoDAO(connectionString))
            {
                userInfoDAO.SetPassword_Scorer(password, userID);
            }
        }

        public static string GetPassword_Admin(string connectionString)
        {
            string result;

            using (UserInfoDAO userInfoDAO = new UserInfoDAO(connectionString))
            {
                string encryptpass = userInfoDAO.GetPassword_Admin();

                // A missing or empty stored password returns "" without decrypting.
                if (string.IsNullOrEmpty(encryptpass))
                {
                    result = "";
                }
                else
                {
                    result = Decrypt(encryptpass);
                }
            }

            return result;
        }

        public static string GetPassword_Scorer(string connectionString, long userID)
        {
            string result;

            using (UserInfoDAO userInfoDAO = new UserInfoDAO(connectionString))
            {
                string encryptpass = userInfoDAO.GetPassword_Scorer(userID);

                if (string.IsNullOrEmpty(encryptpass))
                {
                    result = "";
                }
                else
                {
                    result = Decrypt(encryptpass);
                }
            }

            return result;
        }

        /// <summary>
        /// AESにより暗号化された文字列を返す
        /// </summary>
        /// <param name="text">暗号化する文字列</param>
        /// <returns></returns>
        public static string Encrypt(string text)
        {
            // AES in CBC mode with PKCS7 padding, using the fixed key and IV. The same text
            // therefore always produces the same output.
            using (var rijndael = new RijndaelManaged())
            {
                rijndael.BlockSize = 128;
                rijndael.KeySize = 128;
                rijndael.Mode = CipherMode.CBC;
                rijndael.Padding = PaddingMode.PKCS7;
                rijndael.IV = System.Text.Encoding.UTF8.GetBytes(AES_IV);
                rijndael.Key = System.Text.Encoding.UTF8.GetBytes(AES_Key);

                var encryptor = rijndael.CreateEncryptor(rijndael.Key, rijndael.IV);

                byte[] encrypted;

                using (var mStream = new MemoryStream())
                {
                    using (var ctStream = new CryptoStream(mStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (var sw = new StreamWriter(ctStream))
                        {
                            sw.Write(text);
                        }

                        // The bytes are read only after the StreamWriter is disposed. Disposing it
                        // flushes the CryptoStream, which writes the final padded block.
                        encrypted = mStream.ToArray();
                    }
                }

                // PKCS7 pads to the next 16-byte multiple, so a 5-byte text gives 16 bytes (24
                // Base64 characters) and a 16-byte text gives 32 bytes (44 characters).
                return (Convert.ToBase64String(encrypted));
            }
        }

        /// <summary>
        /// AESにより暗号化された文字列を復号化して返す
        /// </summary>
        /// <param name="cipher">AESにより暗号化された文字列</param>
        /// <returns></returns>
        private static string Decrypt(string cipher)
        {
            using (var rijndael = new RijndaelManaged())
            {
                rijndael.BlockSize = 128;
                rijndael.KeySize = 128;
                rijndael.Mode = CipherMode.CBC;
                rijndael.Padding = PaddingMode.PKCS7;
                rijndael.IV = System.Text.Encoding.UTF8.GetBytes(AES_IV);
                rijndael.Key = System.Text.Encoding.UTF8.GetBytes(AES_Key);

                var decryptor = rijndael.CreateDecryptor(rijndael.Key, rijndael.IV);
                string result = string.Empty;

                // The input must be Base64 produced by Encrypt. A wrong key or corrupted data
                // makes the padding check throw CryptographicException.
                using (var msDecrypt = new MemoryStream(Convert.FromBase64String(cipher)))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            // ReadLine returns the decrypted text up to its first line break.
                            result = srDecrypt.ReadLine();
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// 出力情報用のデータが存在しているかを返す
        /// </summary>
        public static bool ExistDataUnit(string connectionString)
        {
            using (UserInfoDAO userInfoDAO = new UserInfoDAO(connectionString))
            {
                // The result is computed before the DAO is disposed when the using block exits.
                return userInfoDAO.ExistDataUnit();
            }
        }
    }
}
