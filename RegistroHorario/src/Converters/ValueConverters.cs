/*
 * Value converters for XAML bindings that turn booleans, equality tests, strings and RegistroTipo
 * values into display values, and some of them convert back again. Most hold no state.
 * BooleanToObjectConverter keeps its two output objects as settable properties, and
 * RegistroDateToString is a BindableObject so its OriginDate can itself be bound. The RegistroTipo
 * converters cast the bound value directly, so the value must be a RegistroTipo. Their ConvertBack
 * throws NotSupportedException, so they work only in one-way bindings.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using RegistroHorario.Models;

namespace RegistroHorario.Converters
{
    /// <summary>
    /// Chooses TrueObject or FalseObject from a bool, and the cast means the bound value must be a
    /// bool.
    /// </summary>
    public class BooleanToObjectConverter<T> : IValueConverter
    {
        public T FalseObject { get; set; }

        public T TrueObject { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? TrueObject : FalseObject;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back gives true only when the value equals TrueObject; any other value,
            // FalseObject included, gives false.
            T item = (T)value;
            return item.Equals(TrueObject);
        }
    }

    /// <summary>
    /// Compares the bound value with the ConverterParameter. Converting back from true writes the
    /// parameter into the source, and converting back from false throws, so the source is never
    /// changed that way.
    /// </summary>
    public class EqualityToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // object.Equals treats two nulls as equal and needs matching types: the int 1 against
            // the string "1" gives false.
            return object.Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value == true)
            {
                return parameter;
            }

            throw new Exception("EqualityToBooleanConverter: It's false, I won't bind back.");
        }
    }

    /// <summary>
    /// Mirror of EqualityToBooleanConverter: true when the value differs from the parameter, and
    /// only a false result converts back to the parameter.
    /// </summary>
    public class NotEqualityToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !object.Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value == false)
            {
                return parameter;
            }
            throw new Exception("NotEqualityToBooleanConverter: It's true, I won't bind back.");
        }
    }

    public class NotStringEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a non-empty string gives true, and whitespace such as " " also counts. Null, ""
            // and non-string values give false.
            if (value is string s)
                return !string.IsNullOrEmpty(s);

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // No se necesita implementar ConvertBack para este caso particular.
            // Simplemente devolvemos null.
            return null;
        }
    }

    public class NegateBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Both directions negate, so it can be used in two-way bindings; the value must be a bool
        /// for the cast to succeed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => !(bool)value;

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => !(bool)value;
    }

    public class RegistroTipoToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => ((RegistroTipo)value).ToFriendlyString();

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// FontAwesome Solid glyphs: play for a start, pause, circle-play for the end of a pause, stop for the end.
    /// </summary>
    public class RegistroTipoToGlyph : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A RegistroTipo value with no case falls to default and yields an empty string.
            switch ((RegistroTipo)value)
            {
                case RegistroTipo.Inicio: return "\uf04b";
                case RegistroTipo.InicioPausa: return "\uf04c";
                case RegistroTipo.FinPausa: return "\uf144";
                case RegistroTipo.Fin: return "\uf04d";
                default: return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// The colours of the Start, Pause, Continue and Stop buttons on the config page.
    /// </summary>
    public class RegistroToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both pause kinds, InicioPausa and FinPausa, share the default colour.
            switch ((RegistroTipo)value)
            {
                case RegistroTipo.Inicio: return Colors.Green;
                case RegistroTipo.Fin: return Colors.Red;
                default: return Colors.Blue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A record's time as HH:mm:ss, with " +N" when it falls N days after OriginDate (as Log.FinString).
    /// </summary>
    public class RegistroDateToString : BindableObject, IValueConverter
    {
        /// <summary>
        /// Registered as a bindable property, so OriginDate can come from a binding rather than
        /// only a fixed value.
        /// </summary>
        public static readonly BindableProperty OriginDateProperty =
            BindableProperty.Create(nameof(OriginDate), typeof(DateTime?), typeof(RegistroDateToString));

        public DateTime? OriginDate
        {
            get { return (DateTime?)GetValue(OriginDateProperty); }
            set { SetValue(OriginDateProperty, value); }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var fecha = (DateTime)value;
            // HH is the 24-hour clock. The escaped colons print as literal ':' instead of the
            // culture's time separator.
            string s = fecha.ToString("HH\\:mm\\:ss");
            // Only calendar days count. For an OriginDate at 23:10 and a record at 01:05 two days
            // later, the result is "01:05:00 +2". A record on the same day or an earlier day gets
            // no suffix.
            if (OriginDate != null && fecha.Date > OriginDate.Value.Date)
                s += string.Format(" +{0}", (fecha.Date - OriginDate.Value.Date).Days);
            return s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }
}
