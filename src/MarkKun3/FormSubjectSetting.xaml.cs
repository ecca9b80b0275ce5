/*
 * Code-behind for a WPF window; the constructor only builds the controls declared in its XAML
 * through InitializeComponent, which must run before any control is used.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows;

using Core;

using System.Windows.Interop;

namespace MarkKun3
{
    /// <summary>
    /// Interaction logic for FormSubjectSetting.xaml
    /// </summary>
    public partial class FormSubjectSetting : Window
	{
		public FormSubjectSetting()
		{
			InitializeComponent();
		}

		private void lviewSubject_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}
	}
}
