/*
 * Fetches the current patient's doctor from the dermatology REST service while the page is built,
 * stores it in the shared DataStorage, then binds a MyDoctorsViewModel. The request blocks the
 * constructor, and request failures caught below show an alert and leave null as the stored
 * doctor.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using ElbeRel;
using ElbeRel.Model;
using static ElbeRel.Singletones.CurrentDataStorage;
using PatientDerm.ViewModels;
using Refit;

namespace PatientDerm
{
    public partial class DoctorsPage
    {
        public DoctorsPage()
        {
            InitializeComponent();
            // Runs before BindingContext is set, so CurrentDoctor already holds the fetched doctor
            // or null when the view model is created.
            DataStorage.CurrentDoctor = getCurrentDoctor();
            BindingContext = new MyDoctorsViewModel();
        }

        Doctor getCurrentDoctor()
        {
            Doctor doc = null;
            try
            {
                var patientId = new Dictionary<string, object>()
                {
                    {"id", DataStorage.CurrentPatient.Id},
                    {"authToken" , ElbeRel.RefitHandler.DermatologService.token}
                };
                // GetResult blocks on the Refit call and throws its own exception, unwrapped, for
                // the catch clauses below.
                doc = ElbeRel.RefitHandler.DermatologService.DermatologRestService.GetDoctor(patientId).GetAwaiter().GetResult();

                // The image arrives as base64 text; null or empty leaves the image source
                // untouched.
                if (!string.IsNullOrEmpty(doc.img))
                {
                    // Decoding runs inside the factory when the image loads, not during this call.
                    doc.xamarinImage.Source = Xamarin.Forms.ImageSource.FromStream(() =>
                        new System.IO.MemoryStream(Convert.FromBase64String(doc.img)));
                }
            }
            catch (ValidationApiException)
            {
                // The alert is not awaited, so the method continues at once and returns null.
                DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
            catch (ApiException)
            {
                DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
            catch (HttpRequestException)
            {
                DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
            return doc;
        }

        void Label_ActionTagTapped(object sender, Forms9Patch.ActionTagEventArgs e)
        {
            // The Uri constructor throws if Href is not an absolute URI.
            Xamarin.Forms.Device.OpenUri(new Uri(e.Href));
        }
    }
}
