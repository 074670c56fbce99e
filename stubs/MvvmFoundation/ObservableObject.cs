// Stand-in for the ObservableObject of the MvvmFoundation library, which NuGet does not serve:
// only the members this program calls.
using System.ComponentModel;

namespace MvvmFoundation
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
