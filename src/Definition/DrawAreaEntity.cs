/*
 * Loads the draw-area rows for one sheet type, either straight from the database through a
 * SheetInfoDAO or from an already loaded SheetInfoEntity, and keeps them in one table. Callers
 * then fetch a single row by its ID column.
 */
using Core;
using CommonXDAO;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;


namespace Definition
{
    public class DrawAreaEntity
    {
        private DataTable drawAreas;

        public DrawAreaEntity(string connectionString, BaseDAO.DBType dbType, String sheetType)
        {
            // The DAO is disposed as soon as the table has been read; only the DataTable outlives
            // it.
            using (var dao = new SheetInfoDAO(connectionString, dbType))
            {
                drawAreas = dao.GetDrawArea(sheetType);
            }
        }

        public DrawAreaEntity(SheetInfoEntity sheetInfoEntity, String sheetType)
        {
            drawAreas = sheetInfoEntity.GetDrawAreaDt(sheetType);
        }

        public DataRow GetDrawArea(int drawAreaID)
        {
            foreach (var draw in drawAreas.Rows.Cast<DataRow>())
            {
                // Rows are scanned in order and the first match is returned; each ID is parsed
                // from its text, so a non-numeric ID cell throws FormatException.
                if (int.Parse(draw["ID"].ToString()) == drawAreaID)
                {
                    return draw;
                }
            }
            throw new ArgumentOutOfRangeException("対象のdrawAreaが見つかりません。");
        }
    }
}
