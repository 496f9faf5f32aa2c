/*
 * Lets the user create a reception for the current patient, or edit the current reception,
 * depending on the flag passed to the constructor. Three child views hold the diagnosis, symptom
 * and recommendation fields. OnSave copies them into a Reception and hands off to
 * updateDataOnServer, which calls the Refit service and, on status 200, updates the patient held
 * in DataStorage and pops the page. Photos live in the view model's ReceptionPhotos collection,
 * which is shared with PhotoPage. They are turned into Base64 before upload: all in one request
 * when editing, or one by one once a new reception has its server id.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ElbeRel.Model;
using static ElbeRel.Singletones.CurrentDataStorage;
using ElbeRel.Model.ForReception;
using Refit;
using Newtonsoft.Json;
using System.IO;
using ElbeRel.RefitHandler;
using ElbeRel.ViewModels;

namespace ElbeRel.ReceptionViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestPage : ContentPage
    {
        /// <summary>
        /// Fresh reception used only when creating; in edit mode OnSave replaces it with
        /// DataStorage.CurrentReception, so the edits land on that shared object.
        /// </summary>
        private Reception reception = new Reception(true);
        private MediaFile file;
        /// <summary>
        /// True when editing DataStorage.CurrentReception, false when creating one for
        /// DataStorage.CurrentPatient; it is set once here and decides every save step.
        /// </summary>
        private bool update;
        private AddingReceptionPageViewModel addingReceptionPageViewModel;

        public RequestPage(bool aUpdate)
        {
            update = aUpdate;
            // Must run before anything else, because it creates the named child views that
            // InitFields and OnSave use.
            InitializeComponent();

            addingReceptionPageViewModel = new AddingReceptionPageViewModel();
            BindingContext = addingReceptionPageViewModel;
            if (update)
            {
                // Only in edit mode do the child views fill themselves in; a new reception starts
                // with empty fields.
                InitFields();
            }
        }
        void InitFields()
        {
            symptomsDescriptionView.InitFields();
            doctorRecomendationView.InitFields();
            diagnosisView.InitFields();
        }

        void OnPhotoSelected(object sender, ItemTappedEventArgs e)
        {
            // The same ReceptionPhotos collection is handed over, so changes PhotoPage makes to it
            // show up here and are saved with the reception.
            Navigation.PushAsync(new PhotoPage((ReceptionPhoto)e.Item, addingReceptionPageViewModel.ReceptionPhotos));
        }

        void OnDeletePhoto(object sender, System.EventArgs e)
        {
            // The delete button sits inside a list row, so its BindingContext is that row's photo;
            // if the cast yields null, Remove finds nothing and the list is unchanged.
            ReceptionPhoto receptionPhoto = ((ImageButton)sender)?.BindingContext as ReceptionPhoto;
            addingReceptionPageViewModel.ReceptionPhotos.Remove(receptionPhoto);
            if (addingReceptionPageViewModel.ReceptionPhotos.Count == 0)
            {
                addingReceptionPageViewModel.ReceptionPhotos.Clear();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Drops the highlight left on the row whose tap opened PhotoPage, once the user comes
            // back.
            ReceptionPhotosList.SelectedItem = null;
        }

        void OnSave(object sender, System.EventArgs a)
        {
            if (update)
            {
                reception = DataStorage.CurrentReception;
            }

            reception.Diagnosis.ICD_10Diagnosis = diagnosisView.ICD_10Diagnosis;
            reception.Diagnosis.ICD_10Form = diagnosisView.ICD_10Form;
            reception.Diagnosis.ICD_10Class = diagnosisView.ICD_10Class;
            reception.Diagnosis.ClinicalDiagnosis = diagnosisView.ClinicalDiagnosis;

            reception.SymtomsDescription.AdditionalInformation = symptomsDescriptionView.AdditionalInformation;
            reception.SymtomsDescription.Disturbs = symptomsDescriptionView.Disturbs;

            reception.DoctorRecommendations.AdditionalInformation = doctorRecomendationView.AdditionalInformation;
            reception.DoctorRecommendations.Recommendations = doctorRecomendationView.Recommendations;

            // Started without await, so OnSave returns before the request has finished.
            updateDataOnServer();
        }

        /// <summary>
        /// Runs as async void, so only the exceptions caught below (the two Refit ones and a failed
        /// connection) reach the user; the caller in OnSave cannot await it or see when the save ends.
        /// </summary>
        protected async void updateDataOnServer()
        {
            // The four reception parts go in as a single JSON string under data rather than as
            // separate keys; the token is sent with every call.
            var receptionDictionary = new Dictionary<string, object>
            {
                { "data", JsonConvert.SerializeObject(new
                    {
                        Diagnosis = reception.Diagnosis,
                        request = reception.request,
                        SymtomsDescription = reception.SymtomsDescription,
                        DoctorRecommendations = reception.DoctorRecommendations
                    }) },
                { "authToken", DermatologService.token}
            };
            // Editing sends the reception's id and creating sends the patient's id, never both.
            if (update)
            {
                receptionDictionary.Add("id", DataStorage.CurrentReception.id);
            }
            else
            {
                receptionDictionary.Add("patient_id", DataStorage.CurrentPatient.Id);
            }
            try
            {
                
                if (update)
                {
                    foreach (ReceptionPhoto photo in addingReceptionPageViewModel.ReceptionPhotos)
                    {
                        // Each image source is read synchronously through Result and stored as
                        // Base64 in photo.img, so the whole collection can be sent with its image
                        // data in one request.
                        StreamImageSource streamImageSource = (StreamImageSource)photo.PhotoPathReception;
                        using System.IO.Stream stream = streamImageSource.Stream(System.Threading.CancellationToken.None).Result;
                        using System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                        stream.CopyTo(memoryStream);
                        photo.img = Convert.ToBase64String(memoryStream.ToArray());
                    }
                    receptionDictionary.Add("dataPhotos", addingReceptionPageViewModel.ReceptionPhotos);
                    MetaData metaData = await DermatologService.DermatologRestService.UpdateReception(receptionDictionary);
                    // Only status 200 counts as success; any other status shows the server's
                    // message and leaves the page open with its data.
                    if (metaData.Status == 200)
                    {
                        DataStorage.CurrentPatient.UpdateReception(reception, addingReceptionPageViewModel.ReceptionPhotos);
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Ошибка обновления приёма", metaData.Message, "Ok");
                    }
                }
                else
                {
                    MetaData metaData = await DermatologService.DermatologRestService.AddReception(receptionDictionary);
                    if (metaData.Status == 200)
                    {
                        // The id from the server must be stored, and the reception made current,
                        // before the photo loop, because each upload is tagged with
                        // DataStorage.CurrentReception.id.
                        reception.id = metaData.id;
                        DataStorage.CurrentPatient.AddToBeginReception(reception);
                        DataStorage.CurrentReception = reception;
                        foreach (ReceptionPhoto photo in addingReceptionPageViewModel.ReceptionPhotos)
                        {
                            StreamImageSource streamImageSource = (StreamImageSource)photo.PhotoPathReception;
                            using System.IO.Stream stream = streamImageSource.Stream(System.Threading.CancellationToken.None).Result;
                            using System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                            stream.CopyTo(memoryStream);
                            var dictionary = new Dictionary<string, object>
                            {
                                { "reception_id", DataStorage.CurrentReception.id },
                                { "img", Convert.ToBase64String(memoryStream.ToArray())},
                                { "authToken", DermatologService.token}
                            };
                            MetaData photoMeta = await DermatologService.DermatologRestService.AddReceptionPhoto(dictionary);
                            // A failed photo only raises an alert; the loop carries on and the
                            // page still closes afterwards.
                            if (photoMeta.Status != 200)
                            {
                                await DisplayAlert("Ошибка добавления фото", photoMeta.Message, "Ok");
                            }
                        }
                        DataStorage.CurrentPatient.UpdateReception(reception, addingReceptionPageViewModel.ReceptionPhotos);
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Ошибка добавления приёма", metaData.Message, "Ok");
                    }
                }
            }
            catch (ValidationApiException)
            {
                // ValidationApiException derives from ApiException, so it has to be caught first;
                // all three cases show the same no-connection alert.
                await DisplayAlert("Ошибка соединения", "Отсутствует связь с сервером", "Ok");
            }
            catch (ApiException)
            {
                await DisplayAlert("Ошибка соединения", "Отсутствует связь с сервером", "Ok");
            }
            catch (HttpRequestException)
            {
                await DisplayAlert("Ошибка соединения", "Отсутствует связь с сервером", "Ok");
            }

        }
    }
}
