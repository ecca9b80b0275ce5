/*
 * Wraps a question-setting entity and a scorer built from it, so callers have one object for
 * scoring answer rows, adding correct-answer and point-allocation rows to a display table, and
 * registering input error checks per question. The constructor picks the entity subclass from the
 * configured application display name and builds the scorer from that same entity, so both work
 * from one set of question rows. Static helpers find a question's row in the entity's display
 * table by name through a DataView filter, to get its scoring type, whether it exists, or its ID.
 * ConvertMarkErrorSetting turns the resolved scoring type into blank, multi-mark, count, format or
 * not-scored checks on an IGetSetMarkErrorSetting. Dispose releases the scorer and then the
 * entity.
 */
using Core;
using static Core.BaseDAO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace CommonConfirmerBL
{
  /// <summary>
  /// Owns both the entity and the scorer it creates, so an instance must be disposed to release
  /// them.
  /// </summary>
  public class QuestionSetting : IDisposable
  {
    /// <summary>
    /// The connection string, parent ID, sheet info, sheet type and database type are kept after
    /// construction so that ResetQuestionSetting can build a fresh entity from the same inputs.
    /// </summary>
    private string connectionString;
    private long parentID;
    /// <summary>
    /// Replaced each time a Set method runs, and the scorer is rebuilt with it. Code that kept the
    /// earlier reference still holds the earlier object, not the new one.
    /// </summary>
    public Definition.QuestionSetting.QuestionSettingEntity questionSettingEntity { get; private set; }
    private Definition.SheetInfoEntity sheetInfoEntity;
    private string sheetType;
    private DBType dbType;
    /// <summary>
    /// Created from questionSettingEntity in every Set method right after the entity, so scoring
    /// always uses the entity this instance currently exposes.
    /// </summary>
    private QuestionSettingBL.Scorer scorer;
    /// <summary>
    /// Name of the total-score column in answer tables. SetScore and the insert methods write to
    /// it, and GetScoreColumnName exposes it so callers can build matching columns.
    /// </summary>
    private const string scoreColumnName = "得点";
    /// <summary>
    /// Set once Dispose(bool) has run, so any later call does nothing.
    /// </summary>
    private bool disposed = false;

    /// <summary>
    /// The constructor does all loading through one of the Set methods, so the entity and scorer
    /// are ready as soon as it returns.
    /// </summary>
    public QuestionSetting(string connectionString, long parentID, Definition.SheetInfoEntity sheetInfoEntity, string sheetType, Core.BaseDAO.DBType dbType)
    {
      this.connectionString = connectionString;
      this.parentID = parentID;
      this.sheetInfoEntity = sheetInfoEntity;
      this.sheetType = sheetType;
      this.dbType = dbType;

      // The display name is compared against three values that select the scorer-aware entity and
      // one that selects the attendance entity. Any other value builds the plain
      // QuestionSettingEntity. The configuration value is read again for each comparison, and the
      // first branch that matches wins.
      if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2" || ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "デジらく採点2 普通紙対応版")
      {
        this.SetQuestionSettingDigiraku();
      }
      else if (ConfigControler.GetAppConfigValue("ApplicationDisplayName", "") == "出席管理くん")
      {
        this.SetQuestionSettingAttendanceManagement();
      }
      else
      {
       this.SetQuestionSetting();
      }
    }

    /// <summary>
    /// Builds the plain entity and its scorer. ResetQuestionSetting also uses this path.
    /// </summary>
    private void SetQuestionSetting()
    {
      this.questionSettingEntity = new Definition.QuestionSetting.QuestionSettingEntity(connectionString, parentID, sheetInfoEntity, sheetType, dbType);
      this.scorer = new QuestionSettingBL.Scorer(this.questionSettingEntity);
    }

    private void SetQuestionSettingDigiraku()
    {
      // This is the variant that GetPointAllocation with a user and GetAllUsersCode depend on,
      // because only it provides per-question scorer IDs and user codes.
      this.questionSettingEntity = new Definition.QuestionSetting.QuestionSettingEntityWithScorer(connectionString, parentID, sheetInfoEntity, sheetType, dbType);
      this.scorer = new QuestionSettingBL.Scorer(this.questionSettingEntity);
    }

    private void SetQuestionSettingAttendanceManagement()
    {
      // Attendance variant. The scorer is built the same way as in the other two paths.
      this.questionSettingEntity = new Definition.QuestionSetting.QuestionSettingEntityAttendanceManagement(connectionString, parentID, sheetInfoEntity, sheetType, dbType);
      this.scorer = new QuestionSettingBL.Scorer(this.questionSettingEntity);
    }

    public static string GetScoreColumnName()
    {
      return scoreColumnName;
    }

    /// <summary>
    /// Writes the scorer's total for the row into the score column. A row whose table has no such
    /// column is left untouched, so callers can pass tables with or without a score column.
    /// </summary>
    public void SetScore(ref DataRow dr)
    {
      if(dr.Table.Columns.Contains(scoreColumnName))
      {
        dr[scoreColumnName] = scorer.GetScore(dr);
      }          
    }

    /// <summary>
    /// Scores one named question by delegating to the scorer. dr is only passed on here and is
    /// never reassigned.
    /// </summary>
    public decimal GetScore_targetQuestion(ref DataRow dr,string questonName)
    {
      return this.scorer.GetScore_targetQuestion(dr,questonName);
    }
    
    /// <summary>
    /// Same as the previous overload, but the caller's mark value list goes to the scorer with the
    /// row.
    /// </summary>
    public decimal GetScore_targetQuestion(ref DataRow dr, string questonName, List<string> markValueList)
    {
      return this.scorer.GetScore_targetQuestion(dr, questonName, markValueList);
    }

    /// <summary>
    /// Unlike the total-score overload, this one does not check for the column. The table must
    /// already have the "category - item" column, or the DataRow indexer throws.
    /// </summary>
    public void SetScore(ref DataRow dr, string categoryName, string categoryItemName)
    {
      string columnName = GetCategoryItemScoreColumnName(categoryName, categoryItemName);
      dr[columnName] = this.scorer.GetScore(dr, categoryName, categoryItemName);
    }

    /// <summary>
    /// Example: "Part A" and "Item 1" give "Part A - Item 1". The category insert method names its
    /// point cells with this same helper, so both sides agree only while they go through here.
    /// </summary>
    public static string GetCategoryItemScoreColumnName(string categoryName, string categoryItemName)
    {
      return categoryName + " - " + categoryItemName;
    }

    /// <summary>
    /// Adds two rows at the top of dt when the entity's isCreateScoreColumnAndRow flag is set. Row
    /// 0 holds each question's correct answer and row 1 holds each question's score, plus the total
    /// in the score column. Returns 0 when the rows were added, and -1 when the flag is off and dt
    /// is unchanged.
    /// </summary>
    public int InsertCorrectanswerAndPointallocationRowsForDisplayDt(ref DataTable dt)
    {
      int realStartPositionAddNumber = 0;
      
          if (this.questionSettingEntity.isCreateScoreColumnAndRow)
          {
            // Both rows come from dt's own schema, so only columns dt already has can be filled.
            DataRow clearDr = dt.NewRow();
            DataRow pointDr = dt.NewRow();
            for (int i = 0; i < this.questionSettingEntity.DisplayQuestionSettingDt.Rows.Count; i++)
            {
              DataRow dr = this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i];
              // The same total is written on every pass. If the display table has no rows, this
              // cell keeps its default, but both rows are still inserted. dt must have the score
              // column or this assignment throws.
              pointDr[scoreColumnName] = GetPointAllocation(dt);
              string columnName = dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();

              // Questions with no matching column in dt are skipped. Example: display rows Q1
              // (answer "A", score 2) and Q2, with only Q1 in dt, give row 0 Q1="A" and row 1
              // Q1="2".
              if (dt.Columns.Contains(columnName))
              {
                clearDr[columnName] = dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();
                pointDr[columnName] = dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
              }
            }
            // The correct-answer row goes in first and the point row directly under it, so the
            // rows that were already in dt now start at index 2.
            dt.Rows.InsertAt(clearDr, realStartPositionAddNumber);
            dt.Rows.InsertAt(pointDr, realStartPositionAddNumber + 1);
          }
          else
          {
            realStartPositionAddNumber = -1;
          }

          return realStartPositionAddNumber;
          
    }

    /// <summary>
    /// Works like the first overload, but it ignores isCreateScoreColumnAndRow, always inserts both
    /// rows and always returns 0. The total in the score column is the per-user allocation instead
    /// of the entity's full total.
    /// </summary>
    public int InsertCorrectanswerAndPointallocationRowsForDisplayDt(ref DataTable dt,Definition.DataFolderUserEntity dataFolderUserEntity)
    {
      int realStartPositionAddNumber = 0;

      DataRow clearDr = dt.NewRow();
      DataRow pointDr = dt.NewRow();
      for (int i = 0; i < this.questionSettingEntity.DisplayQuestionSettingDt.Rows.Count; i++)
      {
        DataRow dr = this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i];
        // Recomputed on every pass even though the result does not depend on the display row. It
        // reads the license and, for non-administrators, walks every question each time.
        pointDr[scoreColumnName] = GetPointAllocation(dt,dataFolderUserEntity);
        string columnName = dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();

        if (dt.Columns.Contains(columnName))
        {
          clearDr[columnName] = dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();
          pointDr[columnName] = dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
        }
      }
      dt.Rows.InsertAt(clearDr, realStartPositionAddNumber);
      dt.Rows.InsertAt(pointDr, realStartPositionAddNumber + 1);
      return realStartPositionAddNumber;

    }

    /// <summary>
    /// dt is not used. The result is the entity's full point allocation.
    /// </summary>
    private decimal GetPointAllocation(DataTable dt)
    {
      return this.questionSettingEntity.PointAllocation;
    }

    /// <summary>
    /// Without a registered license, or for a user who counts as administrator, this returns the
    /// full allocation. Otherwise it totals only the questions whose scorer ID equals the current
    /// user's ID, computed by GetPointAllocationFromQuestions.
    /// </summary>
    private decimal GetPointAllocation(DataTable dt, Definition.DataFolderUserEntity dataFolderUserEntity)
    {
      if (Definition.License.License.GetLicense().IsRegistedLicense)
      {       
        if(dataFolderUserEntity.CheckUserIsAdministrator(Definition.License.License.GetLicense()))
        {
          return this.questionSettingEntity.PointAllocation;
        }
        List<string> gradedQuestionNameByUser = new List<string>();
        // Every question name the entity lists is checked in turn to see whether the current user
        // scores it.
        List<string> questionNameList = this.questionSettingEntity.GetQuestionNamelist();
        foreach(string currQuestionName in questionNameList)
        {
          // Goes through GetScoringTypeEnum, so a repeat question is judged by its parent's type.
          Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoreingType = GetScoringTypeEnum(questionSettingEntity, currQuestionName);
          // Questions that resolve to none or markScoreAdd are left out of the user's total. A
          // markScoreAdd question without a positive score already resolves to none, so every
          // markScoreAdd question is excluded either way.
          if (scoreingType != Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.none && scoreingType != Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.none && scoreingType != Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.markScoreAdd)
          {
            // The result of the as-cast is used directly, so this path requires the entity to be a
            // QuestionSettingEntityWithScorer.
            long questionScorerID = (this.questionSettingEntity as  Definition.QuestionSetting.QuestionSettingEntityWithScorer).GetScorerID(currQuestionName);
            long currUserID = dataFolderUserEntity.GetUserID(Definition.License.License.GetLicense());
            // Example: Q1 with scorer 5 and Q2 with scorer 7, viewed by user 5, give the list
            // ["Q1"], and only Q1's points are totalled.
            if (questionScorerID == currUserID)
            {
              gradedQuestionNameByUser.Add(currQuestionName);
            }            
          }
        }
        // When the user scores no question, an empty list is passed in.
        return this.questionSettingEntity.GetPointAllocationFromQuestions(gradedQuestionNameByUser);
      }
      else
      {
        return this.questionSettingEntity.PointAllocation;
      }
      
    }

    //大問合計を計算にいれる
    public int InsertCorrectanswerAndPointallocationRowsForDisplayDt_InsertCategoryScore(ref DataTable dt)
    {
      int realStartPositionAddNumber = 0;

          if (this.questionSettingEntity.isCreateScoreColumnAndRow)
          {
            DataRow clearDr = dt.NewRow();
            DataRow pointDr = dt.NewRow();
            for (int i = 0; i < this.questionSettingEntity.DisplayQuestionSettingDt.Rows.Count; i++)
            {
              DataRow dr = this.questionSettingEntity.DisplayQuestionSettingDt.Rows[i];
              // Here the full total is used directly, with no per-user adjustment.
              pointDr[scoreColumnName] = this.questionSettingEntity.PointAllocation;
              // The category and item lists are fetched and written again for every display row.
              // The values are the same each time, so only the final state matters.
              List<string> categoryNameList = this.questionSettingEntity.GetQuestionCategoryNameList();
              for (int j = 0; j < categoryNameList.Count; j++)
              {
                string categoryName = categoryNameList[j];
                List<string> categoryItemNameList = this.questionSettingEntity.GetQuestionCategoryItemNamelist(categoryName);
                for (int k = 0; k < categoryItemNameList.Count; k++)
                {
                  string categoryItemName = categoryItemNameList[k];
                  string columnName = GetCategoryItemScoreColumnName(categoryName, categoryItemName);
                  pointDr[columnName] = this.questionSettingEntity.GetCategoryItemPointAllocation(categoryName, categoryItemName);
                }
              }
              string questionColumnName = dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();

              // Question columns are still checked as in the other overloads, so a question
              // missing from dt is skipped.
              if (dt.Columns.Contains(questionColumnName))
              {
                clearDr[questionColumnName] = dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString();
                pointDr[questionColumnName] = dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
              }
            }
            // Same layout as the first overload: answers in row 0, points in row 1, and existing
            // data pushed down by two.
            dt.Rows.InsertAt(clearDr, realStartPositionAddNumber);
            dt.Rows.InsertAt(pointDr, realStartPositionAddNumber + 1);
          }
          else
          {
            realStartPositionAddNumber = -1;
          }

          return realStartPositionAddNumber;          
    }

    /// <summary>
    /// Always rebuilds with the plain QuestionSettingEntity from the stored constructor inputs,
    /// whichever variant the constructor chose.
    /// </summary>
    public void ResetQuestionSetting()
    {
      this.SetQuestionSetting();
    }

    /// <summary>
    /// Convenience overload that throws away the parent name. Repeat rows still resolve to their
    /// parent's type.
    /// </summary>
    public static Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum GetScoringTypeEnum(Definition.QuestionSetting.QuestionSettingEntity questionSettingEntity, string questionName)
    {
      string dummy_parentQuestionName;
      return QuestionSetting.GetScoringTypeEnum(questionSettingEntity, questionName, out dummy_parentQuestionName);
    }

    /// <summary>
    /// Returns true when at least one current row of the display table has this question name, and
    /// false otherwise, including for an empty table.
    /// </summary>
    public static bool isExistQuestionSetting(Definition.QuestionSetting.QuestionSettingEntity questionSettingEntity, string questionName)
    {
      bool isExistQuestionSetting = false;

      // Single quotes in the name are doubled for the filter syntax, so O'Neil becomes the literal
      // 'O''Neil'. The column name is bracketed so names containing spaces or symbols still parse.
      using (DataView dv = new DataView(questionSettingEntity.DisplayQuestionSettingDt, "[" + Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName() + "] = '" + questionName.Replace("'", "''") + "'", null, DataViewRowState.CurrentRows))
      {
        if (dv.Count > 0)
        {
          isExistQuestionSetting = true;
        }
      }

      return isExistQuestionSetting;
    }

    /// <summary>
    /// 設問の採点方法の取得
    /// </summary>
    public static Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum GetScoringTypeEnum(Definition.QuestionSetting.QuestionSettingEntity questionSettingEntity, string questionName, out string parentQuestionName)
    {
      // Cleared first so every return path leaves an empty parent name unless the repeat branch
      // fills it.
      parentQuestionName = "";
      Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoreingType = Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.none;
      string scoreStr = "";
      // Only the first matching row is read. If no row matches, the DataView indexer throws before
      // the switch is reached.
      using (DataView dv = new DataView(questionSettingEntity.DisplayQuestionSettingDt, "[" + Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName() + "] = '" + questionName.Replace("'", "''") + "'", null, DataViewRowState.CurrentRows))
      {
        // The stored type is parsed as a long and cast to the enum. A number outside the listed
        // members falls to the default case and throws ArgumentOutOfRangeException.
        scoreingType = (Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum)long.Parse(dv[0][Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
        // The score text is used only by the markScoreAdd case below.
        scoreStr = dv[0][Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_Score()].ToString();
      }
      switch (scoreingType)
      {
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.none:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.normal:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.numMark:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.Skip:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.MatchFull:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.MatchPartialCorrectAnswers:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.blankCorrect:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.markScore:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.group:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.pointAddition:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.pointDeduction:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireFreeWord:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MarkMatchOR:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
          // These types are returned exactly as stored.
          return scoreingType;

        // A repeat row has no scoring type of its own. It inherits the type of the nearest non-repeat
        // row above it, and that row's name is returned in parentQuestionName. Example: with rows
        // Q1 (normal), Q2 (repeat), Q3 (repeat), asking for Q3 returns normal with parentQuestionName
        // "Q1". The outer search starts at the last row, so when several rows share the name, the
        // lowest one is used.
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.repeat:
          for (int i = questionSettingEntity.DisplayQuestionSettingDt.Rows.Count - 1; i >= 0; i--)
          {
            DataRow dr = questionSettingEntity.DisplayQuestionSettingDt.Rows[i];
            if (questionName == dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString())
            {
              int n = i - 1;
              dr = questionSettingEntity.DisplayQuestionSettingDt.Rows[n];
              // Types met while walking upward are parsed with int.Parse, not the long.Parse used
              // for the first row.
              scoreingType = (Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum)int.Parse(dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
              parentQuestionName = dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
              while (scoreingType == Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.repeat)
              {
                n = n - 1;
                dr = questionSettingEntity.DisplayQuestionSettingDt.Rows[n];
                scoreingType = (Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum)int.Parse(dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
                parentQuestionName = dr[Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString();
              }
              return scoreingType;
            }
          }
          // Thrown only if no row's name text equals questionName during the upward walk.
          throw new Exception("使用しない設問です。");
        // markScoreAdd keeps its type only when the score text parses to a decimal above zero.
        // "0", blank or non-numeric text turns it into none. Point totals then skip
        // the question, and ConvertMarkErrorSetting sets no checks for it.
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.markScoreAdd:
          decimal point = 0;
          // Example: "2" or "0.5" keep markScoreAdd, while "0", "-1" or "abc" give none.
          if (decimal.TryParse(scoreStr, out point) && point > 0)
          {
            return scoreingType;
          }
          else
          {
            return Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.none;
          }
        default:
          // Raised for any stored number that none of the cases above covers.
          throw new ArgumentOutOfRangeException();
      }
    }


    /// <summary>
    /// マルチマークとか空欄を代入する
    /// </summary>
    /// <param name="questionName">設問名</param>
    /// <param name="iMarkErrorSetting">代入対象</param>
    public void ConvertMarkErrorSetting(string questionName, Definition.IGetSetMarkErrorSetting iMarkErrorSetting,Definition.Enums.useErrorSettingMode UseErrorSettingMode = Definition.Enums.useErrorSettingMode.normal)
    {
      // The type is resolved through GetScoringTypeEnum, so repeat rows get their parent's checks,
      // and markScoreAdd without a positive score gets the none case.
      Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoreingType = GetScoringTypeEnum(this.questionSettingEntity, questionName);
      // The big-question setting supplies the range data that the blank check uses for questions
      // inside a big-question choice.
      Definition.QuestionSetting.BigQuestionSetting bigQuesttionSetting = this.questionSettingEntity.BigQuestionSetting;

      // A mode other than normal sets no checks at all, since every branch is guarded by that test.
      // none, pointAddition, pointDeduction and the unscored types never get checks, in any mode.
      switch (scoreingType)
      {
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.normal:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.MatchFull:

          if (UseErrorSettingMode == Definition.Enums.useErrorSettingMode.normal)
          {
            // When big-question choice is on and this question is in its target list, the blank
            // check also gets the required answer count and the start and end question names of
            // the range. Otherwise a plain blank check is set.
            if (bigQuesttionSetting.isBigQuestionChoice && bigQuesttionSetting.targetQuestionNameList.Contains(questionName))
            {
              iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー", bigQuesttionSetting.answerBigQuestionCount, bigQuesttionSetting.startQuestionNameStr, bigQuesttionSetting.endQuestionNameStr);
            }
            else
            {
              iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー");
            }
            //大問を見る必要はなし
            iMarkErrorSetting.SetMultiMarkError(questionName, true, "マルチマークエラー");
          }
          break;

        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
          if (UseErrorSettingMode == Definition.Enums.useErrorSettingMode.normal)
          {
            if (bigQuesttionSetting.isBigQuestionChoice && bigQuesttionSetting.targetQuestionNameList.Contains(questionName))
            {
              iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー", bigQuesttionSetting.answerBigQuestionCount, bigQuesttionSetting.startQuestionNameStr, bigQuesttionSetting.endQuestionNameStr);
            }
            else
            {
              iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー");
            }
            int minMarkCounnt = 0;
            int maxMarkCounnt = 0;
            using (DataView dv = new DataView(this.questionSettingEntity.DisplayQuestionSettingDt, "[" + Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName() + "] = '" + questionName.Replace("'", "''") + "'", null, DataViewRowState.CurrentRows))
            {
              // The mark count is the number of comma-separated correct answers. For example,
              // "1,3,4" gives 3. Because min is then set equal to max, exactly that many marks are
              // accepted.
              maxMarkCounnt = dv[0][Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString().Split(Convert.ToChar(Definition.QuestionSetting.QuestionSettingEntity.GetDelimiter_Comma())).Length;
            }
            minMarkCounnt = maxMarkCounnt;
            iMarkErrorSetting.SetMarkCountError(questionName, minMarkCounnt, maxMarkCounnt, "選択数不一致エラー");
          }
          break;

        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.MatchPartialCorrectAnswers:
          if (UseErrorSettingMode == Definition.Enums.useErrorSettingMode.normal)
          {
            if (bigQuesttionSetting.isBigQuestionChoice && bigQuesttionSetting.targetQuestionNameList.Contains(questionName))
            {
              iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー", bigQuesttionSetting.answerBigQuestionCount, bigQuesttionSetting.startQuestionNameStr, bigQuesttionSetting.endQuestionNameStr);
            }
            else
            {
              iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー");
            }
            // At least one mark and at most as many as there are correct answers. For example,
            // "2,5" allows 1 to 2 marks.
            int minMarkCounnt = 1;
            int maxMarkCounnt = 0;
            using (DataView dv = new DataView(this.questionSettingEntity.DisplayQuestionSettingDt, "[" + Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName() + "] = '" + questionName.Replace("'", "''") + "'", null, DataViewRowState.CurrentRows))
            {
              maxMarkCounnt = dv[0][Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString().Split(Convert.ToChar(Definition.QuestionSetting.QuestionSettingEntity.GetDelimiter_Comma())).Length;
            }
            iMarkErrorSetting.SetMarkCountError(questionName, minMarkCounnt, maxMarkCounnt, "選択数不一致エラー");
          }
          break;

        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:
          if (UseErrorSettingMode == Definition.Enums.useErrorSettingMode.normal)
          {
            if (bigQuesttionSetting.isBigQuestionChoice && bigQuesttionSetting.targetQuestionNameList.Contains(questionName))
            {
              iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー", bigQuesttionSetting.answerBigQuestionCount, bigQuesttionSetting.startQuestionNameStr, bigQuesttionSetting.endQuestionNameStr);
            }
            else
            {
              iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー");
            }
          }
          break;

        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.pointAddition:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.none:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.pointDeduction:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.blankCorrect:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireFreeWord:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse:
          break;

        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:
          if (UseErrorSettingMode == Definition.Enums.useErrorSettingMode.normal)
          {
            if (bigQuesttionSetting.isBigQuestionChoice && bigQuesttionSetting.targetQuestionNameList.Contains(questionName))
            {
              iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー", bigQuesttionSetting.answerBigQuestionCount, bigQuesttionSetting.startQuestionNameStr, bigQuesttionSetting.endQuestionNameStr);
            }
            else
            {
              iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー");
            }
            // The counters start at the opposite extremes so that the first alternative sets both.
            // Split always returns at least one element, so they are always overwritten.
            int minMarkCounnt = int.MaxValue;
            int maxMarkCounnt = int.MinValue;
            using (DataView dv = new DataView(this.questionSettingEntity.DisplayQuestionSettingDt, "[" + Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName() + "] = '" + questionName.Replace("'", "''") + "'", null, DataViewRowState.CurrentRows))
            {
              // Alternatives are separated by pipes and each alternative lists its marks with
              // commas. Example: "1,2|3" gives alternatives of 2 and 1 marks, so min is 1 and max
              // is 2.
              string[] correctAnswers = dv[0][Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()].ToString().Split(Convert.ToChar(Definition.QuestionSetting.QuestionSettingEntity.GetDelimiter_Pipe()));
              foreach (string correctAnswer in correctAnswers)
              {
                minMarkCounnt = Math.Min(minMarkCounnt, correctAnswer.Split(Convert.ToChar(Definition.QuestionSetting.QuestionSettingEntity.GetDelimiter_Comma())).Length);
                maxMarkCounnt = Math.Max(maxMarkCounnt, correctAnswer.Split(Convert.ToChar(Definition.QuestionSetting.QuestionSettingEntity.GetDelimiter_Comma())).Length);
              }
            }
            iMarkErrorSetting.SetMarkCountError(questionName, minMarkCounnt, maxMarkCounnt, "選択数不一致エラー");
          }
          break;

        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:
          if (UseErrorSettingMode == Definition.Enums.useErrorSettingMode.normal)
          {
            // This type gets only a count check with both limits at 0, and no blank check.
            int minMarkCounnt = 0;
            int maxMarkCounnt = 0;
            iMarkErrorSetting.SetMarkCountError(questionName, minMarkCounnt, maxMarkCounnt, "選択数不一致エラー");
          }
          break;
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.numMark:
          if (UseErrorSettingMode == Definition.Enums.useErrorSettingMode.normal)
          {
            if (bigQuesttionSetting.isBigQuestionChoice && bigQuesttionSetting.targetQuestionNameList.Contains(questionName))
            {
              iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー", bigQuesttionSetting.answerBigQuestionCount, bigQuesttionSetting.startQuestionNameStr, bigQuesttionSetting.endQuestionNameStr);
            }
            else
            {
              iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー");
            }
            // The answer must be one or more ASCII or full-width digits. A separate check flags
            // more than one candidate read for the mark.
            iMarkErrorSetting.SetFormatError(questionName, "^[0-9０-９]+$", "フォーマットエラー");
            iMarkErrorSetting.SetDigitalMarkMultiSelectionError(questionName, true, "複数候補エラー");
          }
          break;
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.Skip:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_PluralMarkChoice:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MarkMatchOR:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchConsecution:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
          if (UseErrorSettingMode == Definition.Enums.useErrorSettingMode.normal)
          {
            iMarkErrorSetting.SetNotScoringError(questionName, true, "未採点");
          }
          break;
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.markScore:
          if (UseErrorSettingMode == Definition.Enums.useErrorSettingMode.normal)
          {
            // markScore also accepts dots and slashes. Its blank check ignores the big-question
            // range, unlike the other scored types.
            iMarkErrorSetting.SetFormatError(questionName, "^[0-9０-９./]+$", "フォーマットエラー");
            iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー");
            iMarkErrorSetting.SetDigitalMarkMultiSelectionError(questionName, true, "複数候補エラー");
          }
          break;
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.markScoreAdd:
          if (UseErrorSettingMode == Definition.Enums.useErrorSettingMode.normal)
          {
            if (bigQuesttionSetting.isBigQuestionChoice && bigQuesttionSetting.targetQuestionNameList.Contains(questionName))
            {
              iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー", bigQuesttionSetting.answerBigQuestionCount, bigQuesttionSetting.startQuestionNameStr, bigQuesttionSetting.endQuestionNameStr);
            }
            else
            {
              iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー");
            }
            // markScoreAdd accepts digits, dots and pipes, and keeps the big-question-aware blank
            // check.
            iMarkErrorSetting.SetFormatError(questionName, "^[0-9０-９.|]+$", "フォーマットエラー");
          }
          break;
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
          if (UseErrorSettingMode == Definition.Enums.useErrorSettingMode.normal)
          {
            // The row is found by the literal column names 設問 and 配点, taking the first match. A 配点
            // value of exactly 1 turns on the blank check. A value that Convert.ToInt32 cannot
            // convert throws.
            DataRow dr = this.questionSettingEntity.DisplayQuestionSettingDt.AsEnumerable().Where(r => r["設問"].ToString() == questionName).FirstOrDefault();
            var multi = Convert.ToInt32(dr["配点"]) == (int)1;
            if (multi)
            {
              iMarkErrorSetting.SetNoMarkError(questionName, true, "空欄エラー");
            }
            // The normal questionnaire mark gets a multi-mark check, and the multi questionnaire
            // mark gets a count range read from 減点.
            switch (scoreingType)
            {
              case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                iMarkErrorSetting.SetMultiMarkError(questionName, true, "マルチマークエラー");
                break;
              case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                // 減点 holds "min|max". For example, "1|3" allows 1 to 3 marks, and "|" falls back
                // to 0 to 100. A value with no pipe or with more than one pipe gives a part count
                // other than 2, so no count check is set.
                string[] split = dr["減点"].ToString().Split('|');
                if (split.Length == 2)
                {
                  int min;
                  if (!int.TryParse(split[0], out min)) min = 0;
                  int max;
                  if (!int.TryParse(split[1], out max)) max = 100;
                  iMarkErrorSetting.SetMarkCountError(questionName, min, max, "選択数不一致エラー");
                }
                break;
            }
          }
          break;
        case Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireSelection:
          if (UseErrorSettingMode == Definition.Enums.useErrorSettingMode.normal)
          {
            // Same row lookup as above. A 配点 value of 1 turns on the no-answer check instead of
            // the blank check.
            DataRow dr = this.questionSettingEntity.DisplayQuestionSettingDt.AsEnumerable().Where(r => r["設問"].ToString() == questionName).FirstOrDefault();
            var multi = Convert.ToInt32(dr["配点"]) == (int)1;
            if (multi)
            {
              iMarkErrorSetting.SetNoAnswerError(questionName, true, "無回答エラー");
            }
          }
          break;
        default:
          // Reached by any resolved type without its own case above, such as group, which
          // GetScoringTypeEnum returns unchanged.
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// This and the next four methods pass the question name straight to the entity and return its
    /// decision score or symbol unchanged.
    /// </summary>
    public decimal GetDecisionTypeScore_Correct(string questionName)
    {
      return this.questionSettingEntity.GetDecisionTypeScore_Correct(questionName);
    }

    public decimal GetDecisionTypeScore_Partial(string questionName)
    {
      return this.questionSettingEntity.GetDecisionTypeScore_Partial(questionName);
    }

    public string GetDecisionSymbol_Correct(string questionName)
    {
      return this.questionSettingEntity.GetDecisionSymbol_Correct(questionName);
    }

    public string GetDecisionSymbol_Partial(string questionName)
    {
      return this.questionSettingEntity.GetDecisionSymbol_Partial(questionName);
    }

    public string GetDecisionSymbol_Incorrect(string questionName)
    {
      return this.questionSettingEntity.GetDecisionSymbol_Incorrect(questionName);
    }

    /// <summary>
    /// Returns the ID from the first row matching the name. Convert.ToInt64 turns the stored value
    /// into a long, and the DataView indexer throws when no row matches.
    /// </summary>
    public long GetQuestionID(string questionName)
    {
      long id;
      using (DataView dv = new DataView(this.questionSettingEntity.DisplayQuestionSettingDt,"[" + Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_QuestionName() + "] = '" + questionName.Replace("'", "''") + "'",null,DataViewRowState.CurrentRows))
      {
        id = Convert.ToInt64(dv[0][Definition.QuestionSetting.QuestionSettingEntity.GetColumnName_displayTable_Id()]);
      }
      return id;
    }

    /// <summary>
    /// Only the scorer-aware variant has user codes. The other variants get an empty array rather
    /// than null, so callers can always enumerate the result.
    /// </summary>
    public IEnumerable<string> GetAllUsersCode(bool containDeleteUser)
    {
      if (questionSettingEntity is Definition.QuestionSetting.QuestionSettingEntityWithScorer)
      {
        return (questionSettingEntity as Definition.QuestionSetting.QuestionSettingEntityWithScorer).GetAllUsersCode(containDeleteUser);
      }
      return new string[0];
    }

    /// <summary>
    /// Standard dispose pattern. The finalizer is suppressed because all cleanup has already run
    /// through Dispose(true).
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposed)
        return;

      if (disposing)
      {
        // The scorer is disposed before the entity it was built from. Every constructor path
        // assigns scorer, so it is not null-checked here.
        scorer.Dispose();
        if (this.questionSettingEntity != null)
        {
          questionSettingEntity.Dispose();
        }
      }

      // Marked even when called with disposing false, so a later call does no work.
      disposed = true;
    }

    /// <summary>
    /// Returns the parent ID given to the constructor. ResetQuestionSetting does not change it.
    /// </summary>
    public long getPearentId()
    {
      return this.parentID;
    }
  }
}
