/*
 * Supplies the option lists and selection state for a form that records a reception. Fixed option
 * lists are built from Resource strings in field initializers. Those run before the constructor
 * body, so the constructor can copy several of them into Available* observable collections and
 * pair each with an empty Selected* collection. Each Selected* setter moves a CollectionChanged
 * subscription from the old collection to the new one. Because of that, adding or removing a
 * single item raises PropertyChanged for that property, just as replacing the whole collection
 * does. Photos start as a copy of the current reception's photos, or empty when there is no
 * current reception.
 */
using ElbeRel.Model;
using static ElbeRel.Singletones.CurrentDataStorage;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ElbeRel.ViewModels
{
    /// <summary>
    /// Every notifying setter in this class returns early when the new value Equals the current
    /// one. For these collection types that is a reference comparison, so assigning the same
    /// instance again raises nothing.
    /// </summary>
    public class AddingReceptionPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Getter-only option lists like this one return the same List instance on every read and
        /// never raise PropertyChanged, so code that edits their contents sends no change
        /// notification.
        /// </summary>
        public List<string> WhatDisturbs
        {
            get => _whatDisturbs;
        }
        public List<string> WhatToDo
        {
            get => _whatToDo;
        }
        public List<string> Prevalence
        {
            get => _prevalence;
        }
        public List<string> ShapeStrings
        {
            get => _shapeStrings;
        }
        public List<string> Configuration
        {
            get => _configuration;
        }
        public List<string> Surface
        {
            get => _surface;
        }
        /// <summary>
        /// Unlike its neighbours this list is an ObservableCollection, so edits to its items raise
        /// CollectionChanged even though the property itself never notifies.
        /// </summary>
        public ObservableCollection<string> Consistency
        {
            get => _consistency;
        }
        public List<string> Grouping
        {
            get => _grouping;
        }
        public List<string> DynamicObservation
        {
            get => _dynamicObservation;
        }
        public List<string> Mode
        {
            get => _mode;
        }
        /// <summary>
        /// CurrentReception is needed only for the photos. When it is null the photo collection
        /// starts empty instead of the constructor failing.
        /// </summary>
        public AddingReceptionPageViewModel()
        {
            if (DataStorage.CurrentReception != null)
            {
                // The ObservableCollection constructor copies the items, so adding or removing
                // photos here leaves the reception's own receptionPhotos collection unchanged.
                ReceptionPhotos = new ObservableCollection<ReceptionPhoto>(DataStorage.CurrentReception.receptionPhotos);
            }
            else
            {
                ReceptionPhotos = new ObservableCollection<ReceptionPhoto>();
            }
            // Each Available collection is a new ObservableCollection filled from its source list,
            // so removing an option from it does not alter the backing list.
            AvailableLocalization = new ObservableCollection<string>(_localization);
            AvailablePrimary_m_e = new ObservableCollection<string>(primary_m_e);
            AvailableSecond_m_e = new ObservableCollection<string>(second_m_e);
            AvailableColor = new ObservableCollection<string>(color);
            AvailableDestructions = new ObservableCollection<string>(Destructions);
            Availablesurgical_excision = new ObservableCollection<string>(Destructions);
            // Assigning through the setters rather than the fields is what attaches the
            // CollectionChanged handlers. Writing the fields directly would leave item-level
            // changes unreported.
            SelectedLocalization = new ObservableCollection<string>();
            SelectedPrimary_m_e = new ObservableCollection<string>();
            SelectedSecond_m_e = new ObservableCollection<string>();
            SelectedColor = new ObservableCollection<string>();
            SelectedDestructions = new ObservableCollection<string>();
            Selectedsurgical_excision = new ObservableCollection<string>();
        }

        /// <summary>
        /// Option strings are read from Resource once, while the instance is initialised. An
        /// existing view model keeps the text it read then.
        /// </summary>
        List<string> _whatDisturbs = new List<string>()
        {
            Resource.itch, Resource.burning, Resource.changing_size, Resource.changing_color, Resource.other
        };
        List<string> _whatToDo = new List<string>()
        {
            Resource.visit_required, Resource.specification_required, Resource.other
        };
        List<string> _prevalence = new List<string>()
        {
            Resource.limitedProcess, Resource.spreadProcess, Resource.generalizedProcess
        };
        /// <summary>
        /// This list has no public getter of its own; bindings see it only through the
        /// AvailableLocalization copy made in the constructor.
        /// </summary>
        List<string> _localization = new List<string>()
        {
            Resource.face, Resource.oral_cavity_lips, Resource.hair, Resource.neck, Resource.shoulder, Resource.axillary_folds,
            Resource.forearm, Resource.hand, Resource.chest, Resource.belly, Resource.back, Resource.buttock, Resource.inguinal_folds,
            Resource.thigh, Resource.drumstick, Resource.foot
        };

        /// <summary>
        /// Like second_m_e and color below, this list reaches bindings only through the Available
        /// copy made in the constructor, not directly.
        /// </summary>
        List<string> primary_m_e = new List<string>()
        {
            Resource.spot, Resource.blister, Resource.papule, Resource.plaque, Resource.knot, 
            Resource.hillock, Resource.bladder, Resource.bubble, Resource.pustule, Resource.absent
        };
        List<string> second_m_e = new List<string>
        {
            Resource.scale, Resource.crust, Resource.crack, Resource.excoriation, Resource.erosion,
            Resource.ulcer, Resource.vegetation, Resource.lichenification, Resource.hyperpigmentation,
            Resource.depigmentation, Resource.absent
        };

        List<string> color = new List<string>()
        {
            Resource.healthy, Resource.red, Resource.lightRed, Resource.darkRed, Resource.pink,
            Resource.palePink, Resource.brightPink, Resource.orange, Resource.salmon, Resource.yellow,
            Resource.liquid, Resource.paleBluish, Resource.blue, Resource.cyan, Resource.violet,
            Resource.purple, Resource.brown, Resource.lightBrown, Resource.darkBrown, Resource.black
        };

        List<string> _shapeStrings = new List<string>()
        {
            Resource.flatShape, Resource.coneShape, Resource.semiSphericalShape
        };
        List<string> _configuration = new List<string>()
        {
            Resource.round, Resource.oval, Resource.polygonal, Resource.polycyclic, Resource.smallFestonous, Resource.largeFestonnaya
        };
        List<string> _surface = new List<string>()
        {
            Resource.smooth, Resource.shiny, Resource.rough, Resource.scaly, Resource.hilly
        };
        ObservableCollection<string> _consistency = new ObservableCollection<string>()
        {
            Resource.soft, Resource.dense, Resource.tightlyElastic, Resource.hard, Resource.woody
        };
        List<string> _grouping = new List<string>()
        {
            Resource.inRings, Resource.arcs, Resource.pair, Resource.beAbsent
        };
        List<string> _dynamicObservation = new List<string>()
        {
            Resource.improvement, Resource.deterioration, Resource.considerable_improvement, Resource.considerable_deterioration,
            Resource.without_dynamics
        };
        List<string> _mode = new List<string>()
        {
            Resource.common, Resource.ward, Resource.bed
        };
        /// <summary>
        /// Destructions is the source list copied into AvailableDestructions by the constructor.
        /// </summary>
        List<string> Destructions = new List<string>
        {
            Resource.chemicalDestruction, Resource.cryodestruction, Resource.electrocoagulation,
            Resource.radioWaveDestruction, Resource.laserDestruction
        };

        /// <summary>
        /// Available* setters only swap the reference and notify. They do not touch the matching
        /// Selected* collection, so items already selected stay selected even if they are no longer
        /// offered.
        /// </summary>
        ObservableCollection<string> _availablePrimary_m_e;
        public ObservableCollection<string> AvailablePrimary_m_e
        {
            get => _availablePrimary_m_e;
            set
            {
                if (Equals(_availablePrimary_m_e, value))
                {
                    return;
                }
                _availablePrimary_m_e = value;
                OnPropertyChanged();
            }
        }

        ObservableCollection<string> _selectedPrimary_m_e;
        public ObservableCollection<string> SelectedPrimary_m_e
        {
            get => _selectedPrimary_m_e;
            set
            {
                // The order is: skip an identical reference, detach from the old collection,
                // store, attach to the new one, notify. Detaching first matters, because otherwise
                // a discarded collection would keep raising PropertyChanged for this property.
                if (Equals(value, _selectedPrimary_m_e))
                {
                    return;
                }
                if (_selectedPrimary_m_e != null)
                {
                    _selectedPrimary_m_e.CollectionChanged -= SelectedPrimary_m_eCollectionChanged;
                }
                _selectedPrimary_m_e = value;
                // Null is accepted: the old handler is removed, nothing is attached, and the
                // property then reads null.
                if (value != null)
                {
                    _selectedPrimary_m_e.CollectionChanged += SelectedPrimary_m_eCollectionChanged;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Forwards every add, remove, replace, move or reset on the selected collection as
        /// PropertyChanged for SelectedPrimary_m_e. The name is passed explicitly because
        /// CallerMemberName would otherwise supply this handler's name.
        /// </summary>
        void SelectedPrimary_m_eCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SelectedPrimary_m_e));
        }

        ObservableCollection<string> _availableSecond_m_e;
        public ObservableCollection<string> AvailableSecond_m_e
        {
            get => _availableSecond_m_e;
            set
            {
                if (Equals(_availableSecond_m_e, value))
                {
                    return;
                }
                _availableSecond_m_e = value;
                OnPropertyChanged();
            }
        }

        ObservableCollection<string> _selectedSecond_m_e;
        /// <summary>
        /// Same swap-and-resubscribe pattern as SelectedPrimary_m_e, keeping at most one handler on
        /// whichever collection is current.
        /// </summary>
        public ObservableCollection<string> SelectedSecond_m_e
        {
            get => _selectedSecond_m_e;
            set
            {
                if (Equals(value, _selectedSecond_m_e))
                {
                    return;
                }
                if (_selectedSecond_m_e != null)
                {
                    _selectedSecond_m_e.CollectionChanged -= SelectedSecond_m_eCollectionChanged;
                }
                _selectedSecond_m_e = value;
                if (value != null)
                {
                    _selectedSecond_m_e.CollectionChanged += SelectedSecond_m_eCollectionChanged;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Item changes are reported under the property name rather than as a separate event, so
        /// one listener covers both replacement and edits.
        /// </summary>
        void SelectedSecond_m_eCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SelectedSecond_m_e));
        }

        ObservableCollection<string> _availableColor;
        public ObservableCollection<string> AvailableColor
        {
            get => _availableColor;
            set
            {
                if (Equals(_availableColor, value))
                {
                    return;
                }
                _availableColor = value;
                OnPropertyChanged();
            }
        }

        ObservableCollection<string> _selectedColor;
        /// <summary>
        /// Selections made on the colour list follow the same rule: a handler is attached only to
        /// the collection currently stored.
        /// </summary>
        public ObservableCollection<string> SelectedColor
        {
            get => _selectedColor;
            set
            {
                if (Equals(value, _selectedColor))
                {
                    return;
                }
                if (_selectedColor != null)
                {
                    _selectedColor.CollectionChanged -= SelectedColorCollectionChanged;
                }
                _selectedColor = value;
                if (value != null)
                {
                    _selectedColor.CollectionChanged += SelectedColorCollectionChanged;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The handler's name is pinned with nameof so that listeners see SelectedColor and not the
        /// method's own name.
        /// </summary>
        void SelectedColorCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SelectedColor));
        }

        ObservableCollection<string> _availableDestructions;
        public ObservableCollection<string> AvailableDestructions
        {
            get => _availableDestructions;
            set
            {
                if (Equals(_availableDestructions, value))
                {
                    return;
                }
                _availableDestructions = value;
                OnPropertyChanged();
            }
        }

        ObservableCollection<string> _selectedDestructions;
        /// <summary>
        /// Removing the handler from the previous collection before storing keeps an old selection
        /// from reporting changes under this property.
        /// </summary>
        public ObservableCollection<string> SelectedDestructions
        {
            get => _selectedDestructions;
            set
            {
                if (Equals(value, _selectedDestructions))
                {
                    return;
                }
                if (_selectedDestructions != null)
                {
                    _selectedDestructions.CollectionChanged -= SelectedDestructionsCollectionChanged;
                }
                _selectedDestructions = value;
                if (value != null)
                {
                    _selectedDestructions.CollectionChanged += SelectedDestructionsCollectionChanged;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each item change on SelectedDestructions produces one PropertyChanged with the
        /// property's name.
        /// </summary>
        void SelectedDestructionsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SelectedDestructions));
        }

        ObservableCollection<string> _availablesurgical_excision;
        public ObservableCollection<string> Availablesurgical_excision
        {
            get => _availablesurgical_excision;
            set
            {
                if (Equals(_availablesurgical_excision, value))
                {
                    return;
                }
                _availablesurgical_excision = value;
                OnPropertyChanged();
            }
        }

        ObservableCollection<string> _selectedsurgical_excision;
        /// <summary>
        /// Same pattern as the other Selected* properties: reference check, move the handler,
        /// notify.
        /// </summary>
        public ObservableCollection<string> Selectedsurgical_excision
        {
            get => _selectedsurgical_excision;
            set
            {
                if (Equals(value, _selectedsurgical_excision))
                {
                    return;
                }
                if (_selectedsurgical_excision != null)
                {
                    _selectedsurgical_excision.CollectionChanged -= Selectedsurgical_excisionCollectionChanged;
                }
                _selectedsurgical_excision = value;
                if (value != null)
                {
                    _selectedsurgical_excision.CollectionChanged += Selectedsurgical_excisionCollectionChanged;
                }
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Reports item-level edits on this selection under the property's name.
        /// </summary>
        void Selectedsurgical_excisionCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Selectedsurgical_excision));
        }

        ObservableCollection<string> _availableLocalization;
        public ObservableCollection<string> AvailableLocalization
        {
            get => _availableLocalization;
            set
            {
                if (Equals(_availableLocalization, value))
                {
                    return;
                }
                _availableLocalization = value;
                OnPropertyChanged();
            }
        }

        ObservableCollection<string> _selectedLocalization;
        /// <summary>
        /// The constructor's assignment of an empty collection goes through here, which attaches
        /// the handler before any item is added.
        /// </summary>
        public ObservableCollection<string> SelectedLocalization
        {
            get => _selectedLocalization;
            set
            {
                if (Equals(value, _selectedLocalization))
                {
                    return;
                }
                if (_selectedLocalization != null)
                {
                    _selectedLocalization.CollectionChanged -= SelectedLocalizationCollectionChanged;
                }
                _selectedLocalization = value;
                if (value != null)
                {
                    _selectedLocalization.CollectionChanged += SelectedLocalizationCollectionChanged;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Adding one body area to SelectedLocalization raises exactly one PropertyChanged named
        /// SelectedLocalization.
        /// </summary>
        void SelectedLocalizationCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SelectedLocalization));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When setters call this without arguments, CallerMemberName fills propertyName with the
        /// calling property's name. The null-conditional invoke does nothing when there are no
        /// subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        ObservableCollection<ReceptionPhoto> receptionPhotos;
        /// <summary>
        /// No CollectionChanged handler is attached here, so only replacing the collection raises
        /// PropertyChanged for ReceptionPhotos. Item edits are visible only through the
        /// collection's own events.
        /// </summary>
        public ObservableCollection<ReceptionPhoto> ReceptionPhotos
        {
            get => receptionPhotos;
            set
            {
                if (Equals(receptionPhotos, value))
                {
                    return;
                }
                receptionPhotos = value;
                OnPropertyChanged();
            }
        }
    }
}
