/*
 * Keeps a table of exam pairings (keyExamID, targetExamID, isPertner) in one
 * OutputExamGroup.sssetting file under the configured root save directory. The constructor loads
 * that file or makes an empty table, then syncs it with the dataunit tree. For each root child of
 * type1, type4 or type5, it deletes rows whose target is no longer a qualifying sibling, adds
 * every missing sibling pair as a partner, and writes the file. Afterwards callers query flags,
 * change them with SetOutputExamGroup, which stays in memory until Save, or drop an exam with
 * RemoveExam, which saves at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using Core;

namespace Definition
{
    public class OutputExamGroupEntity
    {
        private string xmlFilePath;
        private DataTable dataTable;

        /// <summary>
        /// The order is required: the path must exist before loading, and the table must be loaded
        /// before it can be synced and saved.
        /// </summary>
        public OutputExamGroupEntity(DataunitEntity dataunitEntity)//ユーザーライブラリフォルダ配下に新しくできた「OutputExamGroup.sssetting」ファイルを使います。
        {
            xmlFilePath = createFilePath();
            buildDataTable();
            updateXml(dataunitEntity);
        }

        private static string createFilePath()
        {
            // With the empty default, Path.Combine returns just the file name, so the file
            // resolves against the current working directory.
            string rootSaveDirectoryPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
            return Path.Combine(rootSaveDirectoryPath, "OutputExamGroup.sssetting");
        }

        private void buildDataTable()
        {
            if (File.Exists(xmlFilePath))
            {
                dataTable = new DataTable();
                // saveXml always writes the schema, so reading it back restores the table name and
                // the Int64/bool column types that the queries below expect.
                dataTable.ReadXml(xmlFilePath);
            }
            else
            {
                dataTable = new DataTable("OutputExamGroupEntity");
                dataTable.Columns.Add("keyExamID", typeof(Int64));
                dataTable.Columns.Add("targetExamID", typeof(Int64));
                dataTable.Columns.Add("isPertner", typeof(bool));
            }
        }

        /// <summary>
        /// データユニットエンティティから再構築する
        /// </summary>
        /// <param name="dataunitEntity"></param>
        private void updateXml(DataunitEntity dataunitEntity)
        {
            // Only direct children of root ID 0 are synced; deeper dataunits are not visited here.
            List<long> allExamIDs = dataunitEntity.GetAllChildDataunitIdList(0L);//ルート直下のIDを取得

            foreach (long childID in allExamIDs)
            {
                DataunitType dataunitType = dataunitEntity.GetDataunitType(childID);
                if (dataunitType != DataunitType.type1
                     && dataunitType != DataunitType.type4
                     && dataunitType != DataunitType.type5
                    )
                {
                    // Rows whose key is of any other type are left as they are, neither pruned nor
                    // added to.
                    continue;
                }

                DataRow[] relateDataRows = dataTable.AsEnumerable().Select(row => new { row = row, kExamID = row.Field<Int64>("keyExamID") })
                                              .Where(c => c.kExamID == childID)
                                              .Select(c => c.row).ToArray();//keyExamIDの値で検索する。

                List<long> candidatePertnerList = GetCandidatePartnerIDList(childID, dataunitEntity);

                // Rows whose target is still a candidate are kept even when isPertner is false, so
                // a user's "not a partner" choice survives the sync.
                foreach (DataRow dr in relateDataRows)
                {

                    long targetExamID = (long)dr["targetExamID"];
                    if (candidatePertnerList.Contains(targetExamID))
                        continue;
                    dr.Delete();
                }
                // Commits the deletions so the rows leave the table; a row in Deleted state would
                // make the Field reads in existsDataRow throw.
                dataTable.AcceptChanges();



                // Adds only missing pairs, with isPertner true. Example: siblings A (type1), B
                // (type4) and C (another type) yield rows (A,B,true) and (B,A,true), and nothing
                // for C. Each direction is stored and checked separately.
                foreach (long partnerID in candidatePertnerList)
                {
                    if (existsDataRow(childID, partnerID))
                        continue;

                    addNewDataRow(childID, partnerID, true);
                }
            }


            // Written once after all root children are processed, so a failure partway through
            // leaves the file unchanged.
            saveXml();

        }

        private void addNewDataRow(long childID, long targetExamID, bool isPertner)
        {
            DataRow dr = dataTable.NewRow();
            dr["keyExamID"] = childID;
            dr["targetExamID"] = targetExamID;
            dr["isPertner"] = isPertner;
            dataTable.Rows.Add(dr);
        }

        /// <summary>
        /// 実データが有るかどうか
        /// </summary>
        /// <param name="keyExamID"></param>
        /// <param name="targetExamID"></param>
        /// <returns></returns>
        private bool existsDataRow(long keyExamID, long targetExamID)
        {
            DataRow[] relateDataRows = dataTable.AsEnumerable().Select(row => new { row = row, kExamID = row.Field<Int64>("keyExamID") })
                                               .Where(c => c.kExamID == keyExamID)
                                               .Select(row => new { row.row, tExamID = row.row.Field<Int64>("targetExamID") })
                                               .Where(c => c.tExamID == targetExamID)
                                               .Select(c => c.row).ToArray();//keyExamIDとtargetExamIDの値で検索する。

            return (relateDataRows.Length > 0);
        }

        private void saveXml()
        {
            dataTable.WriteXml(xmlFilePath, XmlWriteMode.WriteSchema);
        }

        public void Save()
        {
            saveXml();
        }

        /// <summary>
        /// A pair with no row counts as a partner (returns true), which matches the default the
        /// sync gives new pairs.
        /// </summary>
        public bool IsPertnerExam(long keyExamID, long targetExamID)
        {
            DataRow[] relateDataRows = dataTable.AsEnumerable().Select(row => new { row = row, kExamID = row.Field<Int64>("keyExamID") })
                                               .Where(c => c.kExamID == keyExamID)
                                               .Select(row => new { row.row, tExamID = row.row.Field<Int64>("targetExamID") })
                                               .Where(c => c.tExamID == targetExamID)
                                               .Select(c => c.row).ToArray();//keyExamIDとtargetExamIDの値で検索する。

            if (relateDataRows.Length == 0)
            {
                return true;
            }

            return bool.Parse(relateDataRows[0]["isPertner"].ToString());
        }

        /// <summary>
        /// Candidates are the other children of the key exam's parent that are type1, type4 or
        /// type5; the key exam itself is skipped.
        /// </summary>
        private static List<long> GetCandidatePartnerIDList(long keyExamID, DataunitEntity dataunitEntity)
        {
            List<long> candidatePetnerIDList = new List<long>();
            long parentID = dataunitEntity.GetParentDataunitID(keyExamID);
            List<long> allSiblings = dataunitEntity.GetChildDataunitIdList(parentID);
            foreach (long siblingID in allSiblings)
            {
                if (siblingID == keyExamID)
                {
                    continue;//自分自身は相方にはなれない
                }

                DataunitType dataunitType = dataunitEntity.GetDataunitType(siblingID);
                if (dataunitType == DataunitType.type1
                         || dataunitType == DataunitType.type4
                         || dataunitType == DataunitType.type5
                        )
                {
                    candidatePetnerIDList.Add(siblingID);
                    continue;
                }
            }
            return candidatePetnerIDList;
        }

        /// <summary>
        /// Updates the first matching row or appends a new one, and does not write the file; call
        /// Save to persist the change.
        /// </summary>
        public void SetOutputExamGroup(long keyExamID, long targetExamID, bool isPertner)
        {
            DataRow[] relateDataRows = dataTable.AsEnumerable().Select(row => new { row = row, kExamID = row.Field<Int64>("keyExamID") })
                                                .Where(c => c.kExamID == keyExamID)
                                                .Select(row => new { row.row, tExamID = row.row.Field<Int64>("targetExamID") })
                                                .Where(c => c.tExamID == targetExamID)
                                                .Select(c => c.row).ToArray();//keyExamIDとtargetExamIDの値で検索する。

            if (relateDataRows.Length == 0)
            {
                addNewDataRow(keyExamID, targetExamID, isPertner);
            }
            else
            {
                relateDataRows[0]["isPertner"] = isPertner;
            }

        }

        /// <summary>
        /// Drops every row where the exam appears as either key or target, then writes the file
        /// immediately.
        /// </summary>
        public void RemoveExam(long examID)
        {
            removeKeyExam(examID);
            removeTargetExam(examID);
            dataTable.AcceptChanges();
            saveXml();
        }

        /// <summary>
        /// Returns the targets of the key's rows flagged true, in table order; pairs with no row
        /// are not included, even though IsPertnerExam treats them as partners.
        /// </summary>
        public List<long> GetPertnerExamIDList(long keyExamID)
        {
            DataRow[] relateDataRows = dataTable.AsEnumerable().Select(row => new { row = row, kExamID = row.Field<Int64>("keyExamID") })
                                                .Where(c => c.kExamID == keyExamID)
                                                .Select(row => new { row.row, isPertner = row.row.Field<bool>("isPertner") })
                                                .Where(c => c.isPertner)
                                                .Select(c => c.row).ToArray();

            List<long> pertnerExamIDList = new List<long>();
            foreach (DataRow dr in relateDataRows)
            {
                pertnerExamIDList.Add(long.Parse(dr["targetExamID"].ToString()));
            }

            return pertnerExamIDList;
        }

        private void removeKeyExam(long examID)
        {
            // Collected with ToArray before deleting, because Delete removes rows in Added state
            // from the collection at once, which would disturb a live enumeration.
            DataRow[] relateDataRows = dataTable.AsEnumerable().Select(row => new { row = row, kExamID = row.Field<Int64>("keyExamID") })
                                                 .Where(c => c.kExamID == examID)
                                                 .Select(c => c.row).ToArray();//keyExamIDの値で検索する。
            foreach (DataRow dr in relateDataRows)
            {
                dr.Delete();
            }
            // Commits the deletions so the following lookup and any query see only the remaining
            // rows.
            dataTable.AcceptChanges();
        }


        private void removeTargetExam(long examID)
        {
            DataRow[] relateDataRows = dataTable.AsEnumerable().Select(row => new { row = row, kExamID = row.Field<Int64>("targetExamID") })
                                                 .Where(c => c.kExamID == examID)
                                                 .Select(c => c.row).ToArray();//targetExamIDの値で検索する。
            foreach (DataRow dr in relateDataRows)
            {
                dr.Delete();
            }
            dataTable.AcceptChanges();
        }
    }
}
