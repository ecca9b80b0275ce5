/*
 * Forwards its four arguments unchanged to the same-named static remover in ScannedDataBL.
 */
using ScannedDataBL;
using static Core.BaseDAO;

namespace ScannedDataIF
{
    public class ScannedDataRemover
    {
        public static void RemoveScannedDataUseDataunit(string connectionString,long parentID, DBType dbType, string directoryPath)
        {
            // The namespace prefix matters: unqualified, this name resolves to this class and the
            // call would recurse.
            ScannedDataBL.ScannedDataRemover.RemoveScannedDataUseDataunit(connectionString, parentID, dbType, directoryPath);
        }
    }
}
