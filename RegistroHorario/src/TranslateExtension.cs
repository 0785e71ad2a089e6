using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using RegistroHorario.Resx;

namespace RegistroHorario
{
    /// <summary>
    /// {i18n:Translate Key}: the text of Key in AppResources for its Culture, or the key itself
    /// when there is none.
    /// </summary>
    [ContentProperty(nameof(Text)), AcceptEmptyServiceProvider]
    public class TranslateExtension : IMarkupExtension<string>
    {
        public string Text { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider) =>
            Text == null ? string.Empty : AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
