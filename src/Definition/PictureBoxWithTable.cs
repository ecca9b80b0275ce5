/*
 * A PictureBox that carries a Hashtable passed in at construction and exposes lookups into it.
 */
using System.Collections;
using System.Windows.Forms;

namespace Definition
{
    public class PictureBoxWithTable : PictureBox
    {
        private Hashtable hashTable;
        public PictureBoxWithTable(Hashtable hashTable)
        {
            this.hashTable = hashTable;
        }

        /// <summary>
        /// A missing key gives null.
        /// </summary>
        public object GetValue(object key)
        {
            return hashTable[key];
        }
    }
}
