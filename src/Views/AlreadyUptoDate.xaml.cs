/*
 * Shows the up-to-date page, bound directly to the shared UpdateData singleton.
 */
using System.Windows.Controls;
using WpfAppUpdaterTest1.Helpers;

namespace WpfAppUpdaterTest1.Views
{
    public partial class AlreadyUptoDate : UserControl
    {
        public AlreadyUptoDate()
        {
            InitializeComponent();
            DataContext = UpdateData.GetInstance();
        }
    }
}
