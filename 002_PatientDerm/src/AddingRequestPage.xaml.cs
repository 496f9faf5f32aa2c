using System;
using System.Collections.Generic;
using System.IO;
using ElbeRel;
using ElbeRel.Model;
using ElbeRel.ReceptionViews;
using ElbeRel.RefitHandler;
using Newtonsoft.Json;
using PatientDerm.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ElbeRel.Singletones.CurrentDataStorage;

namespace PatientDerm
{
    /// <summary>
    /// The patient's request to the doctor: photos, the clinical picture and what disturbs. With
    /// aUpdate the current request is clarified.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddingRequestPage : ContentPage
    {
        private Reception reception = new Reception(true);
        private bool update;
        private AddingRequestPageViewModel addingRequestPageViewModel;

        public AddingRequestPage(bool aUpdate)
        {
            update = aUpdate;
            InitializeComponent();
            // A new request is the current reception from the start, without photos.
            if (!update)
                DataStorage.CurrentReception = reception;
            addingRequestPageViewModel = new AddingRequestPageViewModel();
            BindingContext = addingRequestPageViewModel;
            if (update)
            {
                clinicalPictureView.InitFields();
                symptomsDescriptionView.InitFields();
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
                    Directory = "Request",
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
            addingRequestPageViewModel.ReceptionPhotos.Add(photo);
        }

        void ImageButton_Clicked(object sender, ItemTappedEventArgs e)
        {
            Navigation.PushAsync(new PhotoPage((ReceptionPhoto)e.Item, addingRequestPageViewModel.ReceptionPhotos));
        }

        void ImageButton_Clicked_1(object sender, EventArgs e)
        {
            addingRequestPageViewModel.ReceptionPhotos.Remove(((ImageButton)sender).BindingContext as ReceptionPhoto);
        }

        static string ToBase64(ReceptionPhoto photo)
        {
            var memoryStream = new MemoryStream();
            ((StreamImageSource)photo.PhotoPathReception).Stream(System.Threading.CancellationToken.None).Result.CopyTo(memoryStream);
            return Convert.ToBase64String(memoryStream.ToArray());
        }

        /// <summary>
        /// Sends the request as the doctor's RequestPage reads it back: the sections under the
        /// keys Reception.saveData reads, with request true.
        /// </summary>
        async void OnSave(object sender, EventArgs a)
        {
            if (update)
                reception = DataStorage.CurrentReception;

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
            reception.SymtomsDescription.Disturbs = symptomsDescriptionView.Disturbs;
            reception.SymtomsDescription.AdditionalInformation = symptomsDescriptionView.AdditionalInformation;

            var content = new Dictionary<string, object>
            {
                { "data", JsonConvert.SerializeObject(new
                    {
                        reception.ClinicalPicture,
                        reception.SymtomsDescription,
                        reception.ReceptionBegin,
                        reception.ReceptionTimeBegin,
                        reception.ReceptionTimeEnd,
                        reception.request
                    }) },
                { "authToken", DermatologService.token }
            };
            var photos = addingRequestPageViewModel.ReceptionPhotos;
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
                        await DisplayAlert("Ошибка обновления запроса", meta.Message, "Ok");
                        return;
                    }
                }
                else
                {
                    MetaData meta = await DermatologService.DermatologRestService.AddReception(content);
                    if (meta.Status != 200)
                    {
                        await DisplayAlert("Ошибка добавления запроса", meta.Message, "Ok");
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
