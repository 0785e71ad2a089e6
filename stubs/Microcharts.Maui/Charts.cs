// Stands in for Microcharts (Chart, BarChart, ChartEntry, Orientation) and Microcharts.Maui (ChartView):
// the chart's data, which the phone prints instead of drawing.
using SkiaSharp;

namespace Microcharts
{
	public enum Orientation { Horizontal, Vertical }

	public class ChartEntry(float? value)
	{
		public float? Value { get; } = value;
		public string Label { get; set; }
		public string ValueLabel { get; set; }
		public SKColor Color { get; set; } = SKColors.Black;
		public SKColor ValueLabelColor { get; set; } = SKColors.Black;
		public SKColor TextColor { get; set; } = SKColors.Gray;
	}

	/// <summary>
	/// Only settings and entries are held: nothing draws, unlike Microcharts' Chart, which paints
	/// onto a SkiaSharp canvas.
	/// </summary>
	public abstract class Chart
	{
		float? maxValue;

		public IEnumerable<ChartEntry> Entries { get; set; } = [];
		public float LabelTextSize { get; set; } = 16;
		public float Margin { get; set; } = 20;
		public SKColor BackgroundColor { get; set; } = SKColors.White;
		public Orientation LabelOrientation { get; set; } = Orientation.Horizontal;
		public Orientation ValueLabelOrientation { get; set; } = Orientation.Horizontal;
		// Unless set, the largest entry value.
		public float MaxValue { get => maxValue ?? Entries.Select(e => e.Value ?? 0).DefaultIfEmpty().Max(); set => maxValue = value; }
	}

	public class BarChart : Chart { }
}

namespace Microcharts.Maui
{
	public class ChartView : View
	{
		public static readonly BindableProperty ChartProperty = BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView));

		public Chart Chart { get => (Chart)GetValue(ChartProperty); set => SetValue(ChartProperty, value); }
	}
}
