/*
 * Returns the folder holding this assembly and its Components subfolder, the second path built
 * from the first.
 */
using System.IO;
using System.Reflection;

namespace Core
{
    public class SettingFileGetter
    {
        public string GetExeDirectoryPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public string ComponentDirectoryPath()
        {
            return Path.Combine(GetExeDirectoryPath(), "Components");
        }
    }
}
