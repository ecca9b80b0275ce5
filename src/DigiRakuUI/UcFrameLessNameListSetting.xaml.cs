/*
 * A WPF user control whose code only stores four DataRow references, an absence flag and a row
 * index for callers to set and read; none of its own code uses them.
 */
using DigiRakuCore;
using DigiRakuIF;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace DigiRakuUI
{
		/// <summary>
		/// UcFrameLessNameListSetting.xaml の相互作用ロジック
		/// </summary>
		public partial class UcFrameLessNameListSetting : UserControl
		{
				public int rowIndex;

				/// <summary>
				/// The setter accepts null and keeps the caller's row reference rather than a copy.
				/// </summary>
				private	DataRow	_yearDr;
				public DataRow YearDr
				{
					get { return this._yearDr; }
					set { this._yearDr = value; }
				}

				private DataRow	_classDr;
				public DataRow ClassDr
				{
					get { return this._classDr; }
					set { this._classDr = value; }
				}

				private	DataRow	_numberDr;
				public DataRow NumberDr
				{
					get { return this._numberDr; }
					set { this._numberDr = value; }
				}

				private	DataRow	_nameDr;
				public DataRow NameDr
				{
					get { return this._nameDr; }
					set { this._nameDr = value; }
				}

				private	bool	_isAbsent;
				public bool IsAbsent
				{
					get { return this._isAbsent; }
					set { this._isAbsent = value; }
				}

				public UcFrameLessNameListSetting()
				{
						// Loads the XAML layout; it must run before any named element is touched.
						InitializeComponent();
				}
		}
}
