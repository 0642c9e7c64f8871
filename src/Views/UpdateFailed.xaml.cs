/*
 * Hosts the update-failed page, creating a new UpdateFailedVM as its data context.
 */
using System.Windows.Controls;
using WpfAppUpdaterTest1.ViewModels;

namespace WpfAppUpdaterTest1.Views
{
    public partial class UpdateFailed : UserControl
    {
        public UpdateFailed()
        {
            InitializeComponent();
            DataContext = new UpdateFailedVM();
        }
    }
}
