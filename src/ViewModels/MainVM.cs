/*
 * Holds the page to display as a bindable UserControl, set initially from the constructor
 * argument. Assigning a different control raises PropertyChanged.
 */
using System.Windows.Controls;

namespace WpfAppUpdaterTest1.ViewModels
{
    public class MainVM : NotifyBase
    {
        #region 属性信息

        private UserControl content;
        public UserControl Content
        {
            get { return content; }
            set
            {
                if (value != content)
                {
                    content = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion 属性信息
        public MainVM(UserControl userControl)
        {
            Content = userControl;
        }
    }
}
