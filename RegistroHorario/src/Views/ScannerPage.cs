using System;
using Camera.MAUI;
using Camera.MAUI.ZXingHelper;
using Microsoft.Maui.Controls;

namespace RegistroHorario.Views
{
    /// <summary>
    /// A full-screen camera that reads barcodes and passes the first one it detects on through BarcodeScanned.
    /// </summary>
    public class ScannerPage : ContentPage
    {
        public event EventHandler<BarcodeEventArgs> BarcodeScanned;

        public ScannerPage()
        {
            var cameraView = new CameraView { BarCodeDetectionEnabled = true };
            cameraView.BarcodeDetected += (sender, args) =>
            {
                cameraView.BarCodeDetectionEnabled = false;
                BarcodeScanned?.Invoke(this, args);
            };
            Content = cameraView;
        }
    }
}
