/*
 * Exercises the validators, the validation group behaviour and the value converters directly,
 * without a running app.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using RegistroHorario.Behaviors;
using RegistroHorario.Converters;
using RegistroHorario.Models;
using RegistroHorario.Validators.Implementations;

namespace RegistroHorario.Tests;

public class ValidatorTests
{
    [Theory]
    [InlineData(null, true, false)]
    [InlineData("   ", true, false)]
    [InlineData("ACME", true, true)]
    [InlineData("", false, true)]
    public void RequiredValidator_NeedsText_UnlessHidden(string value, bool visible, bool expected)
    {
        // Whitespace counts as empty while the field is visible, and a hidden field passes even
        // with empty text.
        Assert.Equal(expected, new RequiredValidator { IsVisible = visible }.Check(value));
    }

    [Theory]
    [InlineData("1234", true)]
    [InlineData("12a4", false)]
    [InlineData("", false)]
    public void FormatValidator_MatchesFormat(string value, bool expected)
    {
        // Format is a regular expression, so an empty value fails against one that requires at
        // least one digit.
        Assert.Equal(expected, new FormatValidator { Format = "^[0-9]+$" }.Check(value));
    }

    [Fact]
    public void Group_IsValidOnlyWhenAllVisibleMembersPass_AndShowsErrors()
    {
        // The password entry starts hidden, so its RequiredValidator must not count against the
        // group.
        var form = new ValidationGroupBehavior();
        var empresa = new Entry();
        var serial = new Entry();
        var password = new Entry { IsVisible = false };
        var stack = new StackLayout { Children = { empresa, serial, password } };
        stack.Behaviors.Add(form);
        foreach (var entry in new[] { empresa, serial, password })
            entry.Behaviors.Add(new ValidationBehavior { Group = form, PropertyName = "Text", Validators = { new RequiredValidator { Message = "req" } } });

        empresa.Text = "ACME";
        form.Update();
        Assert.False(form.IsValid);
        // The error Label is inserted right after the failing serial entry, at index 2.
        var error = Assert.IsType<Label>(stack.Children[2]);
        Assert.True(error.IsVisible);
        Assert.Equal("req", error.Text);

        serial.Text = "S-1";
        form.Update();
        Assert.True(form.IsValid);
        Assert.False(error.IsVisible);
        // There are still four children: the label is hidden rather than removed, and the hidden
        // password entry never got one.
        Assert.Equal(4, stack.Children.Count);
    }

    [Theory]
    [InlineData(RegistroTipo.Inicio, "\uf04b", "Green")]
    [InlineData(RegistroTipo.InicioPausa, "\uf04c", "Blue")]
    [InlineData(RegistroTipo.FinPausa, "\uf144", "Blue")]
    [InlineData(RegistroTipo.Fin, "\uf04d", "Red")]
    public void RegistroTipo_GlyphColourAndText(RegistroTipo tipo, string glyph, string colour)
    {
        Assert.Equal(glyph, new RegistroTipoToGlyph().Convert(tipo, typeof(string), null, null));
        // The expected colour is looked up by name among the static fields of Colors.
        Assert.Equal(typeof(Colors).GetField(colour).GetValue(null), new RegistroToColor().Convert(tipo, typeof(Color), null, null));
        Assert.Equal(tipo.ToFriendlyString(), new RegistroTipoToString().Convert(tipo, typeof(string), null, null));
    }

    [Theory]
    [InlineData("2024-03-04 08:05:09", "2024-03-04", "08:05:09")]
    [InlineData("2024-03-05 01:30:00", "2024-03-04 22:00", "01:30:00 +1")]
    [InlineData("2024-03-06 01:30:00", null, "01:30:00")]
    public void RegistroDate_TimeWithDaysAfterOrigin(string fecha, string origin, string expected)
    {
        // A time one calendar day after the origin gets "+1": origin 22:00, then 01:30 the next
        // day, gives "01:30:00 +1". With no origin there is no suffix.
        var converter = new RegistroDateToString { OriginDate = origin == null ? null : DateTime.Parse(origin) };
        Assert.Equal(expected, converter.Convert(DateTime.Parse(fecha), typeof(string), null, null));
    }
}
