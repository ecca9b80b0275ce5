/*
 * Typed row classes nested in a typed DataSet, each giving named, strongly typed access to one
 * table's columns on top of the untyped DataRow indexer. Values are never held by these classes;
 * every property read or write goes straight to the base row's storage through a DataColumn cached
 * on the row's typed table. Getters unbox to the property type and turn an InvalidCastException,
 * such as one raised when the cell holds DBNull, into a StrongTypingException that names the table
 * and column. The Is…Null and Set…Null pairs let callers test for DBNull before reading a getter
 * and clear a cell.
 */
using System;
using System.Data;
using System.Diagnostics;

namespace Definition.Components
{
    public partial class NewDataSet : DataSet
    {
        public partial class IdentifierRow : DataRow
        {
            /// <summary>
            /// Returns true when the height cell of this row currently holds DBNull, looking the
            /// column up through the row's tableIdentifier field. DebuggerNonUserCode makes the
            /// debugger step over this and every other accessor below by default.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsheightNull()
            {
                return IsNull(tableIdentifier.heightColumn);
            }

            /// <summary>
            /// Writes Convert.DBNull, which is the DBNull.Value singleton, through the DataRow
            /// indexer, so the change is recorded like any other edit and the table's column-change
            /// events fire; if the column disallows nulls the framework rejects the write.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetheightNull()
            {
                base[tableIdentifier.heightColumn] = Convert.DBNull;
            }

            /// <summary>
            /// Same DBNull test as IsheightNull, applied to the barCount column of the same table.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsbarCountNull()
            {
                return IsNull(tableIdentifier.barCountColumn);
            }

            /// <summary>
            /// Clears barCount by storing DBNull; IsbarCountNull returns true afterwards until a
            /// real value is written.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetbarCountNull()
            {
                base[tableIdentifier.barCountColumn] = Convert.DBNull;
            }

            /// <summary>
            /// Tests the difference cell for DBNull using the column object held by the typed
            /// table.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsdifferenceNull()
            {
                return IsNull(tableIdentifier.differenceColumn);
            }

            /// <summary>
            /// Stores DBNull in the difference cell through the row indexer, keeping row versioning
            /// intact.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetdifferenceNull()
            {
                base[tableIdentifier.differenceColumn] = Convert.DBNull;
            }
        }

        /// <summary>
        /// Typed view of one row of the Part table, created by the framework through the nested
        /// constructor rather than by callers directly.
        /// </summary>
        public class PartRow : DataRow
        {
            /// <summary>
            /// Typed table this row belongs to, cached once so each accessor can reach its
            /// DataColumn without recasting Table every call.
            /// </summary>
            private PartDataTable tablePart;

            /// <summary>
            /// DataRowBuilder has no public constructor, so this runs only when the owning table
            /// builds a new row, for example from NewRow or when rows are loaded.
            /// </summary>
            [DebuggerNonUserCode]
            internal PartRow(DataRowBuilder rb)
                : base(rb)
            {
                // The cast throws InvalidCastException if the row is built for a table that is not
                // a PartDataTable, so the row and table types must stay paired.
                tablePart = (PartDataTable)Table;
            }

            /// <summary>
            /// Read-write access to the ID cell as a long; the stored value lives only in the base
            /// row.
            /// </summary>
            [DebuggerNonUserCode]
            public long ID
            {
                get
                {
                    try
                    {
                        // Unboxing requires the boxed object to be exactly a long, so reads
                        // succeed only when the column's DataType is Int64; for example a stored
                        // 42L returns 42, while DBNull fails the cast.
                        return (long)base[tablePart.IDColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        // Rewraps the cast failure so the caller sees a StrongTypingException
                        // whose message names table Part and column ID, with the original
                        // exception kept as the inner exception.
                        throw new StrongTypingException("テーブル 'Part' にある列 'ID' の値は DBNull です。", e);
                    }
                }
                set
                {
                    // The long is boxed and handed to the DataRow indexer, which converts it to
                    // the column's DataType and records the edit.
                    base[tablePart.IDColumn] = value;
                }
            }

            /// <summary>
            /// Same read, rewrap and write pattern as ID, for the angle cell.
            /// </summary>
            [DebuggerNonUserCode]
            public long angle
            {
                get
                {
                    try
                    {
                        return (long)base[tablePart.angleColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'Part' にある列 'angle' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tablePart.angleColumn] = value;
                }
            }

            /// <summary>
            /// Exposes the X cell as a double; same pattern, but the unbox needs a boxed double.
            /// </summary>
            [DebuggerNonUserCode]
            public double X
            {
                get
                {
                    try
                    {
                        // A cell holding DBNull, or any boxed type other than double, throws here;
                        // a column typed Int64 would make every read fail even though writes are
                        // converted.
                        return (double)base[tablePart.XColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'Part' にある列 'X' の値は DBNull です。", e);
                    }
                }
                set
                {
                    // Assigning through the indexer lets the column apply its own type conversion
                    // and constraints before the value is stored.
                    base[tablePart.XColumn] = value;
                }
            }

            [DebuggerNonUserCode]
            public double Y
            {
                get
                {
                    try
                    {
                        return (double)base[tablePart.YColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'Part' にある列 'Y' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tablePart.YColumn] = value;
                }
            }

            /// <summary>
            /// Width as a double, with the same DBNull behaviour as X and Y: call IswidthNull first
            /// when the cell may be empty.
            /// </summary>
            [DebuggerNonUserCode]
            public double width
            {
                get
                {
                    try
                    {
                        return (double)base[tablePart.widthColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'Part' にある列 'width' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tablePart.widthColumn] = value;
                }
            }

            /// <summary>
            /// Height as a double; reading it after SetheightNull throws StrongTypingException
            /// naming column height.
            /// </summary>
            [DebuggerNonUserCode]
            public double height
            {
                get
                {
                    try
                    {
                        return (double)base[tablePart.heightColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'Part' にある列 'height' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tablePart.heightColumn] = value;
                }
            }

            /// <summary>
            /// The disp-prefixed members are long values, unlike the double X, Y, width and height
            /// cells, so they unbox to long.
            /// </summary>
            [DebuggerNonUserCode]
            public long dispX
            {
                get
                {
                    try
                    {
                        return (long)base[tablePart.dispXColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'Part' にある列 'dispX' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tablePart.dispXColumn] = value;
                }
            }

            /// <summary>
            /// Same long pattern as dispX, for the dispY cell.
            /// </summary>
            [DebuggerNonUserCode]
            public long dispY
            {
                get
                {
                    try
                    {
                        return (long)base[tablePart.dispYColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'Part' にある列 'dispY' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tablePart.dispYColumn] = value;
                }
            }

            /// <summary>
            /// Long dispWidth cell; a DBNull cell makes the getter throw instead of returning zero.
            /// </summary>
            [DebuggerNonUserCode]
            public long dispWidth
            {
                get
                {
                    try
                    {
                        return (long)base[tablePart.dispWidthColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'Part' にある列 'dispWidth' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tablePart.dispWidthColumn] = value;
                }
            }

            /// <summary>
            /// Long dispHeight cell, read and written the same way as the other disp members.
            /// </summary>
            [DebuggerNonUserCode]
            public long dispHeight
            {
                get
                {
                    try
                    {
                        return (long)base[tablePart.dispHeightColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'Part' にある列 'dispHeight' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tablePart.dispHeightColumn] = value;
                }
            }

            /// <summary>
            /// Guard for the ID getter: true means reading ID would throw StrongTypingException.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsIDNull()
            {
                return IsNull(tablePart.IDColumn);
            }

            /// <summary>
            /// Sets ID back to DBNull through the indexer; a worked case is SetIDNull, then
            /// IsIDNull returns true and the ID getter throws.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetIDNull()
            {
                base[tablePart.IDColumn] = Convert.DBNull;
            }

            /// <summary>
            /// DBNull test for angle, to call before the angle getter when the cell may be empty.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsangleNull()
            {
                return IsNull(tablePart.angleColumn);
            }

            /// <summary>
            /// Clears angle to DBNull.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetangleNull()
            {
                base[tablePart.angleColumn] = Convert.DBNull;
            }

            /// <summary>
            /// DBNull test for the X coordinate cell.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsXNull()
            {
                return IsNull(tablePart.XColumn);
            }

            /// <summary>
            /// Stores DBNull in X; X then cannot be read until a double is assigned again.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetXNull()
            {
                base[tablePart.XColumn] = Convert.DBNull;
            }

            /// <summary>
            /// DBNull test for the Y cell.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsYNull()
            {
                return IsNull(tablePart.YColumn);
            }

            /// <summary>
            /// Stores DBNull in Y.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetYNull()
            {
                base[tablePart.YColumn] = Convert.DBNull;
            }

            /// <summary>
            /// DBNull test for the width cell.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IswidthNull()
            {
                return IsNull(tablePart.widthColumn);
            }

            /// <summary>
            /// Stores DBNull in width.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetwidthNull()
            {
                base[tablePart.widthColumn] = Convert.DBNull;
            }

            /// <summary>
            /// DBNull test for the height cell of a Part row, using this row's own tablePart field.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsheightNull()
            {
                return IsNull(tablePart.heightColumn);
            }

            /// <summary>
            /// Stores DBNull in height.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetheightNull()
            {
                base[tablePart.heightColumn] = Convert.DBNull;
            }

            /// <summary>
            /// DBNull test for dispX.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsdispXNull()
            {
                return IsNull(tablePart.dispXColumn);
            }

            /// <summary>
            /// Stores DBNull in dispX.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetdispXNull()
            {
                base[tablePart.dispXColumn] = Convert.DBNull;
            }

            /// <summary>
            /// DBNull test for dispY.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsdispYNull()
            {
                return IsNull(tablePart.dispYColumn);
            }

            /// <summary>
            /// Stores DBNull in dispY.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetdispYNull()
            {
                base[tablePart.dispYColumn] = Convert.DBNull;
            }

            /// <summary>
            /// DBNull test for dispWidth.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsdispWidthNull()
            {
                return IsNull(tablePart.dispWidthColumn);
            }

            /// <summary>
            /// Stores DBNull in dispWidth.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetdispWidthNull()
            {
                base[tablePart.dispWidthColumn] = Convert.DBNull;
            }

            /// <summary>
            /// DBNull test for dispHeight.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsdispHeightNull()
            {
                return IsNull(tablePart.dispHeightColumn);
            }

            /// <summary>
            /// Stores DBNull in dispHeight; the setter and the test read the same column object, so
            /// they always agree.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetdispHeightNull()
            {
                base[tablePart.dispHeightColumn] = Convert.DBNull;
            }
        }

        /// <summary>
        /// Typed row for Map_SheetPage_AdjustPoint, holding a pair of long IDs, sheetPageID and
        /// adjustPointID.
        /// </summary>
        public class Map_SheetPage_AdjustPointRow : DataRow
        {
            /// <summary>
            /// Cached typed table used to find both ID columns.
            /// </summary>
            private Map_SheetPage_AdjustPointDataTable tableMap_SheetPage_AdjustPoint;

            /// <summary>
            /// Reached only through the table's row creation, as with PartRow.
            /// </summary>
            [DebuggerNonUserCode]
            internal Map_SheetPage_AdjustPointRow(DataRowBuilder rb)
                : base(rb)
            {
                // Throws if the owning table is not a Map_SheetPage_AdjustPointDataTable.
                tableMap_SheetPage_AdjustPoint = (Map_SheetPage_AdjustPointDataTable)Table;
            }

            /// <summary>
            /// sheetPageID read as long; DBNull becomes a StrongTypingException naming this table
            /// and column.
            /// </summary>
            [DebuggerNonUserCode]
            public long sheetPageID
            {
                get
                {
                    try
                    {
                        // Exact long unbox, so the column must store Int64 values for reads to
                        // succeed.
                        return (long)base[tableMap_SheetPage_AdjustPoint.sheetPageIDColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'Map_SheetPage_AdjustPoint' にある列 'sheetPageID' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tableMap_SheetPage_AdjustPoint.sheetPageIDColumn] = value;
                }
            }

            /// <summary>
            /// adjustPointID uses the same long pattern as sheetPageID.
            /// </summary>
            [DebuggerNonUserCode]
            public long adjustPointID
            {
                get
                {
                    try
                    {
                        return (long)base[tableMap_SheetPage_AdjustPoint.adjustPointIDColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'Map_SheetPage_AdjustPoint' にある列 'adjustPointID' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tableMap_SheetPage_AdjustPoint.adjustPointIDColumn] = value;
                }
            }

            /// <summary>
            /// Returns true when sheetPageID is DBNull, letting callers skip rows whose link is
            /// unset.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IssheetPageIDNull()
            {
                return IsNull(tableMap_SheetPage_AdjustPoint.sheetPageIDColumn);
            }

            /// <summary>
            /// Clears sheetPageID to DBNull through the indexer.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetsheetPageIDNull()
            {
                base[tableMap_SheetPage_AdjustPoint.sheetPageIDColumn] = Convert.DBNull;
            }

            /// <summary>
            /// Returns true when adjustPointID is DBNull.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsadjustPointIDNull()
            {
                return IsNull(tableMap_SheetPage_AdjustPoint.adjustPointIDColumn);
            }

            /// <summary>
            /// Clears adjustPointID to DBNull.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetadjustPointIDNull()
            {
                base[tableMap_SheetPage_AdjustPoint.adjustPointIDColumn] = Convert.DBNull;
            }
        }

        /// <summary>
        /// Typed row for Map_MarkCategory_Part with three long cells: markCategoryId, partId and
        /// orderNumber.
        /// </summary>
        public class Map_MarkCategory_PartRow : DataRow
        {
            /// <summary>
            /// Cached typed table supplying the three column objects.
            /// </summary>
            private Map_MarkCategory_PartDataTable tableMap_MarkCategory_Part;

            [DebuggerNonUserCode]
            internal Map_MarkCategory_PartRow(DataRowBuilder rb)
                : base(rb)
            {
                // Fails with InvalidCastException if the row's table is of another type.
                tableMap_MarkCategory_Part = (Map_MarkCategory_PartDataTable)Table;
            }

            /// <summary>
            /// markCategoryId read as long; an empty cell throws rather than yielding a default.
            /// </summary>
            [DebuggerNonUserCode]
            public long markCategoryId
            {
                get
                {
                    try
                    {
                        return (long)base[tableMap_MarkCategory_Part.markCategoryIdColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'Map_MarkCategory_Part' にある列 'markCategoryId' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tableMap_MarkCategory_Part.markCategoryIdColumn] = value;
                }
            }

            /// <summary>
            /// partId follows the same unbox-and-rewrap pattern.
            /// </summary>
            [DebuggerNonUserCode]
            public long partId
            {
                get
                {
                    try
                    {
                        return (long)base[tableMap_MarkCategory_Part.partIdColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'Map_MarkCategory_Part' にある列 'partId' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tableMap_MarkCategory_Part.partIdColumn] = value;
                }
            }

            /// <summary>
            /// orderNumber as long; rows are not sorted by this property, it only reads and writes
            /// the cell.
            /// </summary>
            [DebuggerNonUserCode]
            public long orderNumber
            {
                get
                {
                    try
                    {
                        return (long)base[tableMap_MarkCategory_Part.orderNumberColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'Map_MarkCategory_Part' にある列 'orderNumber' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tableMap_MarkCategory_Part.orderNumberColumn] = value;
                }
            }

            /// <summary>
            /// True when markCategoryId holds DBNull.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsmarkCategoryIdNull()
            {
                return IsNull(tableMap_MarkCategory_Part.markCategoryIdColumn);
            }

            /// <summary>
            /// Clears markCategoryId.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetmarkCategoryIdNull()
            {
                base[tableMap_MarkCategory_Part.markCategoryIdColumn] = Convert.DBNull;
            }

            /// <summary>
            /// True when partId holds DBNull.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IspartIdNull()
            {
                return IsNull(tableMap_MarkCategory_Part.partIdColumn);
            }

            /// <summary>
            /// Clears partId.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetpartIdNull()
            {
                base[tableMap_MarkCategory_Part.partIdColumn] = Convert.DBNull;
            }

            /// <summary>
            /// True when orderNumber holds DBNull; check this before reading orderNumber on rows
            /// that may lack it.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsorderNumberNull()
            {
                return IsNull(tableMap_MarkCategory_Part.orderNumberColumn);
            }

            /// <summary>
            /// Clears orderNumber to DBNull.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetorderNumberNull()
            {
                base[tableMap_MarkCategory_Part.orderNumberColumn] = Convert.DBNull;
            }
        }

        /// <summary>
        /// Typed row for OptionValue, mixing three long cells with two string cells, optionName and
        /// optionValue.
        /// </summary>
        public class OptionValueRow : DataRow
        {
            /// <summary>
            /// Cached typed table used by every accessor of this row.
            /// </summary>
            private OptionValueDataTable tableOptionValue;

            [DebuggerNonUserCode]
            internal OptionValueRow(DataRowBuilder rb)
                : base(rb)
            {
                // Same pairing rule as the other rows: the owning table must be an
                // OptionValueDataTable.
                tableOptionValue = (OptionValueDataTable)Table;
            }

            /// <summary>
            /// optionValueID as long, read with the same rewrap on a failed cast.
            /// </summary>
            [DebuggerNonUserCode]
            public long optionValueID
            {
                get
                {
                    try
                    {
                        return (long)base[tableOptionValue.optionValueIDColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'OptionValue' にある列 'optionValueID' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tableOptionValue.optionValueIDColumn] = value;
                }
            }

            /// <summary>
            /// attribute as long.
            /// </summary>
            [DebuggerNonUserCode]
            public long attribute
            {
                get
                {
                    try
                    {
                        return (long)base[tableOptionValue.attributeColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'OptionValue' にある列 'attribute' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tableOptionValue.attributeColumn] = value;
                }
            }

            /// <summary>
            /// targetID as long.
            /// </summary>
            [DebuggerNonUserCode]
            public long targetID
            {
                get
                {
                    try
                    {
                        return (long)base[tableOptionValue.targetIDColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'OptionValue' にある列 'targetID' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tableOptionValue.targetIDColumn] = value;
                }
            }

            /// <summary>
            /// optionName as a string; an empty string is a real value, while DBNull makes the
            /// getter throw.
            /// </summary>
            [DebuggerNonUserCode]
            public string optionName
            {
                get
                {
                    try
                    {
                        // An explicit cast of DBNull to string throws InvalidCastException, so a
                        // null cell is reported as StrongTypingException rather than returned as a
                        // null reference.
                        return (string)base[tableOptionValue.optionNameColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'OptionValue' にある列 'optionName' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tableOptionValue.optionNameColumn] = value;
                }
            }

            /// <summary>
            /// optionValue string cell, read and written like optionName.
            /// </summary>
            [DebuggerNonUserCode]
            public string optionValue
            {
                get
                {
                    try
                    {
                        // Same string cast as optionName, so DBNull throws here too.
                        return (string)base[tableOptionValue.optionValueColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'OptionValue' にある列 'optionValue' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tableOptionValue.optionValueColumn] = value;
                }
            }

            /// <summary>
            /// True when optionValueID holds DBNull.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsoptionValueIDNull()
            {
                return IsNull(tableOptionValue.optionValueIDColumn);
            }

            /// <summary>
            /// Clears optionValueID.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetoptionValueIDNull()
            {
                base[tableOptionValue.optionValueIDColumn] = Convert.DBNull;
            }

            /// <summary>
            /// True when attribute holds DBNull.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsattributeNull()
            {
                return IsNull(tableOptionValue.attributeColumn);
            }

            /// <summary>
            /// Clears attribute.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetattributeNull()
            {
                base[tableOptionValue.attributeColumn] = Convert.DBNull;
            }

            /// <summary>
            /// True when targetID holds DBNull.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IstargetIDNull()
            {
                return IsNull(tableOptionValue.targetIDColumn);
            }

            /// <summary>
            /// Clears targetID.
            /// </summary>
            [DebuggerNonUserCode]
            public void SettargetIDNull()
            {
                base[tableOptionValue.targetIDColumn] = Convert.DBNull;
            }

            /// <summary>
            /// True when optionName holds DBNull; use this rather than a null check, because the
            /// getter never returns null for an empty cell.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsoptionNameNull()
            {
                return IsNull(tableOptionValue.optionNameColumn);
            }

            /// <summary>
            /// Clears optionName to DBNull.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetoptionNameNull()
            {
                base[tableOptionValue.optionNameColumn] = Convert.DBNull;
            }

            /// <summary>
            /// True when optionValue holds DBNull.
            /// </summary>
            [DebuggerNonUserCode]
            public bool IsoptionValueNull()
            {
                return IsNull(tableOptionValue.optionValueColumn);
            }

            /// <summary>
            /// Clears optionValue to DBNull; afterwards the optionValue getter throws until a
            /// string is assigned.
            /// </summary>
            [DebuggerNonUserCode]
            public void SetoptionValueNull()
            {
                base[tableOptionValue.optionValueColumn] = Convert.DBNull;
            }
        }

        public partial class ColumnErrorRow : DataRow
        {
            /// <summary>
            /// Cached typed table for ColumnError rows, set once in the constructor.
            /// </summary>
            private ColumnErrorDataTable tableColumnError;

            /// <summary>
            /// Created only by the owning table through a DataRowBuilder.
            /// </summary>
            [DebuggerNonUserCode]
            internal ColumnErrorRow(DataRowBuilder rb)
                : base(rb)
            {
                // Throws if the owning table is not a ColumnErrorDataTable.
                tableColumnError = (ColumnErrorDataTable)Table;
            }

            /// <summary>
            /// columnErrorID as long, with DBNull reported as StrongTypingException naming table
            /// ColumnError.
            /// </summary>
            [DebuggerNonUserCode]
            public long columnErrorID
            {
                get
                {
                    try
                    {
                        return (long)base[tableColumnError.columnErrorIDColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'ColumnError' にある列 'columnErrorID' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tableColumnError.columnErrorIDColumn] = value;
                }
            }

            /// <summary>
            /// targetID as long; same name as the OptionValue property but bound to this table's
            /// own column.
            /// </summary>
            [DebuggerNonUserCode]
            public long targetID
            {
                get
                {
                    try
                    {
                        return (long)base[tableColumnError.targetIDColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'ColumnError' にある列 'targetID' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tableColumnError.targetIDColumn] = value;
                }
            }

            /// <summary>
            /// targetType as long, stored and read like the other long cells.
            /// </summary>
            [DebuggerNonUserCode]
            public long targetType
            {
                get
                {
                    try
                    {
                        return (long)base[tableColumnError.targetTypeColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'ColumnError' にある列 'targetType' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tableColumnError.targetTypeColumn] = value;
                }
            }

            /// <summary>
            /// orderNumber as long for this table.
            /// </summary>
            [DebuggerNonUserCode]
            public long orderNumber
            {
                get
                {
                    try
                    {
                        return (long)base[tableColumnError.orderNumberColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'ColumnError' にある列 'orderNumber' の値は DBNull です。", e);
                    }
                }
                set
                {
                    base[tableColumnError.orderNumberColumn] = value;
                }
            }

            /// <summary>
            /// checkError as long; read it only when the cell holds an Int64, since DBNull throws.
            /// </summary>
            [DebuggerNonUserCode]
            public long checkError
            {
                get
                {
                    try
                    {
                        // Exact long unbox, so a cell stored as any other type fails here.
                        return (long)base[tableColumnError.checkErrorColumn];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("テーブル 'ColumnError' にある列 'checkError' の値は DBNull です。", e);
                    }
                }
                set
                {
                    // Boxes the long and writes it through the indexer, which applies the column's
                    // conversion and constraints.
                    base[tableColumnError.checkErrorColumn] = value;
                }
            }
        }
    }
}
