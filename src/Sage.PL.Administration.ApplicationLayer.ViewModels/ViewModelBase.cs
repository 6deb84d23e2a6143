/*
 * Base for view models: derived setters call OnPropertyChanged to raise PropertyChanged, and
 * nothing is raised when there are no subscribers.
 */
using System.ComponentModel;

namespace Sage.PL.Administration.ApplicationLayer.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
