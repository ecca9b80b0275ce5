/*
 * User control code-behind that only loads its XAML layout in the constructor, with no logic of
 * its own.
 */
using Core;
using DigiRakuIF;
using System.Windows;
using System.Windows.Controls;

namespace DigiRakuUI
{
	/// <summary>
	/// UcSetSheetScorerAssign.xaml の相互作用ロジック
	/// </summary>
	public partial class UcSetSheetScorerAssign : UserControl
	{
		public UcSetSheetScorerAssign()
		{
			InitializeComponent();
		}
	}
}
