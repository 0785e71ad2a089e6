/*
 * Required-field check whose rule can be switched off through the bindable IsVisible flag, so XAML
 * can bind whether the field is required.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using RegistroHorario.Resx;
using RegistroHorario.Validators.Contracts;

namespace RegistroHorario.Validators.Implementations
{
    public class RequiredValidator : BindableObject, IValidator
    {
        public string Message { get; set; } = AppResources.FieldRequired;
        public bool Check(string value)
        {
            // With IsVisible false any value passes; otherwise the value needs a non-whitespace
            // character, so "  " fails.
            return !IsVisible || !string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Defaults to true, so the field is required unless bound or set otherwise.
        /// </summary>
        public static BindableProperty IsVisibleProperty = BindableProperty.Create(
                                                    propertyName: nameof(IsVisible),
                                                    returnType: typeof(bool), declaringType: typeof(RequiredValidator),
                                                    defaultValue: true);

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }
    }
}
