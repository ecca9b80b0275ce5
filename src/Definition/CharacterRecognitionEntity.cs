/*
 * Removes and looks up character recognition data tied to a parent ID, with each method opening
 * its own SQLite-backed DAO and disposing it before returning.
 */
using System.Collections.Generic;
using System.Linq;
using static Core.CharacterRecognition;
using static Core.BaseDAO;
using CommonXDAO;

namespace Definition
{
    public class CharacterRecognitionEntity
    {
        /// <summary>
        /// Clears both the settings and the values stored under the given parent ID, using one DAO
        /// instance for both deletes.
        /// </summary>
        public static void RemoveCharacterRecognitionData(string connectionString, long parentID)
        {
            using (CharacterRecognitionDAO characterRecognitionDAO = new CharacterRecognitionDAO(connectionString, DBType.SQLite))
            {
                characterRecognitionDAO.DeleteCharacterRecognitionSetting(parentID);
                characterRecognitionDAO.DeleteCharacterRecognitionValue(parentID);
            }
        }

        /// <summary>
        /// Loads every setting for the parent, then filters by question name in memory after the
        /// DAO is disposed.
        /// </summary>
        public static CharacterRecognitionTypeEnum GetCharacterRecognitionType(string questionName, string connectionString, long parentID)
        {
            List<CharacterRecognitionSetting> characterRecognitionSettings = null;
            using (CharacterRecognitionDAO characterRecognitionDAO = new CharacterRecognitionDAO(connectionString, DBType.SQLite))
            {
                characterRecognitionSettings = characterRecognitionDAO.GetCharacterRecognitionSetting(parentID);
            }
            // When several settings share the question name, the first one returned by the DAO
            // wins.
            CharacterRecognitionSetting characterRecognitionSetting = characterRecognitionSettings.Where(val => val.QuestionName == questionName).FirstOrDefault();
            // A missing question yields the enum's zero value rather than null or an exception.
            return characterRecognitionSetting == null ? 0 : characterRecognitionSetting.CharacterRecognitionType;
        }
    }
}
