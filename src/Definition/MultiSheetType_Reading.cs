/*
 * Maps a selected sheet type to the list of sheet types to read with it, using an XML file loaded
 * once into a static DataSet shared by all instances. The file is
 * Components/multiSheetType_reading.xml beside the executing assembly. Each table is named after a
 * sheet type, and its target column lists the related types. GetSheetTypes puts the selected type
 * first and its targets after it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Definition
{
    public class MultiSheetType_Reading : IDisposable
    {
        private static DataSet multiSheetTypeDs;

        public MultiSheetType_Reading()
        {
            if (multiSheetTypeDs == null)
            {
                // The DataSet is assigned before ReadXml, so if reading throws, later instances
                // skip loading and every lookup finds no table.
                multiSheetTypeDs = new DataSet();
                var location = Assembly.GetExecutingAssembly().Location;
                var componentsPath = Path.Combine(Path.GetDirectoryName(location), Path.Combine("Components", "multiSheetType_reading.xml"));
                multiSheetTypeDs.ReadXml(componentsPath);
            }
        }

        private bool checkContainsMultiSheetType(string sheetType)
        {
            return multiSheetTypeDs.Tables.Contains(sheetType);
        }

        private string[] getSheetTypes(string sheetType)
        {
            if (checkContainsMultiSheetType(sheetType))
            {
                return multiSheetTypeDs.Tables[sheetType].AsEnumerable().Select(row => row.Field<string>("target")).ToArray();
            }
            return null;
        }

        public string[] GetSheetTypes(string selectedSheetType)
        {
            // SN-0415 is answered without the file: the selected type plus SN-0415-trim.
            if (selectedSheetType == "SN-0415")
            {
                var sheetTypes = new System.Collections.Generic.List<string>();
                sheetTypes.Add(selectedSheetType);
                sheetTypes.Add("SN-0415-trim");
                return sheetTypes.ToArray();
            }

            var targetSheetTypes = getSheetTypes(selectedSheetType);
            if (targetSheetTypes == null)
            {
                // A type with no table in the file is returned alone.
                return new string[] { selectedSheetType };
            }
            else
            {
                var sheetTypes = new System.Collections.Generic.List<string>();
                sheetTypes.Add(selectedSheetType);
                sheetTypes.AddRange(targetSheetTypes);
                return sheetTypes.ToArray();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;

        /// <summary>
        /// Only records the flag; the shared DataSet stays loaded for later instances.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
            }
            else
                disposed = true;
        }
    }
}
