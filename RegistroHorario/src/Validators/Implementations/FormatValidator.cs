/*
 * Passes a value when the Format regular expression matches it; null or empty values fail before
 * the pattern is used.
 */
using System.Text.RegularExpressions;
using RegistroHorario.Resx;
using RegistroHorario.Validators.Contracts;

namespace RegistroHorario.Validators.Implementations
{
    public class FormatValidator : IValidator
    {
        public string Message { get; set; } = AppResources.Incorrectformat;

        public string Format { get; set; }

        public bool Check(string value)
        {
            if (string.IsNullOrEmpty(value)) { return false; }

            // IsMatch accepts a match anywhere in the value, so Format needs ^ and $ to check the
            // whole value.
            Regex regEx = new Regex(Format);
            return regEx.IsMatch(value);

        }
    }
}
