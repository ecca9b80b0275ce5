using System.Windows;

namespace ImporterUI
{
    public partial class App : Application
    {
    }
}
