/*
 * Form page for the current doctor's qualification documents. The constructor fills the entry
 * fields from the shared current-doctor object. On save, the entered values are written back onto
 * that same object, with each serial and number pair joined into one string. Those values and the
 * auth token are then sent to the update call. A 200 status closes the page; any other status or a
 * caught request error shows an alert.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualificationConfirmation : ContentPage
    {
        public QualificationConfirmation()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the named entry controls are only
            // created there.
            InitFields();
        }

        async public void OnSavedClick(object sender, EventArgs a)
        {
            // This is the same object InitFields read from. It is changed before the server
            // replies, so the edits stay on it even if the update fails.
            var CurrentDoctor = Singletones.CurrentDataStorage.DataStorage.CurrentDoctor;

            CurrentDoctor.RODVNumber = Number.Text;

            // Both parts must be non-null: serial "AB" and number "123" store "AB-123", while a
            // null in either stores "". An empty but non-null serial still yields "-123".
            if (DiplomaSerial.Text != null && DiplomaNumber.Text != null)
            {
                CurrentDoctor.DiplomaHESerialNumber = DiplomaSerial.Text + "-" + DiplomaNumber.Text;
            }
            else
            {
                CurrentDoctor.DiplomaHESerialNumber = "";
            }

            if (CertificateSerial.Text != null && CertificateNumber.Text != null)
            {
                CurrentDoctor.SpecialistCertificateSerialNumber= CertificateSerial.Text + "-" + CertificateNumber.Text;
            }
            else
            {
                CurrentDoctor.SpecialistCertificateSerialNumber = "";
            }

            if (AccreditationSerial.Text != null && AccreditationNumber.Text != null)
            {
                CurrentDoctor.AccreditationCertificateSerialNumber = AccreditationSerial.Text + "-" + AccreditationNumber.Text;
            }
            else
            {
                CurrentDoctor.AccreditationCertificateSerialNumber = "";
            }

            // Builds the request body from the combined values just assigned, plus the token held
            // on the service.
            var body = new Dictionary<string, object>
            { 
                { "id", CurrentDoctor.Id },
                { "diplomahe", CurrentDoctor.DiplomaHESerialNumber },
                { "specialistcertificate", CurrentDoctor.SpecialistCertificateSerialNumber },
                { "accreditationcertificate", CurrentDoctor.AccreditationCertificateSerialNumber },
                { "rodv", CurrentDoctor.RODVNumber },
                { "authToken", RefitHandler.DermatologService.token }
            };

            try 
            {
                var metaData = await RefitHandler.DermatologService.DermatologRestService.UpdateDoctor(body);

                // Only status 200 counts as success. Any other status keeps the page open and
                // shows the server's message.
                if (metaData.Status == 200)
                {
                    await Navigation.PopAsync();
                    return;
                }
                else
                {
                    await DisplayAlert("Ошибка обновления данных пациента", metaData.Message, Resource.ok);
                }
            }
            catch (Refit.ValidationApiException e)
            {
                // ValidationApiException derives from ApiException, so it must be caught first.
                // All three handlers show the same connection alert.
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
            catch (Refit.ApiException exc)
            {
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
            catch (System.Net.Http.HttpRequestException exc)
            {
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
        }


        private void InitFields()
        {
            Number.Text = Singletones.CurrentDataStorage.DataStorage.CurrentDoctor.RODVNumber;

            // Reads separate serial and number properties, while OnSavedClick writes the combined
            // properties.
            DiplomaSerial.Text = Singletones.CurrentDataStorage.DataStorage.CurrentDoctor.DiplomaHESerial;
            DiplomaNumber.Text= Singletones.CurrentDataStorage.DataStorage.CurrentDoctor.DiplomaHENumber;

            CertificateSerial.Text = Singletones.CurrentDataStorage.DataStorage.CurrentDoctor.SpecialistCertificateSerial;
            CertificateNumber.Text = Singletones.CurrentDataStorage.DataStorage.CurrentDoctor.SpecialistCertificateNumber;

            AccreditationSerial.Text = Singletones.CurrentDataStorage.DataStorage.CurrentDoctor.AccreditationCertificateSerial;
            AccreditationNumber.Text = Singletones.CurrentDataStorage.DataStorage.CurrentDoctor.AccreditationCertificateNumber;
        }
    }
}
