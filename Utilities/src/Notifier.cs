using System.ComponentModel;

namespace Utilities
{
    /// <summary>
    /// Base class for view models: raises PropertyChanged for the name a setter passes.
    /// </summary>
    public class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
