/*
 * Defines the typed DataTable classes for six tables of NewDataSet; each one builds its named
 * columns in its constructor and makes its own row class, so rows created through the table are
 * typed. Every column is exposed through a property set only in the constructor, so callers can
 * index rows by column object instead of by name. No table declares a primary key, a unique
 * constraint or a non-null column, so duplicate rows and DBNull values are accepted.
 */
using System;
using System.Data;
using System.Diagnostics;

namespace Definition.Components
{
    /// <summary>
    /// The typed tables whose rows NewDataSet.cs declares (Identifier, Part, Map_SheetPage_AdjustPoint,
    /// Map_MarkCategory_Part, OptionValue, ColumnError). Column names and types follow the row
    /// accessors and the sheet-info tables (Identifier as CreateCustomSheetInfoDataSet fills it).
    /// </summary>
    public partial class NewDataSet
    {
        public partial class IdentifierRow
        {
            /// <summary>
            /// The owning table is cast once when the row is built, so this row can reach the typed
            /// column properties without casting on each access.
            /// </summary>
            private IdentifierDataTable tableIdentifier;

            [DebuggerNonUserCode]
            internal IdentifierRow(DataRowBuilder rb)
                : base(rb)
            {
                // Table is the IdentifierDataTable whose NewRowFromBuilder built this row; a row
                // built for any other table would fail this cast with InvalidCastException.
                tableIdentifier = (IdentifierDataTable)Table;
            }
        }

        public class IdentifierDataTable : DataTable
        {
            public DataColumn IDColumn { get; private set; }
            public DataColumn orientationColumn { get; private set; }
            public DataColumn xColumn { get; private set; }
            public DataColumn yColumn { get; private set; }
            public DataColumn widthColumn { get; private set; }
            public DataColumn heightColumn { get; private set; }
            public DataColumn barCountColumn { get; private set; }
            public DataColumn differenceColumn { get; private set; }

            /// <summary>
            /// The base constructor sets TableName, which DataSet.Tables lookups and DataSet XML
            /// element names use, so renaming it would stop the table matching XML written under
            /// the old name.
            /// </summary>
            public IdentifierDataTable() : base("Identifier")
            {
                // Add order sets the column ordinals that ItemArray and positional indexing
                // follow; ID, orientation and barCount are long, the geometry and difference are
                // double, and a repeated name would throw DuplicateNameException.
                IDColumn = Columns.Add("ID", typeof(long));
                orientationColumn = Columns.Add("orientation", typeof(long));
                xColumn = Columns.Add("x", typeof(double));
                yColumn = Columns.Add("y", typeof(double));
                widthColumn = Columns.Add("width", typeof(double));
                heightColumn = Columns.Add("height", typeof(double));
                barCountColumn = Columns.Add("barCount", typeof(long));
                differenceColumn = Columns.Add("difference", typeof(double));
            }

            /// <summary>
            /// DataTable.NewRow calls this, so every row this table creates is an IdentifierRow;
            /// GetRowType must name the same class, because DataTable uses it to create arrays of
            /// its rows.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new IdentifierRow(builder); }
            protected override Type GetRowType() { return typeof(IdentifierRow); }
        }

        /// <summary>
        /// angle is long; X, Y, width and height are double; the four disp columns are long, so
        /// they hold only whole numbers.
        /// </summary>
        public class PartDataTable : DataTable
        {
            public DataColumn IDColumn { get; private set; }
            public DataColumn angleColumn { get; private set; }
            public DataColumn XColumn { get; private set; }
            public DataColumn YColumn { get; private set; }
            public DataColumn widthColumn { get; private set; }
            public DataColumn heightColumn { get; private set; }
            public DataColumn dispXColumn { get; private set; }
            public DataColumn dispYColumn { get; private set; }
            public DataColumn dispWidthColumn { get; private set; }
            public DataColumn dispHeightColumn { get; private set; }

            public PartDataTable() : base("Part")
            {
                IDColumn = Columns.Add("ID", typeof(long));
                angleColumn = Columns.Add("angle", typeof(long));
                // X and Y are upper-case here but lower-case in the Identifier table; XML element
                // names are case-sensitive, so these must stay as written.
                XColumn = Columns.Add("X", typeof(double));
                YColumn = Columns.Add("Y", typeof(double));
                widthColumn = Columns.Add("width", typeof(double));
                heightColumn = Columns.Add("height", typeof(double));
                dispXColumn = Columns.Add("dispX", typeof(long));
                dispYColumn = Columns.Add("dispY", typeof(long));
                dispWidthColumn = Columns.Add("dispWidth", typeof(long));
                dispHeightColumn = Columns.Add("dispHeight", typeof(long));
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new PartRow(builder); }
            protected override Type GetRowType() { return typeof(PartRow); }
        }

        /// <summary>
        /// Two long columns, and each row links one sheet page ID to one adjust point ID, so
        /// several rows may share a sheet page ID.
        /// </summary>
        public class Map_SheetPage_AdjustPointDataTable : DataTable
        {
            public DataColumn sheetPageIDColumn { get; private set; }
            public DataColumn adjustPointIDColumn { get; private set; }

            public Map_SheetPage_AdjustPointDataTable() : base("Map_SheetPage_AdjustPoint")
            {
                sheetPageIDColumn = Columns.Add("sheetPageID", typeof(long));
                adjustPointIDColumn = Columns.Add("adjustPointID", typeof(long));
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new Map_SheetPage_AdjustPointRow(builder); }
            protected override Type GetRowType() { return typeof(Map_SheetPage_AdjustPointRow); }
        }

        /// <summary>
        /// orderNumber is a long stored beside each category–part pairing; the table neither sorts
        /// by it nor keeps it unique, so ordering is left to whoever reads the rows.
        /// </summary>
        public class Map_MarkCategory_PartDataTable : DataTable
        {
            public DataColumn markCategoryIdColumn { get; private set; }
            public DataColumn partIdColumn { get; private set; }
            public DataColumn orderNumberColumn { get; private set; }

            public Map_MarkCategory_PartDataTable() : base("Map_MarkCategory_Part")
            {
                markCategoryIdColumn = Columns.Add("markCategoryId", typeof(long));
                partIdColumn = Columns.Add("partId", typeof(long));
                orderNumberColumn = Columns.Add("orderNumber", typeof(long));
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new Map_MarkCategory_PartRow(builder); }
            protected override Type GetRowType() { return typeof(Map_MarkCategory_PartRow); }
        }

        /// <summary>
        /// Option names and values are strings kept against a long attribute and target ID, so a
        /// numeric option value has to be parsed by the code that reads it.
        /// </summary>
        public class OptionValueDataTable : DataTable
        {
            public DataColumn optionValueIDColumn { get; private set; }
            public DataColumn attributeColumn { get; private set; }
            public DataColumn targetIDColumn { get; private set; }
            public DataColumn optionNameColumn { get; private set; }
            public DataColumn optionValueColumn { get; private set; }

            public OptionValueDataTable() : base("OptionValue")
            {
                optionValueIDColumn = Columns.Add("optionValueID", typeof(long));
                attributeColumn = Columns.Add("attribute", typeof(long));
                targetIDColumn = Columns.Add("targetID", typeof(long));
                optionNameColumn = Columns.Add("optionName", typeof(string));
                optionValueColumn = Columns.Add("optionValue", typeof(string));
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new OptionValueRow(builder); }
            protected override Type GetRowType() { return typeof(OptionValueRow); }
        }

        /// <summary>
        /// All five columns are long, checkError included, so any error detail is carried as a
        /// number.
        /// </summary>
        public class ColumnErrorDataTable : DataTable
        {
            public DataColumn columnErrorIDColumn { get; private set; }
            public DataColumn targetIDColumn { get; private set; }
            public DataColumn targetTypeColumn { get; private set; }
            public DataColumn orderNumberColumn { get; private set; }
            public DataColumn checkErrorColumn { get; private set; }

            public ColumnErrorDataTable() : base("ColumnError")
            {
                columnErrorIDColumn = Columns.Add("columnErrorID", typeof(long));
                targetIDColumn = Columns.Add("targetID", typeof(long));
                targetTypeColumn = Columns.Add("targetType", typeof(long));
                orderNumberColumn = Columns.Add("orderNumber", typeof(long));
                checkErrorColumn = Columns.Add("checkError", typeof(long));
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ColumnErrorRow(builder); }
            protected override Type GetRowType() { return typeof(ColumnErrorRow); }
        }
    }
}
