// Stands in for the app's web service state: accounts read from the data file (re-read when it
// changes), the sessions it issues, and the posted records (kept beside the data file).
using System.Text.Json;
using System.Text.Json.Nodes;

class Data { public List<Company> Companies = new(); }
class Company
{
    public int Id; public string Name, Status; public bool Photo, Signature, Location;
    public List<Activity> Activities = new(); public Dictionary<string, string> Parameters = new();
    public List<Account> Users = new(), Offices = new();
}
class Activity { public int Id; public string Name; }
// A user (activated by Serial or Qr) or an office account (User + Password, with Workers).
class Account
{
    public int Id, Type = 3; public int? Qr; public bool Admin;
    public string Name, Serial, User, Password, Status, Datetime;
    public List<Worker> Workers = new();
}
// Kiosk code = Device.ToString().Substring(3) + Id.
class Worker { public int Id, Device, Type = 3; public string Name, Serial, Pin, Mode, Gps, Datetime; }
class Rec { public int Id, CompanyId, UserId, Tipo; public bool Worker; public long Fecha; public JsonObject Body; }
record Session(int CompanyId, int AccountId, bool Office, string Snapshot);

class State(string dataPath)
{
    static readonly JsonSerializerOptions Opts = new() { PropertyNameCaseInsensitive = true, IncludeFields = true };
    static readonly Dictionary<string, string> Errors = new()
    {
        ["wrongCode"] = "Error: Codigo de activacion incorrecto.",
        ["inactive"] = "Error: Usuario inactivo.",
        ["licenceOff"] = "Error: licencia desactivada",
        ["trialEnded"] = "Error: Finalizó el periodo de prueba. Contacto con el proveedor.",
    };
    readonly string recordsPath = Path.ChangeExtension(dataPath, ".records.json");
    readonly Dictionary<string, Session> sessions = new();
    Dictionary<int, Rec> records;
    List<Company> companies;
    DateTime loaded;

    public IResult Handle(JsonObject q)
    {
        lock (this)
        {
            var stamp = File.GetLastWriteTimeUtc(dataPath);
            if (stamp != loaded)
                companies = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataPath), Opts).Companies;
            loaded = stamp;
            records ??= File.Exists(recordsPath)
                ? JsonSerializer.Deserialize<List<Rec>>(File.ReadAllText(recordsPath), Opts).ToDictionary(r => r.Id)
                : new();
            return S(q, "sAction") switch
            {
                "activar" or "conectar" => SignIn(q),
                "loginOffice" => LoginOffice(q),
                "subscribeAdmin" => Subscribe(q),
                "postReport" => Post(q),
                _ => Results.BadRequest(),
            };
        }
    }

    IResult SignIn(JsonObject q)
    {
        string qr = S(q, "iId"), code = S(q, "sCodigo").Trim(), name = S(q, "sEmpresa").Trim();
        var (c, u) = companies.SelectMany(c => c.Users.Select(u => (c, u))).FirstOrDefault(p => qr != ""
            ? p.u.Qr?.ToString() == qr
            : p.u.Serial == code && p.c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        if (u == null) return Text(Errors["wrongCode"]);
        return Error(c, u) is { } err ? Text(err) : Json(Profile(c, u, false));
    }

    IResult LoginOffice(JsonObject q)
    {
        int.TryParse(S(q, "idEmpresa"), out var cid);
        string name = S(q, "sEmpresa").Trim(), user = S(q, "sUsuario").Trim(), pwd = S(q, "sText");
        var (c, o) = companies.SelectMany(c => c.Offices.Select(o => (c, o))).FirstOrDefault(p =>
            (cid > 0 ? p.c.Id == cid : p.c.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            && p.o.Password == pwd && (user == "" || p.o.User == user));
        var err = o == null ? "Compruebe sus credenciales" : Error(c, o);
        return Json(err != null ? new { code = "525", status = "error", message = err } : Profile(c, o, true));
    }

    IResult Subscribe(JsonObject q)
    {
        var c = companies.FirstOrDefault(c => S(q, "sCodigo").Trim() == "**" + c.Id
            && c.Name.Equals(S(q, "sEmpresa").Trim(), StringComparison.OrdinalIgnoreCase));
        return Text(c == null ? "Error: Empresa no encontrada" : Errors.GetValueOrDefault(c.Status ?? "") ?? "OK");
    }

    IResult Post(JsonObject q)
    {
        if (!sessions.TryGetValue(S(q, "sSesion"), out var s)) return Results.Unauthorized();
        var c = companies.FirstOrDefault(c => c.Id == s.CompanyId);
        var a = (s.Office ? c?.Offices : c?.Users)?.FirstOrDefault(a => a.Id == s.AccountId);
        if (a == null) return Text(Errors["wrongCode"]);
        if (Error(c, a) is { } err) return Text(err);
        if (Snapshot(c, a) != s.Snapshot) return Text("Error: Ha cambiado la configuración. 2003");
        int.TryParse(S(q, "Id"), out var id);
        if (!records.ContainsKey(id)) id = records.Keys.DefaultIfEmpty(1000).Max() + 1;
        records[id] = new Rec
        {
            Id = id, CompanyId = c.Id, Worker = s.Office, UserId = s.Office ? (int)q["UserId"] : a.Id,
            Tipo = (int)q["Tipo"], Fecha = (long)q["Fecha"], Body = q,
        };
        File.WriteAllText(recordsPath, JsonSerializer.Serialize(records.Values, Opts));
        return Text("OK " + id);
    }

    object Profile(Company c, Account a, bool office)
    {
        var session = Guid.NewGuid().ToString("N");
        sessions[session] = new Session(c.Id, a.Id, office, Snapshot(c, a));
        var (tipo, fecha) = Last(c.Id, false, a.Id, a.Type, a.Datetime ?? DateTime.Now.ToString("s"));
        return new
        {
            lId = a.Id, iIdEmpresa = c.Id, sEmpresa = c.Name, sNombre = a.Name, bHaceFotos = c.Photo,
            bFirma = c.Signature, bGps = c.Location, sSesion = session, lNivelAcceso = a.Admin ? 2 : 1,
            parametros = c.Parameters.Select(p => new { clave = p.Key, value = p.Value }),
            actividades = c.Activities.Select(x => new { x.Id, Nombre = x.Name }),
            users = office ? a.Workers.Select(w => WorkerJson(c.Id, w)) : null,
            registro = office ? null : new { fechahora = fecha, Tipo = tipo, UserId = a.Id },
        };
    }

    object WorkerJson(int companyId, Worker w)
    {
        var (type, datetime) = Last(companyId, true, w.Id, w.Type, w.Datetime);
        return new
        {
            idUsuario = w.Id, sNombre = w.Name, userPin = w.Pin, userSerial = w.Serial, gps_gps = w.Gps,
            sMode = w.Mode, idDevice = w.Device, bActivado = "t", type, datetime,
        };
    }

    // The account's last event: its newest posted record, else the one the data file gives.
    (int, string) Last(int companyId, bool worker, int id, int type, string datetime)
    {
        var r = records.Values.Where(r => r.CompanyId == companyId && r.Worker == worker && r.UserId == id)
            .MaxBy(r => (r.Fecha, r.Id));
        return r == null ? (type, datetime)
            : (r.Tipo, DateTimeOffset.FromUnixTimeMilliseconds(r.Fecha).LocalDateTime.ToString("s"));
    }

    // What a session was issued with; a change in the data file since then answers 2003.
    static string Snapshot(Company c, Account a) =>
        JsonSerializer.Serialize(new { c.Photo, c.Signature, c.Location, c.Activities, c.Parameters, a }, Opts);

    static string Error(Company c, Account a) =>
        Errors.GetValueOrDefault(a.Status ?? "") ?? Errors.GetValueOrDefault(c.Status ?? "");

    static string S(JsonObject q, string key) => q[key]?.ToString() ?? "";
    static IResult Text(string text) => Results.Text(text, "text/plain; charset=utf-8");
    static IResult Json(object o) => Results.Text(JsonSerializer.Serialize(o), "application/json; charset=utf-8");
}
