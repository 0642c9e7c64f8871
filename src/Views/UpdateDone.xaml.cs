/*
 * Hosts the update-finished page, creating a new UpdateDoneVM as its data context.
 */
using System.Windows.Controls;
using WpfAppUpdaterTest1.ViewModels;

namespace WpfAppUpdaterTest1.Views
{
    public partial class UpdateDone : UserControl
    {
        public UpdateDone()
        {
            InitializeComponent();
            DataContext = new UpdateDoneVM();
        }
    }
}
