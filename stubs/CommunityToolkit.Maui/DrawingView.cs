// Stands in for CommunityToolkit.Maui's DrawingView and drawing lines (CommunityToolkit.Maui.Views,
// CommunityToolkit.Maui.Core): the strokes a signature pad holds, rendered to a PNG with SkiaSharp.
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Core;
using SkiaSharp;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui.Core
{
	public interface IDrawingLine
	{
		ObservableCollection<PointF> Points { get; set; }
		Color LineColor { get; set; }
		float LineWidth { get; set; }
	}
}

namespace CommunityToolkit.Maui.Core.Views
{
	public class DrawingLine : IDrawingLine
	{
		public ObservableCollection<PointF> Points { get; set; } = new();
		public Color LineColor { get; set; } = Colors.Black;
		public float LineWidth { get; set; } = 5;
	}
}

namespace CommunityToolkit.Maui.Views
{
	/// <summary>
	/// This view only holds lines. It takes no touch input and raises no DrawingLineCompleted
	/// event, so Lines changes only when code sets it. The toolkit's view adds a line for each
	/// stroke the user draws.
	/// </summary>
	public class DrawingView : View
	{
		public static readonly BindableProperty LinesProperty = BindableProperty.Create(nameof(Lines), typeof(ObservableCollection<IDrawingLine>), typeof(DrawingView),
			defaultBindingMode: BindingMode.TwoWay, defaultValueCreator: _ => new ObservableCollection<IDrawingLine>());
		public static readonly BindableProperty LineWidthProperty = BindableProperty.Create(nameof(LineWidth), typeof(float), typeof(DrawingView), 5f);
		public static readonly BindableProperty LineColorProperty = BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(DrawingView), Colors.Black);
		public static readonly BindableProperty IsMultiLineModeEnabledProperty = BindableProperty.Create(nameof(IsMultiLineModeEnabled), typeof(bool), typeof(DrawingView), false);

		public ObservableCollection<IDrawingLine> Lines { get => (ObservableCollection<IDrawingLine>)GetValue(LinesProperty); set => SetValue(LinesProperty, value); }
		public float LineWidth { get => (float)GetValue(LineWidthProperty); set => SetValue(LineWidthProperty, value); }
		public Color LineColor { get => (Color)GetValue(LineColorProperty); set => SetValue(LineColorProperty, value); }
		public bool IsMultiLineModeEnabled { get => (bool)GetValue(IsMultiLineModeEnabledProperty); set => SetValue(IsMultiLineModeEnabledProperty, value); }

		// Renders the lines as a PNG of imageSize, scaled to fit; the background is the paint's colour, else transparent.
		public static ValueTask<Stream> GetImageStream(IEnumerable<IDrawingLine> lines, Size imageSize, Paint background, CancellationToken token = default)
		{
			token.ThrowIfCancellationRequested();
			var drawn = lines.Where(l => l.Points.Count > 0).ToList();
			using var surface = SKSurface.Create(new SKImageInfo((int)imageSize.Width, (int)imageSize.Height));
			surface.Canvas.Clear(background is SolidPaint solid ? ToSK(solid.Color) : SKColors.Transparent);
			if (drawn.Count > 0)
			{
				var points = drawn.SelectMany(l => l.Points).ToList();
				float minX = points.Min(p => p.X), minY = points.Min(p => p.Y);
				float margin = drawn.Max(l => l.LineWidth) / 2;
				float scale = Math.Min(((float)imageSize.Width - 2 * margin) / Math.Max(points.Max(p => p.X) - minX, 1),
					((float)imageSize.Height - 2 * margin) / Math.Max(points.Max(p => p.Y) - minY, 1));
				foreach (var line in drawn)
				{
					using var path = new SKPath();
					path.AddPoly(line.Points.Select(p => new SKPoint((p.X - minX) * scale + margin, (p.Y - minY) * scale + margin)).ToArray(), false);
					if (line.Points.Count == 1) path.LineTo(path.LastPoint);
					using var paint = new SKPaint { Color = ToSK(line.LineColor), StrokeWidth = line.LineWidth, IsStroke = true, IsAntialias = true, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round };
					surface.Canvas.DrawPath(path, paint);
				}
			}
			using var image = surface.Snapshot();
			using var data = image.Encode(SKEncodedImageFormat.Png, 100);
			return ValueTask.FromResult<Stream>(new MemoryStream(data.ToArray()));
		}

		static SKColor ToSK(Color color)
		{
			color.ToRgba(out byte r, out byte g, out byte b, out byte a);
			return new SKColor(r, g, b, a);
		}
	}
}
