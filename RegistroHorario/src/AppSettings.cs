/*
 * Typed accessors over MAUI Preferences, which the rest of the app reads and writes as plain
 * static properties. Each getter reads the stored value anew and each setter writes it at once, so
 * there is no cache to keep in step. Scalar values go straight to Preferences, and lists and
 * objects pass through the private Get and Set helpers. Most session fields have private setters,
 * so SaveProfile is their only writer, and ResetAppSettings calls SaveProfile(null) before it
 * removes the device keys.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using RegistroHorario.Models;

namespace RegistroHorario
{
    /// <summary>
    /// App settings, kept in the default Preferences under the member's name, never in the
    /// "AppState" share that office sign-in clears. Objects are stored as JSON.
    /// </summary>
    public static class AppSettings
    {
        /// Preferences key of the pending external state change and name of its message
        public const string ChangeState = "changeState";
        public const string ReloadRegistrosMessage = "ReloadRegistros";
        public const string ReloadState = "ReloadState";
        public const string PlayMessage = "PlayMessage";
        public const string PauseMessage = "PauseMessage";
        public const string StopMessage = "StopMessage";
        /// Shortcut / Siri activity types; none may be a substring of another
        public const string PlayShortcutSiri = "RegistroHorario.Play";
        public const string PauseShortcutSiri = "RegistroHorario.Pause";
        public const string ContinueShortcutSiri = "RegistroHorario.Continue";
        public const string StopShortcutSiri = "RegistroHorario.Stop";
        public const string TimeShortcutSiri = "RegistroHorario.Time";

        /// <summary>
        /// Resolved on every read from the MyDocuments special folder of the current platform;
        /// nothing is stored.
        /// </summary>
        public static string DocumentsFolder => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        // Session, copied from the last profile by SaveProfile
        public static string Sesion { get => Preferences.Get(nameof(Sesion), null); private set => Preferences.Set(nameof(Sesion), value); }
        /// <summary>
        /// 0 is what a read gives when no profile has been saved, or after SaveProfile(null).
        /// </summary>
        public static int UserId { get => Preferences.Get(nameof(UserId), 0); private set => Preferences.Set(nameof(UserId), value); }
        /// <summary>
        /// Unlike UserId this has a public setter, but SaveProfile overwrites it from the next
        /// profile, with 0 when the profile is null.
        /// </summary>
        public static int EmpresaId { get => Preferences.Get(nameof(EmpresaId), 0); set => Preferences.Set(nameof(EmpresaId), value); }
        public static string Empresa { get => Preferences.Get(nameof(Empresa), null); set => Preferences.Set(nameof(Empresa), value); }
        public static string Usuario { get => Preferences.Get(nameof(Usuario), null); set => Preferences.Set(nameof(Usuario), value); }
        public static bool IsAdmin { get => Preferences.Get(nameof(IsAdmin), false); private set => Preferences.Set(nameof(IsAdmin), value); }
        public static bool FotoRequiered { get => Preferences.Get(nameof(FotoRequiered), false); private set => Preferences.Set(nameof(FotoRequiered), value); }
        public static bool FirmaRequiered { get => Preferences.Get(nameof(FirmaRequiered), false); private set => Preferences.Set(nameof(FirmaRequiered), value); }
        public static bool CaptureLocation { get => Preferences.Get(nameof(CaptureLocation), false); private set => Preferences.Set(nameof(CaptureLocation), value); }
        /// <summary>
        /// Each read deserializes a new list from the stored text, so adding to the returned list
        /// changes nothing stored; only SaveProfile writes it. A read gives null when nothing is
        /// stored.
        /// </summary>
        public static List<Actividad> Actividades { get => Get<List<Actividad>>(nameof(Actividades)); private set => Set(nameof(Actividades), value); }

        // Device and company
        public static bool IsModeOffice { get => Preferences.Get(nameof(IsModeOffice), false); set => Preferences.Set(nameof(IsModeOffice), value); }
        public static string Pin { get => Preferences.Get(nameof(Pin), null); set => Preferences.Set(nameof(Pin), value); }
        public static bool ReceiveNotification { get => Preferences.Get(nameof(ReceiveNotification), false); set => Preferences.Set(nameof(ReceiveNotification), value); }
        /// <summary>
        /// Each read gives a fresh copy, so a change persists only when assigned back: var c =
        /// NotificationConfig; edit c; NotificationConfig = c.
        /// </summary>
        public static NotificationConfig NotificationConfig { get => Get<NotificationConfig>(nameof(NotificationConfig)); set => Set(nameof(NotificationConfig), value); }
        /// <summary>
        /// Null when nothing is stored, and removed again by ResetAppSettings.
        /// </summary>
        public static Actividad ActividadSeleccionada { get => Get<Actividad>(nameof(ActividadSeleccionada)); set => Set(nameof(ActividadSeleccionada), value); }
        public static bool AnyRegisterPending { get => Preferences.Get(nameof(AnyRegisterPending), false); set => Preferences.Set(nameof(AnyRegisterPending), value); }
        public static bool ShortCut { get => Preferences.Get(nameof(ShortCut), false); set => Preferences.Set(nameof(ShortCut), value); }

        // User preferences
        public static bool IsFrontCamera { get => Preferences.Get(nameof(IsFrontCamera), false); set => Preferences.Set(nameof(IsFrontCamera), value); }
        public static bool ReadUser { get => Preferences.Get(nameof(ReadUser), false); set => Preferences.Set(nameof(ReadUser), value); }
        public static bool DisableConfirm { get => Preferences.Get(nameof(DisableConfirm), false); set => Preferences.Set(nameof(DisableConfirm), value); }

        /// <summary>
        /// Copies the profile's fields; null clears them (the session ends). The office mode, Pin
        /// and NotificationConfig are left as they are.
        /// </summary>
        public static void SaveProfile(Profile profile)
        {
            // Every field is written even when the profile is null, so no value from an earlier
            // user survives; numbers fall back to 0 and flags to false.
            Sesion = profile?.Sesion;
            UserId = profile?.UserId ?? 0;
            EmpresaId = profile?.EmpresaId ?? 0;
            Empresa = profile?.Empresa;
            Usuario = profile?.Usuario;
            IsAdmin = profile?.IsAdmin ?? false;
            FotoRequiered = profile?.FotoRequiered ?? false;
            FirmaRequiered = profile?.FirmaRequiered ?? false;
            CaptureLocation = profile?.CaptureLocation ?? false;
            // A null list goes through Set as a null string, which Get reads back as null rather
            // than as an empty list.
            Actividades = profile?.Actividades;
        }

        /// <summary>
        /// Clears the session and the device's company settings; the user preferences stay.
        /// </summary>
        public static void ResetAppSettings()
        {
            SaveProfile(null);
            // Removing a key makes its getter fall back to its default: false, null, or default(T)
            // for the ones kept as JSON.
            foreach (var key in new[] { nameof(IsModeOffice), nameof(Pin), nameof(ReceiveNotification), nameof(NotificationConfig), nameof(ActividadSeleccionada) })
                Preferences.Remove(key);
        }

        /// <summary>
        /// Missing or empty text gives default(T) without calling Json.NET; malformed text makes
        /// DeserializeObject throw, and that exception reaches whoever read the property.
        /// </summary>
        private static T Get<T>(string key)
        {
            var json = Preferences.Get(key, null);
            return string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Null is stored as a null string, not as the JSON text "null", so Get treats it as
        /// missing; any other value is serialized with Json.NET's default settings.
        /// </summary>
        private static void Set(string key, object value) => Preferences.Set(key, value == null ? null : JsonConvert.SerializeObject(value));
    }
}
