/*
 * Sends the app's requests to one web-service address as JSON over a shared HttpClient, and turns
 * error replies into exceptions. When the server reports a settings change, answers 401 or 403, or
 * the request throws, the private PostToWS overload reads the stored sign-in JSON and signs in
 * again through AuthAsync. It then saves the new profile and repeats the request, bounded by a
 * retry counter, and never for a sign-in request itself. Credentials are read from MAUI
 * SecureStorage first and, if empty there, moved over from the app's ISecureStorageService. In
 * office mode, sign-ins also rewrite the local User table and Registro rows through DBManager from
 * the users the server returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using RegistroHorario.Data;
using RegistroHorario.Helpers;
using RegistroHorario.Models;
using RegistroHorario.Models.Sync;
using RegistroHorario.ViewModels;

namespace RegistroHorario.Conexion
{
    /// <summary>
    /// Static, so the HTTP client, the sign-in semaphore and the address lookup are shared by every
    /// caller in the process.
    /// </summary>
    public static class Conexion
    {
        /// <summary>
        /// Created on first use and then reused for every post; no base address, headers or timeout
        /// are set on it, so each call passes the full address.
        /// </summary>
        private static readonly Lazy<HttpClient> _client = new Lazy<HttpClient>(() => new HttpClient());
        /// <summary>
        /// Single-slot semaphore so only one sign-in through AuthAsync or AuthAsyncOfficeMode runs
        /// at a time.
        /// </summary>
        private static readonly Lazy<SemaphoreSlim> _semaphore = new Lazy<SemaphoreSlim>(() => new SemaphoreSlim(1, 1));
        
        /// <summary>
        /// Fallback address used by sUrlconst when no "UrlWS" preference has been stored.
        /// </summary>
        private const string sUrlrelease = "https://panel.timeclock.example/ws/wtws.php";
        private const string sUrldebug = "https://panel.timeclock.example/wds_ws/wtws.php";
        
        public static IServiceProvider Services { get; private set; }

        /// <summary>
        /// Every request goes to the address returned here, so changing it moves all traffic at
        /// once. It is the "UrlWS" setting, by default the release address.
        /// </summary>
        public static string sUrlconst()
        {
            return Preferences.Get("UrlWS", sUrlrelease);
        }

        /// <summary>
        /// Reading either property creates the lazy instance on first access; later reads return
        /// the same object.
        /// </summary>
        private static HttpClient Client => _client.Value;
        private static SemaphoreSlim Semaphore => _semaphore.Value;

        /// <summary>
        /// Posts input and deserializes the returned text with Newtonsoft into TResult, so the body
        /// must be JSON of that shape; error handling and re-sign-in happen inside the string
        /// overload.
        /// </summary>
        public static async Task<TResult> PostToWS<TResult, TInput>(TInput input)
        {
            string responseText = await PostToWS(input);
            return JsonConvert.DeserializeObject<TResult>(responseText);
        }

        /// <summary>
        /// Public entry point: starts the retry counter at zero and returns the raw response body.
        /// </summary>
        public static async Task<string> PostToWS<TInput>(TInput input)
        {
            return await PostToWS(input, 0);
        }

        /// <summary>
        /// retries counts how many times this request has already been repeated after a fresh
        /// sign-in; checks compare it against 3 to stop the recursion.
        /// </summary>
        private static async Task<string> PostToWS<TInput>(TInput input, int retries)
        {
            try
            {
                // Resolved per call; here it only serves as the older credential store that is
                // drained into SecureStorage below.
                var secureStorage = App.Services.GetRequiredService<ISecureStorageService>();
                // The whole input object is serialized with Newtonsoft default settings; the
                // server decides the operation from its fields.
                string json = JsonConvert.SerializeObject(input);
                System.Console.WriteLine("PostToWS:\n" + sUrlconst());
                // Sent as raw UTF-8 bytes with an explicit application/json content type rather
                // than a string content.
                var content = new ByteArrayContent(Encoding.UTF8.GetBytes(json));
                content.Headers.ContentType =
                    new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                // The address is read again for each post, so a changed "UrlWS" preference applies
                // from the next request on.
                using (var result = await Client.PostAsync(sUrlconst(), content))
                {
                    switch (result.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            // The body is read as text for every 200 reply; the checks below
                            // decide whether it is data or an error message.
                            var resultContent = result.Content.ReadAsStringAsync().Result;

                            ErrorCode errorCode = null;
                            // The test is on the serialized request, not the reply: any request
                            // whose JSON contains "loginOffice" has its reply parsed as ErrorCode.
                            // A reply that is not JSON makes this call throw, which goes to the
                            // catch block below.
                            if (json.Contains("loginOffice"))
                            {
                                errorCode = JsonConvert.DeserializeObject<ErrorCode>(resultContent);
                            }

                            // The server reports a settings change with this text prefix. The app
                            // signs in again, then repeats the original request, within the same
                            // retry limit and never for a sign-in itself; otherwise the text is
                            // thrown like any other error below. It does not check IsValid; it only
                            // needs a non-null profile.
                            if (resultContent.StartsWith("Error: Ha cambiado la configuración. 2003") && retries < 3 && typeof(TInput) != typeof(AuthAction))
                            {
                                // Credential lookup: MAUI SecureStorage first; if that is null or
                                // empty, read the ISecureStorageService copy, delete it there and
                                // copy it into SecureStorage, so afterwards it lives only in
                                // SecureStorage.
                                string authJson = await SecureStorage.GetAsync("authInfo");
                                if (string.IsNullOrEmpty(authJson))
                                {
                                    authJson = await secureStorage.GetAsync("authInfo");
                                    // Removed whether or not a value was found.
                                    secureStorage.Remove("authInfo");
                                    if (authJson != null)
                                        await SecureStorage.SetAsync("authInfo", authJson);
                                }
                                if (authJson != null)
                                {
                                    var authInfo = JsonConvert.DeserializeObject<AuthAction>(authJson);
                                    if (authInfo != null)
                                    {
                                        // The stored action is overwritten with the one for the
                                        // current mode, so stored JSON from either mode can be
                                        // reused.
                                        authInfo.Action = AppSettings.IsModeOffice
                                                          ? "loginOffice"
                                                          : "conectar";
                                        // The request being repeated is not a sign-in, so the
                                        // semaphore is free here and AuthAsync can take it.
                                        var profile = await AuthAsync(authInfo);
                                        if (profile != null)
                                        {
                                            // Carries the local clock state across the refresh: a
                                            // server user whose IdUsuario matches a local one
                                            // takes that local Begin and State. Example: local
                                            // user 5 is Working since 09:00 and the server lists
                                            // user 5, so the new row for 5 keeps Working and
                                            // 09:00. Server-only users keep the server's values;
                                            // local users missing from the list are gone after the
                                            // replace.
                                            if (AppSettings.IsModeOffice && profile.Users != null)
                                            {
                                                var currUsers = await DBManager.Shared.GetUsersAsync();
                                                foreach (var user in currUsers)
                                                {
                                                    if (user != null)
                                                    {
                                                        var serverUser = profile.Users.Where(p => p != null && p.IdUsuario == user.IdUsuario)
                                                                                .FirstOrDefault();

                                                        if (serverUser != null)
                                                        {
                                                            var index = profile.Users.IndexOf(serverUser);
                                                            if (index >= 0)
                                                            {
                                                                profile.Users[index].Begin = user.CurrentState.Begin;
                                                                profile.Users[index].State = user.CurrentState.State;
                                                            }
                                                        }
                                                    }
                                                }

                                                // Runs after the loop so the local values are read
                                                // before the table is cleared.
                                                await DBManager.Shared.DeleteAllAsync<User>();
                                                if (profile.Users.Any())
                                                    await DBManager.Shared.InsertAllAsync(profile.Users);
                                            }
                                            // The profile is saved before the repeat, so the
                                            // repeated request runs under the new settings.
                                            AppSettings.SaveProfile(profile);
                                            // Repeats the original input with the counter raised
                                            // by one; the result of that attempt becomes this
                                            // call's result.
                                            return await PostToWS(input, retries + 1);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Only set for office sign-in requests; code "525" is replaced by
                                // the localized credential-check message instead of the server
                                // text.
                                if (errorCode != null && !string.IsNullOrEmpty(errorCode.Code)
                                    && errorCode.Code == "525")
                                {
                                    throw new Exception(Resx.AppResources.CheckCredentials);
                                }

                                // Any body starting with "Error" (culture-sensitive comparison) is
                                // an error. CheckIfLicenceIsActive may first sign the user out;
                                // its return value is not used here.
                                if (resultContent.StartsWith("Error", StringComparison.CurrentCulture))
                                {
                                    CheckIfLicenceIsActive(resultContent);
                                    throw new Exception(resultContent);
                                }
                            }
                            // Bodies that pass the checks are returned unchanged to the caller.
                            return resultContent;

                        // 401 and 403 are handled alike. Unlike the settings-change path, the new
                        // profile must also be IsValid, and the user table is replaced without
                        // carrying over local Begin and State.
                        case System.Net.HttpStatusCode.Unauthorized:
                        case System.Net.HttpStatusCode.Forbidden:
                            var data = result.Content.ReadAsStringAsync().Result;
                            if (retries < 3 && typeof(TInput) != typeof(AuthAction))
                            {
                                string authJson = await SecureStorage.GetAsync("authInfo");
                                if (string.IsNullOrEmpty(authJson))
                                {
                                    Console.WriteLine("Test Renew auth auth");
                                    authJson = await secureStorage.GetAsync("authInfo");
                                    secureStorage.Remove("authInfo");
                                    if (authJson != null)
                                        await SecureStorage.SetAsync("authInfo", authJson);
                                }
                                
                                if (authJson != null)
                                {
                                    var authInfo = JsonConvert.DeserializeObject<AuthAction>(authJson);
                                    if (authInfo != null)
                                    {
                                        authInfo.Action = AppSettings.IsModeOffice
                                                          ? "loginOffice"
                                                          : "conectar";
                                        var profile = await AuthAsync(authInfo);
                                        if (profile != null && profile.IsValid)
                                        {
                                            if (AppSettings.IsModeOffice && profile.Users != null)
                                            {
                                                await DBManager.Shared.DeleteAllAsync<User>();
                                                if (profile.Users.Any())
                                                    await DBManager.Shared.InsertAllAsync(profile.Users);
                                            }

                                            AppSettings.SaveProfile(profile);
                                            return await PostToWS(input, retries + 1);
                                        }
                                    }
                                }
                            }
                            // Reached when the request is a sign-in, the limit is reached, nothing
                            // is stored or the new sign-in fails. Like every throw in this try, it
                            // is caught by the outer catch.
                            throw new Exception("No autorizado, por favor revise sus credenciales");

                        // Any other status code becomes an exception naming it, which also goes to
                        // the catch below.
                        default:
                            Console.WriteLine(result.StatusCode);
                            throw new Exception($"{result.StatusCode} : Error");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception from the try block lands here: network and JSON failures as well
                // as the ones thrown above for error bodies, 401/403 and other status codes. A
                // non-sign-in request under the limit gets one more sign-in and repeat. The repeat
                // runs inside the inner try, so its failure is only logged and the first exception
                // is rethrown.
                if (retries < 3 && typeof(TInput) != typeof(AuthAction))
                {
                    try
                    {
                        Console.WriteLine("test catch sesion");
                        var secureStorage = App.Services.GetRequiredService<ISecureStorageService>();
                        string authJson = await SecureStorage.GetAsync("authInfo");
                        if (string.IsNullOrEmpty(authJson))
                        {
                            authJson = await secureStorage.GetAsync("authInfo");
                            secureStorage.Remove("authInfo");
                            if (authJson != null)
                                await SecureStorage.SetAsync("authInfo", authJson);
                        }
                        if (authJson != null)
                        {
                            var authInfo = JsonConvert.DeserializeObject<AuthAction>(authJson);
                            if (authInfo != null)
                            {
                                authInfo.Action = AppSettings.IsModeOffice
                                                  ? "loginOffice"
                                                  : "conectar";
                                var profile = await AuthAsync(authInfo);
                                if (profile != null && profile.IsValid)
                                {
                                    if (AppSettings.IsModeOffice && profile.Users != null)
                                    {
                                        await DBManager.Shared.DeleteAllAsync<User>();
                                        if (profile.Users.Any())
                                            await DBManager.Shared.InsertAllAsync(profile.Users);
                                    }

                                    AppSettings.SaveProfile(profile);
                                    return await PostToWS(input, retries + 1);
                                }
                            }
                        }
                    }
                    catch (Exception other)
                    {
                        Console.WriteLine(other.Message + ex.StackTrace);
                    }
                }
                // Rethrown when there is no retry to make or the retry did not return a result.
                throw ex;
            }
        }

        /// <summary>
        /// Performs the same sign-in, user-table replace and profile save as the retry paths, but
        /// repeats no request. input is used only for its type, so an AuthAction is never renewed.
        /// Every exception is swallowed and nothing is returned, so the caller cannot tell whether
        /// it worked.
        /// </summary>
        public static async Task RenewAuth<TInput>(TInput input, int retries = 0)
        {
            if (retries < 3 && typeof(TInput) != typeof(AuthAction))
            {
                try
                {

                    var secureStorage = App.Services.GetRequiredService<ISecureStorageService>();
                    string authJson = await SecureStorage.GetAsync("authInfo");
                    if (string.IsNullOrEmpty(authJson))
                    {
                        authJson = await secureStorage.GetAsync("authInfo");
                        secureStorage.Remove("authInfo");
                        if (authJson != null)
                            await SecureStorage.SetAsync("authInfo", authJson);
                    }
                    if (authJson != null)
                    {
                        var authInfo = JsonConvert.DeserializeObject<AuthAction>(authJson);
                        if (authInfo != null)
                        {
                            authInfo.Action = AppSettings.IsModeOffice
                                              ? "loginOffice"
                                              : "conectar";
                            var profile = await AuthAsync(authInfo);
                            if (profile != null && profile.IsValid)
                            {
                                if (AppSettings.IsModeOffice && profile.Users != null)
                                {
                                    await DBManager.Shared.DeleteAllAsync<User>();
                                    if (profile.Users.Any())
                                        await DBManager.Shared.InsertAllAsync(profile.Users);
                                }

                                AppSettings.SaveProfile(profile);
                                return;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The semaphore is released once the sign-in response has been read, so sign-ins run one
        /// at a time.
        /// </summary>
        public static async Task<Profile> AuthAsync(AuthAction authInfo)
        {
            var secureStorage = App.Services.GetRequiredService<ISecureStorageService>();
            // Waited for without blocking the calling thread, which may be the UI thread.
            await Semaphore.WaitAsync();
            try
            {
                // TInput is AuthAction, so PostToWS makes no re-sign-in attempt here and cannot
                // call back into AuthAsync while the semaphore is held.
                return await PostToWS<Profile, AuthAction>(authInfo);
            }
            finally
            {
                Semaphore.Release();
            }
        }

        /// <summary>
        /// Same as AuthAsync, but the reply is expected as a JSON array of profiles; it shares the
        /// semaphore, so it also waits for any sign-in in progress.
        /// </summary>
        public static async Task<List<Profile>> AuthAsyncOfficeMode(AuthAction authInfo)
        {
            await Semaphore.WaitAsync();
            try
            {
                return await PostToWS<List<Profile>, AuthAction>(authInfo);
            }
            finally
            {
                Semaphore.Release();
            }
        }

        /// <summary>
        /// Matches error text case-insensitively. For a wrong activation code, an inactive user or
        /// a disabled licence, it clears the saved profile and sends the user to the login page,
        /// returning false. A finished trial only returns false; any other text returns true.
        /// </summary>
        private static bool CheckIfLicenceIsActive(string error)
        {
            if (error.StartsWith("Error: Codigo de activacion incorrecto.", StringComparison.OrdinalIgnoreCase) ||
                error.StartsWith("Error: Usuario inactivo.", StringComparison.OrdinalIgnoreCase) ||
                error.StartsWith("Error: licencia desactivada", StringComparison.OrdinalIgnoreCase))
            {
                AppSettings.SaveProfile(null);
                // UI work is posted to the main thread because PostToWS may run on a background
                // thread; the alert is awaited before the page is replaced. Failures in either
                // step are swallowed.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        var viewModel = App.Services.GetRequiredService<LoginPageViewModel>();
                        
                        // Mostrar diálogo de error antes de cambiar página
                        await Application.Current.MainPage.DisplayAlert(
                            "Error de autenticación", 
                            "Por favor, revise sus credenciales", 
                            "OK");
                            
                        Application.Current.MainPage = new LoginPage(viewModel);
                    }
                    catch (Exception)
                    {
                    }
                });
                return false;
            }
            if (error.StartsWith("Error: Finalizó el periodo de prueba. Contacto con el proveedor.",
                                 StringComparison.OrdinalIgnoreCase))
            {
                // The trial-ended message leaves the saved profile and the current page as they
                // are.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Signs in as the worker named by usuario, with password pwd, in office mode. Returns false
        /// when either argument is empty or the server returns no profile. It also returns true
        /// when no credentials are stored.
        /// </summary>
        public static async Task<bool> SyncOfficeMode(string usuario, string pwd)
        {
            // Nothing is read or sent when either argument is null or empty.
            if (string.IsNullOrEmpty(usuario) || string.IsNullOrEmpty(pwd))
            {
                return false;
            }

            var secureStorage = App.Services.GetRequiredService<ISecureStorageService>();
            string authJson = await SecureStorage.GetAsync("authInfo");
            if (string.IsNullOrEmpty(authJson))
            {
                authJson = await secureStorage.GetAsync("authInfo");
                secureStorage.Remove("authInfo");
                if (authJson != null)
                    await SecureStorage.SetAsync("authInfo", authJson);
            }
            if (!string.IsNullOrEmpty(authJson))
            {
                var authInfo = JsonConvert.DeserializeObject<AuthAction>(authJson);
                // Kept so the stored credentials get their company back after a successful
                // sign-in; the request itself is sent with IdEmpresa 0.
                var savedIdEmpresa = authInfo.IdEmpresa;
                // The request carries the trimmed username and password with an empty Codigo and
                // the office action.
                authInfo.Codigo = "";
                authInfo.Pwd = pwd.Trim();
                authInfo.Usuario = usuario.Trim();
                authInfo.Action = "loginOffice";
                authInfo.IdEmpresa = 0;

                if (!string.IsNullOrEmpty(authInfo.Empresa) && authInfo.IdUsuario == 27)
                {
                    authInfo.IdUsuario = 0;
                }
                if (authInfo != null)
                {
                    var profile = await AuthAsync(authInfo);
                    if (profile != null)
                    {
                        if (profile.Users != null && profile.Users.Any())
                        {
                            var registros = new List<Registro>();
                            for (int i = 0; i < profile.Users.Count; i++)
                            {
                                // Derives the user's state from the type of their last record:
                                // Entrada and Reincorporación mean Working, Pausa means Paused,
                                // Salida means Stopped; any other type leaves State as the server
                                // sent it.
                                switch (profile.Users[i].Type)
                                {
                                    case TemplateTypes.Entrada:
                                        profile.Users[i].State = State.Working;
                                        break;
                                    case TemplateTypes.Reincorporación:
                                        profile.Users[i].State = State.Working;
                                        break;
                                    case TemplateTypes.Pausa:
                                        profile.Users[i].State = State.Paused;
                                        break;
                                    case TemplateTypes.Salida:
                                        profile.Users[i].State = State.Stopped;
                                        break;
                                }

                                // Datetime is parsed with the current culture; a value that does
                                // not parse throws out of the method before anything is written.
                                // Users without a Datetime get no Registro.
                                if (!string.IsNullOrEmpty(profile.Users[i].Datetime))
                                {
                                    profile.Users[i].Begin =  DateTime.Parse(profile.Users[i].Datetime);

                                    var user = profile.Users[i];
                                    // One Registro per user for their latest event: same time,
                                    // user and serial, RegistroTipo cast from TemplateTypes by
                                    // numeric value, and marked IsSynced because it came from the
                                    // server.
                                    registros.Add(new Registro
                                    {
                                        Fecha = user.Begin,
                                        UserId = user.IdUsuario,
                                        RTipo = (RegistroTipo)user.Type,
                                        Serial = user.Serial,
                                        IsSynced = true,
                                    });
                                }
                            }

                            // Unlike InitLoginOffice, the User table is not cleared first; how
                            // existing rows are handled is up to DBManager.InsertAllAsync.
                            await DBManager.Shared.InsertAllAsync(profile.Users);
                            await DBManager.Shared.InsertAllAsync(registros);
                            Console.WriteLine("Todos actualizados");
                        }
                        // Only a positive saved company id is put back; otherwise the stored
                        // credentials keep IdEmpresa 0.
                        if (savedIdEmpresa > 0)
                        {
                            authInfo.IdEmpresa = savedIdEmpresa;
                        }
                        AppSettings.SaveProfile(profile);
                        // The stored credentials now hold this worker's trimmed username and
                        // password in place of the earlier ones.
                        await SecureStorage.SetAsync("authInfo", JsonConvert.SerializeObject(authInfo));
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // Also reached when no credentials are stored at all, so true does not by itself mean
            // a sign-in took place.
            return true;
        }
        
        /// <summary>
        /// Signs in again in office mode with the stored credentials, empty Codigo and Usuario, and
        /// an optional company override. It then refreshes only toUpdateUser from the server's
        /// list. Returns false only when the server returns no profile; true when nothing is stored
        /// or the user is not in the list.
        /// </summary>
        public static async Task<bool> UpdateUserLoginOffice(User toUpdateUser = null, int idEmpresa = 0)
        {
            var secureStorage = App.Services.GetRequiredService<ISecureStorageService>();
            string authJson = await SecureStorage.GetAsync("authInfo");
            if (string.IsNullOrEmpty(authJson))
            {
                authJson = await secureStorage.GetAsync("authInfo");
                secureStorage.Remove("authInfo");
                if (authJson != null)
                    await SecureStorage.SetAsync("authInfo", authJson);
            }
            if (!string.IsNullOrEmpty(authJson))
            {
                var authInfo = JsonConvert.DeserializeObject<AuthAction>(authJson);
                authInfo.Codigo = "";
                authInfo.Usuario = "";
                authInfo.Action = "loginOffice";

                // A value of 0 keeps the stored company; any other value is sent and also saved
                // with the credentials at the end.
                if (idEmpresa != 0)
                {
                    authInfo.IdEmpresa = idEmpresa;
                }
                if (authInfo != null)
                {

                    var profile = await AuthAsync(authInfo);
                    if (profile != null)
                    {
                        if (profile.Users != null && toUpdateUser is not null)
                        {
                            var updatedUser = profile.Users.Where(p => p != null && p.IdUsuario == toUpdateUser.IdUsuario)
                                                           .FirstOrDefault();

                            if (updatedUser != null)
                            {
                                // Same type-to-state mapping as in SyncOfficeMode.
                                switch (updatedUser.Type)
                                {
                                    case TemplateTypes.Entrada:
                                        updatedUser.State = State.Working;
                                        break;
                                    case TemplateTypes.Reincorporación:
                                        updatedUser.State = State.Working;
                                        break;
                                    case TemplateTypes.Pausa:
                                        updatedUser.State = State.Paused;
                                        break;
                                    case TemplateTypes.Salida:
                                        updatedUser.State = State.Stopped;
                                        break;
                                }

                                // A Registro is added only when the server sent a time for the
                                // user; its fields are built as in SyncOfficeMode.
                                if (!string.IsNullOrEmpty(updatedUser.Datetime))
                                {
                                    updatedUser.Begin = DateTime.Parse(updatedUser.Datetime);
                                    var userRegistro = new Registro
                                    {
                                        Fecha = updatedUser.Begin,
                                        UserId = updatedUser.IdUsuario,
                                        RTipo = (RegistroTipo)updatedUser.Type,
                                        Serial = updatedUser.Serial,
                                        IsSynced = true
                                    };
                                    await DBManager.Shared.InsertAsync(userRegistro);
                                    Console.WriteLine(updatedUser.State);
                                }

                                // The user row is written even without a Datetime, with the State
                                // set by the switch and Begin unchanged.
                                await DBManager.Shared.InsertAsync(updatedUser);
                            }
                        }
                        // The profile is saved even when toUpdateUser is null or not found in the
                        // server's list.
                        AppSettings.SaveProfile(profile);
                        // The stored credentials are overwritten with Codigo and Usuario cleared
                        // and any company override applied.
                        await SecureStorage.SetAsync("authInfo", JsonConvert.SerializeObject(authInfo));
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Full office start-up: signs in like UpdateUserLoginOffice, then rebuilds the whole User
        /// table from the server's list and adds a Registro for each user with a time. Returns
        /// false only when the server returns no profile.
        /// </summary>
        public static async Task<bool> InitLoginOffice(int idEmpresa = 0)
        {
            var secureStorage = App.Services.GetRequiredService<ISecureStorageService>();
            string authJson = await SecureStorage.GetAsync("authInfo");
            if (string.IsNullOrEmpty(authJson))
            {
                authJson = await secureStorage.GetAsync("authInfo");
                secureStorage.Remove("authInfo");
                if (authJson != null)
                    await SecureStorage.SetAsync("authInfo", authJson);
            }
            if (!string.IsNullOrEmpty(authJson))
            {
                var authInfo = JsonConvert.DeserializeObject<AuthAction>(authJson);
                authInfo.Codigo = "";
                authInfo.Usuario = "";
                authInfo.Action = "loginOffice";

                if (idEmpresa != 0)
                {
                    authInfo.IdEmpresa = idEmpresa;
                }
                if (authInfo != null)
                {
                    var profile = await AuthAsync(authInfo);
                    if (profile != null)
                    {
                        // A missing or empty user list leaves the local tables untouched, but the
                        // profile and credentials are still saved.
                        if (profile.Users != null && profile.Users.Any())
                        {
                            // The table is cleared after the loop. If a Datetime fails to parse,
                            // the local user table is left as it was.
                            var registros = new List<Registro>();

                            for (int i = 0; i < profile.Users.Count; i++)
                            {
                                // Same type-to-state mapping as in SyncOfficeMode; unmatched types
                                // keep the server's State.
                                switch (profile.Users[i].Type)
                                {
                                    case TemplateTypes.Entrada:
                                        profile.Users[i].State = State.Working;
                                        break;
                                    case TemplateTypes.Reincorporación:
                                        profile.Users[i].State = State.Working;
                                        break;
                                    case TemplateTypes.Pausa:
                                        profile.Users[i].State = State.Paused;
                                        break;
                                    case TemplateTypes.Salida:
                                        profile.Users[i].State = State.Stopped;
                                        break;
                                }
                                
                                if (!string.IsNullOrEmpty(profile.Users[i].Datetime))
                                {
                                    profile.Users[i].Begin =  DateTime.Parse(profile.Users[i].Datetime);
                                    var user = profile.Users[i];
                                        registros.Add(new Registro
                                    {
                                        Fecha = user.Begin,
                                        UserId = user.IdUsuario,
                                        RTipo = (RegistroTipo)user.Type,
                                        Serial = user.Serial,
                                        IsSynced = true,
                                    });
                                }
                            }

                            // Clears then refills the user table, so local users not in the
                            // server's list are dropped. Registro rows are added without clearing,
                            // and existing records are kept.
                            await DBManager.Shared.DeleteAllAsync<User>();
                            await DBManager.Shared.InsertAllAsync(profile.Users);
                            await DBManager.Shared.InsertAllAsync(registros);
                        }
                        AppSettings.SaveProfile(profile);
                        // Stored credentials are saved with Codigo and Usuario cleared and any
                        // company override applied.
                        await SecureStorage.SetAsync("authInfo", JsonConvert.SerializeObject(authInfo));
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
