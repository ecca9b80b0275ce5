/*
 * Provides sheet-definition helpers for scanned answer sheets. These cover lookups over score-area
 * and option tables, folder paths for saved images, ZIP and PDF files, and a threshold table
 * persisted to user config. They also cover a change-tracked collection of unit values written to
 * the database as batched INSERTs, and a per-image monochrome setting cache backed by the
 * database. UnitValueCollection drives each UnitValue's State: Add and Insert mark items Added,
 * both LoadFromDB and SaveToDB end with AcceptChanges, and SaveToDB emits SQL only for Added
 * items. UseMonochromeImageEntity loads its rows once in the constructor and edits them in memory.
 * It writes them back when Update replaces the stored rows for its parent ID.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using SelectType = System.Data.DataRowVersion;
using CommonXDAO;

using System.Data;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

using Core;

namespace Definition
{
	public partial class SheetInfoEntity
	{
		/// <summary>
		/// Returns the category score area rows whose sheetPageID matches, using a row filter built
		/// by string concatenation. It returns null rather than an empty array when the table has
		/// not been set, so callers must check for null.
		/// </summary>
		public DataRow[] GetCategoryScoreArea(int sheetPageID)
		{
			if (this.categorySocreArea == null) {
				return null;
			}
			return this.categorySocreArea.Select("sheetPageID = " + sheetPageID.ToString());
		}
		/// <summary>
		/// Same as the one-argument overload but also narrows by categoryNumber; for page 2 and
		/// category 3 the filter reads sheetPageID = 2 and categoryNumber = 3.
		/// </summary>
		public DataRow[] GetCategoryScoreArea(int sheetPageID, int categoryNumber)
		{
			if (this.categorySocreArea == null) {
				return null;
			}
			return this.categorySocreArea.Select("sheetPageID = " + sheetPageID.ToString() + " and categoryNumber = " + categoryNumber.ToString());
		}
		/// <summary>
		/// 各教科のabcスコアリングする解答欄の MarkAreaID DataRow を返す
		/// </summary>
		public DataRow[] GetCategoryArea_AbcScoring()
		{
			// Keeps only OptionValue rows attached to a Part whose option name is
			// scoreArea_AbcScoring, then pairs each with the Part row whose ID equals its
			// targetID. The join compares the two cells as boxed objects, so both columns must
			// hold the same numeric type to match. A Part referenced by several such options
			// appears once per option.
			var query = 
					from optionValueRow in sheetInfoDataSet.Tables["OptionValue"].AsEnumerable()
					where Convert.ToInt64(optionValueRow["attribute"]) == (long)Enums.Attribute.Part &&
                                       optionValueRow["optionName"].ToString() == "scoreArea_AbcScoring"
					join partRow in sheetInfoDataSet.Tables["Part"].AsEnumerable()
					on optionValueRow["targetID"]
					equals partRow["ID"]
					select partRow;

			return query.ToArray();
		}

		/// <summary>
		/// Ensures the CategoryScoreArea table has categoryNumber and orderNumber columns, then
		/// fills rows that have neither value: each gets category 0 and the next order number. Only
		/// filled rows advance the counter, so for three rows where the middle one already has
		/// values, the first gets order 0 and the third order 1. Does nothing when the table is
		/// absent.
		/// </summary>
		public void insertValueToCategoryScoreArea()
		{
			if (this.sheetInfoDataSet.Tables.Contains("CategoryScoreArea"))
			{
				if (!this.sheetInfoDataSet.Tables["CategoryScoreArea"].Columns.Contains("categoryNumber"))
				{
					this.sheetInfoDataSet.Tables["CategoryScoreArea"].Columns.Add("categoryNumber", typeof(long));
				}
				if (!this.sheetInfoDataSet.Tables["CategoryScoreArea"].Columns.Contains("orderNumber"))
				{
					this.sheetInfoDataSet.Tables["CategoryScoreArea"].Columns.Add("orderNumber", typeof(long));
				}

				long orderNumber = 0;
				foreach(DataRow row in this.sheetInfoDataSet.Tables["CategoryScoreArea"].Rows)
				{
					// A DBNull cell turns into an empty string, which is how unset cells are
					// detected; a row with only one of the two columns set is left untouched.
					if (row["categoryNumber"].ToString() == "" && row["orderNumber"].ToString() == "")
					{
						row["categoryNumber"] = 0;
						row["orderNumber"] = orderNumber;
						orderNumber++;
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps a file type and read result to a subfolder of the given save folder. The folder names
	/// are protected fields and the methods are virtual, so a subclass can change either, as the
	/// scoring variant does.
	/// </summary>
	public class SheetSaveDirectoryPathCreator
	{
		public enum FileType
		{
			Image = 1,
			Zip = 2,
			PDF = 3
		}

		protected string ERROR_IMAGE_FOLDER_NAME = "エラー画像";
		protected string BLANK_IMAGE_FOLDER_NAME = "その他画像";
		protected string ZIP_FILE_FOLDER_NAME = "zip";
		protected string PDF_FILE_FOLDER_NAME = "PDF";

		/// <summary>
		/// 画像の保存先フォルダのパスを生成します。
		/// </summary>
		/// <param name="imageFileRow">保存対象画像のImageFileテーブルの行</param>
		/// <param name="currentSaveDirectoryPath">現在処理中のZIPファイル用の保存先フォルダのパス</param>
		/// <returns>保存先フォルダのパス</returns>
		public virtual string CreateSaveImageFileDirectoryPath(DataRow imageFileRow, string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, Enums.ReadErrorType readError, SheetSaveDirectoryPathCreator.FileType fileType = FileType.Image)
		{
			switch (fileType)
			{
				case FileType.Image:
				{
					switch (readError)
					{
						case Enums.ReadErrorType.NoError:
						{
							// Successful images are grouped by the sheet type of their scanned
							// page. If no page is found, the empty string is returned instead of a
							// path, and callers must handle that.
							var scannedDataPageRow = scannedDataEntity.GetScannedDataPage(Convert.ToInt32(imageFileRow.Field<object>("scannedDataPageID")));
							if (scannedDataPageRow == null)
							{
								return string.Empty;
							}
							string sheetType = scannedDataPageRow.Field<string>("sheetType");
							return System.IO.Path.Combine(currentSaveDirectoryPath, sheetType);
						}
						case Enums.ReadErrorType.BlankSheet:
						{
							//何も印がない用紙の場合は「その他画像」フォルダへ保存します。
							return System.IO.Path.Combine(currentSaveDirectoryPath, BLANK_IMAGE_FOLDER_NAME);
						}
						default:
						{
							return System.IO.Path.Combine(currentSaveDirectoryPath, ERROR_IMAGE_FOLDER_NAME);
						}
					}
				}
				// ZIP and PDF files go to their own folders only when reading succeeded. Every
				// other read result, blank sheet included, sends them to the error image folder,
				// unlike the image case where blank sheets get their own folder.
				case FileType.Zip:
				{
					switch (readError)
					{
						case Enums.ReadErrorType.NoError:
						{
							return System.IO.Path.Combine(currentSaveDirectoryPath, ZIP_FILE_FOLDER_NAME);
						}
						default:
						{
							//エラーの場合は画像のフォルダに保存
							return System.IO.Path.Combine(currentSaveDirectoryPath, ERROR_IMAGE_FOLDER_NAME);
						}
					}
				}
				case FileType.PDF:
				{
					switch (readError)
					{
						case Enums.ReadErrorType.NoError:
						{
							return System.IO.Path.Combine(currentSaveDirectoryPath, PDF_FILE_FOLDER_NAME);
						}
						default:
						{
							//エラーの場合は画像のフォルダに保存
							return System.IO.Path.Combine(currentSaveDirectoryPath, ERROR_IMAGE_FOLDER_NAME);
						}
					}
				}
				// Reached only for a FileType value other than Image, Zip and PDF, such as an
				// integer cast to the enum.
				default:
				{
					throw new ArgumentException();
				}
			}			
		}

		/// <summary>
		/// エラー画像の保存先フォルダのパスを生成します。
		/// </summary>
		/// <param name="currentSaveDirectoryPath">現在処理中のZIPファイル用の保存先フォルダのパス</param>
		/// <returns>保存先フォルダのパス</returns>
		public virtual string CreateErrorImageFileDirectoryPath(string currentSaveDirectoryPath)
		{
			return System.IO.Path.Combine(currentSaveDirectoryPath, ERROR_IMAGE_FOLDER_NAME);
		}

		public virtual string CreateBlankImageFileDirectoryPath(string currentSaveDirectoryPath)
		{
			return System.IO.Path.Combine(currentSaveDirectoryPath, BLANK_IMAGE_FOLDER_NAME);
		}
	}

	/// <summary>
	/// Scoring variant that ignores sheet type and file type: successful reads go to an Image
	/// folder, blank sheets to the other-images folder, everything else to the error folder.
	/// </summary>
	public class SheetSaveDirectoryPathCreatorForScoring : SheetSaveDirectoryPathCreator
	{
		protected string IMAGE_FOLDER_NAME = "Image";

		public override string CreateSaveImageFileDirectoryPath(DataRow imageFileRow, string currentSaveDirectoryPath, ScannedDataEntity scannedDataEntity, Enums.ReadErrorType readError, SheetSaveDirectoryPathCreator.FileType fileType = FileType.Image)
		{
			// Resolves to the two-argument overload below, so imageFileRow, scannedDataEntity and
			// fileType are unused and no page lookup happens.
			return this.CreateSaveImageFileDirectoryPath(currentSaveDirectoryPath, readError);
		}
		
		/// <summary>
		/// エラー画像の保存先フォルダのパスを生成します。
		/// </summary>
		/// <param name="currentSaveDirectoryPath">現在処理中のZIPファイル用の保存先フォルダのパス</param>
		/// <returns>保存先フォルダのパス</returns>
		public override string CreateErrorImageFileDirectoryPath(string currentSaveDirectoryPath)
		{
			return System.IO.Path.Combine(currentSaveDirectoryPath, ERROR_IMAGE_FOLDER_NAME);
		}

		/// <summary>
		/// Any read result other than NoError and BlankSheet falls out of the switch to the error
		/// folder, so new error kinds need no extra case here.
		/// </summary>
		public string CreateSaveImageFileDirectoryPath(string currentSaveDirectoryPath, Enums.ReadErrorType readError)
		{
			switch (readError)
			{
				case Enums.ReadErrorType.NoError:
					{
						return System.IO.Path.Combine(currentSaveDirectoryPath, IMAGE_FOLDER_NAME);
					}
				case Enums.ReadErrorType.BlankSheet:
					{
						//何も印がない用紙の場合は「その他画像」フォルダへ保存します。
						return System.IO.Path.Combine(currentSaveDirectoryPath, BLANK_IMAGE_FOLDER_NAME);
					}
			}
			//エラーの場合は画像のフォルダに保存
			return System.IO.Path.Combine(currentSaveDirectoryPath, ERROR_IMAGE_FOLDER_NAME);
		}
	}

	/// <summary>
	/// 二値化の種類別の閾値情報を保持するクラス
	/// </summary>
	public class ThresholdInfo
	{
		/// <summary>
		/// Keyed by mark unit type and colour code together; Tuple compares by its items, so a
		/// freshly built tuple with the same pair finds the existing entry.
		/// </summary>
		private Dictionary<Tuple<Definition.Enums.MarkUnitType, string>, double> threshold;

		public ThresholdInfo()
		{
			this.threshold = new Dictionary<Tuple<Enums.MarkUnitType, string>, double>();
		}

		public bool ContainKey(Definition.Enums.MarkUnitType unitType, string colorCode)
		{
			var key = new Tuple<Enums.MarkUnitType, string>(unitType, colorCode);
			return this.threshold.ContainsKey(key);
		}

		/// <summary>
		/// Getting a pair that was never stored throws KeyNotFoundException, so call ContainKey
		/// first. Setting adds the pair if absent and overwrites it otherwise, unlike Add.
		/// </summary>
		public double this[Definition.Enums.MarkUnitType unitType, string colorCode]
		{
			get
			{
				var key = new Tuple<Enums.MarkUnitType, string>(unitType, colorCode);
				return this.threshold[key];
			}
			set
			{
				var key = new Tuple<Enums.MarkUnitType, string>(unitType, colorCode);
				this.threshold[key] = value;
			}
		}

		/// <summary>
		/// Throws ArgumentException if the pair is already present; use the indexer to replace a
		/// value.
		/// </summary>
		public void Add(Definition.Enums.MarkUnitType unitType, string colorCode, double threshold)
		{
			var key = new Tuple<Enums.MarkUnitType, string>(unitType, colorCode);
			this.threshold.Add(key, threshold);
		}

		public int Count
		{
			get
			{
				return this.threshold.Count;
			}
		}

		/// <summary>
		/// Writes one user-config entry per pair, named Threshold_ followed by the type name and
		/// colour, plus two comma-joined lists that LoadFromConfig reads back. Both lists get one
		/// entry per stored pair, so (oval, red) and (check, red) give Oval,Check and red,red. A
		/// unit type other than the three handled ones throws partway through, after earlier pairs
		/// are written but before the lists are.
		/// </summary>
		public void SaveToConfig()
		{
			List<string> unitTypeList = new List<string>();
			List<string> colorList = new List<string>();
			foreach (var pair in this.threshold.Keys)
			{
				var unitType = pair.Item1;
				var color = pair.Item2;
				var optionName = "Threshold";
				switch (unitType)
				{
					case Definition.Enums.MarkUnitType.oval:
					{
						optionName += "_Oval";
						unitTypeList.Add("Oval");
					}break;
					case Definition.Enums.MarkUnitType.check:
					{
						optionName += "_Check";
						unitTypeList.Add("Check");
					}break;
					case Definition.Enums.MarkUnitType.digital:
					{
						optionName += "_Digital";
						unitTypeList.Add("Digital");
					}break;
					default:
					{
						throw new Exception();
					}
				}
				optionName += "_" + color;

				colorList.Add(color);
				// The value is written with double.ToString and read back with double.TryParse,
				// both of which follow the current culture, so saving and loading must run under
				// matching culture settings.
				ConfigControler.SetUserConfigValue(optionName, this.threshold[pair].ToString());
			}
			
			string unitTypeListString = "";
			foreach (var unitType in unitTypeList)
			{
				unitTypeListString += unitType + ",";
			}
			// Removes the trailing comma left by the loop; with no pairs the result is an empty
			// string.
			unitTypeListString = unitTypeListString.TrimEnd(',');
			ConfigControler.SetUserConfigValue("Threshold_UnitTypeList", unitTypeListString);

			string colorListString = "";
			foreach (var color in colorList)
			{
				colorListString += color + ",";
			}
			colorListString = colorListString.TrimEnd(',');
			ConfigControler.SetUserConfigValue("Threshold_ColorList", colorListString);
		}

		/// <summary>
		/// Rebuilds the table from config by pairing every saved unit type with every saved colour.
		/// The table is cleared first, so on an exception it is left empty or partly filled. A
		/// missing or empty unit type list splits into a single empty string, which reaches the
		/// default case and throws.
		/// </summary>
		public void LoadFromConfig()
		{
			this.threshold.Clear();

			var unitTypeList = ConfigControler.GetUserConfigOrApplicationConfigValue("Threshold_UnitTypeList", string.Empty).Split(',');
			var colorList = ConfigControler.GetUserConfigOrApplicationConfigValue("Threshold_ColorList", string.Empty).Split(',');
			foreach(var unitTypeString in unitTypeList)
			{
				Definition.Enums.MarkUnitType unitType;
				switch (unitTypeString)
				{
					case "Oval":
					{
						unitType = Definition.Enums.MarkUnitType.oval;
					}break;
					case "Check":
					{
						unitType = Definition.Enums.MarkUnitType.check;
					}
					break;
					case "Digital":
					{
						unitType = Definition.Enums.MarkUnitType.digital;
					}break;
					default:
					{
						// Unknown type names are not skipped; they end the load with an exception.
						throw new Exception();
					}
				}
				// Every saved type is tried with every saved colour, so repeated entries in the
				// lists set the same key again. Values that fail to parse are
				// skipped without error.
				foreach (var color in colorList)
				{
					var optionName = "Threshold_" + unitTypeString + "_" + color;
					var value = ConfigControler.GetUserConfigOrApplicationConfigValue(optionName, string.Empty);
					double thresholdValue;
					if (double.TryParse(value, out thresholdValue))
					{
						var type = new Tuple<Enums.MarkUnitType, string>(unitType, color);
						this.threshold[type] = thresholdValue;
					}
				}
			}
		}
	}

	/// <summary>
	/// ユニットの値
	/// </summary>
	public class UnitValue
	{
		/// <summary>
		/// 操作状態を表す列挙型
		/// </summary>
		public enum EnumState
		{
			/// <summary>
			/// 不完全状態　データベースから派生してもいないし、コレクションに入ってもいないし削除もされていない状態、アイテムが生成されたときの状態
			/// </summary>
			Detached = 0x0001,

			/// <summary>
			/// 無変更状態　コレクションに入ったが一度も設定や使用がされていない状態
			/// </summary>
			Unchanged = 0x0002,

			/// <summary>
			/// 追加状態　追加コマンドで追加された状態
			/// </summary>
			Added = 0x0004,

			/// <summary>
			/// 削除状態　削除状態　削除コマンドにより削除された状態
			/// </summary>
			Deleted = 0x0008,

			/// <summary>
			/// 変更状態　変更ごまんとで変更された状態
			/// </summary>
			Modified = 0x0010
		};

		/// <summary>
		/// Holds one of the EnumState values. The members are powers of two, but only single values
		/// are assigned here; a combined value makes SetValue and the collection indexer throw
		/// NotImplementedException.
		/// </summary>
		private EnumState _state;
		public EnumState State
		{
			get
			{
				return _state;
			}

			set
			{
				_state = value;
			}
		}

		/// <summary>
		/// A new instance starts as Deleted, not Detached. UnitValueCollection.Add and Insert
		/// overwrite this with Added, and SetValue on an instance outside a collection turns it
		/// into Modified.
		/// </summary>
		public UnitValue()
		{
			_state = EnumState.Deleted;
			_unitValueID = 0;
			_markCategoryID = 0;
			_markUnitID = 0;
			_imageFileOrderNumber = 0;
			_markAreaID = 0;
			_markAreaValueType = 0;
			_unitType = 0;
			_markValue = String.Empty;
			_judgeValue = 0;
		}
		
		private Int64 _unitValueID;
		private Int64 _markCategoryID;
		private Int64 _markUnitID;
		private Int64 _imageFileOrderNumber;
		private Int64 _markAreaID;
		private Int64 _markAreaValueType;
		private Int64 _unitType;
		private string _markValue;
		private double _judgeValue;

		public long UnitValueID
		{
			get
			{
				return _unitValueID;
			}

			set
			{
				_unitValueID = value;
			}
		}

		public long MarkCategoryID
		{
			get
			{
				return _markCategoryID;
			}

			set
			{
				_markCategoryID = value;
			}
		}

		public long MarkUnitID
		{
			get
			{
				return _markUnitID;
			}

			set
			{
				_markUnitID = value;
			}
		}

		public long ImageFileOrderNumber
		{
			get
			{
				return _imageFileOrderNumber;
			}

			set
			{
				_imageFileOrderNumber = value;
			}
		}

		public long MarkAreaID
		{
			get
			{
				return _markAreaID;
			}

			set
			{
				_markAreaID = value;
			}
		}

		public long MarkAreaValueType
		{
			get
			{
				return _markAreaValueType;
			}

			set
			{
				_markAreaValueType = value;
			}
		}

		public long UnitType
		{
			get
			{
				return _unitType;
			}

			set
			{
				_unitType = value;
			}
		}

		public string MarkValue
		{
			get
			{
				return _markValue;
			}

			set
			{
				_markValue = value;
			}
		}

		public double JudgeValue
		{
			get
			{
				return _judgeValue;
			}

			set
			{
				_judgeValue = value;
			}
		}

		/// <summary>
		/// OptionValueテーブルの行データ
		/// </summary>
		public Dictionary<string, string> optionValue { get; set; }

		/// <summary>
		/// 自分に値を指定した値を設定します。
		/// </summary>
		public void SetValue(UnitValue newValue)
		{
			// Detached, Unchanged and Deleted become Modified. Added stays Added so SaveToDB still
			// emits an INSERT for it, and Modified stays as it is.
			switch (_state)
			{
				case EnumState.Detached:
				case EnumState.Unchanged:
				case EnumState.Deleted:
				{
					_state = EnumState.Modified;
				}break;
				case EnumState.Added:
				case EnumState.Modified:
				{
					//何もしない
				} break;
				default:
					throw new NotImplementedException();
			}

			// Copies every data field but neither State nor optionValue, so this instance keeps
			// its own option row data.
			_unitValueID	 	 = newValue.UnitValueID;
			_markCategoryID		 = newValue.MarkCategoryID;
			_markUnitID			 = newValue.MarkUnitID;
			_imageFileOrderNumber = newValue.ImageFileOrderNumber;
			_markAreaID			 = newValue.MarkAreaID;
			_markAreaValueType	 = newValue.MarkAreaValueType;
			_unitType			 = newValue.UnitType;
			_markValue			 = newValue.MarkValue;
			_judgeValue			 = newValue.JudgeValue;
		}
	}

	/// <summary>
	/// UnitValueエンティティのコレクション
	/// </summary>
	public class UnitValueCollection : IList<UnitValue>
	{
		#region 変数

		/// <summary>
		/// 管理しているユニットアイテムのリスト
		/// </summary>
		private List<UnitValue> unitValueList = null;

		/// <summary>
		/// コレクション内の値、コレクションから削除された値を含んだ
		/// カラムIDの最大値
		/// </summary>
		private long _maxID;

		/// <summary>
		/// コレクション内の最大のUnitValueID
		/// </summary>
		public long maxUnitValueID
		{
			// Add and Insert only ever raise this value, and Remove, RemoveAt and Clear never
			// lower it, so it can name an ID no longer in the list; only the LoadFromDB overloads
			// reset it.
			get
			{
				return _maxID;
			}
		}

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public UnitValueCollection()
		{
			unitValueList = new List<UnitValue>();
			_maxID = 0;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="capacity">最大数</param>
		public UnitValueCollection(int capacity)
		{
			unitValueList = new List<UnitValue>(capacity);
			_maxID = 0;
		}


		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="collection">初期データ</param>
		public UnitValueCollection(IEnumerable<UnitValue> collection)
		{
			// Items are taken as they are: their State is not set to Added, and _maxID stays 0
			// rather than reflecting their IDs.
			unitValueList = new List<UnitValue>(collection);

			_maxID = 0;
		}

		#endregion

		#region IList<UnitValue>メンバ

		/// <summary>
		/// リスト内での指定した項目のインデックスを返します。
		/// </summary>
		/// <param name="item">検索するオブジェクト</param>
		/// <returns>項目が見つかったインデックス、そうでなければ-1</returns>
		public int IndexOf(UnitValue item)
		{
			return unitValueList.IndexOf(item);
		}

		/// <summary>
		/// ＵｎｉｔＶａｌｕｅを指定した位置に挿入し状態を追加状態にする
		/// </summary>
		/// <param name="index">指定位置</param>
		/// <param name="item">ＵｎｉｔＶａｌｕｅ</param>
		public void Insert(int index, UnitValue item)
		{
			// Marks the item Added before inserting so SaveToDB writes it as an INSERT.
			item.State = UnitValue.EnumState.Added;
			unitValueList.Insert(index, item);
			_maxID = Math.Max(_maxID, item.UnitValueID);
		}

		/// <summary>
		/// 指定した位置にあるＵｎｉｔＶａｌｕｅを削除し状態を削除状態にする。
		/// </summary>
		/// <param name="index">指定位置</param>
		public void RemoveAt(int index)
		{
			// The removed item keeps State Deleted, but it leaves the list, so SaveToDB never sees
			// it and no DELETE is issued.
			unitValueList[index].State = UnitValue.EnumState.Deleted;
			unitValueList.RemoveAt(index);
		}

		/// <summary>
		/// 指定した位置にあるＵｎｉｔＶａｌｕｅを取得または設定
		/// </summary>
		/// <param name="index">指定位置</param>
		/// <returns>指定した位置にあるＵｎｉｔＶａｌｕｅ</returns>
		public UnitValue this[int index]
		{
			get
			{
				return unitValueList[index];
			}
			set
			{
				// The state change applies to the item being replaced, which then leaves the list;
				// value is stored with whatever State it already has.
				switch (unitValueList[index].State)
				{
					case UnitValue.EnumState.Detached:
					case UnitValue.EnumState.Unchanged:
					case UnitValue.EnumState.Deleted:
						unitValueList[index].State = UnitValue.EnumState.Modified;
						break;
					case UnitValue.EnumState.Added:
					case UnitValue.EnumState.Modified:
						break;
					default:
						throw new System.NotImplementedException();
				}
				unitValueList[index] = value;
			}
		}

		#endregion

		#region ICollection<UnitValue>メンバ

		/// <summary>
		/// ＵｎｉｔＶａｌｕｅをコレクションに追加し状態を追加状態にする
		/// </summary>
		/// <param name="item">追加するＵｎｉｔＶａｌｕｅ</param>
		public void Add(UnitValue item)
		{
			// Loading from the database also goes through here, which is why LoadFromDB follows
			// with AcceptChanges.
			item.State = UnitValue.EnumState.Added;
			unitValueList.Add(item);

			_maxID = Math.Max(_maxID, item.UnitValueID);
		}

		/// <summary>
		/// コレクションからすべての要素を削除
		/// </summary>
		public void Clear()
		{
			// Items are dropped without changing their State, and _maxID is kept.
			unitValueList.Clear();
			
		}

		/// <summary>
		/// コレクション内に特定の値が含まれているかどうかを判断する
		/// </summary>
		/// <param name="item">コレクション内で検索される値</param>
		/// <returns>ＵｎｉｔＶａｌｕｅがコレクション内にある場合はtrue、それ以外の場合はfalse</returns>
		public bool Contains(UnitValue item)
		{
			return unitValueList.Contains(item);
		}

		/// <summary>
		/// 指定された配列インデックスから始まるコレクション全体を配列にコピー
		/// </summary>
		/// <param name="array">コレクションから要素をコピーする1次元の配列</param>
		/// <param name="arrayIndex">コピーの開始位置のarrayのインデックス</param>
		public void CopyTo(UnitValue[] array, int arrayIndex)
		{
			unitValueList.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// 項目数を返す
		/// </summary>
		public int Count
		{
			get
			{
				return unitValueList.Count<UnitValue>();
			}
		}

		/// <summary>
		/// 読み取り専用オブジェクトかどうかを示す値を返す。
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// 最初に出現する特定の値をコレクションから削除し状態を削除状態にする。
		/// </summary>
		/// <param name="item">コレクションから削除するＵｎｉｔＶａｌｕｅ</param>
		/// <returns>ＵｎｉｔＶａｌｕｅをコレクションから削除に成功した場合はtrue、それ以外の場合はfalse</returns>
		public bool Remove(UnitValue item)
		{
			// The item is marked Deleted before removal is attempted, so an item not in the list
			// is still marked and false is returned.
			item.State = UnitValue.EnumState.Deleted;
			return unitValueList.Remove(item);
		}

		#endregion

		#region IEnumerable<UnitValue>メンバ

		public IEnumerator<UnitValue> GetEnumerator()
		{
			return unitValueList.GetEnumerator();
		}

		#endregion

		#region IEnumerable メンバ

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return unitValueList.GetEnumerator();
		}

		#endregion

		#region メソッド

		/// <summary>
		/// 指定したセクション番号および得点番号のＵｎｉｔＶａｌｕｅのIEnumerableを返す。
		/// </summary>
		/// <param name="markCategoryID">セクション番号</param>
		/// <param name="imageFileOrderNumber">得点番号</param>
		/// <returns>指定したセクション番号および得点番号のＵｎｉｔＶａｌｕｅのIEnumerable</returns>
		public IEnumerable<UnitValue> GetUnitValues(int markCategoryID, int imageFileOrderNumber)
		{
			// The query is deferred and runs over the live list each time it is enumerated, so
			// changing the collection while enumerating the result throws
			// InvalidOperationException. The int arguments are widened to long for the comparison.
			var query = from val in unitValueList
						where val.MarkCategoryID == markCategoryID
							  && val.ImageFileOrderNumber == imageFileOrderNumber
						select val;
			return query;
		}

		/// <summary>
		/// すべてのアイテムの操作状態を無変更状態にする。
		/// </summary>
		public void AcceptChanges()
		{
			// Marks every item Unchanged, so a following SaveToDB emits nothing for them.
			foreach (var val in unitValueList)
			{
				val.State = UnitValue.EnumState.Unchanged;
			}
		}

		/// <summary>
		/// データベースから値を取得し、この配列に展開する。
		/// </summary>
		/// <param name="dao">スキャンデータのDAO</param>
		public void LoadFromDB(ScannedDataDAO dao)
		{
			// Clear keeps _maxID, so the running maximum in Add can carry over an earlier value
			// until it is recomputed from the loaded IDs after the read.
			this.Clear();
			try
			{
				using (var reader = dao.GetUnitValueAll_Reader())
				{
					while (reader.Read())
					{
						var datarow = new UnitValue();
						datarow.UnitValueID = Convert.ToInt64(reader["unitValueID"]);
						datarow.MarkCategoryID = Convert.ToInt64(reader["markCategoryID"]);
						datarow.MarkUnitID = Convert.ToInt64(reader["markUnitID"]);
						datarow.ImageFileOrderNumber = Convert.ToInt64(reader["imageFileOrderNumber"]);
						datarow.MarkAreaID = Convert.ToInt64(reader["markAreaID"]);
						datarow.MarkAreaValueType = Convert.ToInt64(reader["markAreaValueType"]);
						datarow.UnitType = Convert.ToInt64(reader["unitType"]);
						datarow.MarkValue = reader["markValue"].ToString();
						datarow.JudgeValue = Convert.ToDouble(reader["judgeValue"]);
						this.Add(datarow);
					}
				}
			}
			finally
			{
                // The connection is closed even when reading or a conversion throws. In that case
                // items read so far stay in the list as Added, since AcceptChanges is skipped.
                dao.ConnectionClose();
            }
			// Items were added as Added; resetting them stops the next SaveToDB from inserting
			// rows that came from the database.
			this.AcceptChanges();
			if(this.Count > 0)
			{
				// Example: with an earlier _maxID of 50 and loaded IDs 3 and 7, Add leaves 50 and
				// this sets 7. With no rows the earlier value is kept.
				this._maxID = this.Max(uVal => uVal.UnitValueID);
			}
		}

		/// <summary>
		/// データベースから値を取得し、この配列に展開する。
		/// </summary>
		/// <param name="dao">スキャンデータのDAO</param>
		public void LoadFromDB(ScannedDataDAO dao, long parentDataUnitID)
		{
			this.Clear();
			try
			{
				using (var reader = dao.GetUnitValueAllByParentDataUnitID_Reader(parentDataUnitID))
				{
					while (reader.Read())
					{
						var datarow = new UnitValue();
						datarow.UnitValueID = Convert.ToInt64(reader["unitValueID"]);
						datarow.MarkCategoryID = Convert.ToInt64(reader["markCategoryID"]);
						datarow.MarkUnitID = Convert.ToInt64(reader["markUnitID"]);
						datarow.ImageFileOrderNumber = Convert.ToInt64(reader["imageFileOrderNumber"]);
						datarow.MarkAreaID = Convert.ToInt64(reader["markAreaID"]);
						datarow.MarkAreaValueType = Convert.ToInt64(reader["markAreaValueType"]);
						datarow.UnitType = Convert.ToInt64(reader["unitType"]);
						datarow.MarkValue = reader["markValue"].ToString();
						datarow.JudgeValue = Convert.ToDouble(reader["judgeValue"]);
						this.Add(datarow);
					}
				}
			}
			finally
			{
				dao.ConnectionClose();
			}
			this.AcceptChanges();
			// The maximum comes from the DAO rather than from the rows loaded for this parent.
			this._maxID = dao.GetUnitValueIDMax();
		}

		/// <summary>
		/// 自分のオブジェクトの現在の値をデータベースに書き出す
		/// </summary>
		/// <param name="dao">取得先のデータベースオブジェクト</param>
		public void SaveToDB(ScannedDataDAO dao)
		{
			// Collects INSERT statements for Added items only and hands them to the DAO in batches
			// of up to 200000, then marks all items Unchanged. For 450000 Added items the DAO gets
			// batches of 200000, 200000 and 50000.
			var tmpQuery = new List<string>();
			int count = 0;
			foreach (var val in unitValueList)
			{
				string query = string.Empty;
				switch (val.State)
				{
					case UnitValue.EnumState.Added:
					{
						// markValue is wrapped in single quotes with embedded quotes doubled, and
						// null is written as empty. The numbers are formatted by string.Format
						// under the current culture.
						query = string.Format("INSERT INTO [UnitValue]([unitValueID], [markCategoryID], [markUnitID], [imageFileOrderNumber], [markAreaID], [markAreaValueType], [unitType], [markValue], [judgeValue]) VALUES({0}, {1}, {2}, {3}, {4}, {5}, {6}, '{7}', {8});",
											  val.UnitValueID, val.MarkCategoryID, val.MarkUnitID, val.ImageFileOrderNumber, val.MarkAreaID, val.MarkAreaValueType, val.UnitType, (val.MarkValue ?? string.Empty).Replace("'", "''"), val.JudgeValue);
						tmpQuery.Add(query);
						break;
					}
					case UnitValue.EnumState.Modified:
					{
						// Modified items are not written. The first one ends the save with an
						// exception, after any earlier full batches have been executed but before
						// the pending batch and before AcceptChanges.
						throw new System.NotImplementedException();
					}
					case UnitValue.EnumState.Detached:
					case UnitValue.EnumState.Unchanged:
					{
						break;
					}
					case UnitValue.EnumState.Deleted:
					{
						break;
					}
				}
				count++;
				// The count reaching the list size flushes the last partial batch, which may be
				// empty when the final items are not Added. An empty list never enters the loop,
				// so nothing is executed.
				if (tmpQuery.Count() == 200000 || count == this.unitValueList.Count)
				{
					dao.ExecuteNonQuerys(tmpQuery);
					tmpQuery = new List<string>();
				}
			}
			// Without this, a second SaveToDB would insert the same Added items again.
			AcceptChanges();
		}

		#endregion
	}

	/// <summary>
	/// モノクロ画像使用設定を読み込んで格納するエンティティ
	/// </summary>
	public class UseMonochromeImageEntity
	{
		//#####プロパティ#####
		private string connectionString;
		/// <summary>
		/// Rows are read for this parent ID in the constructor, and Update rewrites only rows with
		/// this ID.
		/// </summary>
		private long parentID;
		/// <summary>
		/// In-memory copy of the stored settings; edits through AddValue and the setters stay here
		/// until Update is called.
		/// </summary>
		private DataTable useMonochromeImageTable;

		//#####静的メソッド#####
		/// <summary>
		/// モノクロ画像使用設定を格納するテーブルを生成
		/// </summary>
		public static void CreateDbTable(string connectionString, Core.BaseDAO.DBType dbType)
		{
			// Unlike the constructor and Update, which always open SQLite, this takes the database
			// type from the caller.
			using (var scannedDataDao = new ScannedDataDAO(connectionString, dbType, false))
			{
				scannedDataDao.CreateTableUseMonochromeImage();
			}
		}

		//#####コンストラクタ#####
		public UseMonochromeImageEntity(string connectionString, long parentID)
		{
			this.connectionString = connectionString;
			this.parentID = parentID;
			using (var scannedDataDao = new ScannedDataDAO(connectionString, Core.BaseDAO.DBType.SQLite, false))
			{
				//テーブルが無ければ生成
				scannedDataDao.CreateTableUseMonochromeImage();

				//テーブル読取
				this.useMonochromeImageTable = scannedDataDao.GetUseMonochromeImageTable(parentID);
			}
		}

		//#####メソッド#####
		public bool? GetIsUsed(long imageFileOrderNumber, long groupID)
		{
			// Returns isUsed from the first row matching both the image order number and the group
			// ID, or null when none matches; GetisLight and GetValue use the same lookup.
			foreach (DataRow row in this.useMonochromeImageTable.Rows)
			{
				if (Convert.ToInt64(row["imageFileOrderNumber"]) == imageFileOrderNumber
					&& Convert.ToInt64(row["groupID"]) == groupID)
				{
					return Convert.ToBoolean(row["isUsed"]);
				}
			}
			return null;
		}

		public bool? GetisLight(long imageFileOrderNumber, long groupID)
		{
			foreach (DataRow row in this.useMonochromeImageTable.Rows)
			{
				if (Convert.ToInt64(row["imageFileOrderNumber"]) == imageFileOrderNumber
					&& Convert.ToInt64(row["groupID"]) == groupID)
				{
					return Convert.ToBoolean(row["isLight"]);
				}
			}
			return null;
		}

		/// <summary>
		/// Both outputs are set together, either both from one matching row or both null.
		/// </summary>
		public void GetValue(long imageFileOrderNumber, long groupID, out bool? isUsed, out bool? isLight)
		{
			foreach (DataRow row in this.useMonochromeImageTable.Rows)
			{
				if (Convert.ToInt64(row["imageFileOrderNumber"]) == imageFileOrderNumber
					&& Convert.ToInt64(row["groupID"]) == groupID)
				{
					isUsed = Convert.ToBoolean(row["isUsed"]);
					isLight = Convert.ToBoolean(row["isLight"]);
					return;
				}
			}
			isUsed = null;
			isLight = null;
		}

		/// <summary>
		/// 値を追加
		/// </summary>
		public void AddValue(long imageFileOrderNumber, long groupID, bool isUsed, bool isLight)
		{
			// There is no check for an existing row with the same keys. A duplicate is ignored by
			// the getters, which return the first match, but is still written by Update.
			var addRow = this.useMonochromeImageTable.NewRow();
			addRow["imageFileOrderNumber"] = imageFileOrderNumber;
			addRow["groupID"] = groupID;
			addRow["isUsed"] = isUsed;
			addRow["isLight"] = isLight;
			this.useMonochromeImageTable.Rows.Add(addRow);
		}

		/// <summary>
		/// モノクロ画像を表示するかを設定します。
		/// </summary>
		/// <param name="imageFileOrderNumber">対象画像の順序番号</param>
		/// <param name="groupID">対象グループの識別ID</param>
		/// <param name="value">設定値</param>
		public void SetIsUsed(long imageFileOrderNumber, long groupID, bool value)
		{
			// Only updates rows that already exist; with no match nothing is added, so AddValue or
			// GetSheetImageInfo must create the row first. Every matching row is changed, and the
			// value is stored as the string True or False, which Convert.ToBoolean in the getters
			// parses back.
			foreach (DataRow row in this.useMonochromeImageTable.Rows)
			{
				if (Convert.ToInt64(row["imageFileOrderNumber"]) == imageFileOrderNumber
					&& Convert.ToInt64(row["groupID"]) == groupID)
				{
					row["isUsed"] = value.ToString();
				}
			}
		}

		/// <summary>
		/// 明るい方のモノクロ画像を使用するかを設定します。
		/// </summary>
		/// <param name="imageFileOrderNumber">対象画像の順序番号</param>
		/// <param name="groupID">対象グループの識別ID</param>
		/// <param name="value">設定値(真:明るい方　偽:暗い方)</param>
		public void SetIsLight(long imageFileOrderNumber, long groupID, bool value)
		{
			// Same rules as SetIsUsed: existing rows only, every match updated, and the value
			// stored as a True or False string.
			foreach (DataRow row in this.useMonochromeImageTable.Rows)
			{
				if (Convert.ToInt64(row["imageFileOrderNumber"]) == imageFileOrderNumber
					&& Convert.ToInt64(row["groupID"]) == groupID)
				{
					row["isLight"] = value.ToString();
				}
			}
		}

		/// <summary>
		/// この読取データに設定を更新
		/// </summary>
		public void Update()
		{
			// Replaces the stored settings rather than editing them in place. The four lists built
			// below are parallel, so index i in each describes the same row.
			using (var scannedDataDao = new ScannedDataDAO(this.connectionString, BaseDAO.DBType.SQLite, false))
			{
				//既存の設定を削除
				scannedDataDao.DeleteUseMonochromeImage(this.parentID);

				// DataTableからリスト形式に変換
				var imageFileOrderNumberArray = new List<long>();
				var groupIDArray = new List<long>();
				var isUsedArray = new List<bool>();
				var isLightArray = new List<bool>();
				foreach (DataRow row in this.useMonochromeImageTable.Rows)
				{
					var imageFileOrderNumber = Convert.ToInt64(row["imageFileOrderNumber"]);
					var groupID = Convert.ToInt64(row["groupID"]);
					var isUsed = Convert.ToBoolean(row["isUsed"]);
					var isLight = Convert.ToBoolean(row["isLight"]);
					imageFileOrderNumberArray.Add(imageFileOrderNumber);
					groupIDArray.Add(groupID);
					isUsedArray.Add(isUsed);
					isLightArray.Add(isLight);
				}

				scannedDataDao.InsertUseMonochromeImages(imageFileOrderNumberArray,
				                                         groupIDArray,
				                                         isUsedArray,
				                                         isLightArray);
			}
		}

		/// <summary>
		/// SheetImageInfoを生成して返します。
		/// </summary>
		public SheetImageInfo GetSheetImageInfo(long imageFileOrderNumber,
		                                        long groupID,
		                                        string filePath,
		                                        Rect rect_mm,
		                                        double dpiX,
		                                        double dpiY,
		                                        SheetImageInfo.Type type,
		                                        string questionName,
		                                        int rotateAngle = 0,
		                                        IEnumerable<Rect> secretAreaRectList_mm = null,
		                                        double extensionArea_mm = 0,
		                                        List<Rect> rectList_mm_HiddenExamineeData = null,
		                                        int sheetOrderNumber = 0)
		{
			// When no row exists yet, the default depends on whether a monochrome file exists at
			// the derived path. If it does, the image is used and the light version taken;
			// otherwise neither. The default is added in memory only, so later calls return it,
			// but it is stored only by Update.
			bool? isUsed;
			bool? isLight;
			this.GetValue(imageFileOrderNumber, groupID, out isUsed, out isLight);
			// The monochrome path is derived from the source path and group ID whether or not it
			// is used, and is passed to SheetImageInfo either way.
			var monoImageFilePath = Core.MonoImage.GetMonoImageFilePath(filePath, groupID);

			if(!isUsed.HasValue || !isLight.HasValue)
			{
				if (System.IO.File.Exists(monoImageFilePath))
				{
					isUsed = true;
					isLight = true;
				}
				else
				{
					isUsed = false;
					isLight = false;
				}
				this.AddValue(imageFileOrderNumber, groupID, isUsed.Value, isLight.Value);
			}

			var info = new SheetImageInfo(filePath,
			                              monoImageFilePath,
			                              rect_mm,
			                              dpiX,
			                              dpiY,
			                              type,
			                              questionName,
			                              isUsed.Value,
			                              isLight.Value,
			                              rotateAngle,
			                              secretAreaRectList_mm,
			                              extensionArea_mm,
			                              rectList_mm_HiddenExamineeData,
			                              sheetOrderNumber);
			return info;
		}

		/// <summary>
		/// モノクロ画像使用設定を削除する
		/// </summary>
		public static void DeleteRow(string connectionString, long parentID)
		{
			// Deletes the stored rows for the parent directly. An instance already loaded keeps
			// its in-memory rows and would write them back on its next Update.
			using (var scannedDataDao = new ScannedDataDAO(connectionString, BaseDAO.DBType.SQLite, false))
			{
				scannedDataDao.DeleteUseMonochromeImage(parentID);
			}
		}
	}
}
