/*
 * Declares a constructor that takes a settings path and does nothing with it.
 */
using System.Windows.Forms;

namespace ReportCreatorBL
{
    class getSettingForXML
    {
        public getSettingForXML(string settingXmlPath)
        {
             
        }
    }
}
