/*
 * Runs the doctors' app end to end, with one fact for each of the jobs D1 to D15, on FormsHost
 * phones opened by Clinic. Each fact creates its doctor, patients, visits and requests through
 * Clinic or Clinic.Api, then drives the phone with text steps passed to Do and Run. It checks the
 * screen text those calls return and often reads the saved data back through Clinic.Api. Each
 * phone is disposed by using. Most facts end by repeating a step under AssertToldNoConnection on a
 * phone that cannot connect, then check that the pressed button is usable again.
 */
using System.Collections.Generic;
using Xunit;

/// <summary>
/// The jobs of the doctors' app (D1-D15), each through the app as a user works it.
/// </summary>
public class DoctorsAppTests
{
    /// <summary>
    /// Opens a phone on the ElbeRel target and signs the given doctor in, so a fact can start from
    /// the profile menu without typing a login.
    /// </summary>
    static FormsHost.Phone SignedIn(Clinic.Account doctor)
    {
        var phone = Clinic.Open("ElbeRel");
        phone.SignIn(doctor);
        return phone;
    }

    [Fact]
    public void D1_StartWithARememberedLoginOpensTheProfileMenu()
    {
        var doctor = Clinic.Doctor("Соколов");
        // One fresh settings folder is shared by the phones below, so what the first phone saves
        // is what the second start reads.
        var settings = Directory.CreateTempSubdirectory().FullName;
        // The inner using disposes the first phone before the second opens, so both never run on
        // the same settings at once.
        using (var phone = Clinic.Open("ElbeRel", settings))
        {
            Assert.Contains("=== MainPage ===", phone.Screen());
            // SaveLoginPassword is toggled before Войти, so the login and password are remembered
            // in the settings folder for the next start.
            phone.Do("type Login " + doctor.Login, "type Password " + doctor.Password, "toggle SaveLoginPassword", "tap Войти");
        }

        // A start with the remembered login must skip MainPage and land straight on the profile
        // menu showing the doctor's full name.
        using var again = Clinic.Open("ElbeRel", settings);

        var screen = again.Screen();
        Assert.Contains("=== ProfilePageMaster ===", screen);
        Assert.Contains("Соколов Иван Петрович", screen);
        // A third start through StartOffline, on the same folder, must report no error line and
        // still fill the Login entry from the saved login.
        var start = Clinic.StartOffline("ElbeRel", settings);
        Assert.DoesNotContain("error:", start);
        Assert.Contains("entry Login: " + doctor.Login, start);
    }

    [Fact]
    public void D2_SignInTellsEmptyFieldsAndWrongPasswordsAndTheEyeShowsThePassword()
    {
        var doctor = Clinic.Doctor("Беляев");
        using var phone = Clinic.Open("ElbeRel");

        // Only the login is typed, so Войти must report the empty-field message before any check
        // of the password.
        phone.Do("type Login " + doctor.Login, "tap Войти");
        Assert.Equal("Поле логин\\пароль не может быть пустым", phone.Pending.Message);
        phone.Do("Ok", "type Password wrong1", "tap Войти");
        Assert.Equal("Неверный логин или пароль", phone.Pending.Message);
        // After the alert is closed the password is masked as ***, and tapping Eye must show the
        // typed text, wrong1.
        Assert.Contains("entry Password: ***", phone.Run("Ok"));
        Assert.Contains("entry Password: wrong1", phone.Run("tap Eye"));

        var screen = phone.Do("type Password " + doctor.Password, "tap Войти");

        Assert.Contains("Беляев Иван Петрович", screen);
        // A fresh phone that is told of no connection must leave Войти enabled after Ok; Single
        // also requires exactly one line starting with that button.
        using var offline = Clinic.Open("ElbeRel");
        offline.AssertToldNoConnection("type Login " + doctor.Login, "type Password " + doctor.Password, "tap Войти");
        Assert.DoesNotContain("(disabled)", offline.Run("Ok").Split('\n').Single(l => l.StartsWith("[Войти]")));
    }

    [Fact]
    public void D3_RegistrationEnablesItsButtonOnCheckedFieldsAndOpensTheProfileMenu()
    {
        using var phone = Clinic.Open("ElbeRel");
        // The confirmation abc124 differs from the password abc123, so the Регистрация button must
        // stay disabled with every other field filled.
        phone.Do("tap Регистрация", "type Surname Круглов", "type Name Олег", "type Patronymic Ильич", "type EmailAdr kruglov@clinic.ru",
            "type Password abc123", "type PasswordConfirmation abc124", "type PhoneNumber 9031234567", "type WorkPlace Клиника", "pick Position Косметолог");
        Assert.Contains("[Регистрация] (disabled)", phone.Screen());

        // A matching confirmation enables the button, and the phone digits typed earlier show
        // formatted, 9031234567 as (903) 123-45-67.
        var form = phone.Run("type PasswordConfirmation abc123");
        Assert.Contains("entry PhoneNumber: (903) 123-45-67", form);
        Assert.DoesNotContain("(disabled)", form.Split('\n').Last(l => l.Contains("[Регистрация]")));

        // A failed offline registration must leave the button enabled, so the next tap can retry
        // with the same form.
        phone.AssertToldNoConnection("tap Регистрация");
        Assert.DoesNotContain("(disabled)", phone.Run("Ok").Split('\n').Last(l => l.Contains("[Регистрация]")));

        var screen = phone.Run("tap Регистрация");

        Assert.Contains("Круглов Олег Ильич", screen);
        // The new account must log in through the API with its email and password, and its id must
        // appear as the Код line of the profile details.
        var login = Clinic.Api.Login(new Dictionary<string, string> { { "email", "kruglov@clinic.ru" }, { "password", "abc123" } }).Result;
        Assert.Equal(200, login.Status);
        Assert.Contains($"Код {login.id}, Клиника", phone.Run("tap Круглов Олег Ильич"));
    }

    [Fact]
    public void D4_ProfileMenuShowsTheDoctorAndOpensEachEntry()
    {
        using var phone = SignedIn(Clinic.Doctor("Морозов"));
        Assert.Contains("Дерматовенеролог", phone.Screen());

        // Номера пациентов and Чат only show a placeholder text, while the other entries open
        // their own pages, each closed again with back.
        Assert.Contains("Находится в разработке.", phone.Run("tap Номера пациентов"));
        phone.Run("back");
        Assert.Contains("Находится в разработке.", phone.Run("tap Чат"));
        phone.Run("back");
        Assert.Contains("(MyPatientsPage)", phone.Run("tap Мои пациенты"));
        phone.Run("back");
        Assert.Contains("(RequestsPage)", phone.Run("tap Запросы"));
        phone.Run("back");
        Assert.Contains("(AddingPacientPanel)", phone.Run("tap Добавить пациента"));
        phone.Run("back");
        Assert.Contains("(ProfilePageDetail)", phone.Run("tap Морозов Иван Петрович"));
        phone.Run("back");
        phone.Run("tap Обратная связь");
        // Обратная связь must open exactly one outside address and no page in the app.
        Assert.Equal("https://clinic.example/feedback", phone.Opened.Single());

        Assert.Contains("=== MainPage ===", phone.Run("tap Выйти"));
    }

    [Fact]
    public void D5_ProfileDetailsShowTheDoctorAndTheQualificationDocuments()
    {
        var doctor = Clinic.Doctor("Громов");
        // Diploma and rodv values are stored before sign-in, so the details page must show them
        // without any edit in the app.
        Clinic.Api.UpdateDoctor(new Dictionary<string, object> { { "diplomahe", "12-345678" }, { "rodv", "777" }, { "authToken", doctor.Token } }).Wait();
        using var phone = SignedIn(doctor);

        var screen = phone.Run("tap Громов Иван Петрович");

        Assert.Contains("Клиника кожи", screen);
        Assert.Contains("Вторая категория", screen);
        Assert.Contains("+7(912) 345-67-89", screen);
        // The stored 12-345678 is shown split at the hyphen, as series 12, a № line, then number
        // 345678, each on its own line.
        Assert.Contains("\n12\n№\n345678\n", screen);
        Assert.Contains("\n777\n", screen);
    }

    [Fact]
    public void D6_EditedProfileAndPhotoAreSavedAndShown()
    {
        var doctor = Clinic.Doctor("Лебедев");
        using var phone = SignedIn(doctor);
        phone.Do("tap Лебедев Иван Петрович", "tap Pencil-128.png");
        // The edit form starts from the stored phone number, shown formatted as (912) 345-67-89.
        Assert.Contains("entry PhoneNumber: (912) 345-67-89", phone.Screen());

        // The step after tapping gallery.png is Clinic.ImageFile(), given where the gallery asks
        // for the path of an image file.
        phone.Do("type Surname Орлов", "type WorkPlace Центр", "tap gallery.png", Clinic.ImageFile());
        var screen = phone.Run("tap Сохранить");

        Assert.Contains("Орлов Иван Петрович", screen);
        Assert.Contains("Центр", screen);
        // The save must reach the API: the stored surname changes to Орлов and a photo is now
        // stored.
        var saved = Clinic.Api.GetDoctorInfo(new Dictionary<string, string> { { "authToken", doctor.Token } }).Result;
        Assert.Equal("Орлов", saved.Surname);
        Assert.NotNull(saved.img);
        phone.Run("tap Pencil-128.png");
        phone.AssertToldNoConnection("tap Сохранить");
    }

    [Fact]
    public void D7_QualificationSeriesAndNumbersAreSavedAndShown()
    {
        var doctor = Clinic.Doctor("Зайцев");
        using var phone = SignedIn(doctor);
        // Pencil-128.png/2 opens the editor whose fields are DiplomaSerial, DiplomaNumber and
        // Number, not the profile editor opened by Pencil-128.png.
        phone.Do("tap Зайцев Иван Петрович", "tap Pencil-128.png/2", "type DiplomaSerial 10", "type DiplomaNumber 2020", "type Number 555");

        var screen = phone.Run("tap Сохранить");

        Assert.Contains("\n10\n№\n2020\n", screen);
        Assert.Contains("\n555\n", screen);
        var saved = Clinic.Api.GetDoctorInfo(new Dictionary<string, string> { { "authToken", doctor.Token } }).Result;
        // The API keeps the two fields as one value joined by a hyphen: serial 10 and number 2020
        // give 10-2020.
        Assert.Equal("10-2020", saved.DiplomaHESerialNumber);
        phone.Run("tap Pencil-128.png/2");
        phone.AssertToldNoConnection("tap Сохранить");
    }

    [Fact]
    public void D8_MyPatientsAreListedSearchedAndFilteredOnReturn()
    {
        var doctor = Clinic.Doctor();
        var anna = Clinic.Patient(doctor, "Петрова");
        // Both patients show the first name Анна, though only a surname is passed, as the list
        // assertions below rely on.
        var boris = Clinic.Patient(doctor, "Сидоров", "Male", "50");
        Clinic.Visit(doctor, boris, "Псориаз", DateTime.Now);
        using var phone = SignedIn(doctor);

        var list = phone.Run("tap Мои пациенты");
        Assert.Contains("Петрова Анна", list);
        Assert.Contains("Сидоров Анна", list);
        // Search must match without regard to case, since the lowercase сидор keeps Сидоров and
        // drops Петрова.
        Assert.DoesNotContain("Петрова", phone.Run("type Search сидор"));
        // Search is cleared first, so the filter alone decides the list shown on return.
        phone.Do("type Search ", "tap filter2.png", "type DiagnosisAutoSuggestBox Псо", "pick DiagnosisAutoSuggestBox Псориаз");

        // Going back from the filter page must apply it: only Сидоров has a Псориаз visit, so only
        // he stays listed.
        var filtered = phone.Run("back");

        Assert.Contains("Сидоров Анна", filtered);
        Assert.DoesNotContain("Петрова Анна", filtered);
    }

    [Fact]
    public void D9_APatientIsAddedWithAGeneratedPasswordAndPhotoAndEdited()
    {
        var doctor = Clinic.Doctor();
        using var phone = SignedIn(doctor);
        phone.Do("tap Добавить пациента", "type Surname Кузнецова", "type Name Мария", "pick SexPicker Женский", "type Age 27",
            "type HealthInsuranceEntry 900-000-000 01", "tap Сгенерировать пароль", "tap gallery.png", Clinic.ImageFile());
        // The password is cut from its entry line after the 21 characters of the "entry
        // PasswordEntry: " prefix, leaving the 8 generated characters.
        var password = phone.Screen().Split('\n').Single(l => l.StartsWith("entry PasswordEntry: ")).Substring(21);
        Assert.Equal(8, password.Length);

        var list = phone.Do("tap Сохранить", "tap Мои пациенты");
        Assert.Contains("Кузнецова Мария · Возраст: · 27 лет", list);
        // The generated password must log the new patient in through the API, with the insurance
        // number typed above as the snils.
        Assert.Equal(200, Clinic.Api.LoginPatient(new Dictionary<string, string> { { "snils", "900-000-000 01" }, { "password", password } }).Result.Status);

        // Clearing Age must disable Сохранить, and typing 28 must enable it again for the edit to
        // be saved.
        Assert.Contains("[Сохранить] (disabled)", phone.Do("action PatientsListView 1 Изменить", "type Age "));
        phone.Do("type Age 28");
        Assert.Contains("Кузнецова Мария · Возраст: · 28 лет", phone.Run("tap Сохранить"));
        phone.Run("action PatientsListView 1 Изменить");
        phone.AssertToldNoConnection("tap Сохранить");
        Assert.DoesNotContain("(disabled)", phone.Run("Ok").Split('\n').Single(l => l.StartsWith("[Сохранить]")));
    }

    [Fact]
    public void D10_APatientIsDeletedAfterConfirmation()
    {
        var doctor = Clinic.Doctor();
        Clinic.Patient(doctor, "Удалова");
        using var phone = SignedIn(doctor);
        phone.Do("tap Мои пациенты", "action PatientsListView 1 Удалить");
        // Answering Нет to the delete question must keep the patient listed.
        Assert.Contains("Удалова", phone.Run("Нет"));

        phone.Do("action PatientsListView 1 Удалить", "Да");

        Assert.DoesNotContain("Удалова", phone.Screen());
        // Asking for the widest date range must give an empty list, so the deletion reached the
        // API.
        Assert.Empty(Clinic.Api.GetPatientList(new Dictionary<string, string> { { "authToken", doctor.Token }, { "dateStart", DateTime.MinValue.ToString() }, { "dateEnd", DateTime.MaxValue.ToString() } }).Result);
        // A patient added outside the app only shows after the list is reopened, which gives the
        // offline delete below a row to act on.
        Clinic.Patient(doctor, "Офлайнова");
        phone.Do("back", "tap Мои пациенты");
        phone.AssertToldNoConnection("action PatientsListView 1 Удалить", "Да");
    }

    [Fact]
    public void D11_PatientCardFiltersVisitsAndComparesTheirPhotos()
    {
        var doctor = Clinic.Doctor();
        var patient = Clinic.Patient(doctor);
        // Two visits on different dates with 1 and 2 photos; the photo strip below is checked
        // against the second.
        Clinic.Visit(doctor, patient, "Псориаз", new DateTime(2026, 1, 10), photos: 1);
        Clinic.Visit(doctor, patient, "Акне", new DateTime(2026, 3, 5), photos: 2);
        using var phone = SignedIn(doctor);

        var card = phone.Do("tap Мои пациенты", "row PatientsListView 1");
        Assert.Contains("Визит · Акне", card);
        Assert.Contains("Визит · Псориаз", card);
        phone.Do("tap filter.png", "type DiagnosisAutoSuggestBox Ак", "pick DiagnosisAutoSuggestBox Акне");
        card = phone.Run("back");
        // After filtering by Акне on return, the Псориаз visit must be gone from the card.
        Assert.DoesNotContain("Псориаз", card);

        // Row 1 is the Акне visit, the only one left by the filter, so its strip lists its two
        // photos, both dated 05 March, 2026.
        var strip = phone.Run("toggle ReceptionListView/1");

        Assert.Contains("list #2:\n  1. [image: 5 bytes #ad9123] · 05 March, 2026\n  2. [image: 5 bytes #871923] · 05 March, 2026", strip);
        // A row of the strip, addressed as #2, must open that photo on PhotoPage.
        Assert.Contains("(PhotoPage)", phone.Run("row #2 2"));

        phone.Do("back", "toggle ReceptionListView/1", "tap Добавить визит", "tap Диагноз", "type DiagnosisAutoSuggestBox Ак", "pick DiagnosisAutoSuggestBox Акне",
            "tap Добавить фото", "tap gallery.png", Clinic.ImageFile(), "tap gallery.png", Clinic.ImageFile(), "tap Сохранить", "toggle ReceptionListView/1");

        // The check looks for a fourth image line once the strip of the second visit row is
        // opened.
        Assert.Contains("  4. [image", phone.Run("toggle ReceptionListView/2"));
    }

    [Fact]
    public void D12_AVisitIsAddedEditedAndDeleted()
    {
        var doctor = Clinic.Doctor();
        Clinic.Patient(doctor);
        using var phone = SignedIn(doctor);
        // Every section of a new visit is filled in turn before saving: date and times, clinical
        // picture, studies, diagnosis, treatment plan and a gallery photo.
        phone.Do("tap Мои пациенты", "row PatientsListView 1", "tap Добавить визит",
            "tap Дата приёма", "date DataPicker 2026-02-03", "time StartTimePicker 09:15", "time EndTimePicker 09:45",
            "tap Клиническая картина", "tap localizationMultiPicker", "Лицо", "pick PrevalencePicker Ограниченный процесс",
            "tap Дополнительные исследования", "type BloodChemistryEntry Глюкоза 5,1",
            "tap Диагноз", "type DiagnosisAutoSuggestBox Псо", "pick DiagnosisAutoSuggestBox Псориаз", "pick FormAutoSuggestBox Каплевидный псориаз",
            "tap План лечения", "pick DynamicObservationPicker Улучшение", "type DrugEntry Мазь",
            "tap Добавить фото", "tap gallery.png", Clinic.ImageFile());

        var card = phone.Run("tap Сохранить");
        // The saved visit's row must join its photo, checkbox, kind, diagnosis, localization and
        // dynamic with dots, and show its date and times on one line.
        Assert.Contains("[image: 11 bytes #7f47b7] · checkbox: off · Визит · Псориаз · Лицо · Улучшение", card);
        Assert.Contains("03 February, 2026/09:15-09:45", card);

        phone.Do("action ReceptionListView 1 Изменить", "tap Диагноз", "type ClinicalDiagnosisEntry Вульгарный псориаз");
        // Typing the clinical diagnosis must fill the ClassSubClassEntry code; splitting "editor
        // ClassSubClassEntry: L40.4" at spaces leaves the code as part 2.
        Assert.Equal("L40.4", phone.Screen().Split('\n').Single(l => l.StartsWith("editor ClassSubClassEntry")).Split(' ')[2]);
        // Leaving for the patient list and opening the visit again must show the edited diagnosis
        // and the chosen destructive therapy, so both were saved.
        phone.Do("tap План лечения", "tap destructive_therapyMultiPicker", "Криодеструкция",
            "tap Сохранить", "back", "row PatientsListView 1", "row ReceptionListView 1", "tap Диагноз");
        Assert.Contains("editor ClinicalDiagnosisEntry: Вульгарный псориаз", phone.Screen());
        Assert.Contains("Деструктивная терапия\nКриодеструкция (tap)", phone.Run("tap План лечения"));

        phone.Do("back", "action ReceptionListView 1 Удалить", "Да");
        Assert.Contains("list ReceptionListView: (empty)", phone.Screen());

        // An empty visit is saved online first, so the offline delete and the offline save that
        // follow each have something to act on.
        phone.Do("tap Добавить визит", "tap Сохранить");
        phone.AssertToldNoConnection("action ReceptionListView 1 Удалить", "Да");
        phone.Do("Ok", "tap Добавить визит");
        phone.AssertToldNoConnection("tap Сохранить");
    }

    [Fact]
    public void D13_AVisitIsViewedWithAllItsSections()
    {
        var doctor = Clinic.Doctor();
        var patient = Clinic.Patient(doctor);
        // The visit is stored through the API as raw JSON, so the viewing page must read each
        // section from that data.
        Clinic.Api.AddReception(new Dictionary<string, object>
        {
            { "patient_id", patient.Id }, { "authToken", doctor.Token },
            { "data", "{\"ClinicalPicture\":{\"Localization\":\"Лицо, Шея\",\"Boundary\":1},\"TreatmentPlan\":{\"Drug\":\"Крем\"},\"ReceptionBegin\":\"2026-04-01T10:00:00\",\"ReceptionTimeBegin\":\"10:00:00\",\"ReceptionTimeEnd\":\"10:20:00\"}" }
        }).Wait();
        using var phone = SignedIn(doctor);

        var page = phone.Do("tap Мои пациенты", "row PatientsListView 1", "row ReceptionListView 1");
        Assert.Contains("(ViewingReceptionPage)", page);

        // The end time shown must come from ReceptionTimeEnd, 10:20:00 read as 10:20.
        Assert.Contains("time EndTimePicker: 10:20", phone.Run("tap Дата приёма"));
        var picture = phone.Run("tap Клиническая картина");
        Assert.Contains("Лицо, Шея", picture);
        // Boundary 1 must show as the marked radio button placed right above the Нечёткие label.
        Assert.Contains("(•) (tap)\nНечёткие", picture);
        Assert.Contains("editor DrugEntry: Крем", phone.Run("tap План лечения"));
    }

    [Fact]
    public void D14_ARequestIsAnsweredAndItsStatusShowsTheRecommendation()
    {
        var doctor = Clinic.Doctor();
        var patient = Clinic.Patient(doctor, "Жалобина");
        // A patient with no request must not be listed under Запросы.
        Clinic.Patient(doctor, "Здоровых");
        Clinic.Request(patient, "Зуд", photos: 1);
        Clinic.Visit(doctor, patient, "Экзема", DateTime.Now);
        using var phone = SignedIn(doctor);

        var requests = phone.Run("tap Запросы");
        Assert.Contains("Жалобина", requests);
        Assert.DoesNotContain("Здоровых", requests);
        // The unanswered request's row must show its status before its kind.
        Assert.Contains("Требуется обработка · Запрос", phone.Run("row PatientsListView 1"));
        phone.Do("row ReceptionListView 1", "tap Описание симптомов");
        Assert.Contains("picker DisturbsPicker: Зуд", phone.Screen());
        phone.Do("tap Диагноз", "type ClinicalDiagnosisEntry Дерматит", "tap Рекомендация врача", "pick WhatToDoPicker Требуется визит");
        // Saving the doctor's answer must change the status shown to the chosen recommendation.
        Assert.Contains("Требуется визит · Запрос", phone.Run("tap Сохранить"));

        // Row 2 of Мои пациенты must be Жалобина's card, since it shows the answered request with
        // the diagnosis typed.
        var card = phone.Do("back", "back", "tap Мои пациенты", "row PatientsListView 2");

        Assert.Contains("Требуется визит · Запрос · Дерматит", card);
        phone.Run("row ReceptionListView 2");
        phone.AssertToldNoConnection("tap Сохранить");
        phone.Do("Ok", "back", "back", "back");
        // With no connection, opening Запросы itself must report the failure.
        phone.AssertToldNoConnection("tap Запросы");
    }

    [Fact]
    public void D15_PhotosAreBrowsedAndAnalysed()
    {
        var doctor = Clinic.Doctor();
        var patient = Clinic.Patient(doctor);
        Clinic.Visit(doctor, patient, "Меланома кожи", DateTime.Now, photos: 2);
        using var phone = SignedIn(doctor);
        phone.Do("tap Мои пациенты", "row PatientsListView 1", "row ReceptionListView 1", "tap Фотографии пациента", "row ReceptionPhotosList 1");

        // Reads the current Photo image source on the UI thread from the page on top of the app's
        // NavigationPage.
        Xamarin.Forms.StreamImageSource Shown() => phone.OnUiThread(() =>
            (Xamarin.Forms.StreamImageSource)((Xamarin.Forms.Image)((Xamarin.Forms.NavigationPage)phone.App.MainPage).CurrentPage.FindByName("Photo")).Source);
        // Copies a source's whole stream into an array, so two photos can be compared by content.
        byte[] Bytes(Xamarin.Forms.StreamImageSource source)
        {
            var bytes = new MemoryStream();
            source.Stream(CancellationToken.None).Result.CopyTo(bytes);
            return bytes.ToArray();
        }
        var first = Shown();
        phone.Run("tap right.png");
        var second = Shown();
        // The next photo must differ in content from the first one.
        Assert.NotEqual(Bytes(first), Bytes(second));
        phone.Run("tap right.png");
        // A tap of right.png on the last of the two photos must leave the very same source object
        // shown.
        Assert.Same(second, Shown());
        phone.Run("tap left.png");
        // Going back must show the same object as before, so sources are kept and not rebuilt on
        // each move.
        Assert.Same(first, Shown());

        var analysis = phone.Run("tap Анализ");

        Assert.Contains("(PhotoAnalisisPage)", analysis);
        // The analysis page must show the same bytes as the first photo, the one on screen when
        // Анализ was tapped.
        Assert.Equal(Bytes(first), Bytes(Shown()));
        Assert.Contains("(PhotoAnalisisPage)", phone.Do("back", "tap Анализ"));
        phone.Run("back");
        phone.AssertToldNoConnection("tap Анализ");
        // After the offline failure Анализ must stay enabled; Single also requires exactly one
        // line for that button.
        Assert.DoesNotContain("(disabled)", phone.Run("Ok").Split('\n').Single(l => l.StartsWith("[Анализ]")));
    }
}
