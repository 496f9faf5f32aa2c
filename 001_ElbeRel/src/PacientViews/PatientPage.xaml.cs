/*
 * Shows one patient's receptions and lets the user open, edit, delete, filter and compare them,
 * keeping all state in the shared DataStorage singleton. The constructor swaps in the chosen
 * patient and sets reloadData when it differs from the previous one; OnAppearing then calls
 * loadReceptions, which fetches the patient, each reception and each reception's photos before
 * rebuilding the view model. The add, tap and filter handlers guard their page pushes with
 * CanNavigate. Checking a reception's box copies its photos into the patient's receptionPhotos
 * list, which the photo tap handler hands to PhotoPage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using ElbeRel.Model;
using ElbeRel.RefitHandler;
using ElbeRel.ReceptionViews;
using static ElbeRel.Singletones.CurrentDataStorage;
using ElbeRel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel.PacientViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientPage : ContentPage
    {
        /// <summary>
        /// Cleared while a pushed page is awaited so further taps during the push are ignored; set
        /// back once PushAsync returns.
        /// </summary>
        bool CanNavigate = true;
        /// <summary>
        /// When true, loadReceptions adds only receptions flagged as requests to the current
        /// patient.
        /// </summary>
        bool requestsOnly;

        public PatientPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// With no current patient, or one with a different Id, reloadData is set so OnAppearing
        /// fetches from the server; for the same patient the cached receptions are bound at once.
        /// In every case compare modes are reset and the compare photo list is emptied, so no
        /// selection carries over.
        /// </summary>
        public PatientPage(Patient patient, bool requestPage = false)
        {
            InitializeComponent();
            requestsOnly = requestPage;
            if (DataStorage.CurrentPatient != null)
                if (DataStorage.CurrentPatient.Id != patient.Id)
                    DataStorage.reloadData = true;
                else
                    BindingContext = new PatientPageViewModel();
            else
                DataStorage.reloadData = true;
            DataStorage.CurrentPatient = patient;
            foreach (Reception item in DataStorage.CurrentPatient.receptions)
            {
                item.compareMode = false;
            }
            DataStorage.CurrentPatient.receptionPhotos.Clear();
        }
        /// <summary>
        /// Requests run one after another, each carrying the stored auth token: the patient first,
        /// then every reception, then every photo of that reception.
        /// </summary>
        private async void loadReceptions()
        {

            var content = new Dictionary<string, object>
            {
                { "id", DataStorage.CurrentPatient.Id },
                { "authToken", DermatologService.token }
            };

            try
            {                
                var patient = await DermatologService.DermatologRestService.GetPatient(content);
                // The comparison is negated, so ids sort descending, for example 3, 7, 5 becomes
                // 7, 5, 3, and receptions are fetched and added in that order.
                patient.ReceptionsIds.Sort((x, y) => x.CompareTo(y)*-1);
                // Both lists are emptied before refilling so a reload does not duplicate entries.
                DataStorage.CurrentPatient.receptions.Clear();
                DataStorage.CurrentPatient.receptionPhotos.Clear();
                foreach (var receptionId in patient.ReceptionsIds)
                {
                    var receptionContent = new Dictionary<string, object>
                    {
                        { "id", receptionId },
                        { "authToken", DermatologService.token }
                    };

                    var reception = await DermatologService.DermatologRestService.GetReception(receptionContent);
                    if (!string.IsNullOrEmpty(reception.imgId))
                    {
                        // imgId holds ids each followed by a comma; the last character is dropped
                        // before splitting, so "12,15," becomes "12,15" and then "12" and "15".
                        var photoIds = reception.imgId.Remove(reception.imgId.Length - 1).Split(',');
                        foreach (var photoId in photoIds)
                        {
                            var photoContent = new Dictionary<string, object>
                            {
                                { "id", int.Parse(photoId) },
                                { "authToken", DermatologService.token }
                            };

                            var photo = await DermatologService.DermatologRestService.GetReceptionPhoto(photoContent);
                            // The stream factory decodes the base64 text into a fresh MemoryStream
                            // each time the image source is read.
                            photo.xamarinImage.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(photo.img)));
                            reception.receptionPhotos.Add(photo);
                        }
                    }
                    else
                    {
                        reception.saveFile();
                    }

                    reception.saveData();
                    // In request mode a reception that is not a request is skipped; the loop goes on
                    // with the rest.
                    if (requestsOnly && !reception.request)
                        continue;
                    DataStorage.CurrentPatient.AddReception(reception);
                }
                // Built only after every reception is in place, so the list shows the fetched
                // data.
                BindingContext = new PatientPageViewModel();
            }
            catch (Refit.ValidationApiException ex)
            {
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
            catch (Refit.ApiException ex)
            {
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
            catch (HttpRequestException ex)
            {
                // A transport failure ends loading with no alert, keeping the receptions added
                // before it and skipping the view model rebuild.
                return;
            }
        }

        /// <summary>
        /// The menu item's BindingContext is the row's Reception; requests open RequestPage and
        /// others AddingReceptionPage, both with true. This handler does not use CanNavigate.
        /// </summary>
        private async void Handle_Edit(object sender, System.EventArgs e)
        {
            Xamarin.Forms.MenuItem mi = sender as Xamarin.Forms.MenuItem;
            DataStorage.CurrentReception = mi?.BindingContext as Reception;
            if (DataStorage.CurrentReception.request)
                await Navigation.PushAsync(new RequestPage(true));
            else
                await Navigation.PushAsync(new AddingReceptionPage(true));
        }
        /// <summary>
        /// Asks for confirmation, then deletes on the server and removes the reception locally only
        /// when the reply status is 200; otherwise the server's message is shown.
        /// </summary>
        private async void Handle_Delete(object sender, System.EventArgs e)
        {
            Xamarin.Forms.MenuItem mi = sender as Xamarin.Forms.MenuItem;
            if (await this.DisplayAlert("Удаление записи", "Вы уверены?", Resource.yes, Resource.no))
            {
                Reception reception = mi?.BindingContext as Reception;
                // CurrentReception is cleared before the server call, so it stays null even if the
                // delete then fails.
                if (reception.Equals(DataStorage.CurrentReception))
                    DataStorage.CurrentReception = null;

                var content = new Dictionary<string, object>
                {
                    { "id", reception.id },
                    { "authToken", DermatologService.token }
                };

                try
                {
                    var meta = await DermatologService.DermatologRestService.DeleteReception(content);
                    if (meta.Status == 200)
                    {
                        DataStorage.CurrentPatient.DeleteReception(reception);
                        // The list shows a filtered copy, so it is built anew without the record.
                        BindingContext = new PatientPageViewModel();
                    }
                    else
                        await DisplayAlert($"Ошибка удаления приёма", meta.Message, "Ok");
                }
                catch (Refit.ValidationApiException ex)
                {
                    await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
                }
                catch (Refit.ApiException ex)
                {
                    await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
                }
                catch (HttpRequestException ex)
                {
                    await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
                }
            }
        }
        private async void OnAddReception(object sender, EventArgs a)
        {
            if (!CanNavigate)
                return;
            CanNavigate = false;
            await Navigation.PushAsync(new AddingReceptionPage(false));
            CanNavigate = true;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (DataStorage.reloadData)
            {
                // loadReceptions is async void and is not awaited, so the flag is reset and the
                // view model is built before the server data arrives, and again when it has.
                loadReceptions();
                DataStorage.reloadData = false;
            }
            // Rebuilt on every appearance so the list reflects the current DataStorage state when
            // returning from a pushed page.
            BindingContext = new PatientPageViewModel();
        }

        private async void OnPhotoSelected(object sender, ItemTappedEventArgs e)
        {
            if (!CanNavigate)
                return;
            CanNavigate = false;
           
            // Passes the tapped photo together with the whole compare list, which holds the photos
            // of all checked receptions.
            await Navigation.PushAsync(new PhotoPage((ReceptionPhoto)e.Item, DataStorage.CurrentPatient.receptionPhotos));

            CanNavigate = true;
        }

        private async void ReceptionListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!CanNavigate)
                return;
            CanNavigate = false;
            // Stored in DataStorage so the pushed page works on the tapped reception.
            DataStorage.CurrentReception = e.Item as Reception;

            if(DataStorage.CurrentReception.request)
                await Navigation.PushAsync(new RequestPage(true));
            else
                await Navigation.PushAsync(new ViewingReceptionPage());
            CanNavigate = true;
        }
        private async void OnFilter(object sender, EventArgs e)
        {
            if (!CanNavigate)
                return;
            CanNavigate = false;
            await Navigation.PushAsync(new ReceptionFilterPage());
            CanNavigate = true;
        }

        /// <summary>
        /// compareMode is read after the change: when set, each photo of the reception whose Id is
        /// not yet in the compare list is added with the reception's date stamped on it; when
        /// cleared, its photos are removed. For a reception with photos 4 and 9 while 9 is already
        /// listed, only 4 is added.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            Reception reception = checkBox?.BindingContext as Reception;
            if (reception != null)
            {
                if (reception.compareMode)
                {
                    foreach (ReceptionPhoto photo in reception.receptionPhotos)
                    {
                        var shown = DataStorage.CurrentPatient.receptionPhotos.FirstOrDefault(u => u.Id == photo.Id);
                        if (shown == null)
                        {
                            photo.Date = reception.Date;
                            DataStorage.CurrentPatient.receptionPhotos.Add(photo);
                        }
                    }
                }
                else
                {
                    foreach (ReceptionPhoto photo in reception.receptionPhotos)
                    {
                        // Remove matches by Equals, so a photo with the same Id as one already
                        // added from another reception is not removed here unless Equals treats
                        // them as equal.
                        DataStorage.CurrentPatient.receptionPhotos.Remove(photo);
                    }
                }
            }
        }
    }
}
