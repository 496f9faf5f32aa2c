/*
 * Exposes the current reception's start as a date and as formatted text for a date page. The
 * constructor seeds the backing field directly, so construction raises no notifications, and it
 * requires DataStorage.CurrentReception to be non-null.
 */
using static ElbeRel.Singletones.CurrentDataStorage;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ElbeRel.ViewModels
{
    class ReceptionDatePageViewModel : INotifyPropertyChanged
    {
        DateTime _currentDateTime;
        public DateTime CurrentDateTime
        {
            get => _currentDateTime;
            set
            {
                // Equal values return early, so the formatted string is re-announced only when the
                // date actually changes.
                if (DateTime.Equals(_currentDateTime, value))
                {
                    return;
                }
                _currentDateTime = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CurrentDateTimeString));
            }
        }
        public string CurrentDateTimeString
        {
            // The format is a two-digit day, the full month name in the current culture, a comma,
            // and a four-digit year. Setting CurrentDateTime notifies this string too.
            get => _currentDateTime.ToString("dd MMMM, yyyy");
        }
        public ReceptionDatePageViewModel()
        {
            // Writing the field instead of the property avoids notifying before anyone could have
            // subscribed.
            _currentDateTime = DataStorage.CurrentReception.ReceptionBegin;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both notifications from the CurrentDateTime setter pass through here. With no
        /// subscribers, nothing is raised.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
