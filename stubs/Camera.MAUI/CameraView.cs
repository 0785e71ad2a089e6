// Stands in for Camera.MAUI (CameraView, BarcodeResult, ZXingHelper.BarcodeEventArgs): a camera view whose
// barcode event fires when the phone shows it a code.
namespace Camera.MAUI
{
	public class BarcodeResult
	{
		public string Text { get; set; }
	}

	public delegate void BarcodeResultHandler(object sender, ZXingHelper.BarcodeEventArgs args);

	public class CameraView : View
	{
		public static readonly BindableProperty BarCodeDetectionEnabledProperty = BindableProperty.Create(nameof(BarCodeDetectionEnabled), typeof(bool), typeof(CameraView), false);

		public bool BarCodeDetectionEnabled { get => (bool)GetValue(BarCodeDetectionEnabledProperty); set => SetValue(BarCodeDetectionEnabledProperty, value); }

		public event BarcodeResultHandler BarcodeDetected;

		// The camera sees a code: it is reported only while detection is on.
		public void DetectBarcode(string text)
		{
			if (BarCodeDetectionEnabled)
				BarcodeDetected?.Invoke(this, new ZXingHelper.BarcodeEventArgs { Result = [new BarcodeResult { Text = text }] });
		}
	}
}

namespace Camera.MAUI.ZXingHelper
{
	public class BarcodeEventArgs : EventArgs
	{
		public BarcodeResult[] Result { get; set; }
	}
}
