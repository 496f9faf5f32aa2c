/*
 * Shows the current doctor's patients, fetched from the REST service with the doctor's filter and
 * then narrowed on the client by age and sex. The shared reloadData flag links the page's
 * lifecycle: leaving the page sets it, and the next OnAppearing reloads the list, clears it and
 * builds a fresh view model. Menu items on each row delete a patient (server first, then the local
 * list) or open it for editing. CanNavigate keeps a quick second tap from pushing a second page
 * while one push is still running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using ElbeRel.Model;
using ElbeRel.RefitHandler;
using static ElbeRel.Singletones.CurrentDataStorage;
using ElbeRel.ViewModels;
using Refit;
using Xamarin.Forms;

namespace ElbeRel.PacientViews
{
    public partial class MyPatientsPage : ContentPage
    {
        /// <summary>
        /// False only while a PushAsync from the plus button, a row tap or the filter button is
        /// awaited, so taps during that push are ignored.
        /// </summary>
        bool CanNavigate = true;
        public MyPatientsPage()
        {
            InitializeComponent();
            // A new list page loads its list, whatever page cleared the flag last.
            DataStorage.reloadData = true;
        }

        async void Handle_Delete(object sender, System.EventArgs e)
        {
            var mi = sender as Xamarin.Forms.MenuItem;
            // Nothing is sent unless the user confirms; answering no leaves both the server and
            // the local list untouched.
            if (await DisplayAlert("Удаление пациента", "Вы уверены?", Resource.yes, Resource.no))
            {
                Patient patient = mi?.BindingContext as Patient;
                var parameters = new Dictionary<string, object>()
                {
                    {"id", patient.Id },
                    {"authToken", DermatologService.token}
                };
                try
                {
                    var result = await DermatologService.DermatologRestService.DeletePatient(parameters);
                    // The local list drops the patient only on status 200; any other status shows
                    // the server's message and keeps the patient listed.
                    if (result.Status == 200)
                    {
                        DataStorage.CurrentDoctor.RemovePatient(patient);
                    }
                    else
                    {
                        await DisplayAlert("Ошибка удаления пациента", result.Message, Resource.ok);
                    }
                }
                catch (ValidationApiException ve)
                {
                    await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
                }
                catch (ApiException ae)
                {
                    await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
                }
                catch (HttpRequestException he)
                {
                    await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
                }
            }
        }

        async void Handle_Edit(object sender, System.EventArgs e)
        {
            var mi = sender as Xamarin.Forms.MenuItem;
            Patient patient = mi?.BindingContext as Patient;
            // This push is not guarded by CanNavigate, unlike the other navigation handlers.
            await Navigation.PushAsync(new AddingPacientPanel(patient));
        }
        private async void loadPatientList()
        {
            // The filter dates are sent as their default ToString text, so their format follows
            // the device culture.
            var parameters = new Dictionary<string, string>()
                {
                     {"authToken" , DermatologService.token },
                     {"dateStart" , DataStorage.CurrentDoctor.doctorFilter.begin.ToString() },
                     {"dateEnd" , DataStorage.CurrentDoctor.doctorFilter.end.ToString() }
                };
            // The diagnosis key is sent only when a diagnosis is set in the filter.
            if (!String.IsNullOrEmpty(DataStorage.CurrentDoctor.doctorFilter.Diagnosis))
            {
                parameters.Add("diagnosis", DataStorage.CurrentDoctor.doctorFilter.Diagnosis);
            }
            try
            {
                var result = await DermatologService.DermatologRestService.GetPatientList(parameters);
                // Negating CompareTo gives descending Id order, so Ids 3, 7, 5 come out as 7, 5,
                // 3.
                result.Sort((Patient x, Patient y) => { return x.Id.CompareTo(y.Id) * -1; }); //Sorting by DESC
                // The list is cleared only after the request has succeeded, so a failed request
                // leaves the previous patients on screen.
                DataStorage.CurrentDoctor.patients.Clear();
                DataStorage.CurrentPatient = null;
                foreach (var r in result)
                {
                    if (!String.IsNullOrEmpty(r.img))
                    {
                        // FromStream takes a factory, so the base64 text is decoded into a new
                        // stream each time the image source is read.
                        r.xamarinImage.Source = ImageSource.FromStream(() => { return new MemoryStream(System.Convert.FromBase64String(r.img)); });
                    }
                    // Both age bounds are inclusive: with ageBegin 18 and ageEnd 30, an Age of
                    // "30" is kept and "31" is dropped.
                    if (Int32.Parse(r.Age) >= DataStorage.CurrentDoctor.doctorFilter.ageBegin && Int32.Parse(r.Age) <= DataStorage.CurrentDoctor.doctorFilter.ageEnd)
                    {
                        switch (DataStorage.CurrentDoctor.doctorFilter.sex)
                        {
                            case (int)Enums.SexFilter.Male:
                                // Here continue applies to the foreach, so a patient of the other
                                // sex is skipped and never added.
                                if (r.PatientSex != Enums.Sex.Male) continue;
                                DataStorage.CurrentDoctor.AddPatient(r);
                                break;
                            case (int)Enums.SexFilter.Female:
                                if (r.PatientSex != Enums.Sex.Female) continue;
                                DataStorage.CurrentDoctor.AddPatient(r);
                                break;
                            // Any other filter value, such as "all", adds the patient whatever
                            // their sex.
                            default:
                                DataStorage.CurrentDoctor.AddPatient(r);
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only Refit API errors and a failed connection get an alert; every other exception
                // is swallowed here.
                if (e is ValidationApiException || e is ApiException || e is HttpRequestException)
                {
                    await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
                }
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            PatientsListView.SelectedItem = null;
            if (DataStorage.reloadData)
            {
                // The load is not awaited, so the flag is cleared and the view model is built
                // while the request may still be pending.
                this.loadPatientList();
                DataStorage.reloadData = false;
                this.BindingContext = new MyPatientViewModel();
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Setting the flag on every exit makes the list reload after the filter, add, edit or
            // patient page is closed.
            DataStorage.reloadData = true;
        }

        private async void OnPlusButton(object sender, System.EventArgs e)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                await Navigation.PushAsync(new AddingPacientPanel());
                // PushAsync finishes once the page has been pushed, not when it is popped, so
                // navigation is allowed again right away.
                CanNavigate = true;
            }
        }
        private async void OnPatientSelected(object sender, ItemTappedEventArgs e)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                await Navigation.PushAsync(new PatientPage((Patient)e.Item, false));
                CanNavigate = true;
            }
        }

        private async void OnFilter(object sender, EventArgs e)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                await Navigation.PushAsync(new PatientsFilterPage());
                CanNavigate = true;
            }

        }
    }
}
