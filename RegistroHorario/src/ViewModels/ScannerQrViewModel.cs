/*
 * Holds only a callback slot that receives a scan result as an untyped object.
 */
using System;
using Newtonsoft.Json;
using SkiaSharp;
using RegistroHorario.Data;
using RegistroHorario.Models;
using Microsoft.Maui.ApplicationModel;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Maui.Controls;
using System.Net.Http.Json;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Maui.Graphics;

namespace RegistroHorario.ViewModels
{
    public class ScannerqrViewModel
    {
        /// <summary>
        /// Internal, so only this assembly can assign it; nothing in this class calls it.
        /// </summary>
        internal Action<object> OnScanResult;
    }
}
