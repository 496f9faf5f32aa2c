/*
 * Drives the doctor app "ElbeRel" through the same harness to test the rules the jobs depend on.
 * It covers registration field checks, the patient filters by age, sex and visit period, and the
 * history filters. It also covers the ICD-10 chain from diagnosis to form to class code, and how
 * the app reports failures. The failures are a non-200 answer carrying the server's message, a
 * rejected token, an outage while loading, and a remembered login that no longer works.
 */
using System.Collections.Generic;
using ElbeRel.RefitHandler;
using Xunit;

/// <summary>
/// The rules, branches and error paths the jobs rest on: form checks, list filters, the ICD-10
/// suggestions, and the app's answers to failures.
/// </summary>
public class RulesTests
{
    static FormsHost.Phone SignedIn(Clinic.Account doctor)
    {
        var phone = Clinic.Open("ElbeRel");
        phone.SignIn(doctor);
        return phone;
    }

    /// <summary>
    /// Returns the one screen line starting with the prefix. Single throws on none or several, so
    /// each use also checks that the line is unique.
    /// </summary>
    static string Line(string screen, string start) => screen.Split('\n').Single(l => l.StartsWith(start));

    [Fact]
    public void RegistrationFormChecksEmailPasswordConfirmationAndPhoneMask()
    {
        using var phone = Clinic.Open("ElbeRel");
        phone.Run("tap Регистрация");

        // Each input breaks one rule: the email lacks a dot after the @, the password has no
        // digit, the confirmation differs, and the phone is short. The mask still formats the five
        // digits as "(912) 34".
        var form = phone.Do("type EmailAdr ivan@clinic", "type Password abcdef", "type PasswordConfirmation abcdeg", "type PhoneNumber 91234");
        Assert.Contains("Некорректный адрес электронной почты", form);
        Assert.Contains("Пароль: не менее 6 символов, буквы и цифры", form);
        Assert.Contains("Пароли не совпадают", form);
        Assert.Equal("entry PhoneNumber: (912) 34", Line(form, "entry PhoneNumber:"));
        Assert.Contains("Номер телефона в формате (XXX) XXX-XX-XX", form);

        // All four fields are now valid. The mask keeps the first ten of the thirteen digits, so
        // "8912345678" becomes "(891) 234-56-78". The Регистрация button is still disabled at this
        // point.
        form = phone.Do("type EmailAdr ivan@clinic.ru", "type Password abc123", "type PasswordConfirmation abc123", "type PhoneNumber 8-912-345-67-89-00");
        Assert.DoesNotContain("Некорректный", form);
        Assert.DoesNotContain("Пароль:", form);
        Assert.DoesNotContain("Пароли не совпадают", form);
        Assert.Equal("entry PhoneNumber: (891) 234-56-78", Line(form, "entry PhoneNumber:"));
        Assert.Contains("[Регистрация] (disabled)", form);
    }

    [Fact]
    public void PatientsAreFilteredByInclusiveAgeBoundsAndSex()
    {
        var doctor = Clinic.Doctor();
        // Ages 29, 30, 40 and 41 sit on and just outside the bounds 30 and 40, so both bounds are
        // shown to be inclusive.
        Clinic.Patient(doctor, "Младшая", "Female", "29");
        Clinic.Patient(doctor, "Ровесница", "Female", "30");
        Clinic.Patient(doctor, "Ровесник", "Male", "40");
        Clinic.Patient(doctor, "Старший", "Male", "41");
        using var phone = SignedIn(doctor);
        phone.Do("tap Мои пациенты", "tap filter2.png", "pick AgePickerBegin 30", "toggle AgeBegin", "toggle AgeEnd", "pick AgePickerEnd 40");

        var list = phone.Run("back");
        Assert.DoesNotContain("Младшая", list);
        Assert.Contains("Ровесница", list);
        Assert.Contains("Ровесник", list);
        Assert.DoesNotContain("Старший", list);

        // Ticking MaleCheckBox keeps only male patients within the age range.
        list = phone.Do("tap filter2.png", "toggle MaleCheckBox", "back");
        Assert.DoesNotContain("Ровесница", list);
        Assert.Contains("Ровесник", list);

        // Сбросить clears the sex and age filters, so the patients outside both ranges return.
        list = phone.Do("tap filter2.png", "toggle FemaleCheckBox", "tap Сбросить", "back");
        Assert.Contains("Младшая", list);
        Assert.Contains("Старший", list);
    }

    [Fact]
    public void PatientsAreFilteredOnTheServerByTheirVisitsPeriod()
    {
        var doctor = Clinic.Doctor();
        // The visits fall on 15 January and 15 July. The period from 1 January to 1 February keeps
        // only the first, and the patient with no visits is dropped once the period is set.
        Clinic.Visit(doctor, Clinic.Patient(doctor, "Зимняя"), "Акне", new DateTime(2026, 1, 15));
        Clinic.Visit(doctor, Clinic.Patient(doctor, "Летняя"), "Акне", new DateTime(2026, 7, 15));
        Clinic.Patient(doctor, "Безвизитная");
        using var phone = SignedIn(doctor);
        phone.Do("tap Мои пациенты", "tap filter2.png", "date DataPickerDateBegin 2026-01-01", "toggle DataBegin", "date DataPickerDateEnd 2026-02-01", "toggle DataEnd");

        var list = phone.Run("back");

        Assert.Contains("Зимняя", list);
        Assert.DoesNotContain("Летняя", list);
        Assert.DoesNotContain("Безвизитная", list);
    }

    [Fact]
    public void HistoryIsFilteredByPeriodBoundsAndTheExactDiagnosis()
    {
        var doctor = Clinic.Doctor();
        var patient = Clinic.Patient(doctor);
        // With a begin date of 1 February, the 1 February visit stays, which shows the begin bound
        // is inclusive.
        Clinic.Visit(doctor, patient, "Акне", new DateTime(2026, 1, 1));
        Clinic.Visit(doctor, patient, "Розацеа", new DateTime(2026, 2, 1));
        Clinic.Visit(doctor, patient, "Акне", new DateTime(2026, 3, 1));
        using var phone = SignedIn(doctor);
        phone.Do("tap Мои пациенты", "row PatientsListView 1", "tap filter.png", "date DataPickerDateBegin 2026-02-01", "toggle DataBegin");

        var history = phone.Run("back");
        Assert.DoesNotContain("01 January, 2026", history);
        Assert.Contains("01 February, 2026", history);
        Assert.Contains("01 March, 2026", history);

        // Picking Акне from the suggestions leaves only Акне visits.
        history = phone.Do("tap filter.png", "type DiagnosisAutoSuggestBox Ак", "pick DiagnosisAutoSuggestBox Акне", "back");
        Assert.DoesNotContain("Розацеа", history);
        Assert.Contains("Акне · ", history);

        // A typed prefix that is never picked still filters out Розацеа. Clearing the text drops
        // the diagnosis filter.
        history = phone.Do("tap filter.png", "type DiagnosisAutoSuggestBox Акн", "back");
        Assert.DoesNotContain("Розацеа", history);
        history = phone.Do("tap filter.png", "type DiagnosisAutoSuggestBox ", "back");
        Assert.Contains("Розацеа", history);
    }

    [Fact]
    public void DiagnosisSuggestionsLeadFromDiagnosisToItsFormsAndClassAndATypedChangeClearsThem()
    {
        var doctor = Clinic.Doctor();
        Clinic.Patient(doctor);
        using var phone = SignedIn(doctor);
        phone.Do("tap Мои пациенты", "row PatientsListView 1", "tap Добавить визит", "tap Диагноз");

        // The lowercase "ак" matches diagnoses starting "Ак", so matching ignores case. The form
        // box stays disabled until a diagnosis is picked.
        var suggestions = Line(phone.Run("type DiagnosisAutoSuggestBox ак"), "picker DiagnosisAutoSuggestBox");
        Assert.Contains("Акне", suggestions);
        Assert.Contains("Актинический кератоз", suggestions);
        Assert.DoesNotContain("Розацеа", suggestions);
        Assert.Contains("(disabled)", Line(phone.Screen(), "entry FormAutoSuggestBox"));

        var forms = Line(phone.Run("pick DiagnosisAutoSuggestBox Акне"), "picker FormAutoSuggestBox");
        Assert.Contains("Угри обыкновенные", forms);
        Assert.DoesNotContain("Псориаз", forms);
        // "обыкн угри" matches "Угри обыкновенные" even with its words in the other order.
        Assert.Equal("picker FormAutoSuggestBox: () {Угри обыкновенные}", Line(phone.Run("type FormAutoSuggestBox обыкн угри"), "picker FormAutoSuggestBox"));
        // Picking the form fills the read-only class entry with its ICD-10 code.
        Assert.Equal("editor ClassSubClassEntry: L70.0 (read-only)", Line(phone.Run("pick FormAutoSuggestBox Угри обыкновенные"), "editor ClassSubClassEntry"));

        // Editing the diagnosis text clears the class back to its placeholder and disables the
        // emptied form box again.
        var changed = phone.Run("type DiagnosisAutoSuggestBox Акн");

        Assert.Equal("editor ClassSubClassEntry: (Класс (код МКБ-10)) (read-only)", Line(changed, "editor ClassSubClassEntry"));
        Assert.Equal("entry FormAutoSuggestBox: (Форма заболевания) (disabled)", Line(changed, "entry FormAutoSuggestBox"));
    }

    [Fact]
    public void AnAnswerOtherThan200IsShownWithTheServersMessage()
    {
        var doctor = Clinic.Doctor();
        var patient = Clinic.Patient(doctor);
        using var phone = SignedIn(doctor);
        // The patient's insurance number is set to the existing patient's login, which the server
        // rejects as a duplicate.
        phone.Do("tap Добавить пациента", "type Surname Двойникова", "type Name Анна", "type Age 30", "pick SexPicker Женский",
            "type HealthInsuranceEntry " + patient.Login, "tap Сохранить");

        Assert.Equal("Ошибка добавления пациента", phone.Pending.Title);
        Assert.Equal("Пациент с таким СНИЛС уже существует", phone.Pending.Message);
        // The alert shows the server's own message, and Сохранить is enabled again after it is
        // dismissed.
        Assert.DoesNotContain("(disabled)", Line(phone.Run("Ok"), "[Сохранить]"));

        // Registering with an existing doctor's email shows the server's duplicate-email message.
        phone.Do("back", "tap Выйти", "tap Регистрация", "type Surname Иванов", "type Name Иван", "type Patronymic Ильич",
            "type EmailAdr " + doctor.Login, "type Password abc123", "type PasswordConfirmation abc123", "type PhoneNumber 9031234567",
            "type WorkPlace Клиника", "pick Position Ординатор", "tap Регистрация");
        Assert.Equal("Пользователь с таким email уже существует", phone.Pending.Message);
    }

    [Fact]
    public void ARefusedCallIsToldAsAConnectionError()
    {
        using var phone = SignedIn(Clinic.Doctor());
        // The token is replaced on the UI thread with an invalid value. The next call is rejected
        // and reported as a connection error.
        phone.OnUiThread(() => DermatologService.token = "просрочен");

        phone.Run("tap Мои пациенты");

        Assert.Equal("Ошибка соединения", phone.Pending.Title);
        Assert.Equal("Отсутствует связь с сервером", phone.Pending.Message);
    }

    [Fact]
    public void ALostConnectionEndsLoadingSilently()
    {
        var doctor = Clinic.Doctor();
        Clinic.Patient(doctor);
        using var phone = SignedIn(doctor);
        phone.Run("tap Мои пациенты");

        // Opening a patient during a Clinic.Outage must end without any error on the screen.
        Clinic.Outage(() => Assert.DoesNotContain("error:", phone.Run("row PatientsListView 1")));
    }

    [Fact]
    public void ARememberedLoginThatFailsOpensTheLoginScreenAndIsForgotten()
    {
        var settings = Directory.CreateTempSubdirectory().FullName;
        // Credentials of no account are entered with the remember switch on, and the session
        // closes without tapping Войти.
        using (var phone = Clinic.Open("ElbeRel", settings))
            phone.Do("type Login nobody@clinic.ru", "type Password secret1", "toggle SaveLoginPassword");

        // The second start shows the login screen with the Login entry empty, showing only its
        // placeholder.
        using (var phone = Clinic.Open("ElbeRel", settings))
            Assert.Contains("entry Login: (Email)", phone.Screen());
        // On the third start the switch is off, so the failed login is not tried again.
        using var again = Clinic.Open("ElbeRel", settings);
        Assert.Contains("switch SaveLoginPassword: off", again.Screen());
    }
}
