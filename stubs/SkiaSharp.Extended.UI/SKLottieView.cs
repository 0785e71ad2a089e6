// Stands in for SkiaSharp.Extended.UI's SKLottieView (SkiaSharp.Extended.UI.Controls): a Lottie animation view
// that holds its source and repeat count; nothing is drawn on the text phone.
using System.ComponentModel;
using System.Globalization;

namespace SkiaSharp.Extended.UI.Controls;

[TypeConverter(typeof(SKLottieImageSourceConverter))]
public abstract class SKLottieImageSource : Element { }

public class SKFileLottieImageSource : SKLottieImageSource
{
	public string File { get; set; }
}

public class SKLottieImageSourceConverter : TypeConverter
{
	public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

	public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => new SKFileLottieImageSource { File = (string)value };
}

public class SKLottieView : View
{
	public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(SKLottieImageSource), typeof(SKLottieView));
	public static readonly BindableProperty RepeatCountProperty = BindableProperty.Create(nameof(RepeatCount), typeof(int), typeof(SKLottieView), 0);
	static readonly BindablePropertyKey IsCompletePropertyKey = BindableProperty.CreateReadOnly(nameof(IsComplete), typeof(bool), typeof(SKLottieView), false, BindingMode.OneWayToSource);
	public static readonly BindableProperty IsCompleteProperty = IsCompletePropertyKey.BindableProperty;

	public SKLottieImageSource Source { get => (SKLottieImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
	public int RepeatCount { get => (int)GetValue(RepeatCountProperty); set => SetValue(RepeatCountProperty, value); }
	/// <summary>
	/// Nothing here ever sets IsComplete, so it stays false, while the library's view sets it once
	/// its animation has finished.
	/// </summary>
	public bool IsComplete => (bool)GetValue(IsCompleteProperty);
}
