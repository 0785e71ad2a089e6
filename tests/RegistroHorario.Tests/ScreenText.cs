using System.Text.RegularExpressions;
using RegistroHorario.Device;

namespace RegistroHorario.Tests
{
    /// <summary>Reads the phone's screen text: the number of the element whose line holds a text; acts on it as a user does.</summary>
    public static class ScreenText
    {
        public static void Tap(Phone phone, string text) => phone.Tap(Number(phone.Screen(), text));

        /// <summary>Fills the login form (the office switch on when a password is given), sends it and accepts the terms.</summary>
        public static void Activate(Phone phone, string company, string serial, string password = null)
        {
            Tap(phone, "Activar mediante Serial");
            if (password != null) phone.Toggle(Number(phone.Screen(), "switch"));
            var screen = phone.Screen();
            phone.Type(Number(screen, "entry"), company);
            phone.Type(Number(screen, "entry", 1), serial);
            if (password != null) phone.Type(Number(screen, "entry", 2), password);
            phone.Tap(Number(screen, "Activar por serial"));
            Tap(phone, "Aceptar");
        }

        public static int Number(string screen, string text, int skip = 0) =>
            int.Parse(Regex.Matches(screen, @"^\s*(\d+)\. (.*)$", RegexOptions.Multiline)
                .Where(m => m.Groups[2].Value.Contains(text)).Skip(skip).First().Groups[1].Value);
    }
}
