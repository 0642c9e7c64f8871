/*
 * NotifyPropertyChanged fills in the calling member's name through CallerMemberName, so property
 * setters call it with no argument and bindings refresh that property.
 */
using System.ComponentModel;

namespace WpfAppUpdaterTest1.ViewModels
{
    public class NotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
