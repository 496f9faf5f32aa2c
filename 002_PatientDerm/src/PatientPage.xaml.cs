/*
 * Shows one patient's receptions and lets the user open, add, edit, delete, filter and compare
 * them, with the selected patient, the selected reception and a reload flag kept in the shared
 * DataStorage. The patient constructor makes the patient current and raises reloadData, so the
 * next OnAppearing starts loadReceptions. That load fetches the patient's reception ids, then each
 * reception and its photos, and adds them to the current patient before binding a new view model.
 * Edit and delete act only on records whose request flag is set. Ticking a reception's checkbox
 * adds its photos to the patient's compare set or takes them out.
 */
using ElbeRel;
using ElbeRel.Masks;
using ElbeRel.Model;
using ElbeRel.RefitHandler;
using ElbeRel.ReceptionViews;
using static ElbeRel.Singletones.CurrentDataStorage;
using ElbeRel.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PatientDerm
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientPage : ContentPage
    {
        /// <summary>
        /// Shared by the four navigation handlers: it is cleared before a push and set again once
        /// the push completes, so a second tap during a push is ignored.
        /// </summary>
        bool CanNavigate = true;
        public PatientPage()
        {
            InitializeComponent();
        }
        public PatientPage(Patient patient)
        {
            InitializeComponent();
            DataStorage.CurrentPatient = patient;
            DataStorage.reloadData = true;
            // Every reception starts outside compare mode, and the compare photo set is emptied to
            // match, so no photos stay selected from an earlier visit to the page.
            foreach (Reception reception in DataStorage.CurrentPatient.receptions)
            {
                reception.compareMode = false;
            }
            DataStorage.CurrentPatient.receptionPhotos.Clear();
        }
        private async void loadReceptions()
        {
            var data = new Dictionary<string, object>
                {
                    {"id", DataStorage.CurrentPatient.Id },
                    {"authToken", DermatologService.token }
                };

            try
            {
                Patient patient = await DermatologService.DermatologRestService.GetPatientP(data);
                // Negating the comparison sorts ids in descending order, so [3, 7, 5] becomes [7,
                // 5, 3] and the highest id is fetched and added first.
                patient.ReceptionsIds.Sort((int x, int y) => x.CompareTo(y) * -1);
                // Both lists are cleared only after the patient request succeeds, so a failed
                // first call leaves the earlier data in place.
                DataStorage.CurrentPatient.receptions.Clear();
                DataStorage.CurrentPatient.receptionPhotos.Clear();
                foreach (int recId in patient.ReceptionsIds)
                {
                    Dictionary<string, object> receptionData = new Dictionary<string, object>
                    {
                        { "id",  recId},
                        { "authToken", DermatologService.token }
                    };

                    Reception reception = await DermatologService.DermatologRestService.GetReception(receptionData);

                    // A reception without photo ids calls saveFile; one with ids gets its photos
                    // fetched first and then calls saveData.
                    if (string.IsNullOrEmpty(reception.imgId))
                    {
                        reception.saveFile();
                    }
                    else
                    {
                        // The last character is dropped before splitting, so an imgId of "12,15,"
                        // yields the ids 12 and 15, each fetched with its own request.
                        string[] photoIds = reception.imgId.Remove(reception.imgId.Length - 1).Split(',');
                        foreach (string id in photoIds)
                        {
                            var photoData = new Dictionary<string, object>
                            {
                             {"id", int.Parse(id) },
                             {"authToken", DermatologService.token }
                            };
                            ReceptionPhoto photo = await DermatologService.DermatologRestService.GetReceptionPhoto(photoData);

                            // The stream factory decodes photo.img each time the image source opens a
                            // stream, so the base64 text must stay on the photo for as long as the
                            // image can be shown.
                            photo.xamarinImage.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(photo.img)));
                            reception.receptionPhotos.Add(photo);
                        }
                    }
                    reception.saveData();
                    DataStorage.CurrentPatient.AddReception(reception);
                }
                // Set after the loop, so the page binds to a view model built once every fetched
                // reception has been added.
                BindingContext = new PatientPageViewModel();
            }
            catch (Refit.ValidationApiException)
            {
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);

            }
            catch (Refit.ApiException)
            {
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);

            }
            catch (System.Net.Http.HttpRequestException)
            {
            }
        }
        async void OnAddReception(object sender, EventArgs a)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                // The false argument opens the page for a new request; Handle_Edit passes true for
                // an existing one.
                await Navigation.PushAsync(new AddingRequestPage(false));
                CanNavigate = true;

            }
        }
        async void Handle_Edit(object sender, EventArgs e)
        {
            var mi = sender as Xamarin.Forms.MenuItem;
            var reception = mi?.BindingContext as Reception;
            // Only request records can be edited, and only while the doctor's recommendation text
            // equals the specification_required resource string. In every other case an alert is
            // shown.
            if (reception.request)
            {
                if (string.Equals(reception.DoctorRecommendations.Recommendations, Resource.specification_required))
                {
                    // Set before the push so the opened page can read the reception being edited.
                    DataStorage.CurrentReception = reception;
                    await Navigation.PushAsync(new AddingRequestPage(true));
                }
                else
                {
                    await DisplayAlert("Ошибка обновления запроса", "Запрос не нуждается в уточнении", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Ошибка обновления визита", "Нельзя изменять визит", "Ok");
            }
        }
        async void Handle_Delete(object sender, EventArgs e)
        {
            var mi = sender as Xamarin.Forms.MenuItem;
            var reception = mi?.BindingContext as Reception;
            if (reception.request)
            {
                // Declining the confirmation returns before any server call.
                if (!await DisplayAlert("Удаление записи", "Вы уверены?", Resource.yes, Resource.no)) return;

                var data = new Dictionary<string, object>
                    {
                        { "id",  reception.id},
                        { "authToken", DermatologService.token }
                    };
                try
                {
                    // The server's answer is judged by the Status field in the returned MetaData.
                    // Only 200 removes the reception locally, and any other value shows the
                    // server's message.
                    MetaData response = await DermatologService.DermatologRestService.DeleteReception(data);
                    if (response.Status == 200)
                    {
                        DataStorage.CurrentPatient.DeleteReception(reception);
                        // The list shows a filtered copy, so it is built anew without the record.
                        BindingContext = new PatientPageViewModel();
                    }
                    else
                    {
                        await DisplayAlert("Ошибка удаления приёма", response.Message, "Ok");
                    }
                }
                catch (Refit.ValidationApiException)
                {
                    await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
                    return;
                }
                catch (Refit.ApiException)
                {
                    await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
                    return;
                }
                catch (System.Net.Http.HttpRequestException)
                {
                    // Unlike the load, a network failure during delete raises the same connection
                    // alert as the API errors.
                    await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
                    return;
                }
            }
            else
            {
                // Records whose request flag is not set cannot be deleted from this page.
                await DisplayAlert("Ошибка удаления визита", "Нельзя удалить визит", "Ok");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // loadReceptions is async void and is not awaited, so the flag is reset and the
            // binding context is set while the load is still running, and again when it ends.
            if (DataStorage.reloadData)
            {
                loadReceptions();
                DataStorage.reloadData = false;
            }
            // Runs on every appearance, reloaded or not, so changes made on pages pushed from here
            // show when the user returns.
            BindingContext = new PatientPageViewModel();
        }
        async void OnPhotoSelected(object sender, ItemTappedEventArgs e)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                // The tapped photo is passed with the patient's whole compare set, which
                // CheckBox_CheckedChanged fills.
                await Navigation.PushAsync(new PhotoPage((ReceptionPhoto)e.Item, DataStorage.CurrentPatient.receptionPhotos));
                CanNavigate = true;
            }
        }
        async void ReceptionListView_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                // The tapped item becomes the shared current reception before the next page opens.
                // Requests open RequestPage, and other receptions open ViewingReceptionPage.
                DataStorage.CurrentReception = e.Item as Reception;
                if (DataStorage.CurrentReception.request)
                {
                    await Navigation.PushAsync(new RequestPage(true));
                }
                else
                {
                    await Navigation.PushAsync(new ViewingReceptionPage());
                }
                CanNavigate = true;
            }
        }
        async void OnFilter(object sender, System.EventArgs e)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                await Navigation.PushAsync(new ReceptionFilterPage());
                CanNavigate = true;
            }
        }

        void CheckBox_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            // A sender that is not a checkbox, or one bound to something other than a Reception,
            // is ignored.
            Reception reception = (sender as CheckBox)?.BindingContext as Reception;
            if (reception is object)
            {
                if (reception.compareMode)
                {
                    foreach (var photo in reception.receptionPhotos)
                    {
                        // Photos are matched by Id, so a reception that is checked again does not
                        // add its photos twice.
                        if (DataStorage.CurrentPatient.receptionPhotos.FirstOrDefault(u => u.Id == photo.Id) == null)
                        {
                            // Each added photo is stamped with its reception's date.
                            photo.Date = reception.Date;
                            DataStorage.CurrentPatient.receptionPhotos.Add(photo);
                        }
                    }
                }
                else
                {
                    foreach (var photo in reception.receptionPhotos)
                    {
                        // Unchecking removes the reception's photo objects from the compare set.
                        DataStorage.CurrentPatient.receptionPhotos.Remove(photo);
                    }
                }
            }
        }
    }
}
