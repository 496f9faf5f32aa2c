/*
 * Keeps one process-wide instance, created on the first read of DataStorage, through which callers
 * share the doctor, patient and reception currently in use and a reloadData flag.
 */
using ElbeRel.Model;

namespace ElbeRel.Singletones
{
    public sealed class CurrentDataStorage
    {
        private static CurrentDataStorage dataStorage;
        /// <summary>
        /// Starts true for a new instance; nothing in this class changes it, so callers set and
        /// clear it themselves.
        /// </summary>
        public bool reloadData = true;
        /// <summary>
        /// Private, so DataStorage is the only way to get an instance.
        /// </summary>
        private CurrentDataStorage() { }

        public static CurrentDataStorage DataStorage
        {
            get
            {
                // Created on the first read; every later read returns this same object with
                // whatever selections it holds.
                if (dataStorage == null)
                {
                    dataStorage = new CurrentDataStorage();
                }
                return dataStorage;
            }
        }

        private Doctor _currentDoctor;
        /// <summary>
        /// All three selections start null until a caller sets them; each setter assigns only when
        /// the new value differs by !=, and setting null clears the selection.
        /// </summary>
        public Doctor CurrentDoctor
        {
            get
            {
                return _currentDoctor;
            }
            set
            {
                if (_currentDoctor != value)
                {
                    _currentDoctor = value;
                }
            }
        }

        private Patient _currentPatient;
        public Patient CurrentPatient
        {
            get
            {
                return _currentPatient;
            }
            set
            {
                if (_currentPatient != value)
                {
                    _currentPatient = value;
                }
            }
        }

        private Reception _currentReception;
        public Reception CurrentReception
        {
            get
            {
                return _currentReception;
            }
            set
            {
                if (_currentReception != value)
                {
                    _currentReception = value;
                }
            }
        }
    }
}
