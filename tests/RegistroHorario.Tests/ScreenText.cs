using System.Text.RegularExpressions;

namespace RegistroHorario.Tests
{
    /// <summary>Reads the phone's screen text: the number of the element whose line holds a text.</summary>
    public static class ScreenText
    {
        public static int Number(string screen, string text, int skip = 0) =>
            int.Parse(Regex.Matches(screen, @"^\s*(\d+)\. (.*)$", RegexOptions.Multiline)
                .Where(m => m.Groups[2].Value.Contains(text)).Skip(skip).First().Groups[1].Value);
    }
}
