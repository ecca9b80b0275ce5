/*
 * Answers read-only lookups over a chain of in-memory DataTables that describe a sheet's layout:
 * sheet rows own sheetPage rows by sheetID, which own markCategory rows by sheetPageID, which own
 * markArea rows by markCategoryID, which own markUnit rows by markAreaID; adjustPoint rows hang
 * off pages through mapSheetPageAdjustPoint. Each method either filters one table with a
 * DataTable.Select expression or walks the chain with LINQ joins over AsEnumerable, and none of
 * them changes a table. Lookups by display name or ID built on First throw when nothing matches,
 * while the parent and single-unit lookups return null instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using static Definition.Enums;

namespace Definition
{
	public partial class SheetInfoEntity
	{
		// sheetPageから読み込むパラメータ
		public DataRow[] GetAdjustPoint(string identifierValue, long sheetID)
		{
			// Walks page to map row to adjustPoint, so a page linked to several points yields all
			// of them; a page must match both the identifier and the sheet ID.
			return (
				from page in sheetPage.AsEnumerable()
				where page.Field<string>("identifier") == identifierValue
					&& page.Field<long>("SheetID") == sheetID
				join map in mapSheetPageAdjustPoint.AsEnumerable()
				on page.Field<long>("ID") equals map.Field<long>("sheetPageID")
				join adjPt in adjustPoint.AsEnumerable()
				on map.Field<long>("adjustPointID") equals adjPt.Field<long>("ID")
				select adjPt).ToArray();
		}

		// SheetPageのkeyで検索して、該当するmarkCategory行を返す
		public DataRow[] GetMarkCategoryInSheetPage(string identifierValue)
		{

			// Unlike GetAdjustPoint there is no sheet ID filter here, so an identifier used on
			// several sheets returns categories from every one of them.
			return (
				from categorys in markCategory.AsEnumerable()
				join sheetPages in sheetPage.AsEnumerable()
				on categorys.Field<long>("sheetPageID") equals sheetPages.Field<long>("ID")
				where sheetPages.Field<string>("identifier") == identifierValue
				select categorys).ToArray();	
		}

		// SheetPageで検索して、その下位にあるmarkCategory行を返す
		public DataRow[] GetMarkCategoryRows(long sheetpageID)
		{
			// A long formats as plain digits, so the filter expression needs no quoting; rows come
			// back unsorted, unlike GetMarkCategories(int).
			var filter =  "sheetPageID = " + sheetpageID.ToString();
			return markCategory.Select(filter);
		}

		// markUnitの値から親になるmarkCategoryを探す
		public DataRow GetParentCategory(int markUnitID)
		{
			// Follows unit to area to category; a unit ID missing from markUnit, or a broken link
			// along the way, leaves the sequence empty.
			var normalItems = from units in markUnit.AsEnumerable()
				where units.Field<long>("ID") == markUnitID
				join areas in markArea.AsEnumerable()
				on units.Field<long>("markAreaID") equals
				areas.Field<long>("ID")
				join categorys in markCategory.AsEnumerable()
				on areas.Field<long>("markCategoryID") equals 
				categorys.Field<long>("ID")
				select categorys;
			// DefaultIfEmpty makes First return null for an empty result instead of throwing.
			return normalItems.DefaultIfEmpty().First();
		}

		/// <summary>
        /// ID(markCategoryID)からmarkCategoryの行を検索
        /// </summary>
        /// <param name="markCategoryID">markCategory.ID</param>
        /// <returns>markCategoryの行</returns>
		public DataRow getMarkCategory(int markCategoryID)
        {
			// First throws InvalidOperationException when no row has this ID.
			var rows = markCategory.AsEnumerable().Where(row => row.Field<long>("ID") == markCategoryID);
			return rows.First();
        }

        /// <summary>
        /// DisplayNameをkeyにしてmarkCategoryの行を検索
        /// </summary>
        /// <param name="markCategoryDisplayName">markCategory.displayName</param>
        /// <returns>markCategoryの行</returns>
		public DataRow getMarkCategory(string markCategoryDisplayName)
		{
			// Display names are not assumed unique here; the first match in table order wins, and
			// none throws InvalidOperationException.
			var rows = markCategory.AsEnumerable().Where(row => row.Field<string>("displayName") == markCategoryDisplayName);
			return rows.First();
		}

		/// <summary>
        /// DisplayNameをkeyにしてmarkCategoryの行を検索
        /// </summary>
        /// <param name="markCategoryDisplayName">markCategory.displayName</param>
        /// <returns>markCategoryの行</returns>
		public DataRow[] getMarkCategorys(string markCategoryDisplayName)
        {
			// Same filter as getMarkCategory(string), but every match is kept and an empty array
			// comes back when none match.
			var rows = markCategory.AsEnumerable().Where(row => row.Field<string>("displayName") == markCategoryDisplayName);
			List<DataRow> items = new List<DataRow>();
			foreach (var mCategory in rows)
			{
				items.Add(mCategory);
			}
			return items.ToArray();
        }

        /// <summary>
        /// DisplayNameをkeyにしてmarkGroupTypeを検索
        /// </summary>
        /// <param name="markCategoryDisplayName">markCategory.displayName</param>
        /// <returns>markGroupType.ToString()</returns>
        public Enums.MarkGroupType GetMarkGroupType(string markCategoryDisplayName)
        {
			DataRow row = getMarkCategory(markCategoryDisplayName);
			// The value is parsed through its text, so any stored type that prints as an integer
			// works; a DBNull prints as an empty string and makes Parse throw. The enum cast does
			// not check that the number is a defined member.
			return (Enums.MarkGroupType) Int64.Parse(row["markGroupType"].ToString());
        }

        /// <summary>
        /// IDからmarkGroupTypeを検索
        /// </summary>
        /// <param name="markCategoryID">markCategory.markCategoryID</param>
        /// <returns>markGroupType.ToString()</returns>
		public Enums.MarkGroupType GetMarkGroupType(int markCategoryID)
        {
			DataRow row = getMarkCategory(markCategoryID);
			return (Enums.MarkGroupType) Int64.Parse(row["markGroupType"].ToString());
		}

        /// <summary>
        /// IDからmarkGroupNameを検索
        /// </summary>
        /// <param name="markCategoryID">markCategory.markCategoryID</param>
        /// <returns>markGroupNameのString</returns>
		public string GetMarkGroupName(int markCategoryID)
        {
			DataRow row = getMarkCategory(markCategoryID);
			// A DBNull markGroupName comes back as an empty string.
			return row["markGroupName"].ToString();
		}

        /// <summary>
        /// DisplayNameをkeyにしてcorrectTypeを検索
        /// </summary>
        /// <param name="markCategoryDisplayName">markCategory.displayName</param>
        /// <returns>correctType.ToString()</returns>
		public Enums.CorrectType GetMarkCategoryCorrectType(string markCategoryDisplayName)
		{
			DataRow row = getMarkCategory(markCategoryDisplayName);
			return (Enums.CorrectType)Int64.Parse(row["correctType"].ToString());
		}

		/// <summary>
		/// Finds the partner of a free-field category, meaning the other row sharing its
		/// markGroupName. Rows of the group come sorted by orderNumber then ID; if the child is the
		/// first one, the second is returned, otherwise the first. Example: a group with IDs 5
		/// (order 1) and 7 (order 2) gives 7 for child 5 and 5 for child 7. The child name must
		/// exist, and a group whose first row is the child needs at least two rows.
		/// </summary>
		public DataRow getParentMarkCategoryForFreeField(string childColumnName)
		{
			long ID = getMarkCategoryID(childColumnName);

			Enums.MarkGroupType markGroupType = GetMarkGroupType((int)ID);
			string markGroupName = GetMarkGroupName((int)ID);

			DataRow[] datas = getMarkCategoriesSameMarkGroupName(markGroupName);

			if((long)datas[0]["ID"] == ID)
            {
				return datas[1];
            }
            else
            {
				return datas[0];
            }
		}
        /// <summary>
        /// Resolves the partner row as above and hands back its displayName, so the same
        /// preconditions apply.
        /// </summary>
        public string GetParentColumnNameForFreeField(string childColumnName)
        {
			DataRow parentData = getParentMarkCategoryForFreeField(childColumnName);

			return parentData["displayName"].ToString();
		}

        /// <summary>
        /// DisplayNameをkeyにしてmarkFormatを検索
        /// </summary>
        /// <param name="markCategoryDisplayName">markCategory.displayName</param>
        /// <returns>markFormatのString</returns>
		public string GetMarkCategoryMarkFormat(string markCategoryDisplayName)
        {
			DataRow row = getMarkCategory(markCategoryDisplayName);
			return row["markFormat"].ToString();
		}	

        // DisplayName keyでmarkCategory.IDを検索
		private long getMarkCategoryID(string markCategoryDisplayName)
		{
			DataRow row = getMarkCategory(markCategoryDisplayName);
			// Uses the first category with this name; duplicates beyond it are ignored.
			return Int64.Parse(row["ID"].ToString());
		}

        // DisplayName keyでmarkCategory.IDを検索
		public long[] getMarkCategoryIDs(string markCategoryDisplayName)
        {
			// Returns one ID per matching row, in table order, so duplicated display names give
			// several IDs.
			DataRow[] rows = getMarkCategorys(markCategoryDisplayName);
			List<long> IDs = new List<long>();

			foreach(var row in rows)
            {
				IDs.Add(Int64.Parse(row["ID"].ToString()));
            }

			return IDs.ToArray();
		}

        //DisplayName keyでmarkCategoryを検索して、MarkArea数を返す
		public int GetMarkAreaCountInMarkCategory(string markCategoryDisplayName)
        {
			// ID is a long here, so the unsorted long overload of GetMarkAreasInMarkCategory is
			// chosen; only the first category with this name is counted.
			long ID = getMarkCategoryID(markCategoryDisplayName);
			var areas = GetMarkAreasInMarkCategory(ID);

			return areas.Length;
		}
        //markCategoryで使われているもっとも大きいIDを取得する
		public long getMaxIDToMarkCategory()
		{
			long ID = 0;
			if (markCategory != null) {
				// Compute returns DBNull for an empty table, which leaves the result at 0; a null
				// table also yields 0.
				object maxCategoryID = markCategory.Compute("Max(ID)", "");
				if (maxCategoryID != DBNull.Value)
					ID = (Int64)maxCategoryID;
			}
			
			return ID;
		}

        //「sheet」のtypeの値で検索し、そのシートの各ページにあるmarkCategoryのうち
        //markGroupTypeに8または16のビットを含むものの数を返す
        public int getMarkCategoryRowsCountinSheetType(string sheetType)
        {
            // An empty type returns 0 at once without touching any table.
            if (sheetType == "")
                return 0;
			var normalItems = from row in sheet.AsEnumerable()
				where row.Field<string>("type") == sheetType
				select row; 
			// Only the first sheet row with this type is counted; further sheets of the same type
			// are ignored, and no match returns 0.
			DataRow firstRow = normalItems.DefaultIfEmpty().First();
			if (firstRow == null)
				return 0;
			string filter = "sheetID = " + firstRow["ID"].ToString();
			DataRow[] sheetPageRow = sheetPage.Select(filter);
			int result = 0;
			foreach(var page in sheetPageRow)
            {
				DataRow[] categorys = markCategory.Select("sheetPageID = " + page["ID"].ToString());
				foreach(var category in categorys)
                {
					int markGroupType = int.Parse(category["markGroupType"].ToString());
					// Example: markGroupType 24 has both bits and counts once, 12 has bit 8 and
					// counts, 4 has neither and is skipped.
					bool isMarks = ((markGroupType & 8) == 8) ||
						((markGroupType & 16) == 16);
					if (isMarks)
						result++;
				}
			}
			return result;
        }	



		// markCategoryIDでmarkAreaを検索
		public DataRow[] GetMarkAreas(int markCategoryID)
		{
			// Rows come back in table order; the int ID is widened to long for the comparison.
			var normalItems = (from areas in markArea.AsEnumerable()
							   where (long)areas["markCategoryId"] == markCategoryID
							   select areas).ToArray();
			return normalItems;
		} 
        // markCategoryIDでmarkAreaを検索
        public DataRow[] GetMarkAreasInMarkCategory(int markCategoryId)
        {
			// This int overload sorts by orderNumber, while the long overload below does not, so
			// the argument type decides whether callers get ordered areas.
			var normalItems = (from areas in markArea.AsEnumerable()
							   where areas.Field<long>("markCategoryId") == markCategoryId
                               orderby areas.Field<long>("orderNumber") ascending
							   select areas).ToArray();
			return normalItems;
        }

		/// <summary>
		/// Same filter as the int overload but without sorting; GetMarkAreaCountInMarkCategory
		/// reaches this one.
		/// </summary>
		public DataRow[] GetMarkAreasInMarkCategory(long markCategoryId)
		{
			var normalItems = (from areas in markArea.AsEnumerable()
							   where areas.Field<long>("markCategoryId") == markCategoryId
							   select areas).ToArray();
			return normalItems;
		}

		// markUnitに該当する親のmarkAreaを検索
		public DataRow GetParentArea(int markUnitID)
		{
			var normalItems = from units in markUnit.AsEnumerable()
							  where units.Field<long>("ID") == markUnitID
							  join areas in markArea.AsEnumerable()
							  on units.Field<long>("markAreaID") equals
							  areas.Field<long>("ID")
							  select areas;
			// Returns null when the unit ID is unknown or its area is missing.
			return normalItems.DefaultIfEmpty().First();
		}

		// sheetPageIDでmarkCategoryを検索
		public DataRow[] GetMarkCategories(int sheetPageID)
        {
			
			var filter = "sheetPageID = " + sheetPageID.ToString();
			// Sorting by ID after orderNumber gives a fixed order when two categories share an
			// orderNumber.
			var sorter = "orderNumber ASC, ID ASC";

			return markCategory.Select(filter, sorter);
        }
		public DataRow[] getMarkCategoriesSameMarkGroupName(string markGroupName)
		{

			// Single quotes are doubled as DataTable expression syntax requires, and null is
			// treated as an empty name.
			var filter = "markGroupName = '" + (markGroupName ?? "").Replace("'", "''") + "'";
			var sorter = "orderNumber ASC, ID ASC";

			return markCategory.Select(filter, sorter);
		}

		// SheetPageのkeyで検索して、該当するmarkCategoryを返す
		public DataRow[] GetMarkCategories(string identifierValue)
		{
			// Matches the identifier on every sheet, as GetMarkCategoryInSheetPage does.
			var normalItems = (from page in sheetPage.AsEnumerable()
							   where page.Field<string>("identifier") == identifierValue
							   join category in markCategory.AsEnumerable()
							   on page.Field<long>("ID") equals
							   category.Field<long>("sheetPageID")
							   select category).ToArray();
			
			return normalItems;
		}
		// markGroupTypeでmarkCategoryを検索
        public IEnumerable<DataRow> GetMarkCategories(Enums.MarkGroupType MarkGroupType)
		{
			// Keeps categories whose bits all lie inside the requested mask: with mask 24, types
			// 8, 16 and 24 pass, and type 0 also passes because 0 & mask equals 0. Distinct
			// removes repeated row references only.
			var normalItems = (from category in markCategory.AsEnumerable()
						 where (Convert.ToInt32(category.Field<object>("markGroupType")) & ((Int64)MarkGroupType)) == Convert.ToInt32(category.Field<object>("markGroupType"))
                         select category).Distinct();
			return normalItems;
		}
		// markGroupTypeでmarkCategoryを検索
		public IEnumerable<DataRow> GetMarkCategories(int sheetPageID,Enums.MarkGroupType MarkGroupType)
		{
			// Unlike the overload above, any shared bit is enough: with mask 8 a type of 12 passes
			// here, and a type of 0 never does.
			var normalItems = (from category in markCategory.AsEnumerable()
							   where category.Field<long>("sheetPageID") == sheetPageID && //ページのID
							   (Convert.ToInt32(category.Field<object>("markGroupType")) & ((Int64)MarkGroupType)) != 0
							   select category).Distinct();
			return normalItems;
		}

        /// <summary>
        /// 採点ページのcategory(markGroupType == 10)を返す
        /// </summary>
        /// <returns></returns>
		public IEnumerable<DataRow> GetMarkCategories_Scoring()
        {
			// This is an exact comparison with 10, not a bit test, so a type carrying extra bits
			// beside those of 10 is left out.
			var normalItems = (from category in markCategory.AsEnumerable()
							   where Convert.ToInt32(category.Field<long>("markGroupType")) == 10
							   select category).Distinct();
			return normalItems;
		}

		// markAreaで使われているもっとも大きいIDを取得する
		public long getMaxIDToMarkArea()
		{
			long ID = 0;
			if (markArea != null) {
				// Same rule as getMaxIDToMarkCategory: an empty or null table gives 0.
				object maxAreaID = markArea.Compute("Max(ID)", "");
				if (maxAreaID != DBNull.Value)
					ID = (Int64)maxAreaID;
			}
			return ID;
		}

        /// <summary>
		/// markAreaIdから「markUnit」行を検索
		/// </summary>
		/// <param name="markAreaID">markUnit.markAreaId</param>
		/// <returns>markUnitの行</returns>
		public DataRow[] GetMarkUnits(int markAreaID)
		{
			// Rows come back in table order with no sorting.
			var normalItems = (from units in markUnit.AsEnumerable()
							   where units.Field<long>("markAreaId") == markAreaID
							   select units).ToArray();
			return normalItems;
		}

		public DataRow[] GetMarkUnitsInSheetPage(string identifierValue)
		{
			// Filters on the page identifier only after joining unit to area to category to page,
			// and the anonymous projection keeps just the unit row; an identifier used on several
			// sheets gathers units from all of them.
			return (
				from units in markUnit.AsEnumerable()
				join areas in markArea.AsEnumerable()
				on units.Field<long>("markAreaId") equals areas.Field<long>("ID")
				join categorys in markCategory.AsEnumerable()
				on areas.Field<long>("markCategoryId") equals categorys.Field<long>("ID")
				join sheetPages in sheetPage.AsEnumerable()
				on categorys.Field<long>("sheetPageID") equals sheetPages.Field<long>("ID")
				where sheetPages.Field<string>("identifier") == identifierValue

				select new { units, areas, categorys, sheetPages }.units
				).ToArray();
		}

		public DataRow[] GetMarkUnitsInMarkCategory(int markCategoryId)
        {
			// A unit whose markAreaId matches no area is dropped by the join.
			return (
				from units in markUnit.AsEnumerable()
				join areas in markArea.AsEnumerable()
				on units.Field<long>("markAreaId") equals areas.Field<long>("ID")
				where areas.Field<long>("markCategoryId") == markCategoryId
				select new { units, areas}.units
				).ToArray();
		}

        /// <summary>
        /// markUnitIdから「markUnit」行を検索
        /// </summary>
        /// <param name="markUnitID">markUnit.ID</param>
        /// <returns>markUnitの行</returns>
		public DataRow GetMarkUnit(int markUnitID)
		{
			// Returns the first unit with this ID, or null when none matches, unlike
			// getMarkCategory which throws.
			var normalItems = (from units in markUnit.AsEnumerable()
							   where units.Field<long>("ID") == markUnitID
							   select units);
			foreach (var unit in normalItems)
            {
				return unit;
            }
			return null;
		}

	}
}
