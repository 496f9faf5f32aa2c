/*
 * A Xamarin.Forms page that lists patient requests. The bool constructor fetches them from a REST
 * service with an auth token header, sorts them by descending Id and decodes any base64 images. It
 * then replaces the current doctor's patient list in shared storage. Tapping an item opens a
 * PatientPage.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using ElbeRel.Model;
using ElbeRel.RefitHandler;
using static ElbeRel.Singletones.CurrentDataStorage;
using ElbeRel.ViewModels;
using Refit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel.PacientViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestsPage : ContentPage
    {
        /// <summary>
        /// Only this constructor sets the view model and loads data; the parameter's value is never
        /// read.
        /// </summary>
        public RequestsPage(bool b)
        {
            InitializeComponent();
            BindingContext = new MyPatientViewModel();
            loadPatientList();
        }

        public RequestsPage()
        {
            this.InitializeComponent();
        }

        async void loadPatientList()
        {
            var headerDictionary = new Dictionary<string, string>
                {{"authToken", DermatologService.token}};
            try
            {
                // Shared storage is cleared only after this call succeeds, so a failed request
                // leaves the earlier list in place.
                var patients = await DermatologService.DermatologRestService.GetPatientsRequests(headerDictionary);
                // Negating the comparison gives descending order, so Ids 3, 7, 5 become 7, 5, 3.
                patients.Sort((x, y) => { return (x.Id.CompareTo(y.Id)) * (-1); });
                DataStorage.CurrentDoctor.patients.Clear();
                DataStorage.CurrentPatient = null;
                foreach (var p in patients)
                {
                    if (!string.IsNullOrEmpty(p.img))
                    {
                        // The factory decodes the base64 text again each time the image source
                        // opens a stream.
                        p.xamarinImage.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(p.img)));
                    }

                    DataStorage.CurrentDoctor.AddPatient(p, false);
                }
            }
            catch (ValidationApiException validationException)
            {
                // All three failure kinds show the same connection alert.
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
            catch (ApiException apiException)
            {
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
            catch (HttpRequestException httpException)
            {
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
        }

        private async void OnPatientSelected(object sender, ItemTappedEventArgs e)
        {
            await Navigation.PushAsync(new PatientPage((Patient) e.Item, true));
        }
    }
}
