/*
 * WPF user control code-behind whose constructor only loads its XAML layout; it adds no state or
 * handlers.
 */
using Core;
using DigiRakuIF;
using System.Windows;
using System.Windows.Controls;

namespace DigiRakuUI
{
	/// <summary>
	/// UcSetQuestionScorerAssign.xaml の相互作用ロジック
	/// </summary>
	public partial class UcSetQuestionScorerAssign : UserControl
	{
		public UcSetQuestionScorerAssign()
		{
			InitializeComponent();
		}
	}
}
