/*
 * Looks up an integer score for a mark value in a table read from an embedded XML resource when
 * the object is built. A lookup returns the first matching row's Score, or 0 when no row matches,
 * and Dispose releases the table.
 */
using System;
using System.Data;

namespace QuestionSettingBL
{
    /// <summary>
    /// Markvalue => score
    /// </summary>
    internal class MarkvalueToSixnoZaverter : IDisposable
    {
        private DataTable map;
        private bool disposed = false;

        public MarkvalueToSixnoZaverter()
        {
            map = new DataTable();
            map.ReadXml(QuestionSettingBL.Properties.Resources.MapMarkValueScore);
        }

        public int ConvertMarkvalue(string markvalue)
        {
            // Null becomes an empty string, and each single quote is doubled so the value stays
            // inside the filter literal, for example O'K becomes 'O''K'.
            var rows = map.Select("MarkValue = '" + (markvalue ?? string.Empty).Replace("'", "''") + "'");
            if (rows.Length > 0)
            {
                return (int)rows[0]["Score"];
            }
            else
            {
                return 0;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                map.Dispose();
            }

            disposed = true;
        }
    }
}
