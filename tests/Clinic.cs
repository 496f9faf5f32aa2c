using System.Collections.Generic;
using ElbeRel.Model;
using ElbeRel.RefitHandler;
using FormsHost;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The clinic for the tests: its server stand-in, started once on a free port with the apps pointed
/// at it, the accounts and records the tests work on, made through the apps' own API client, and
/// phones running an app with their settings in a new temporary folder.
/// </summary>
static class Clinic
{
    public record Account(string Login, string Password, string Token, int Id);

    static WebApplication server = StartServer();
    static int counter;

    static WebApplication StartServer(int port = 0)
    {
        var app = DermatologServer.Server.Build(new[] { "--urls", $"http://127.0.0.1:{port}" });
        app.StartAsync().Wait();
        Environment.SetEnvironmentVariable("DERMATOLOG_URL", app.Urls.First() + "/api");
        return app;
    }

    /// <summary>
    /// Runs the step while the server is down, then starts it again, empty, on its port.
    /// </summary>
    public static void Outage(Action step)
    {
        var port = new Uri(server.Urls.First()).Port;
        server.StopAsync().Wait();
        try { step(); }
        finally { server = StartServer(port); }
    }

    /// <summary>
    /// Runs the commands on the phone while the server is down and checks that the phone prints no
    /// error and tells the lost connection in an alert, which is left for the test to answer.
    /// </summary>
    public static void AssertToldNoConnection(this Phone phone, params string[] commands)
    {
        string screen = null;
        Outage(() => screen = phone.Do(commands));
        Assert.DoesNotContain("error:", screen);
        Assert.Equal("Отсутствует связь с сервером", phone.Pending?.Message);
    }

    /// <summary>
    /// The first screen of the app started with the settings while the server is down.
    /// </summary>
    public static string StartOffline(string app, string settings)
    {
        string screen = null;
        Outage(() =>
        {
            using var phone = Open(app, settings);
            screen = phone.Screen();
        });
        return screen;
    }

    public static IDermatologApi Api => server == null ? null : DermatologService.DermatologRestService;

    public static Account Doctor(string surname = "Иванов")
    {
        var email = $"doctor{++counter}@clinic.ru";
        var meta = Api.Registration(new Dictionary<string, object>
        {
            { "name", "Иван" }, { "sname", surname }, { "mname", "Петрович" }, { "email", email },
            { "password", "secret1" }, { "confirm_password", "secret1" }, { "phone", "+7(912) 345-67-89" },
            { "workplace", "Клиника кожи" }, { "position", 0 }, { "category", 1 }, { "adegree", -1 }
        }).Result;
        return new Account(email, "secret1", meta.AuthToken, meta.id);
    }

    public static Account Patient(Account doctor, string surname = "Петрова", string sex = "Female", string age = "34")
    {
        var snils = $"{++counter:000}-111-222 33";
        var meta = Api.AddPatient(new Dictionary<string, object>
        {
            { "name", "Анна" }, { "sname", surname }, { "mname", "" }, { "addinfo", "" }, { "snils", snils },
            { "password", "pat123" }, { "age", age }, { "sex", sex }, { "userpic", null }, { "authToken", doctor.Token }
        }).Result;
        var login = Api.LoginPatient(new Dictionary<string, string> { { "snils", snils }, { "password", "pat123" } }).Result;
        return new Account(snils, "pat123", login.AuthToken, meta.id);
    }

    /// <summary>
    /// A doctor's visit of the patient on the date, with its diagnosis and photos.
    /// </summary>
    public static int Visit(Account doctor, Account patient, string diagnosis, DateTime date, int photos = 0)
    {
        var data = new { Diagnosis = new { ICD_10Diagnosis = diagnosis }, ReceptionBegin = date, ReceptionTimeBegin = date.TimeOfDay, request = false };
        return Add(doctor, new Dictionary<string, object> { { "patient_id", patient.Id } }, data, photos);
    }

    /// <summary>
    /// The patient's request telling what disturbs.
    /// </summary>
    public static int Request(Account patient, string disturbs, int photos = 0)
    {
        var data = new { SymtomsDescription = new { Disturbs = disturbs }, request = true };
        return Add(patient, new Dictionary<string, object>(), data, photos);
    }

    static int Add(Account account, Dictionary<string, object> content, object data, int photos)
    {
        content.Add("data", JsonConvert.SerializeObject(data));
        content.Add("authToken", account.Token);
        var id = Api.AddReception(content).Result.id;
        for (int i = 0; i < photos; i++)
            Api.AddReceptionPhoto(new Dictionary<string, object> { { "reception_id", id }, { "img", Convert.ToBase64String(new byte[] { 137, 80, 78, 71, (byte)i }) }, { "authToken", account.Token } }).Wait();
        return id;
    }

    /// <summary>
    /// An image file for the gallery.
    /// </summary>
    public static string ImageFile()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "photo.png");
        File.WriteAllBytes(path, new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 1, 2, 3 });
        return path;
    }

    /// <summary>
    /// A phone running the app; settings in the given folder, else in a new one.
    /// </summary>
    public static Phone Open(string app, string settings = null)
    {
        _ = Api;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", settings ?? Directory.CreateTempSubdirectory().FullName);
        var phone = new Phone();
        phone.Start(app);
        return phone;
    }

    /// <summary>
    /// Runs the commands one after another and gives back the last screen.
    /// </summary>
    public static string Do(this Phone phone, params string[] commands)
    {
        string screen = null;
        foreach (var command in commands)
            screen = phone.Run(command);
        return screen;
    }

    /// <summary>
    /// Signs in from the login screen; the patients' app asks for consent the first time.
    /// </summary>
    public static string SignIn(this Phone phone, Account account)
    {
        var screen = phone.Do("type Login " + account.Login, "type Password " + account.Password, "tap Войти");
        return phone.Pending?.Title == "Пользовательское соглашение" ? phone.Run("Да") : screen;
    }
}
