/*
 * Builds the roster entities for report output from the data-unit hierarchy.
 * CreateNamelistEntityList resolves a unit's roster ID through GetNamelistEntityParentDataunitID
 * and wraps it in either a Google Classroom roster entity or a database-backed one, returned as a
 * one-element list. CreateNamelistEntityList_SameFolder_SameTestName works through each test ID in
 * turn. For each one it collects the test's own roster, then a roster per child unit, then one per
 * ancestor, and it passes no Google Classroom data for the children and ancestors.
 */
using System;
using System.Collections.Generic;
using Definition;

namespace ReportCreatorBL
{
    /// <summary>
    /// TestDataunitの名簿情報リスト作成用
    /// </summary>
    internal class NamelistEntityListCreator
    {
        /// <summary>
        /// Both branches resolve the same roster ID and differ only in the entity type they build.
        /// The Google Classroom branch is taken only when the download entity is non-null and its
        /// Google Classroom roster option is set.
        /// </summary>
        public List<Definition.NamelistEntity> CreateNamelistEntityList(long dataunitID, DataunitEntity dataunitEntity, string connectionString_Namelist, Core.BaseDAO.DBType dbType, Definition.DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM) 
        {
            // 対象Dataunitの設定にて、GoogleClassroomデータ連携使用を使用している場合
            // この機能は名簿IDが指定できないのでリスト上限が1固定。
            if (downloadDataEntity_GGLCLSRM != null && downloadDataEntity_GGLCLSRM.dataunitOptionValue_isUsedNamelist_GoogleClassroom)
            {
                // 一階層下の名簿IDは親ID
                long namelistID = GetNamelistEntityParentDataunitID(dataunitEntity, dataunitID, connectionString_Namelist, dbType);

                List<Definition.NamelistEntity> namelistEntityList = new List<NamelistEntity>();
                namelistEntityList.Add(new NamelistEntity_GoogleClassroom(namelistID, downloadDataEntity_GGLCLSRM));
                return namelistEntityList;
            }
            else
            {
                // 一階層下の名簿IDは親ID
                long namelistID = GetNamelistEntityParentDataunitID(dataunitEntity, dataunitID, connectionString_Namelist, dbType);

                List<Definition.NamelistEntity> namelistEntityList = new List<NamelistEntity>();
                // The roster table is passed as null, and the entity gets the connection string
                // and DB type in its place.
                namelistEntityList.Add(new Definition.NamelistEntity(connectionString_Namelist, namelistID, (System.Data.DataTable)null, dbType));
                return namelistEntityList;
            }
        }

        /// <summary>
        /// The unit's type comes from GetDataunitType, and the ID lookup itself is left to
        /// DataunitEntity.GetNamelistParentIDForCorrectData.
        /// </summary>
        private long GetNamelistEntityParentDataunitID(DataunitEntity dataunitEntity, long dataunitID, string connectionString_Namelist, Core.BaseDAO.DBType dbType) 
        {
            // DataunitTypeごとに名簿を取得
            DataunitType dataunitType = dataunitEntity.GetDataunitType(dataunitID);
            // Only exam (type1), subject (type2) and test (type3) units have a roster; any other
            // type throws NotSupportedException.
            switch (dataunitType)
            {
                case DataunitType.type1:
                case DataunitType.type2:
                case DataunitType.type3:
                    return DataunitEntity.GetNamelistParentIDForCorrectData(dataunitID, dataunitEntity, connectionString_Namelist, dbType);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// 指定ｄⅰTest　dataunitIDリストに紐づく名簿EntityList作成
        /// </summary>
        /// <param name="testIDList"></param>
        /// <param name="dataunitEntity"></param>
        /// <param name="connectionString_Namelist"></param>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public List<NamelistEntity> CreateNamelistEntityList_SameFolder_SameTestName(List<long> testIDList, DataunitEntity dataunitEntity, string connectionString_Namelist, Core.BaseDAO.DBType dbType) 
        {
            // Entries are appended per test in this order: its own roster, its children, then its
            // ancestors from nearest upward. No deduplication is done within or across tests.
            List<NamelistEntity> namelistEntityList = new List<NamelistEntity>();

            foreach (long testID in testIDList) 
            {
                // testID自体の名簿情報
                namelistEntityList.Add(new NamelistEntity(connectionString_Namelist, testID, (System.Data.DataTable)null, dbType));

                // 子の名簿情報
                List<long> childDataunitIDList = dataunitEntity.GetChildDataunitIdList(testID);
                foreach (long childDataunitID in childDataunitIDList)
                {
                    // Children go through CreateNamelistEntityList with null Google Classroom
                    // data, so they always take the database branch. A child whose type is outside
                    // type1 to type3 makes the whole call throw NotSupportedException.
                    namelistEntityList.AddRange(this.CreateNamelistEntityList(childDataunitID, dataunitEntity, connectionString_Namelist, dbType, null));
                }
                // 親の名簿情報
                long parentID = dataunitEntity.GetParentDataunitID(testID);
                // The walk climbs one parent per pass and stops at the first ID of zero or less.
                // For example, test 30 with parent 20 and grandparent 10, whose parent is 0, adds
                // rosters for 20 and then 10.
                while(parentID > 0)
                {
                    namelistEntityList.AddRange(this.CreateNamelistEntityList(parentID, dataunitEntity, connectionString_Namelist, dbType, null));
                    parentID = dataunitEntity.GetParentDataunitID(parentID);
                }
            }
            
            return namelistEntityList;
        }


    }
}
