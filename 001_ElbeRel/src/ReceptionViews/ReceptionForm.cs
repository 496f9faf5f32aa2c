/*
 * Static helpers used by both forms. TakePhoto and PickPhoto ask for permissions, get a small
 * image at quality 80 through the media plugin, and copy it into a new ReceptionPhoto added to the
 * form's collection. Save posts the reception and its photos through the Refit service. All three
 * are async void, so callers cannot await them. A refused permission shows an alert and then opens
 * the app settings. Save updates the current patient and the reloadData flag of the data storage,
 * and closes the page only on success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using ElbeRel.Model;
using ElbeRel.RefitHandler;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Refit;
using Xamarin.Forms;
using static ElbeRel.Singletones.CurrentDataStorage;

namespace ElbeRel.ReceptionViews
{
    /// <summary>
    /// What the doctor's visit form and the patient's request form share: photos taken or picked
    /// into the form's strip, and the save, sent the way RequestPage sends a request.
    /// </summary>
    public static class ReceptionForm
    {
        public static async void TakePhoto(Page page, ObservableCollection<ReceptionPhoto> photos)
        {
            await CrossMedia.Current.Initialize();
            var cameraStatus = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
            // Both permissions are requested every time, the second even when the camera was
            // refused; either refusal ends with the alert and the settings page.
            var storageStatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                await page.DisplayAlert("Необходимо разрешения для работы с камерой и памятью устройства", "Предоставьте разрешения в Настройках устройства", "OK");
                CrossPermissions.Current.OpenAppSettings();
            }
            else if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                // Reached only with a usable camera, otherwise the tap ends silently; a cancelled
                // capture gives null, which Add skips.
                Add(photos, await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Reception",
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 80,
                    Name = DateTime.Now.ToString("dd.MM.yyyy_hh.mm.ss") + ".jpg"
                }));
            }
        }

        public static async void PickPhoto(Page page, ObservableCollection<ReceptionPhoto> photos)
        {
            await CrossMedia.Current.Initialize();
            var storageStatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
            if (storageStatus != PermissionStatus.Granted)
            {
                await page.DisplayAlert("Необходимо разрешение для работы с памятью устройства", "Предоставьте разрешение в Настройках устройства", "OK");
                CrossPermissions.Current.OpenAppSettings();
            }
            else if (CrossMedia.Current.IsPickPhotoSupported)
            {
                // Picking needs only the storage permission; a cancelled pick also gives null.
                Add(photos, await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.Small, CompressionQuality = 80 }));
            }
        }

        /// <summary>
        /// The photo is kept in memory as a stream source, the kind the save reads back.
        /// </summary>
        static void Add(ObservableCollection<ReceptionPhoto> photos, MediaFile file)
        {
            if (file == null)
                return;
            // The bytes are copied out before the file is disposed, and FromStream opens a new
            // MemoryStream over them on each read, so the source can be read any number of times.
            var stream = new MemoryStream();
            file.GetStream().CopyTo(stream);
            file.Dispose();
            var bytes = stream.ToArray();
            var photo = new ReceptionPhoto();
            photo.xamarinImage.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
            photos.Add(photo);
        }

        /// <summary>
        /// PhotoPathReception must be a StreamImageSource, or the cast throws.
        /// </summary>
        static string ToBase64(ReceptionPhoto photo)
        {
            var memoryStream = new MemoryStream();
            ((StreamImageSource)photo.PhotoPathReception).Stream(System.Threading.CancellationToken.None).Result.CopyTo(memoryStream);
            return Convert.ToBase64String(memoryStream.ToArray());
        }

        /// <summary>
        /// Sends data, whose sections stand under the keys Reception.saveData reads. A new reception
        /// is added first (for patientId when a doctor adds a visit) and then gets its photos one by
        /// one; an edit sends its photos with it. On success the current patient's history has it, is
        /// read again from the server (with the ids it gave the photos) when it next appears, and the
        /// page closes.
        /// </summary>
        public static async void Save(Page page, Reception reception, bool update, object data, ObservableCollection<ReceptionPhoto> photos, int? patientId = null)
        {
            // data travels as a JSON string inside the body, not as a nested object, next to the
            // service's static token.
            var content = new Dictionary<string, object>
            {
                { "data", JsonConvert.SerializeObject(data) },
                { "authToken", DermatologService.token }
            };
            try
            {
                if (update)
                {
                    // In an edit each photo carries its Base64 image in img, and the whole
                    // collection goes under dataPhotos in the same call.
                    foreach (ReceptionPhoto photo in photos)
                        photo.img = ToBase64(photo);
                    content.Add("id", reception.id);
                    content.Add("dataPhotos", photos);
                    MetaData meta = await DermatologService.DermatologRestService.UpdateReception(content);
                    // Any status but 200 shows the server's message and leaves the page open.
                    if (meta.Status != 200)
                    {
                        await page.DisplayAlert("Ошибка обновления приёма", meta.Message, "Ok");
                        return;
                    }
                }
                else
                {
                    if (patientId != null)
                        content.Add("patient_id", patientId);
                    MetaData meta = await DermatologService.DermatologRestService.AddReception(content);
                    if (meta.Status != 200)
                    {
                        await page.DisplayAlert("Ошибка добавления приёма", meta.Message, "Ok");
                        return;
                    }
                    // The new id is needed first, since each photo call names its reception_id.
                    reception.id = meta.id;
                    // The reception joins the patient's list before its photos are sent, so it is
                    // listed even when some photo calls fail.
                    DataStorage.CurrentPatient.AddToBeginReception(reception);
                    foreach (ReceptionPhoto photo in photos)
                    {
                        MetaData photoMeta = await DermatologService.DermatologRestService.AddReceptionPhoto(new Dictionary<string, object>
                        {
                            { "reception_id", reception.id },
                            { "img", ToBase64(photo) },
                            { "authToken", DermatologService.token }
                        });
                        // A failed photo only shows an alert; the loop goes on, and the save still
                        // finishes and closes the page.
                        if (photoMeta.Status != 200)
                            await page.DisplayAlert("Ошибка добавления фото", photoMeta.Message, "Ok");
                    }
                }
                DataStorage.CurrentPatient.UpdateReception(reception, photos);
                DataStorage.reloadData = true;
                await page.Navigation.PopAsync();
            }
            catch (ApiException)
            {
                // Refit throws ApiException for a non-success HTTP status and HttpRequestException
                // when the server cannot be reached; both leave the page open. One thrown inside
                // the photo loop leaves the reception added without its remaining photos.
                await page.DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
            catch (HttpRequestException)
            {
                await page.DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
        }
    }
}
