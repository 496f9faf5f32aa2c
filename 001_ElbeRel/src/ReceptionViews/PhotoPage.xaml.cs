/*
 * Shows one photo in a zoomable container and sends it to a remote analysis service, which returns
 * a processed image. When the page is built from a photo collection, the user can also step
 * through that collection. The analysis result is base64 image text, which is decoded and opened
 * on a new page.
 */
using ElbeRel.Model;
using ElbeRel.RefitHandler;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel.ReceptionViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoPage : ContentPage
    {
        /// <summary>
        /// Null unless the collection constructor is used, which leaves the Previous and Next
        /// handlers inert.
        /// </summary>
        private ObservableCollection<ReceptionPhoto> ReceptionPhotos;
        private int currentIndex = 0;
        public PhotoPage()
        {
            InitializeComponent();
        }

        public PhotoPage(ImageSource filePath)
        {
            InitializeComponent();
            Photo.Source = filePath;
        }

        public PhotoPage(ReceptionPhoto currentPhoto, ObservableCollection<ReceptionPhoto> aReceptionPhotos)
        {
            InitializeComponent();
            ReceptionPhotos = aReceptionPhotos;
            Photo.Source = currentPhoto.PhotoPathReception;
            // Finds the position of currentPhoto using ==. If it is absent, currentIndex ends at
            // Count: with three photos, index 3, so Next does nothing and Previous shows index 2.
            foreach (var photo in aReceptionPhotos)
            {
                if(photo == currentPhoto)
                {
                    break;
                }
                currentIndex++;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            loading.IsRunning = false;
            AnalizeButton.IsEnabled = true;
        }
        private async void OnAnalyze(object sender, EventArgs a)
        {
            AnalizeButton.IsEnabled = false;
            loading.IsRunning = true;
            var image = (StreamImageSource)Photo.Source;
            // The whole image is read and then copied into memory, because Convert needs a byte
            // array; every 3 bytes become 4 base64 characters.
            using var imgStream = image.Stream(new System.Threading.CancellationToken()).Result;

            using MemoryStream ms = new MemoryStream();
            imgStream.CopyTo(ms);
            var imgStringBase64 = Convert.ToBase64String(ms.ToArray());

            try
            {
                // The request body pairs the service token with the encoded image under the keys
                // the endpoint reads.
                var dictionary = new Dictionary<string, object>
                {
                    ["authToken"] = DermatologService.token,
                    ["img"] = imgStringBase64
                };
                MetaData response = await DermatologService.DermatologRestService.AnalyzePhoto(dictionary);

                // Success needs both status 200 and a non-empty Message, since Message then
                // carries the result image as base64; otherwise Message becomes the alert text.
                if (response.Status == 200 && !string.IsNullOrEmpty(response.Message))
                {
                    // The factory decodes the text again and builds a fresh stream each time the
                    // source is read.
                    ImageSource imgSource = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(response.Message)));
                    await Navigation.PushAsync(new PhotoAnalisisPage(imgSource));
                    // Returns with the spinner still running and the button disabled. OnAppearing
                    // stops the one and enables the other when the user comes back to this page.
                    return;
                }
                else
                {
                    await DisplayAlert("Ошибка анализа фотографии", response.Message, "Ok");
                }

                // Reached only after the failure alert, so the user can try again.
                loading.IsRunning = false;
                AnalizeButton.IsEnabled = true;
            }
            catch (Exception e)
            {
                // Only these exception types, a failed connection among them, restore the controls
                // and show the connection alert.
                if (e is Refit.ValidationApiException || e is ApiException || e is FormatException || e is System.Net.Http.HttpRequestException)
                {
                    loading.IsRunning = false;
                    AnalizeButton.IsEnabled = true;
                    await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
                }
            }
        }

        private void Previous_Clicked(object sender, EventArgs e)
        {
            if (ReceptionPhotos != null && currentIndex > 0)
            {
                currentIndex--;
                PinchToZoomContainer.reset();
                Photo.Source = ReceptionPhotos.ElementAt(currentIndex).PhotoPathReception;
            }
        }

        private void Next_Clicked(object sender, EventArgs e)
        {
            // Count - 1 keeps the index in range; for an empty collection this is -1, so the test
            // fails.
            if (ReceptionPhotos != null && currentIndex < ReceptionPhotos.Count - 1)
            {
                currentIndex++;
                PinchToZoomContainer.reset();
                Photo.Source = ReceptionPhotos.ElementAt(currentIndex).PhotoPathReception;
            }
        }
    }
}
