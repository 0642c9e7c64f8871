/*
 * Creates the window that hosts one updater page at a time. It registers itself in UpdateData so
 * view models can swap its MainContent, then starts on the version check page.
 */
using System.Windows;
using WpfAppUpdaterTest1.Helpers;
using WpfAppUpdaterTest1.ViewModels;

namespace WpfAppUpdaterTest1.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            //CheckVersionVM在第一次await之前就可能切换MainContent
            UpdateData.GetInstance().MainWindow = this;
            DataContext = new MainVM(new CheckVersion());
        }
    }
}
