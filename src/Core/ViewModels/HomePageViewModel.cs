/*
 * Holds a loading flag and a status text for the home page and raises PropertyChanged so bound
 * views update, with Current as a single static instance that all callers can share.
 */
using System.ComponentModel;
using DipendenteAppCross.Properties;

namespace DipendenteAppCross.Core.ViewModels
{
    public class HomePageViewModel : INotifyPropertyChanged
    {
        private bool _isLoading;
        /// <summary>
        /// Starts with the resource string LblDownProgress until a caller assigns another text.
        /// </summary>
        private string _IsLoaded = Resources.LblDownProgress;

        public static HomePageViewModel Current = new HomePageViewModel();

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoading)));
                }
            }
        }

        public string IsLoaded
        {
            get { return _IsLoaded; }
            set
            {
                // Unlike IsLoading, assigning an unchanged value still raises PropertyChanged.
                _IsLoaded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoaded)));
            }
        }
    }
}
