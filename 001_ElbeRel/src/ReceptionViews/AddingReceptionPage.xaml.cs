using System;
using System.Collections.Generic;
using System.IO;
using ElbeRel.Model;
using ElbeRel.RefitHandler;
using ElbeRel.ViewModels;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ElbeRel.Singletones.CurrentDataStorage;

namespace ElbeRel.ReceptionViews
{
    /// <summary>
    /// The doctor's visit form: a new visit of the current patient, or the current reception
    /// when editing.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddingReceptionPage : ContentPage
    {
        private Reception reception = new Reception();
        private bool update;
        private AddingReceptionPageViewModel addingReceptionPageViewModel;

        public AddingReceptionPage(bool aUpdate)
        {
            update = aUpdate;
            InitializeComponent();
            // A new visit is the current reception from the start: no photos, dated now.
            if (!update)
                DataStorage.CurrentReception = reception;
            addingReceptionPageViewModel = new AddingReceptionPageViewModel();
            BindingContext = addingReceptionPageViewModel;
            receptionDateView.InitFields();
            if (update)
            {
                Title = Resource.edit_visit;
                clinicalPictureView.InitFields();
                additionalResearchView.InitFields();
                diagnosisView.InitFields();
                treatmentPlanView.InitFields();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ReceptionPhotosList.SelectedItem = null;
        }

        async void OnTakePhoto(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            var cameraStatus = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
            var storageStatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                await DisplayAlert("Необходимо разрешения для работы с камерой и памятью устройства", "Предоставьте разрешения в Настройках устройства", "OK");
                CrossPermissions.Current.OpenAppSettings();
            }
            else if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                AddPhoto(await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Reception",
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 80,
                    Name = DateTime.Now.ToString("dd.MM.yyyy_hh.mm.ss") + ".jpg"
                }));
            }
        }

        async void OnGallery(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            var storageStatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
            if (storageStatus != PermissionStatus.Granted)
            {
                await DisplayAlert("Необходимо разрешение для работы с памятью устройства", "Предоставьте разрешение в Настройках устройства", "OK");
                CrossPermissions.Current.OpenAppSettings();
            }
            else if (CrossMedia.Current.IsPickPhotoSupported)
            {
                AddPhoto(await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.Small, CompressionQuality = 80 }));
            }
        }

        /// <summary>
        /// The photo is kept in memory as a stream source, the kind the save reads back.
        /// </summary>
        void AddPhoto(MediaFile file)
        {
            if (file == null)
                return;
            var stream = new MemoryStream();
            file.GetStream().CopyTo(stream);
            file.Dispose();
            var bytes = stream.ToArray();
            var photo = new ReceptionPhoto();
            photo.xamarinImage.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
            addingReceptionPageViewModel.ReceptionPhotos.Add(photo);
        }

        void ImageButton_Clicked(object sender, ItemTappedEventArgs e)
        {
            Navigation.PushAsync(new PhotoPage((ReceptionPhoto)e.Item, addingReceptionPageViewModel.ReceptionPhotos));
        }

        void ImageButton_Clicked_1(object sender, EventArgs e)
        {
            addingReceptionPageViewModel.ReceptionPhotos.Remove(((ImageButton)sender).BindingContext as ReceptionPhoto);
        }

        void OnSave(object sender, EventArgs a)
        {
            if (update)
                reception = DataStorage.CurrentReception;

            reception.ReceptionBegin = receptionDateView.ReceptionBegin;
            reception.ReceptionTimeBegin = receptionDateView.ReceptionTimeBegin;
            reception.ReceptionTimeEnd = receptionDateView.ReceptionTimeEnd;

            var picture = reception.ClinicalPicture;
            picture.DamageType = clinicalPictureView.DamageType;
            picture.Prevalence = clinicalPictureView.Prevalence;
            picture.Localization = clinicalPictureView.Localization;
            picture.PrimaryME = clinicalPictureView.PrimaryME;
            picture.SecondME = clinicalPictureView.SecondME;
            picture.RashNature = clinicalPictureView.RashNature;
            picture.Magnitude = clinicalPictureView.Magnitude;
            picture.Color = clinicalPictureView.Color;
            picture.Boundary = clinicalPictureView.Boundary;
            picture.Shape = clinicalPictureView.Shape;
            picture.Configuration = clinicalPictureView.Configuration;
            picture.Surface = clinicalPictureView.Surface;
            picture.Consistency = clinicalPictureView.Consistency;
            picture.Grouping = clinicalPictureView.Grouping;
            picture.AdditionalInformation = clinicalPictureView.AdditionalInformation;

            reception.AdditionalResearch.GeneralBloodanalysis = additionalResearchView.GeneralBloodanalysis;
            reception.AdditionalResearch.BloodChemistry = additionalResearchView.BloodChemistry;
            reception.AdditionalResearch.GeneralUrineAnalysis = additionalResearchView.GeneralUrineAnalysis;

            reception.Diagnosis.ICD_10Diagnosis = diagnosisView.ICD_10Diagnosis;
            reception.Diagnosis.ICD_10Form = diagnosisView.ICD_10Form;
            reception.Diagnosis.ICD_10Class = diagnosisView.ICD_10Class;
            reception.Diagnosis.ClinicalDiagnosis = diagnosisView.ClinicalDiagnosis;

            var plan = reception.TreatmentPlan;
            plan.DynamicObservation = treatmentPlanView.DynamicObservation;
            plan.Mode = treatmentPlanView.Mode;
            plan.Diet = treatmentPlanView.Diet;
            plan.Drug = treatmentPlanView.Drug;
            plan.ExternalTherapy = treatmentPlanView.ExternalTherapy;
            plan.Physiotherapy = treatmentPlanView.Physiotherapy;
            plan.SurgicalExcision = treatmentPlanView.SurgicalExcision;
            plan.DestructiveTherapy = treatmentPlanView.DestructiveTherapy;

            saveOnServer();
        }

        static string ToBase64(ReceptionPhoto photo)
        {
            var memoryStream = new MemoryStream();
            ((StreamImageSource)photo.PhotoPathReception).Stream(System.Threading.CancellationToken.None).Result.CopyTo(memoryStream);
            return Convert.ToBase64String(memoryStream.ToArray());
        }

        /// <summary>
        /// The sections go in data under the keys Reception.saveData reads. A new visit is added
        /// first and then gets its photos one by one; an edit sends its photos with it.
        /// </summary>
        async void saveOnServer()
        {
            var content = new Dictionary<string, object>
            {
                { "data", JsonConvert.SerializeObject(new
                    {
                        reception.ClinicalPicture,
                        reception.AdditionalResearch,
                        reception.Diagnosis,
                        reception.TreatmentPlan,
                        reception.ReceptionBegin,
                        reception.ReceptionTimeBegin,
                        reception.ReceptionTimeEnd,
                        reception.request
                    }) },
                { "authToken", DermatologService.token }
            };
            var photos = addingReceptionPageViewModel.ReceptionPhotos;
            try
            {
                if (update)
                {
                    foreach (ReceptionPhoto photo in photos)
                        photo.img = ToBase64(photo);
                    content.Add("id", reception.id);
                    content.Add("dataPhotos", photos);
                    MetaData meta = await DermatologService.DermatologRestService.UpdateReception(content);
                    if (meta.Status != 200)
                    {
                        await DisplayAlert("Ошибка обновления приёма", meta.Message, "Ok");
                        return;
                    }
                }
                else
                {
                    content.Add("patient_id", DataStorage.CurrentPatient.Id);
                    MetaData meta = await DermatologService.DermatologRestService.AddReception(content);
                    if (meta.Status != 200)
                    {
                        await DisplayAlert("Ошибка добавления приёма", meta.Message, "Ok");
                        return;
                    }
                    reception.id = meta.id;
                    DataStorage.CurrentPatient.AddToBeginReception(reception);
                    foreach (ReceptionPhoto photo in photos)
                    {
                        MetaData photoMeta = await DermatologService.DermatologRestService.AddReceptionPhoto(new Dictionary<string, object>
                        {
                            { "reception_id", reception.id },
                            { "img", ToBase64(photo) },
                            { "authToken", DermatologService.token }
                        });
                        if (photoMeta.Status != 200)
                            await DisplayAlert("Ошибка добавления фото", photoMeta.Message, "Ok");
                    }
                }
                DataStorage.CurrentPatient.UpdateReception(reception, photos);
                await Navigation.PopAsync();
            }
            catch (ApiException)
            {
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
        }
    }
}
