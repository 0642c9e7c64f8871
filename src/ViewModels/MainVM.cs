using System.Windows.Controls;

namespace WpfAppUpdaterTest1.ViewModels
{
    public class MainVM : NotifyBase
    {
        #region 属性信息

        private System.Windows.Controls.UserControl content;
        public System.Windows.Controls.UserControl Content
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
