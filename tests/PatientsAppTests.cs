/*
 * Drives the patient app "PatientDerm" through the Clinic test harness, one test per job a patient
 * does. Each test first seeds doctors, patients, visits and requests through Clinic. It then opens
 * a simulated phone, runs scripted UI commands and checks the screen text, the pending alert and
 * the URIs the phone opened. Where the UI sends data, the test reads it back from the server
 * through Clinic.Api as the doctor or patient. Several tests end by repeating an action through
 * AssertToldNoConnection.
 */
using System.Collections.Generic;
using Xunit;

/// <summary>
/// The jobs of the patients' app (P1-P7), each through the app as a user works it.
/// </summary>
public class PatientsAppTests
{
    /// <summary>
    /// Opens the patient app with default settings and signs the given account in. The caller owns
    /// the returned phone and disposes it, as every test here does with using.
    /// </summary>
    static FormsHost.Phone SignedIn(Clinic.Account patient)
    {
        var phone = Clinic.Open("PatientDerm");
        phone.SignIn(patient);
        return phone;
    }

    static ElbeRel.Model.Reception Reception(Clinic.Account account, int id)
    {
        // The call is awaited synchronously through Result. The reception's fields arrive in its
        // raw data string, so saveData must run before callers read request, Localization or the
        // other sections.
        var reception = Clinic.Api.GetReception(new Dictionary<string, object> { { "id", id }, { "authToken", account.Token } }).Result;
        reception.saveData();
        return reception;
    }

    [Fact]
    public void P1_StartWithARememberedLoginOpensTheProfileMenu()
    {
        var patient = Clinic.Patient(Clinic.Doctor(), "Светлова");
        // Both Open calls share one fresh settings directory, so the second start reads whatever
        // the first session left there.
        var settings = Directory.CreateTempSubdirectory().FullName;
        // The block closes the first session before the second one opens on the same settings.
        using (var phone = Clinic.Open("PatientDerm", settings))
        {
            Assert.Contains("=== MainPage ===", phone.Screen());
            // The login runs with SaveLoginPassword switched on. The trailing "Да" accepts the
            // user agreement prompt that P2 shows is asked on sign-in.
            phone.Do("type Login " + patient.Login, "type Password " + patient.Password, "toggle SaveLoginPassword", "tap Войти", "Да");
        }

        using var again = Clinic.Open("PatientDerm", settings);

        var screen = again.Screen();
        Assert.Contains("=== ProfilePageMaster ===", screen);
        Assert.Contains("Светлова Анна", screen);
        // Startup through StartOffline, from the same settings, must report no error and prefill
        // the Login entry with the remembered login.
        var start = Clinic.StartOffline("PatientDerm", settings);
        Assert.DoesNotContain("error:", start);
        Assert.Contains("entry Login: " + patient.Login, start);
    }

    [Fact]
    public void P2_SignInWithTheSnilsAsksConsentOnceAndTellsErrors()
    {
        var patient = Clinic.Patient(Clinic.Doctor(), "Ветрова");
        using var phone = Clinic.Open("PatientDerm");
        // With only the login typed, tapping Войти gives the empty-field message and no agreement
        // prompt.
        phone.Do("type Login " + patient.Login, "tap Войти");
        Assert.Equal("Поле логин\\пароль не может быть пустым", phone.Pending.Message);
        // A wrong password first raises the agreement prompt; only after "Да" does the
        // wrong-credentials message appear.
        phone.Do("Ok", "type Password wrong1", "tap Войти");
        Assert.Equal("Пользовательское соглашение", phone.Pending.Title);
        phone.Run("Да");
        Assert.Equal("Неверный логин или пароль", phone.Pending.Message);
        phone.Run("Ok");

        var menu = phone.Do("type Password " + patient.Password, "tap Войти");

        Assert.Contains("Ветрова Анна", menu);
        // Single over every alert shown proves the agreement was asked once, although sign-in was
        // tried three times.
        Assert.Single(phone.Alerts, a => a.Title == "Пользовательское соглашение");
        using var offline = Clinic.Open("PatientDerm");
        // A second phone repeats the whole sign-in through AssertToldNoConnection.
        offline.AssertToldNoConnection("type Login " + patient.Login, "type Password " + patient.Password, "tap Войти", "Да");
        // After the connection alert is dismissed, the Войти button must not be left disabled.
        Assert.DoesNotContain("(disabled)", offline.Run("Ok").Split('\n').Single(l => l.StartsWith("[Войти]")));
    }

    [Fact]
    public void P3_MyDoctorsShowsTheDoctorWithEmailAndPhoneLinks()
    {
        var doctor = Clinic.Doctor("Добролюбов");
        using var phone = SignedIn(Clinic.Patient(doctor));

        var page = phone.Run("tap Мои врачи");
        Assert.Contains("Добролюбов Иван Петрович", page);
        Assert.Contains("Клиника кожи", page);
        // Taps the doctor's email label and phone label in turn.
        phone.Do("tap " + doctor.Login, "tap +7(912) 345-67-89");

        // Opened lists the launched URIs in order. The phone label keeps only the plus and digits:
        // "+7(912) 345-67-89" becomes "tel:+79123456789".
        Assert.Equal(new[] { "mailto:" + doctor.Login, "tel:+79123456789" }, phone.Opened);
        phone.Run("back");
        phone.AssertToldNoConnection("tap Мои врачи");
    }

    [Fact]
    public void P4_DiseaseHistoryShowsVisitsAndRequestsFiltersComparesAndOpensThem()
    {
        var doctor = Clinic.Doctor();
        var patient = Clinic.Patient(doctor);
        // One past visit with one photo, plus one request, gives a history of two rows.
        Clinic.Visit(doctor, patient, "Витилиго", new DateTime(2025, 6, 1), photos: 1);
        Clinic.Request(patient, "Жжение");
        using var phone = SignedIn(patient);

        var history = phone.Run("tap История болезни");
        // The request row is marked as needing processing. Rows are numbered from 1 with the
        // request first, so the visit is row 2.
        Assert.Contains("Требуется обработка · Запрос", history);
        Assert.Contains("Визит · Витилиго · ", history);
        // Expanding row 2 shows the visit's photo and its date written as "01 June, 2025".
        Assert.Contains("[image: 5 bytes #ad9123] · 01 June, 2025", phone.Run("toggle ReceptionListView/2"));
        // A begin date after the visit hides it; Сбросить later clears the filter so both rows
        // return.
        phone.Do("tap filter.png", "date DataPickerDateBegin 2026-01-01", "toggle DataBegin");
        Assert.DoesNotContain("Витилиго", phone.Run("back"));
        phone.Do("tap filter.png", "tap Сбросить", "back");

        // The visit row opens the read-only viewing page and the request row opens RequestPage.
        Assert.Contains("(ViewingReceptionPage)", phone.Run("row ReceptionListView 2"));
        phone.Run("back");
        Assert.Contains("(RequestPage)", phone.Run("row ReceptionListView 1"));
    }

    [Fact]
    public void P5_ANewRequestIsSentAndNeedsProcessingHereAndForTheDoctor()
    {
        var doctor = Clinic.Doctor();
        var patient = Clinic.Patient(doctor, "Новикова");
        Clinic.Visit(doctor, patient, "Акне", new DateTime(2025, 1, 1));
        using var phone = SignedIn(patient);
        // Builds the request: a gallery photo from Clinic.ImageFile, localization Шея, the symptom
        // Зуд and an additional note.
        phone.Do("tap Новый запрос", "tap Добавить фото", "tap gallery.png", Clinic.ImageFile(),
            "tap Клиническая картина", "tap localizationMultiPicker", "Шея",
            "tap Описание симптомов", "pick DisturbsPicker Зуд", "type AdditionalInformationEntry Третий день");

        phone.Run("tap Сохранить");

        var history = phone.Run("tap История болезни");
        Assert.Contains("Требуется обработка · Запрос", history);
        Assert.Contains("Визит · Акне", history);
        // The doctor's list of patients with requests must hold exactly this patient. The largest
        // of that patient's reception ids is taken as the request just sent.
        var withRequests = Clinic.Api.GetPatientsRequests(new Dictionary<string, string> { { "authToken", doctor.Token } }).Result;
        var sent = Reception(doctor, Clinic.Api.GetPatient(new Dictionary<string, object> { { "id", withRequests.Single().Id }, { "authToken", doctor.Token } }).Result.ReceptionsIds.Max());
        Assert.True(sent.request);
        Assert.Equal("Шея", sent.Localization);
        Assert.Equal("Третий день", sent.SymtomsDescription.AdditionalInformation);
        // imgId is a comma-separated list that may end in a comma. After trimming it, one photo
        // must give exactly one id.
        Assert.Single(sent.imgId.TrimEnd(',').Split(','));
    }

    [Fact]
    public void P6_OnlyARequestTheDoctorAskedToSpecifyIsClarifiedAndOnlyRequestsAreDeleted()
    {
        var doctor = Clinic.Doctor();
        var patient = Clinic.Patient(doctor);
        Clinic.Visit(doctor, patient, "Акне", new DateTime(2025, 1, 1));
        // Two requests follow the visit. Only the first, asked, gets the doctor's recommendation
        // that needs clarification, written as a JSON string into its data.
        var asked = Clinic.Request(patient, "Зуд");
        Clinic.Request(patient, "Другое");
        Clinic.Api.UpdateReception(new Dictionary<string, object>
        {
            { "id", asked }, { "authToken", doctor.Token }, { "data", "{\"DoctorRecommendations\":{\"Recommendations\":\"Требуется уточнение\"}}" }
        }).Wait();
        using var phone = SignedIn(patient);
        // The list shows the newest first: row 1 is the later request, row 2 is asked and row 3 is
        // the visit.
        phone.Do("tap История болезни", "action ReceptionListView 1 Уточнить");
        Assert.Equal("Запрос не нуждается в уточнении", phone.Pending.Message);
        phone.Do("Ok", "action ReceptionListView 3 Уточнить");
        Assert.Equal("Нельзя изменять визит", phone.Pending.Message);
        phone.Do("Ok", "action ReceptionListView 3 Удалить");
        Assert.Equal("Нельзя удалить визит", phone.Pending.Message);
        phone.Run("Ok");

        phone.Do("action ReceptionListView 2 Уточнить", "tap Описание симптомов", "type AdditionalInformationEntry Уже неделю", "tap Сохранить");
        // Reloaded from the server, the clarification has replaced the additional information and
        // kept the doctor's recommendation.
        var clarified = Reception(patient, asked);
        Assert.Equal("Уже неделю", clarified.SymtomsDescription.AdditionalInformation);
        Assert.Equal("Требуется уточнение", clarified.DoctorRecommendations.Recommendations);

        var history = phone.Do("action ReceptionListView 1 Удалить", "Да");
        // After the later request is deleted, two rows still offer both actions: the asked request
        // and the visit.
        Assert.Equal(2, history.Split('\n').Count(l => l.Contains("(actions: Уточнить, Удалить)")));
        // Repeats the deletion through AssertToldNoConnection.
        phone.AssertToldNoConnection("action ReceptionListView 1 Удалить", "Да");
    }

    [Fact]
    public void P7_FeedbackOpensItsLinkAndExitReturnsToTheLoginScreen()
    {
        using var phone = SignedIn(Clinic.Patient(Clinic.Doctor()));

        // Feedback opens its link, which must be the only URI opened. Выйти then returns to
        // MainPage.
        phone.Run("tap Обратная связь");
        var screen = phone.Run("tap Выйти");

        Assert.Equal("https://clinic.example/feedback", phone.Opened.Single());
        Assert.Contains("=== MainPage ===", screen);
    }
}
