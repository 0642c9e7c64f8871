/*
 * Hosts the pre-update page, giving it a fresh BeforeUpdateVM each time it is built.
 */
using System.Windows.Controls;
using WpfAppUpdaterTest1.ViewModels;

namespace WpfAppUpdaterTest1.Views
{
    public partial class BeforeUpdate : UserControl
    {
        public BeforeUpdate()
        {
            InitializeComponent();
            DataContext = new BeforeUpdateVM();
        }
    }
}
