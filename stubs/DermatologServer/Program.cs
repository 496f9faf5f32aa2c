// Stand-in for the clinic's REST server: ASP.NET Core minimal API on Kestrel, state in memory, all routes
// POST under /api with a JSON object body, answering JSON (MetaData or models) as the apps' IDermatologApi
// expects. Run: dotnet run --project stubs/DermatologServer -- --urls http://127.0.0.1:5080
// Tests: var app = DermatologServer.Server.Build(new[] { "--urls", "http://127.0.0.1:0" });
//        await app.StartAsync(); var baseUrl = app.Urls.First() + "/api";
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DermatologServer;

public static class Program
{
    public static void Main(string[] args) => Server.Build(args).Run();
}

public static class Server
{
    class Doctor
    {
        public int Id, Position, Category, Adegree;
        public string? Name, Sname, Mname, Email, Password, Phone, Workplace, Userpic,
            Diplomahe, Specialistcertificate, Accreditationcertificate, Rodv;
    }
    class Patient
    {
        public int Id, DoctorId;
        public string? Name, Sname, Mname, Age, Sex, Snils, Password, Addinfo, Userpic;
    }
    class Reception
    {
        public int Id, PatientId;
        public DateTime Created;
        public string Data = "{}";
        public List<int> Photos = new();
    }
    record Photo(int Id, int ReceptionId, string Img);
    record Who(bool IsDoctor, int Id);

    class Store
    {
        public readonly object Gate = new();
        public int NextId = 1;
        public readonly List<Doctor> Doctors = new();
        public readonly List<Patient> Patients = new();
        public readonly List<Reception> Receptions = new();
        public readonly Dictionary<int, Photo> Photos = new();
        public readonly Dictionary<string, Who> Tokens = new();
    }

    /// <summary>Builds the app (routes under /api); the caller starts it, e.g. with --urls http://127.0.0.1:0.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping);
        var app = builder.Build();
        var api = app.MapGroup("/api");
        var s = new Store();

        void Post(string path, Func<JsonObject, IResult> handler) =>
            api.MapPost(path, async (HttpRequest req) =>
            {
                JsonObject body;
                try
                {
                    body = await JsonNode.ParseAsync(req.Body, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject ?? new();
                }
                catch (JsonException) { body = new(); }
                lock (s.Gate) return handler(body);
            });

        string NewToken(Who who)
        {
            var token = Guid.NewGuid().ToString("N");
            s.Tokens[token] = who;
            return token;
        }
        Doctor? SignedDoctor(JsonObject b) =>
            Str(b, "authToken") is string t && s.Tokens.TryGetValue(t, out var w) && w.IsDoctor ? s.Doctors.Find(d => d.Id == w.Id) : null;
        Patient? SignedPatient(JsonObject b) =>
            Str(b, "authToken") is string t && s.Tokens.TryGetValue(t, out var w) && !w.IsDoctor ? s.Patients.Find(p => p.Id == w.Id) : null;
        // Who signed the call: a doctor, else a patient (both null when neither).
        (Doctor?, Patient?) Signer(JsonObject b)
        {
            var d = SignedDoctor(b);
            return (d, d == null ? SignedPatient(b) : null);
        }
        // A doctor may reach their patients' receptions, a patient their own.
        Reception? ReachableReception(Doctor? d, Patient? p, int? id)
        {
            var r = s.Receptions.Find(x => x.Id == id);
            if (r == null) return null;
            var owner = s.Patients.Find(x => x.Id == r.PatientId);
            return owner != null && (d != null && owner.DoctorId == d.Id || p != null && owner.Id == p.Id) ? r : null;
        }
        void RemoveReception(Reception r)
        {
            foreach (var id in r.Photos) s.Photos.Remove(id);
            s.Receptions.Remove(r);
        }
        JsonObject PatientJson(Patient p, bool withReceptions)
        {
            var ids = new JsonArray();
            if (withReceptions)
                foreach (var r in s.Receptions.Where(r => r.PatientId == p.Id)) ids.Add(r.Id);
            return new JsonObject
            {
                ["id"] = p.Id, ["name"] = p.Name, ["sname"] = p.Sname, ["mname"] = p.Mname, ["age"] = p.Age,
                ["sex"] = p.Sex, ["snils"] = p.Snils, ["addinfo"] = p.Addinfo, ["userpic"] = p.Userpic, ["receptions"] = ids,
            };
        }
        bool SnilsTaken(string? snils, int exceptId) =>
            !string.IsNullOrWhiteSpace(snils) && s.Patients.Any(p => p.Id != exceptId && p.Snils?.Trim() == snils.Trim());
        void SetPatient(Patient p, JsonObject b)
        {
            if (b.ContainsKey("name")) p.Name = Str(b, "name");
            if (b.ContainsKey("sname")) p.Sname = Str(b, "sname");
            if (b.ContainsKey("mname")) p.Mname = Str(b, "mname");
            if (b.ContainsKey("addinfo")) p.Addinfo = Str(b, "addinfo");
            if (b.ContainsKey("snils")) p.Snils = Str(b, "snils");
            if (b.ContainsKey("age")) p.Age = Str(b, "age");
            if (b.ContainsKey("sex")) p.Sex = Str(b, "sex");
            if (!string.IsNullOrEmpty(Str(b, "password"))) p.Password = Str(b, "password");
            if (!string.IsNullOrEmpty(Str(b, "userpic"))) p.Userpic = Str(b, "userpic");
        }

        // ---- doctors ----
        Post("/registration", b =>
        {
            var email = Str(b, "email")?.Trim() ?? "";
            var password = Str(b, "password") ?? "";
            if (email == "") return Meta(400, "Не указан email");
            if (s.Doctors.Any(d => string.Equals(d.Email, email, StringComparison.OrdinalIgnoreCase)))
                return Meta(400, "Пользователь с таким email уже существует");
            if (password == "") return Meta(400, "Не указан пароль");
            if (password != Str(b, "confirm_password")) return Meta(400, "Пароли не совпадают");
            var d = new Doctor
            {
                Id = s.NextId++, Email = email, Password = password, Name = Str(b, "name"), Sname = Str(b, "sname"),
                Mname = Str(b, "mname"), Phone = Str(b, "phone"), Workplace = Str(b, "workplace"),
                Position = Int(b, "position") ?? -1, Category = Int(b, "category") ?? -1, Adegree = Int(b, "adegree") ?? -1,
            };
            s.Doctors.Add(d);
            return Meta(200, "OK", NewToken(new Who(true, d.Id)), d.Id);
        });

        Post("/login", b =>
        {
            var email = Str(b, "email")?.Trim();
            var d = s.Doctors.Find(d => string.Equals(d.Email, email, StringComparison.OrdinalIgnoreCase));
            if (d == null || string.IsNullOrEmpty(Str(b, "password")) || d.Password != Str(b, "password"))
                return Meta(400, "Неверный логин или пароль");
            return Meta(200, "OK", NewToken(new Who(true, d.Id)), d.Id);
        });

        Post("/getDoctorInfo", b => SignedDoctor(b) is Doctor d ? Results.Json(DoctorJson(d)) : Unauthorized());

        Post("/updateDoctor", b =>
        {
            if (SignedDoctor(b) is not Doctor d) return NeedAuth();
            if (b.ContainsKey("name")) d.Name = Str(b, "name");
            if (b.ContainsKey("sname")) d.Sname = Str(b, "sname");
            if (b.ContainsKey("mname")) d.Mname = Str(b, "mname");
            if (b.ContainsKey("phone")) d.Phone = Str(b, "phone");
            if (b.ContainsKey("workplace")) d.Workplace = Str(b, "workplace");
            if (Int(b, "position") is int pos) d.Position = pos;
            if (Int(b, "category") is int cat) d.Category = cat;
            if (Int(b, "adegree") is int deg) d.Adegree = deg;
            if (Str(b, "userpic") is string pic) d.Userpic = pic;
            if (b.ContainsKey("diplomahe")) d.Diplomahe = Str(b, "diplomahe");
            if (b.ContainsKey("specialistcertificate")) d.Specialistcertificate = Str(b, "specialistcertificate");
            if (b.ContainsKey("accreditationcertificate")) d.Accreditationcertificate = Str(b, "accreditationcertificate");
            if (b.ContainsKey("rodv")) d.Rodv = Str(b, "rodv");
            return Meta(200, "OK", id: d.Id);
        });

        // ---- a doctor's patients ----
        Post("/addPatient", b =>
        {
            if (SignedDoctor(b) is not Doctor d) return NeedAuth();
            if (SnilsTaken(Str(b, "snils"), 0)) return Meta(400, "Пациент с таким СНИЛС уже существует");
            var p = new Patient { Id = s.NextId++, DoctorId = d.Id };
            SetPatient(p, b);
            s.Patients.Add(p);
            return Meta(200, "OK", id: p.Id);
        });

        Post("/updatePatient", b =>
        {
            if (SignedDoctor(b) is not Doctor d) return NeedAuth();
            var p = s.Patients.Find(p => p.Id == Int(b, "id") && p.DoctorId == d.Id);
            if (p == null) return Meta(404, "Пациент не найден");
            if (b.ContainsKey("snils") && SnilsTaken(Str(b, "snils"), p.Id)) return Meta(400, "Пациент с таким СНИЛС уже существует");
            SetPatient(p, b);
            return Meta(200, "OK", id: p.Id);
        });

        Post("/deletePatient", b =>
        {
            if (SignedDoctor(b) is not Doctor d) return NeedAuth();
            var p = s.Patients.Find(p => p.Id == Int(b, "id") && p.DoctorId == d.Id);
            if (p == null) return Meta(404, "Пациент не найден");
            foreach (var r in s.Receptions.Where(r => r.PatientId == p.Id).ToList()) RemoveReception(r);
            s.Patients.Remove(p);
            foreach (var t in s.Tokens.Where(t => !t.Value.IsDoctor && t.Value.Id == p.Id).ToList()) s.Tokens.Remove(t.Key);
            return Meta(200, "OK", id: p.Id);
        });

        Post("/getPatientList", b =>
        {
            if (SignedDoctor(b) is not Doctor d) return Unauthorized();
            DateTime? start = ParseBound(Str(b, "dateStart")), end = ParseBound(Str(b, "dateEnd"));
            if (start?.Date == DateTime.MinValue.Date) start = null;
            if (end?.Date == DateTime.MaxValue.Date) end = null;
            var diagnosis = Str(b, "diagnosis");
            if (string.IsNullOrEmpty(diagnosis)) diagnosis = null;
            bool VisitMatches(JsonObject data)
            {
                if (start != null || end != null)
                {
                    if (ParseDataDate(data["ReceptionBegin"]) is not DateTime when) return false;
                    if (start != null && when.Date < start.Value.Date || end != null && when.Date > end.Value.Date) return false;
                }
                if (diagnosis != null)
                {
                    var diag = data["Diagnosis"] as JsonObject;
                    var name = Text(diag?["ICD_10Diagnosis"]);
                    if (string.IsNullOrEmpty(name)) name = Text(diag?["ClinicalDiagnosis"]);
                    if (name != diagnosis) return false;
                }
                return true;
            }
            var list = new JsonArray();
            foreach (var p in s.Patients.Where(p => p.DoctorId == d.Id))
            {
                var pass = start == null && end == null && diagnosis == null || s.Receptions.Any(r =>
                    r.PatientId == p.Id && ParseData(r.Data) is var data && !IsRequest(data) && VisitMatches(data));
                if (pass) list.Add(PatientJson(p, false));
            }
            return Results.Json(list);
        });

        Post("/getPatientsRequests", b =>
        {
            if (SignedDoctor(b) is not Doctor d) return Unauthorized();
            var list = new JsonArray();
            foreach (var p in s.Patients.Where(p => p.DoctorId == d.Id))
                if (s.Receptions.Any(r => r.PatientId == p.Id && IsRequest(ParseData(r.Data))))
                    list.Add(PatientJson(p, false));
            return Results.Json(list);
        });

        Post("/getPatient", b =>
        {
            if (SignedDoctor(b) is not Doctor d) return Unauthorized();
            var p = s.Patients.Find(p => p.Id == Int(b, "id") && p.DoctorId == d.Id);
            return Results.Json(p == null ? new JsonObject() : PatientJson(p, true));
        });

        // ---- patients ----
        Post("/loginPatient", b =>
        {
            var snils = Str(b, "snils")?.Trim();
            var p = string.IsNullOrEmpty(snils) ? null : s.Patients.Find(p => p.Snils?.Trim() == snils);
            if (p == null || string.IsNullOrEmpty(Str(b, "password")) || p.Password != Str(b, "password"))
                return Meta(400, "Неверный логин или пароль");
            return Meta(200, "OK", NewToken(new Who(false, p.Id)), p.Id);
        });

        Post("/getPatientInfo", b => SignedPatient(b) is Patient p ? Results.Json(PatientJson(p, false)) : Unauthorized());

        Post("/getPatientP", b =>
        {
            if (SignedPatient(b) is not Patient p) return Unauthorized();
            return Results.Json(Int(b, "id") is int id && id != p.Id ? new JsonObject() : PatientJson(p, true));
        });

        Post("/getDoctor", b =>
        {
            if (SignedPatient(b) is not Patient p) return Unauthorized();
            var d = s.Doctors.Find(d => d.Id == p.DoctorId);
            return Results.Json(d == null ? new JsonObject() : DoctorJson(d));
        });

        // ---- receptions (visits and requests) and photos ----
        Post("/addReception", b =>
        {
            Doctor? d = SignedDoctor(b);
            Patient? p = d == null ? SignedPatient(b) : s.Patients.Find(p => p.Id == Int(b, "patient_id") && p.DoctorId == d.Id);
            if (d == null && p == null) return NeedAuth();
            if (p == null) return Meta(404, "Пациент не найден");
            var r = new Reception { Id = s.NextId++, PatientId = p.Id, Created = DateTime.Now, Data = Str(b, "data") ?? "{}" };
            s.Receptions.Add(r);
            return Meta(200, "OK", id: r.Id);
        });

        Post("/getReception", b =>
        {
            var (d, p) = Signer(b);
            if (d == null && p == null) return Unauthorized();
            var r = ReachableReception(d, p, Int(b, "id"));
            if (r == null) return Results.Json(new JsonObject());
            return Results.Json(new JsonObject
            {
                ["id"] = r.Id, ["imgpath"] = string.Concat(r.Photos.Select(id => id + ",")),
                ["date"] = r.Created.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), ["data"] = r.Data, ["img"] = null,
            });
        });

        Post("/updateReception", b =>
        {
            var (d, p) = Signer(b);
            if (d == null && p == null) return NeedAuth();
            var r = ReachableReception(d, p, Int(b, "id"));
            if (r == null) return Meta(404, "Запись не найдена");
            if (Str(b, "data") is string text)
            {
                JsonObject given;
                try { given = JsonNode.Parse(text) as JsonObject ?? new(); }
                catch (JsonException) { return Meta(400, "Неверные данные записи"); }
                var stored = ParseData(r.Data);
                foreach (var (key, value) in given.ToList())
                    stored[key] = value?.DeepClone();
                r.Data = stored.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            }
            if (b["dataPhotos"] is JsonArray photos)
            {
                var kept = new List<int>();
                foreach (var item in photos.OfType<JsonObject>())
                {
                    var id = Int(item, "id");
                    var img = Str(item, "img_path");
                    if (id is int old && r.Photos.Contains(old) && !kept.Contains(old))
                    {
                        s.Photos[old] = new Photo(old, r.Id, img ?? s.Photos[old].Img);
                        kept.Add(old);
                    }
                    else if (!string.IsNullOrEmpty(img))
                    {
                        var photo = new Photo(s.NextId++, r.Id, img);
                        s.Photos[photo.Id] = photo;
                        kept.Add(photo.Id);
                    }
                }
                foreach (var gone in r.Photos.Except(kept)) s.Photos.Remove(gone);
                r.Photos = kept;
            }
            return Meta(200, "OK", id: r.Id);
        });

        Post("/deleteReception", b =>
        {
            var (d, p) = Signer(b);
            if (d == null && p == null) return NeedAuth();
            var r = ReachableReception(d, p, Int(b, "id"));
            if (r == null) return Meta(404, "Запись не найдена");
            RemoveReception(r);
            return Meta(200, "OK", id: r.Id);
        });

        Post("/addReceptionPhoto", b =>
        {
            var (d, p) = Signer(b);
            if (d == null && p == null) return NeedAuth();
            var r = ReachableReception(d, p, Int(b, "reception_id"));
            if (r == null) return Meta(404, "Запись не найдена");
            var img = Str(b, "img");
            if (string.IsNullOrEmpty(img)) return Meta(400, "Нет изображения");
            var photo = new Photo(s.NextId++, r.Id, img);
            s.Photos[photo.Id] = photo;
            r.Photos.Add(photo.Id);
            return Meta(200, "OK", id: photo.Id);
        });

        Post("/getReceptionPhoto", b =>
        {
            var (d, p) = Signer(b);
            if (d == null && p == null) return Unauthorized();
            var photo = Int(b, "id") is int id && s.Photos.TryGetValue(id, out var ph) && ReachableReception(d, p, ph.ReceptionId) != null ? ph : null;
            return Results.Json(photo == null ? new JsonObject() : new JsonObject { ["id"] = photo.Id, ["img_path"] = photo.Img });
        });

        // No analysis model can be had here: the image comes back as the "result".
        Post("/analyzePhoto", b =>
        {
            if (Signer(b) == (null, null)) return NeedAuth();
            var img = Str(b, "img");
            return string.IsNullOrEmpty(img) ? Meta(400, "Нет изображения") : Meta(200, img);
        });

        return app;
    }

    static IResult Meta(int status, string message, string? token = null, int id = 0) =>
        Results.Json(new JsonObject { ["status"] = status, ["message"] = message, ["authToken"] = token, ["id"] = id });
    static IResult NeedAuth() => Meta(401, "Требуется авторизация");
    static IResult Unauthorized() => Results.Json(new JsonObject(), statusCode: 401);

    static JsonObject DoctorJson(Doctor d) => new()
    {
        ["id"] = d.Id, ["name"] = d.Name, ["sname"] = d.Sname, ["mname"] = d.Mname, ["email"] = d.Email, ["phone"] = d.Phone,
        ["workplace"] = d.Workplace, ["position"] = d.Position, ["category"] = d.Category, ["adegree"] = d.Adegree,
        ["userpic"] = d.Userpic, ["diplomahe"] = d.Diplomahe, ["specialistcertificate"] = d.Specialistcertificate,
        ["accreditationcertificate"] = d.Accreditationcertificate, ["rodv"] = d.Rodv,
    };

    // A value as text: strings as they are, numbers and booleans in their JSON spelling, null as null.
    static string? Text(JsonNode? n) =>
        n is JsonValue v ? (v.TryGetValue<string>(out var str) ? str : v.ToJsonString()) : n?.ToJsonString();
    static string? Str(JsonObject b, string key) => Text(b[key]);
    static int? Int(JsonObject b, string key) =>
        b[key] is JsonValue v && (v.TryGetValue<int>(out var i) || v.TryGetValue<double>(out var dbl) && (i = (int)dbl) == dbl
            || v.TryGetValue<string>(out var str) && int.TryParse(str.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) ? i : null;

    static JsonObject ParseData(string text)
    {
        try { return JsonNode.Parse(text) as JsonObject ?? new(); }
        catch (JsonException) { return new(); }
    }
    static bool IsRequest(JsonObject data) => data["request"] is JsonValue v && v.TryGetValue<bool>(out var b) && b;

    static readonly CultureInfo[] Cultures = { CultureInfo.CurrentCulture, new("ru-RU"), CultureInfo.InvariantCulture };
    // A DateTime.ToString() of the client's culture; unparsable means not set. Cultures whose date
    // separator is in the text go first, so "05.03.2024" is 5 March even where the server's culture is invariant.
    static DateTime? ParseBound(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        foreach (var c in Cultures.OrderBy(c => text.Contains(c.DateTimeFormat.DateSeparator) ? 0 : 1))
            if (DateTime.TryParse(text, c, DateTimeStyles.None, out var t)) return t;
        return null;
    }
    // ReceptionBegin as Json.NET writes it ("2024-03-05T14:30:00", maybe with an offset): the clock time as written.
    static DateTime? ParseDataDate(JsonNode? n)
    {
        var text = Text(n);
        if (string.IsNullOrWhiteSpace(text)) return null;
        if (DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var o)) return o.DateTime;
        return ParseBound(text);
    }
}
