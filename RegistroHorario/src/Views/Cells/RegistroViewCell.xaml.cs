/*
 * A list cell for a time record that writes a readable label for the record's type into TipoLabel
 * whenever its binding context becomes a Registro, and exposes a bindable nullable BaseDate.
 */
using RegistroHorario.Converters;
using RegistroHorario.Models;

namespace RegistroHorario.Views.Cells;

public partial class RegistroViewCell : ViewCell
{

    public RegistroViewCell()
    {
        InitializeComponent();
    }

    


    /// <summary>
    /// The default is null, so BaseDate stays unset until a binding supplies a date.
    /// </summary>
    public static readonly BindableProperty BaseDateProperty =
        BindableProperty.Create(
            propertyName: "BaseDate",
            returnType: typeof(DateTime?),
            declaringType: typeof(RegistroViewCell),
            defaultValue: default);

    public DateTime? BaseDate
    {
        get { return (DateTime?)GetValue(BaseDateProperty); }
        set { SetValue(BaseDateProperty, value); }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // A null or non-Registro context leaves TipoLabel's earlier text in place.
        if(BindingContext is Registro registro)
        {
            TipoLabel.Text = ObtenerTextoTipoRegistro(registro.RTipo);
        }
        
    }

    private string ObtenerTextoTipoRegistro(RegistroTipo tipoRegistro)
    {
        switch (tipoRegistro)
        {
            case RegistroTipo.Inicio:
                return "Entrada";
            case RegistroTipo.Fin:
                return "Salida";
            case RegistroTipo.InicioPausa:
                return "Inicio de pausa";
            case RegistroTipo.FinPausa:
                return "Fin de pausa";
            // Any other enum value gives an empty label instead of throwing.
            default:
                return "";
        }
    }
}
