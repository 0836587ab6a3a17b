/*
 * Base for view models: raises PropertyChanged, and when no name is passed, the compiler supplies
 * the calling member's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelroLor.WPFControls.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
