/*
 * Holds the identifying details of a user and compares two of them by machine, account, first
 * launch time and random number; the password is stored but not compared.
 */
namespace Definition
{
    public class UserInfo
    {
        public string MachineName;
        public string AccountName;
        public string FirstLaunchTime;
        public string RandomNumber;
        public string PassWord;
        public UserInfo(string machineName, string accountName, string firstLaunchTime, string randomNumber,string passWord = "")
        {
            MachineName = machineName;
            AccountName = accountName;
            FirstLaunchTime = firstLaunchTime;
            RandomNumber = randomNumber;
            PassWord = passWord;
        }

        /// <summary>
        /// Returns false for a null argument; all four fields must be equal under ordinal string
        /// comparison.
        /// </summary>
        public bool MatchUserData(UserInfo userInfo2)
        {
            if(userInfo2 == null)
            {
                return false;
            }
            else
            {
                if (MachineName == userInfo2.MachineName &&
                AccountName == userInfo2.AccountName &&
                FirstLaunchTime == userInfo2.FirstLaunchTime &&
                RandomNumber == userInfo2.RandomNumber)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// userInfo1 must not be null, since the call is made on it.
        /// </summary>
        public static bool MatchUserData(UserInfo userInfo1, UserInfo userInfo2)
        {
            return userInfo1.MatchUserData(userInfo2);
        }
    }
}
