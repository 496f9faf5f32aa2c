/*
 * Supplies the option lists and the selection state for a form that records an examination, with
 * every option label taken from Resource strings. Fixed option lists are exposed directly through
 * read-only properties. For localization, primary elements, secondary elements, color and the two
 * destruction sets, the constructor copies a source list into an Available collection and creates
 * an empty Selected collection. Each Selected setter moves its CollectionChanged handler from the
 * old collection to the new one, so adding or removing an item raises PropertyChanged under that
 * property's own name. The photo collection is copied once from DataStorage.CurrentReception at
 * construction, or starts empty when there is no current reception.
 */
using ElbeRel;
using ElbeRel.Model;
using static ElbeRel.Singletones.CurrentDataStorage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PatientDerm.ViewModels
{
    /// <summary>
    /// The only shared state read here is DataStorage.CurrentReception, and only once, in the
    /// constructor; after that the instance works solely on its own collections.
    /// </summary>
    class AddingRequestPageViewModel:INotifyPropertyChanged
    {
        //Начало коллекций для заполнения осмотра

        private List<String> _whatDisturbs = new List<string>() { Resource.itch, Resource.burning, Resource.changing_size, Resource.changing_color, Resource.other };
        /// <summary>
        /// The same List instance is returned on every call, and List raises no change events, so
        /// items added to it later would not reach a bound view.
        /// </summary>
        public List<String> WhatDisturbs { get { return _whatDisturbs; } }

        //Первый раздел
        private List<String> _prevalence = new List<string>() { Resource.limitedProcess, Resource.spreadProcess, Resource.generalizedProcess };
        public List<String> Prevalence { get { return _prevalence; } }

        //Второй раздел
        private List<String> _localization = new List<string>() { Resource.face,
            Resource.hair,
            Resource.neck,
            Resource.shoulder,
            Resource.forearm,
            Resource.hand,
            Resource.chest,
            Resource.belly,
            Resource.back,
            Resource.buttock,
            Resource.thigh,
            Resource.drumstick,
            Resource.foot
        };
        //Третий раздел
        private List<String> primary_m_e = new List<string>() { Resource.spot, Resource.blister, Resource.papule, Resource.plaque, Resource.knot, Resource.hillock, Resource.bladder, Resource.bubble, Resource.pustule, Resource.absent };
        /// <summary>
        /// Both element lists end with Resource.absent, so the absent choice appears among the
        /// primary and the secondary elements alike.
        /// </summary>
        private List<String> second_m_e = new List<string>() { Resource.scale, Resource.crust,Resource.crack, Resource.excoriation, Resource.erosion, Resource.ulcer, Resource.vegetation, Resource.lichenification, Resource.absent };
        //Четвертый раздел
        private List<String> color = new List<string>() { Resource.healthy, Resource.red, Resource.lightRed, Resource.darkRed, Resource.pink, Resource.palePink, Resource.brightPink, Resource.orange, Resource.salmon, Resource.yellow, Resource.liquid, Resource.paleBluish, Resource.blue, Resource.cyan, Resource.violet, Resource.purple, Resource.brown, Resource.lightBrown, Resource.darkBrown, Resource.black };
        //Пятый раздел

        private List<String> _shapeStrings = new List<string>() { Resource.flatShape, Resource.coneShape, Resource.semiSphericalShape };
        private List<String> _configuration = new List<string>() { Resource.round, Resource.oval, Resource.polygonal, Resource.polycyclic, Resource.smallFestonous, Resource.largeFestonnaya };
        private List<String> _surface = new List<string>() { Resource.smooth, Resource.shiny, Resource.rough, Resource.scaly, Resource.hilly };
        /// <summary>
        /// Unlike the lists around it, this is an ObservableCollection, so items added or removed
        /// after construction are announced to bound controls; changes to the plain List fields are
        /// not.
        /// </summary>
        private ObservableCollection<String> _consistency = new ObservableCollection<string>() { Resource.soft, Resource.dense, Resource.tightlyElastic, Resource.hard, Resource.woody };
        /// <summary>
        /// Grouping ends with Resource.beAbsent, a different key from the Resource.absent used by
        /// the element lists.
        /// </summary>
        private List<String> _grouping = new List<string>() { Resource.inRings, Resource.arcs,Resource.pair,Resource.beAbsent };
        private List<String> _dynamicObservation = new List<string>() { Resource.improvement,Resource.deterioration,Resource.considerable_improvement,Resource.considerable_deterioration,Resource.without_dynamics};
        private List<String> _mode = new List<string>() { Resource.common,Resource.ward, Resource.bed };

        /// <summary>
        /// These getters hand out the backing fields themselves, so a caller that edits a returned
        /// list edits the single list every binding to this view model shares.
        /// </summary>
        public List<String> ShapeStrings { get { return _shapeStrings; } }
        public List<String> Configuration { get { return _configuration; } }
        public List<String> Surface { get { return _surface; } }
        public ObservableCollection<String> Consistency { get { return _consistency; } }
        public List<String> Grouping { get { return _grouping; } }
        public List<String> DynamicObservation { get { return _dynamicObservation; } }
        public List<String> Mode { get { return _mode; } }

        //шестой раздел
        List<String> Destructions = new List<string>() { Resource.chemicalDestruction, Resource.cryodestruction,Resource.electrocoagulation,Resource.radioWaveDestruction,Resource.laserDestruction};


        //конец коллекций для заполнения осмотра

        public AddingRequestPageViewModel()
        {
            //если есть осмотр, то получить список фотографий
            if (DataStorage.CurrentReception!=null)
                ReceptionPhotos = new ObservableCollection<ReceptionPhoto>(DataStorage.CurrentReception.receptionPhotos);
            else
                ReceptionPhotos = new ObservableCollection<ReceptionPhoto>();

            // The ObservableCollection constructor copies the items, so removing an entry from an
            // Available collection leaves the source list intact, and each new view model starts
            // with the full set again.
            AvailableLocalization = new ObservableCollection<string>(_localization);
            AvailablePrimary_m_e = new ObservableCollection<string>(primary_m_e);
            AvailableSecond_m_e = new ObservableCollection<string>(second_m_e);
            AvailableColor = new ObservableCollection<string>(color);
            AvailableDestructions = new ObservableCollection<string>(Destructions);
            // Both destruction-related Available collections are built from the Destructions list,
            // each as a separate copy, so removing an item from one does not change the other.
            Availablesurgical_excision = new ObservableCollection<string>(Destructions);

            // Assigned through the setters rather than the fields so that each empty collection
            // gets its CollectionChanged handler attached; writing the fields directly would leave
            // later adds and removes unannounced.
            SelectedLocalization = new ObservableCollection<string>();
            SelectedPrimary_m_e = new ObservableCollection<string>();
            SelectedSecond_m_e = new ObservableCollection<string>();
            SelectedColor = new ObservableCollection<string>();
            SelectedDestructions = new ObservableCollection<string>();
            Selectedsurgical_excision = new ObservableCollection<string>();
        }

        private ObservableCollection<string> _availablePrimary_m_e;
        public ObservableCollection<string> AvailablePrimary_m_e
        {
            get => _availablePrimary_m_e;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // assigning the same instance raises nothing, while a new instance holding
                // identical items still notifies.
                if (object.Equals(_availablePrimary_m_e, value)) return;
                _availablePrimary_m_e = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<string> _selectedPrimary_m_e;
        public ObservableCollection<string> SelectedPrimary_m_e
        {
            get => _selectedPrimary_m_e;
            set
            {
                if (Equals(value, _selectedPrimary_m_e))
                    return;
                // Detaching from the outgoing collection first stops it from raising notifications
                // for this property after it has been replaced; without this, edits to a discarded
                // collection would still fire PropertyChanged here.
                if (_selectedPrimary_m_e != null)
                    _selectedPrimary_m_e.CollectionChanged -= SelectedPrimary_m_eCollectionChanged;
                _selectedPrimary_m_e = value;
                // A null value is stored but never subscribed, so after such an assignment the
                // getter returns null until a collection is assigned again.
                if (value != null)
                    _selectedPrimary_m_e.CollectionChanged += SelectedPrimary_m_eCollectionChanged;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Re-raises PropertyChanged under the property's name, so bindings that watch the property
        /// itself, not its items, re-evaluate when an item is added, removed or cleared, even
        /// though the reference has not changed.
        /// </summary>
        private void SelectedPrimary_m_eCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SelectedPrimary_m_e));
        }

        private ObservableCollection<string> _availableSecond_m_e;
        public ObservableCollection<string> AvailableSecond_m_e
        {
            get => _availableSecond_m_e;
            set
            {
                if (object.Equals(_availableSecond_m_e, value)) return;
                _availableSecond_m_e = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<string> _selectedSecond_m_e;
        public ObservableCollection<string> SelectedSecond_m_e
        {
            get => _selectedSecond_m_e;
            set
            {
                if (Equals(value, _selectedSecond_m_e))
                    return;
                if (_selectedSecond_m_e != null)
                    _selectedSecond_m_e.CollectionChanged -= SelectedSecond_m_eCollectionChanged;
                _selectedSecond_m_e = value;
                if (value != null)
                    _selectedSecond_m_e.CollectionChanged += SelectedSecond_m_eCollectionChanged;
                OnPropertyChanged();
            }
        }

        private void SelectedSecond_m_eCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SelectedSecond_m_e));
        }

        private ObservableCollection<string> _availableColor;
        public ObservableCollection<string> AvailableColor
        {
            get => _availableColor;
            set
            {
                if (object.Equals(_availableColor, value)) return;
                _availableColor = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<string> _selectedColor;
        public ObservableCollection<string> SelectedColor
        {
            get => _selectedColor;
            set
            {
                if (Equals(value, _selectedColor))
                    return;
                if (_selectedColor != null)
                    _selectedColor.CollectionChanged -= SelectedColorCollectionChanged;
                _selectedColor = value;
                if (value != null)
                    _selectedColor.CollectionChanged += SelectedColorCollectionChanged;
                OnPropertyChanged();
            }
        }

        private void SelectedColorCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SelectedColor));
        }

        private ObservableCollection<string> _availableDestructions;
        public ObservableCollection<string> AvailableDestructions
        {
            get => _availableDestructions;
            set
            {
                if (object.Equals(_availableDestructions, value)) return;
                _availableDestructions = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<string> _selectedDestructions;
        public ObservableCollection<string> SelectedDestructions
        {
            get => _selectedDestructions;
            set
            {
                if (Equals(value, _selectedDestructions))
                    return;
                if (_selectedDestructions != null)
                    _selectedDestructions.CollectionChanged -= SelectedDestructionsCollectionChanged;
                _selectedDestructions = value;
                if (value != null)
                    _selectedDestructions.CollectionChanged += SelectedDestructionsCollectionChanged;
                OnPropertyChanged();
            }
        }

        private void SelectedDestructionsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SelectedDestructions));
        }

        private ObservableCollection<string> _availablesurgical_excision;
        public ObservableCollection<string> Availablesurgical_excision
        {
            get => _availablesurgical_excision;
            set
            {
                if (object.Equals(_availablesurgical_excision, value)) return;
                _availablesurgical_excision = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<string> _selectedsurgical_excision;
        public ObservableCollection<string> Selectedsurgical_excision

        {
            get => _selectedsurgical_excision;
            set
            {
                if (Equals(value, _selectedsurgical_excision))
                    return;
                if (_selectedsurgical_excision != null)
                    _selectedsurgical_excision.CollectionChanged -= Selectedsurgical_excisionCollectionChanged;
                _selectedsurgical_excision = value;
                if (value != null)
                    _selectedsurgical_excision.CollectionChanged += Selectedsurgical_excisionCollectionChanged;
                OnPropertyChanged();
            }
        }

        private void Selectedsurgical_excisionCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Selectedsurgical_excision));
        }
        /// <summary>
        /// _localization, like primary_m_e, second_m_e and color, has no property of its own and
        /// reaches bindings only through the copy held here.
        /// </summary>
        private ObservableCollection<string> _availableLocalization;
        public ObservableCollection<string> AvailableLocalization
        {
            get => _availableLocalization;
            set
            {
                if (object.Equals(_availableLocalization, value)) return;
                _availableLocalization = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<string> _selectedLocalization;
        public ObservableCollection<string> SelectedLocalization
        {
            get => _selectedLocalization;
            set
            {
                if (Equals(value, _selectedLocalization))
                    return;
                if (_selectedLocalization != null)
                    _selectedLocalization.CollectionChanged -= SelectedLocalizationCollectionChanged;
                _selectedLocalization = value;
                if (value != null)
                    _selectedLocalization.CollectionChanged += SelectedLocalizationCollectionChanged;
                OnPropertyChanged();
            }
        }

        private void SelectedLocalizationCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SelectedLocalization));
        }
        /// <summary>
        /// Handlers are invoked on whichever thread changed the property or the collection; nothing
        /// in this class moves the notification to another thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name, so setters call this
        /// with no argument. The CollectionChanged handlers pass nameof explicitly because
        /// otherwise their own method names would be sent.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private ObservableCollection<ReceptionPhoto> receptionPhotos;
        public ObservableCollection<ReceptionPhoto> ReceptionPhotos
        {
            get => receptionPhotos;
            set
            {
                // The photos are a copy made in the constructor, so photos added or removed here
                // are not written back to CurrentReception.receptionPhotos, and later changes
                // there do not appear here.
                if (object.Equals(receptionPhotos, value)) return;
                receptionPhotos = value;
                OnPropertyChanged();
            }
        }
    }
}
