using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SerenityCompanion.ViewModels
{
    /// <summary>
    /// Base of the view models: property change notification, and a request to close the view
    /// that carries the dialog result.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<bool> RequestClose;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        protected void OnRequestClose(bool dialogResult)
        {
            RequestClose?.Invoke(this, dialogResult);
        }

        /// <summary>
        /// Called when the view is closing.
        /// </summary>
        public virtual void OnClosing()
        {
        }
    }
}
