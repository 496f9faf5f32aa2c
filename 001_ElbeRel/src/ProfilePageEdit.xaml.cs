/*
 * Edits the current doctor's profile on a page that reads from and writes back to
 * CurrentDataStorage.DataStorage.CurrentDoctor. The bool constructor fills the controls from that
 * object and binds a view model. The change handlers re-run one check that enables the save
 * button. The camera and gallery handlers store the chosen photo in the shared file field, and
 * clearing disposes it. Saving copies the form into the doctor, sends the fields with a base64
 * picture and auth token through UpdateDoctor, and on status 200 refreshes the cached image and
 * pops the page.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ElbeRel.Singletones;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElbeRel.ViewModels;
using Device = Xamarin.Forms.Device;

namespace ElbeRel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePageEdit : ContentPage
    {
        /// <summary>
        /// The page's binding context; it supplies the phone validity used by CheckEnabledButton
        /// and the selected position, category and degree read on save.
        /// </summary>
        ProfilePageEditViewModel profilePageEditViewModel;

        /// <summary>
        /// Only builds the XAML, leaving the view model null and the controls empty.
        /// </summary>
        public ProfilePageEdit()
        {
            InitializeComponent();

        }

        /// <summary>
        /// The bool is never read; this overload creates the view model and loads the doctor's
        /// stored values.
        /// </summary>
        public ProfilePageEdit(bool b)
        {
            InitializeComponent();

            profilePageEditViewModel = new ProfilePageEditViewModel();

            this.BindingContext = profilePageEditViewModel;
            Name.Text = CurrentDataStorage.DataStorage.CurrentDoctor.Name;
            Surname.Text = CurrentDataStorage.DataStorage.CurrentDoctor.Surname;
            Patronymic.Text = CurrentDataStorage.DataStorage.CurrentDoctor.Patronymic;
            // The prefix entry shows its placeholder as text, and save joins that prefix to the
            // digits.
            PhoneNumberAdd.Text = PhoneNumberAdd.Placeholder;
            // Keeps only digits, then drops the first one, which the prefix stands for; for
            // example "+1 (234) 567" becomes "1234567" and then "234567". A stored number with no
            // digits makes Remove throw.
            PhoneNumber.Text = Regex.Replace(CurrentDataStorage.DataStorage.CurrentDoctor.PhoneNumber, "[^0-9]", "").Remove(0, 1);
            WorkPlace.Text = CurrentDataStorage.DataStorage.CurrentDoctor.WorkPlace;
            // The stored position, category and degree are used directly as picker indexes.
            Position.SelectedIndex = CurrentDataStorage.DataStorage.CurrentDoctor.DoctorPosition;
            MedicalCategory.SelectedIndex = CurrentDataStorage.DataStorage.CurrentDoctor.DoctorCategory;
            AcademicDegree.SelectedIndex = CurrentDataStorage.DataStorage.CurrentDoctor.DoctorDegree;

            // With a stored picture the image and the choose controls are shown; otherwise only
            // the pick controls.
            if (CurrentDataStorage.DataStorage.CurrentDoctor.xamarinImage.Source != null)
            {
                UserPic.Source = CurrentDataStorage.DataStorage.CurrentDoctor.xamarinImage.Source;
                PickImage.IsVisible = false;
                ChooseImage.IsVisible = true;
            }
            else
            {
                PickImage.IsVisible = true;
                ChooseImage.IsVisible = false;
            }
        }

        /// <summary>
        /// Save is enabled only when name, surname, patronymic and workplace are non-empty, a
        /// position is picked and the view model reports a valid phone; category and degree are not
        /// required.
        /// </summary>
        void CheckEnabledButton()
        {
            var name = !string.IsNullOrEmpty(Name.Text);
            var surname = !string.IsNullOrEmpty(Surname.Text);
            var patronymic = !string.IsNullOrEmpty(Patronymic.Text);
            var position = Position.SelectedItem != null;
            var phone = profilePageEditViewModel.Phone.IsValid;
            var workplace = !string.IsNullOrEmpty(WorkPlace.Text);

            SaveButton.IsEnabled = name && surname && patronymic && position && phone && workplace;
        }

        /// <summary>
        /// The last photo taken or picked; a non-null value is what makes save upload a new
        /// picture.
        /// </summary>
        MediaFile file;
        async void OnTakePhoto(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();

            // Any exception from the permission checks or capture falls into the empty catch, so
            // the page just stays as it was.
            try
            {

                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();

                // If either permission is missing, both are requested again.
                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    cameraStatus = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                    storageStatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                }


                // Both permissions must be granted; otherwise the user is told to grant them and
                // the app settings are opened.
                if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {
                    // On a device without camera support nothing happens and no message is shown.
                    if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                    {
                        // Small size at quality 80, saved under a "UserPic" directory with a name
                        // built from the current time.
                        var options = new StoreCameraMediaOptions
                        {
                            Directory = "UserPic",
                            PhotoSize = PhotoSize.Small,
                            CompressionQuality = 80,
                            Name = DateTime.Now.ToString("dd.MM.yyyy_hh.mm.ss") + ".jpg"
                        };
                        // Null when the user cancels, which leaves the preview unchanged.
                        file = await CrossMedia.Current.TakePhotoAsync(options);

                        if (file != null)
                        {
                            UserPic.Source = file.Path;
                            PickImage.IsVisible = false;
                            ChooseImage.IsVisible = true;
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Необходимо разрешения для работы с камерой и памятью устройства", "Предоставьте разрешения в Настройках устройства", "OK");
                    CrossPermissions.Current.OpenAppSettings();
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Same flow as OnTakePhoto, but it needs only the storage permission and picks from the
        /// gallery.
        /// </summary>
        async void OnGallery(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            try
            {
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (storageStatus != PermissionStatus.Granted) {       
                    storageStatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                }

                if (storageStatus == PermissionStatus.Granted)
                {
                    if (CrossMedia.Current.IsPickPhotoSupported)
                    {
                        file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                        {
                            PhotoSize = PhotoSize.Small,
                            CompressionQuality = 80,

                        });

                        if (file != null)
                        {
                            UserPic.Source = file.Path;
                            PickImage.IsVisible = false;
                            ChooseImage.IsVisible = true;
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Необходимо разрешение для работы с памятью устройства", "Предоставьте разрешение в Настройках устройства", "OK");
                    CrossPermissions.Current.OpenAppSettings();
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Restores the pick controls and releases the photo; UserPic.Source and the doctor's
        /// stored image are not touched, so a later save sends a null userpic.
        /// </summary>
        private void OnClearPhoto(object sender, System.EventArgs e)
        {
            ChooseImage.IsVisible = false;
            PickImage.IsVisible = true;

            if (file != null)
            {
                file.Dispose();
                file = null;
            }

        }

        /// <summary>
        /// Writes the form into the doctor, sends it to the server, and leaves the page only on
        /// status 200.
        /// </summary>
        public async void OnSavedClick(object sender, EventArgs a)
        {
            // DOC is the shared doctor object, edited in place before the request, so the new
            // values stay in memory even if the server rejects them.
            Model.Doctor DOC = CurrentDataStorage.DataStorage.CurrentDoctor;

            DOC.Name = Name.Text.Trim();
            DOC.Surname = Surname.Text.Trim();
            DOC.Patronymic = Patronymic.Text.Trim();
            // The reverse of the constructor's split: prefix text plus the digits entry.
            DOC.PhoneNumber = PhoneNumberAdd.Text + PhoneNumber.Text;
            DOC.WorkPlace = WorkPlace.Text.Trim();
            DOC.DoctorPosition = (int)profilePageEditViewModel.SelectedPosition;
            DOC.DoctorCategory = (int)profilePageEditViewModel.SelectedCategory;
            DOC.DoctorDegree = (int)profilePageEditViewModel.SelectedDegree;

            // The keys are the field names the update request sends; the token comes from the
            // static service holder.
            var Fields = new System.Collections.Generic.Dictionary<string, object>()
            {
                {"id", DOC.Id},
                {"name", DOC.Name},
                {"sname", DOC.Surname},
                {"mname", DOC.Patronymic},
                {"phone", DOC.PhoneNumber},
                {"workplace", DOC.WorkPlace},
                {"position", DOC.DoctorPosition},
                {"category", DOC.DoctorCategory},
                {"adegree",  DOC.DoctorDegree},
                {"authToken", RefitHandler.DermatologService.token },
            };

            // The whole photo is read into memory and base64 encoded; with no new photo the key is
            // still sent, with null.
            if (file != null)
            {
                MemoryStream stream = new MemoryStream();

                using (var fileStream = file.GetStream())
                    fileStream.CopyTo(stream);

                Fields.Add("userpic", Convert.ToBase64String(stream.ToArray()));
            }

            else
            {
                Fields.Add("userpic", null);
            }

            try
            {
                // Only the three exception types below are caught; any other escapes this async
                // void handler.
                Model.MetaData resp = await RefitHandler.DermatologService.DermatologRestService.UpdateDoctor(Fields);

                // A non-200 status shows the server's message under an authorization-error title,
                // and the page stays open.
                if (resp.Status == 200)
                {
                    if (file != null)
                    {
                        // The photo is read again because the first stream was consumed by the
                        // upload copy.
                        MemoryStream memoryStream = new MemoryStream();

                        using (var fileStream = file.GetStream())
                            fileStream.CopyTo(memoryStream);

                        // The lambda wraps the buffer in a new stream on each call, so the image
                        // source can be read more than once.
                        DOC.xamarinImage.Source = ImageSource.FromStream(() => new MemoryStream(memoryStream.GetBuffer()));

                    }
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert("Ошибка авторизации", resp.Message, "Ok");
                }
            }
            catch (Refit.ValidationApiException)
            {
                // All three failure types show the same connection-error alert from the resource
                // strings.
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
            catch (Refit.ApiException)
            {
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
            catch (System.Net.Http.HttpRequestException)
            {
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }

        }

        /// <summary>
        /// Every change handler from here down only re-runs CheckEnabledButton, including the email
        /// and password ones.
        /// </summary>
        private void SurnameChanged(object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        private void NameChanged(object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        private void PatronymicChanged(object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        private void EmailChanged(object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        private void PasswordChanged(object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        private void PasswordConfirmationChanged(object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        private void PhoneNumberChanged(object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        private void WorkPlaceChanged(object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        private void PositionChanged(object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        /// <summary>
        /// The prefix is shown only while some digits are entered and is cleared when the entry is
        /// empty.
        /// </summary>
        private void PhoneNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (PhoneNumber.Text.Length > 0)
            {
                PhoneNumberAdd.Text = PhoneNumberAdd.Placeholder;
            }
            else
            {
                PhoneNumberAdd.Text = null;
            }
        }

        private void MedicalCategory_SelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = sender as Picker;
            // Choosing "absent" clears the selection back to -1, so the picker shows its title
            // again.
            if (picker.SelectedIndex == (int)Model.Enums.Category.Absent)
            {
                picker.SelectedIndex = -1;
            }
        }

        private void AcademicDegree_SelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = sender as Picker;
            // Choosing "absent" clears the selection back to -1.
            if (picker.SelectedIndex == (int)Model.Enums.Degree.Absent)
            {
                picker.SelectedIndex = -1;
            }
        }
    }
}
