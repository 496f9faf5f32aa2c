/*
 * Add/edit page for a patient record: an optional Patient passed to the constructor fills the form
 * and puts the page in edit mode, otherwise a fresh Patient is created. The camera and gallery
 * handlers ask for permissions, store the chosen photo in a shared field and swap the pick/choose
 * image controls. That field is read again on save. Saving copies the form into the patient and
 * sends a parameter dictionary to the REST service. It updates when the Id is non-negative and
 * adds otherwise. On a 200 status it updates the current doctor's stored patients and pops the
 * page.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net.Http;
using ElbeRel.Model;
using ElbeRel.RefitHandler;
using static ElbeRel.Singletones.CurrentDataStorage;
using ElbeRel.Utils;
using ElbeRel.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel.PacientViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddingPacientPanel : ContentPage
    {
        /// <summary>
        /// Currently selected photo, or null when none was taken, picked, or it was cleared; on
        /// save it decides whether "userpic" carries base64 data or null.
        /// </summary>
        private MediaFile file;
        AddingPatientViewModel viewModel;
        /// <summary>
        /// The object edited in place: the save handler writes form values into it before the
        /// request, so it holds them even when the request fails.
        /// </summary>
        Patient patient;
        public AddingPacientPanel(Patient p = null)
        {
            InitializeComponent();
            this.viewModel = new AddingPatientViewModel();
            this.BindingContext = viewModel;

            if (p != null)
            {
                this.Title = Resource.edit_patient_header;
                // Form fields are filled from the existing record, which switches the page into
                // edit mode.
                Age.Text = p.Age;
                Surname.Text = p.Surname;
                Name.Text = p.Name;
                AdditionalInformationEntry.Text = p.addInfo;
                Patronymic.Text = p.Patronymic;
                // The picker index is the enum's integer value, so the picker's item order has to
                // match the PatientSex order.
                SexPicker.SelectedIndex = (int)p.PatientSex;
                HealthInsuranceEntry.Text = p.SNILS;
                // A loaded record already has its fields filled, so Save starts enabled rather
                // than waiting for a field change.
                this.SaveButton.IsEnabled = true;
                this.patient = p;
            }
            else
            {
                patient = new Patient();
            }
            // When the patient already has an image, it is shown and the choose-image controls
            // replace the pick-image controls.
            if (patient.xamarinImage.Source != null)
            {
                UserPic.Source = patient.xamarinImage.Source;
                PickImage.IsVisible = false;
                ChooseImage.IsVisible = true;
            }
            else
            {
                PickImage.IsVisible = true;
                ChooseImage.IsVisible = false;
            }
        }
        private async void OnTakePhoto(object sender, EventArgs e)
        {
            // Initialize runs before the try block, so an exception from it is not swallowed by
            // the empty catch below.
            await CrossMedia.Current.Initialize();
            try
            {
                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();

                // If either permission is missing, both are requested again, even the one already
                // granted.
                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    cameraStatus = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                    storageStatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                }

                // Both permissions are required. Without a camera or photo support nothing
                // happens, and no message is shown.
                if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {
                    if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                    {
                        var mediaOptions = new StoreCameraMediaOptions
                        {
                            Directory = "UserPic",
                            PhotoSize = PhotoSize.Small,
                            CompressionQuality = 80,
                            Name = DateTime.Now.ToString("dd.MM.yyyy_hh.mm.ss") + ".jpg"
                        };
                        // A cancelled capture returns null, so the field is cleared and the
                        // preview stays as it was.
                        file = await CrossMedia.Current.TakePhotoAsync(mediaOptions);
                        if (file != null)
                        {
                            this.UserPic.Source = file.Path;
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
        /// Same flow as the camera handler, but only the storage permission is needed. Picks an
        /// existing photo at the same size and compression.
        /// </summary>
        private async void OnGallery(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            try
            {
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (storageStatus != PermissionStatus.Granted)
                {
                    storageStatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                }
                if (storageStatus == PermissionStatus.Granted)
                {
                    if (CrossMedia.Current.IsPickPhotoSupported)
                    {
                        var pickOptions = new PickMediaOptions { PhotoSize = PhotoSize.Small, CompressionQuality = 80 };
                        // The picked photo replaces the shared field, so the last photo taken or
                        // picked is the one uploaded on save.
                        file = await CrossMedia.Current.PickPhotoAsync(pickOptions);
                        if (file != null)
                        {
                            this.UserPic.Source = file.Path;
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
        /// Only the visibility of the choose/pick controls is swapped. Disposing the file and
        /// setting it to null makes the next save send "userpic" as null.
        /// </summary>
        private void OnClearPhoto(object sender, EventArgs e)
        {
            ChooseImage.IsVisible = false;
            PickImage.IsVisible = true;
            if (file != null)
            {
                file.Dispose();
                file = null;
            }
        }

        private async void OnSavedClick(object sender, EventArgs e)
        {
            // Save is disabled and the spinner started before any await. This prevents a second
            // tap while the request is in flight.
            this.SaveButton.IsEnabled = false;
            loading.IsRunning = true;
            patient.Age = Age.Text;
            patient.Surname = Surname.Text;
            patient.Name = Name.Text;
            patient.Patronymic = Patronymic.Text;
            patient.PatientSex = viewModel.GetPatientSex();
            patient.addInfo = AdditionalInformationEntry.Text;
            patient.SNILS = HealthInsuranceEntry.Text;
            patient.Password = PasswordEntry.Text;
            
            // Sex is sent as the enum member's name, and the auth token comes from the service's
            // static token.
            Dictionary<String, dynamic> parameters = new Dictionary<String, dynamic>
            {
                { "name", patient.Name},
                { "sname", patient.Surname },
                { "mname", patient.Patronymic },
                { "addinfo", patient.addInfo },
                { "snils", patient.SNILS },
                { "password", patient.Password },
                { "age", patient.Age },
                { "sex", patient.PatientSex.ToString() },
                { "authToken", DermatologService.token }
            };

            if(file != null)
            {
                MemoryStream streamForBase64 = new MemoryStream();
                // The photo stream is read once here for upload and again after a successful save;
                // each call to GetStream opens a fresh stream from the start, closed once read.
                using (var fileStream = file.GetStream())
                    fileStream.CopyTo(streamForBase64);
                // ToArray copies only the bytes written, so the base64 string covers exactly the
                // photo file.
                parameters.Add("userpic", Convert.ToBase64String(streamForBase64.ToArray()));
            }
            else
            {
                parameters.Add("userpic", null);
            }

            try
            {
                // A non-negative Id is treated as an existing record, and its id is added to the
                // parameters for the update call. Any other Id goes to the add call.
                if (patient.Id >= 0)
                {
                    parameters.Add("id", patient.Id);
                    MetaData response = await DermatologService.DermatologRestService.UpdatePatient(parameters);
                    if (response.Status == 200)
                    {
                        if (file != null)
                        {
                            MemoryStream stream = new MemoryStream();
                            using (var fileStream = file.GetStream())
                                fileStream.CopyTo(stream);
                            // The lambda wraps the buffered bytes in a new MemoryStream each time
                            // it is called, so the image source can be read more than once.
                            patient.xamarinImage.Source = ImageSource.FromStream(() => new MemoryStream(stream.GetBuffer()));
                        }
                        // The doctor's stored copy is updated only after a 200 status. Other
                        // statuses leave it unchanged and show the server's message.
                        DataStorage.CurrentDoctor.UpdatePatient(patient);
                        await this.Navigation.PopAsync();
                    }
                    else
                    {
                        this.loading.IsRunning = false;
                        this.SaveButton.IsEnabled = true;
                        await DisplayAlert("Ошибка обновления данных пациента", response.Message, Resource.ok);
                    }
                }
                else
                {
                    MetaData response = await DermatologService.DermatologRestService.AddPatient(parameters);
                    if (response.Status == 200)
                    {
                        // The new id comes from the server response and is set before the patient
                        // is handed to the doctor's list.
                        patient.Id = response.id;
                        if (file != null)
                        {
                            MemoryStream stream = new MemoryStream();
                            using (var fileStream = file.GetStream())
                                fileStream.CopyTo(stream);
                            patient.xamarinImage.Source = ImageSource.FromStream(() => new MemoryStream(stream.GetBuffer()));
                        }
                        DataStorage.CurrentDoctor.AddPatient(patient, true);
                        await this.Navigation.PopAsync();
                    }
                    else
                    {
                        // On a non-200 status the spinner stops and Save is re-enabled so the user
                        // can retry. The form keeps its values.
                        this.loading.IsRunning = false;
                        this.SaveButton.IsEnabled = true;
                        await DisplayAlert("Ошибка добавления пациента", response.Message, Resource.ok);
                    }
                }
            }
            catch (Exception ex)
            {
                // Refit API failures and a failed connection restore the button and show a
                // connection alert; any other exception leaves the spinner running and the Save
                // button disabled.
                if(ex is ValidationApiException || ex is ApiException || ex is HttpRequestException)
                {
                    this.loading.IsRunning = false;
                    this.SaveButton.IsEnabled = true;
                    await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
                }
            }
        }
        private void OnAgeTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Unhooking the handler stops the Age.Text assignments below from calling this
                // method again. The finally block re-hooks it, even after an exception.
                Age.TextChanged -= OnAgeTextChanged;
                // A third character, or a lone "0", restores the previous text. Typing "123"
                // leaves "12", for example. A null NewTextValue throws here, and the catch logs
                // it.
                if (e.NewTextValue.Length > 2 || e.NewTextValue == "0")
                {
                    Age.Text = e.OldTextValue;
                }
                String age = Age.Text;
                
                // Dots and minus signs are stripped, so "4-" becomes "4". This leaves only the
                // digit characters a numeric keyboard can add.
                if (age.Contains(".") || age.Contains("-"))
                {
                    age = age.Replace(".", "").Replace("-", "");
                    Age.Text = age;
                }
                // Runs after the age text is corrected, so the enabled state reflects the final
                // value.
                CheckEnabledSaveButton();
            }
            catch (Exception exp)
            {
                Console.WriteLine("Exception caught: {0}", exp);
            }
            finally
            {
                Age.TextChanged += OnAgeTextChanged;
            }

        }
        /// <summary>
        /// Name, surname, age and a selected sex are required. Patronymic, SNILS, additional info
        /// and password may stay empty.
        /// </summary>
        private void CheckEnabledSaveButton()
        {
            bool isNameEmpty = String.IsNullOrEmpty(Name.Text);
            bool isSurnameEmpty = String.IsNullOrEmpty(Surname.Text);
            bool isAgeEmpty = String.IsNullOrEmpty(Age.Text);
            bool isSexEmpty = SexPicker.SelectedItem == null;

            this.SaveButton.IsEnabled = !isNameEmpty && !isSurnameEmpty && !isAgeEmpty && !isSexEmpty;
        }

        /// <summary>
        /// Shared handler for field edits. It only re-checks whether Save may be enabled.
        /// </summary>
        private void FieldChanged(object sender, EventArgs e)
        {
            CheckEnabledSaveButton();
        }
        public void OnLabelTapped(object sender, EventArgs args)
        {
            // Fills the password entry with an 8-character generated key, which is sent as
            // "password" on the next save.
            PasswordEntry.Text = KeyGenerator.GetUniqueKey(8);
        }
    }
}
