/*
 * Android implementation of IFile that writes streams to files and opens them in other apps, finds
 * files in Downloads and runs a file picker. A saved file goes to the documents folder, is
 * re-encoded as PNG with transparent pixels made white if its path contains "firma", and is shared
 * through the app's FileProvider with a VIEW intent. PickFile subscribes to FilePickerActivity's
 * static events and starts that activity. The activity asks for storage permission where needed,
 * shows the system chooser and resolves the chosen URI to a local path. It then raises an event
 * that completes or cancels the pending task.
 */
using RegistroHorario.Helpers;
using Android.App;
using Android.Content;
using System.IO;
using MimeTypes;
using Android.OS;
using Java.IO;
using Environment = System.Environment;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using Android.Graphics;

namespace RegistroHorario.Andrid.Services
{
    public class FileImplementation : IFile
    {        
        Microsoft.Maui.IImageSource Imagen;
        /// <summary>
        /// Read at each use, so intents and FileProvider lookups use whichever activity is in front
        /// at that moment.
        /// </summary>
        Context CurrentContext => Platform.CurrentActivity;
        /// <summary>
        /// Task of the pick in progress; each new PickFile cancels the previous one before
        /// replacing it.
        /// </summary>
        System.Threading.Tasks.TaskCompletionSource<String> tcPickFile;
        Microsoft.Maui.Controls.ImageSource img;

        public Microsoft.Maui.IImageSource ImagenFirma()
        {
            return Imagen;
        }

        /// <summary>
        /// Runs on the thread pool. FileMode.Create overwrites any earlier file of the same name in
        /// the documents folder.
        /// </summary>
        public Task OpenFileExternallyAsync(Stream fileStream, string fileName, long fileLength = 0)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                //Guardamos el archivo temporal en la carpeta de documentos
                string tempFilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName);
                
                // With no known length the stream is copied in one call. With a length it is read
                // in 2 MiB chunks until Read returns 0.
                if (fileLength <= 0)
                {
                    using (var fileOutputStream = new System.IO.FileStream(tempFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write))
                    {
                        fileStream.CopyTo(fileOutputStream);
                    }
                }
                else
                {
                    int bytesRead = 0;
                    int bytesWritten = 0;
                    using (var fileOutputStream = new System.IO.FileStream(tempFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write))
                    {
                        byte[] buffer = new byte[2 * 1024 * 1024];
                        int percent = 0;
                        while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            bytesWritten += bytesRead;
                            fileOutputStream.Write(buffer, 0, bytesRead);
                            // Truncated percentage, e.g. 3,000,000 of 12,000,000 bytes gives 25.
                            // percent keeps the highest value reached.
                            int percentTemp = (int)((double)bytesWritten / fileLength * 100.0);
                            if (percentTemp > percent)
                            {
                                percent = percentTemp;
                            }
                        }
                    }
                }

                // The test looks at the whole path, folder included. Such a file is decoded and
                // rewritten in place as PNG.
                if (tempFilePath.Contains("firma"))
                {
                    var memoryStream = GetPngStreamFromPath(tempFilePath);

                    System.IO.File.WriteAllBytes(tempFilePath, memoryStream.ToArray());
                }
                
                Java.IO.File file = new Java.IO.File(tempFilePath);
                // The authority is the package name plus ".fileprovider". GetUriForFile throws if
                // the provider's configuration does not cover the file's folder.
                var fileUri = AndroidX.Core.Content.FileProvider.GetUriForFile(CurrentContext, AppInfo.Current.PackageName + ".fileprovider", file);

                OpenFile(fileUri, fileName);
            });
        }
        /// <summary>
        /// Returns null for a null, empty or missing path. Otherwise it returns a new PNG encoding
        /// of the image.
        /// </summary>
        private MemoryStream GetPngStreamFromPath(string path)
        {
            //decode image
            if (path == null || path.Equals("") || !System.IO.File.Exists(path))
                return null;
            byte[] data = System.IO.File.ReadAllBytes(path);
            BitmapFactory.Options options = new BitmapFactory.Options();
            // A mutable bitmap is needed for SetPixel to change the decoded pixels in place.
            options.InMutable = true;
            Bitmap bitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length, options);
            //get size of image
            int picWidth = bitmap.Width;
            int picHeight = bitmap.Height;

            //iterate image
            for (int i = 0; i < picWidth; i++)
            {
                for (int j = 0; j < picHeight; j++)
                {
                    Android.Graphics.Color outputColor = Android.Graphics.Color.White;
                    //if pixel in current position is transparent than add white color to that position else leave it as it is                        
                    if (bitmap.GetPixel(i, j) == (int)Android.Graphics.Color.Transparent)
                        bitmap.SetPixel(i, j, outputColor);
                }
            }
            //save bitmap to new stream
            var stream = new MemoryStream();
            // The stream is left positioned at its end. The caller uses ToArray, which reads the
            // whole buffer regardless of position.
            bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
            return stream;
        }


        /// <summary>
        /// Copies the rest of input in 16 KiB chunks and returns all of it. An empty stream gives
        /// an empty array, and input is not disposed.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        public void OpenFileExternally(Java.IO.File file, string fileName)
        {
            var fileUri = AndroidX.Core.Content.FileProvider.GetUriForFile(CurrentContext, AppInfo.Current.PackageName + ".fileprovider", file);

            OpenFile(fileUri, fileName);
        }

        /// <summary>
        /// With no name given, the last path segment is used, and its extension decides the MIME
        /// type in OpenFile.
        /// </summary>
        public void OpenFileExternally(string fileSource, string fileName = null)
        {
            if (fileName == null)
                fileName = System.IO.Path.GetFileName(fileSource);
            OpenFileExternally(new Java.IO.File(fileSource), fileName);
        }
        /// <summary>
        /// The MIME type comes from fileName's extension, not from the URI.
        /// </summary>
        void OpenFile(Android.Net.Uri data, string fileName)
        {
            var fileType = MimeTypeMap.GetMimeType(System.IO.Path.GetExtension(fileName));
            Intent intent = new Intent(Intent.ActionView);
            // The read grant lets the receiving app open the content URI. SetFlags replaces any
            // flags set before.
            intent.SetFlags(ActivityFlags.GrantReadUriPermission);

            intent.SetDataAndType(data, fileType);

            try
            {
                // Failures such as no app handling the type go on to the caller, which tells the
                // user that nothing opened.
                CurrentContext.StartActivity(intent);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// True only when the file exists in the public Downloads folder and the open has been
        /// started. Exceptions from OpenFile go to the caller.
        /// </summary>
        public async Task<bool> TryOpenDownloadedFileAsync(string fileName)
        {
            string filePath = await GetDownloadedFilePathAsync(fileName);
            Java.IO.File file = new Java.IO.File(filePath);
            if (file.Exists())
            {
                OpenFileExternally(file, fileName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only builds the path; whether the file exists is checked by the caller.
        /// </summary>
        public Task<string> GetDownloadedFilePathAsync(string fileName)
        {
            return Task.Run(() =>
            {
                var downloadsDir = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDownloads);
                var filePath = System.IO.Path.Combine(downloadsDir.AbsolutePath, fileName);
                return filePath;
            });
        }

        #region PICKER

        public Task<string> PickFile(string mime = null)
        {
            // A pending pick is cancelled, so whoever awaits it sees a cancelled task rather than
            // waiting for ever.
            tcPickFile?.TrySetCanceled();
            tcPickFile = new System.Threading.Tasks.TaskCompletionSource<String>();

            // Both handlers unsubscribe themselves when either event fires. A pick still pending
            // keeps them, so they are removed first and each pick subscribes once.
            FilePickerActivity.FilePicked -= FilePickerActivity_FilePicked;
            FilePickerActivity.FilePickCancelled -= FilePickerActivity_FilePickCancelled;
            FilePickerActivity.FilePicked += FilePickerActivity_FilePicked;
            FilePickerActivity.FilePickCancelled += FilePickerActivity_FilePickCancelled;

            if (mime == null)
            {
                // Without a MIME type the activity gets no extra, and the chooser offers every
                // type.
                CurrentContext.StartActivity(typeof(FilePickerActivity));
            }
            else
            {
                var intent = new Intent(CurrentContext, typeof(FilePickerActivity));
                intent.PutExtra("mimeType", mime);
                CurrentContext.StartActivity(intent);
            }

            return tcPickFile.Task;
        }

        private void FilePickerActivity_FilePickCancelled(object sender, EventArgs e)
        {
            FilePickerActivity.FilePicked -= FilePickerActivity_FilePicked;
            FilePickerActivity.FilePickCancelled -= FilePickerActivity_FilePickCancelled;
            // TrySetCanceled does nothing if the task has already finished.
            tcPickFile?.TrySetCanceled();
        }

        void FilePickerActivity_FilePicked(object sender, FilePickerEventArgs e)
        {
            FilePickerActivity.FilePicked -= FilePickerActivity_FilePicked;
            FilePickerActivity.FilePickCancelled -= FilePickerActivity_FilePickCancelled;
            // Completes the pending task with the resolved local path; the display name is not
            // passed on.
            tcPickFile?.SetResult(e.FilePath);
        }
        #endregion
    }

    /// <summary>
    /// Activity without a layout that exists only for one pick: it requests permission, shows the
    /// chooser, reports the result through the static events and finishes.
    /// </summary>
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    [Android.Runtime.Preserve(AllMembers = true)]
    public class FilePickerActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        /// <summary>
        /// Static events carry the result back to FileImplementation, which holds no reference to
        /// this instance. They are raised with a null sender.
        /// </summary>
        internal static event EventHandler<FilePickerEventArgs> FilePicked;
        internal static event EventHandler<EventArgs> FilePickCancelled;
        /// <summary>
        /// Matched in OnRequestPermissionsResult to recognise this activity's own request.
        /// </summary>
        readonly int RequestStorage = 25;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Runtime permissions start at API 23, so only older versions start the picker at once.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                StartPicker();
                return;
            }

            if (CheckSelfPermission(Android.Manifest.Permission.ReadExternalStorage) == Android.Content.PM.Permission.Granted)
            {
                StartPicker();
                return;
            }

            // The answer arrives in OnRequestPermissionsResult, which starts the picker only if
            // permission is granted.
            RequestPermissions(new string[] { Android.Manifest.Permission.ReadExternalStorage }, RequestStorage);
        }

        void StartPicker()
        {
            Intent intent = new Intent(Intent.ActionGetContent);

            if (Intent.HasExtra("mimeType"))
            {
                var mime = Intent.GetStringExtra("mimeType");
                // ".xlsx" is the only shorthand turned into the spreadsheet MIME type. Any other
                // value is used as given, so it must already be a MIME type.
                intent.SetType(mime == ".xlsx" ? "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" : mime);
            }
            else
            {
                intent.SetType("*/*");
            }

            intent.AddCategory(Intent.CategoryOpenable);
            try
            {
                // Request code 0. OnActivityResult does not check it, because this is the
                // activity's only result request.
                StartActivityForResult(Intent.CreateChooser(intent, "Select file"), 0);
            }
            catch (Exception)
            {
            }
        }
        static void OnFilePickCancelled()
        {
            // Raised with null sender and null arguments.
            FilePickCancelled?.Invoke(null, null);
        }
        static void OnFilePicked(FilePickerEventArgs e)
        {
            FilePicked?.Invoke(null, e);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [global::Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode == RequestStorage)
            {
                // An empty grantResults, as after an interrupted request, counts as a refusal: the
                // pick is cancelled and the activity finishes.
                if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                {
                    StartPicker();
                }
                else
                {
                    OnFilePickCancelled();
                    Finish();
                }
            }
        }

        protected override void OnActivityResult(int requestCode, [global::Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Backing out of the chooser arrives here as Canceled.
            if (resultCode == Result.Canceled)
            {
                OnFilePickCancelled();
                Finish();
                return;
            }

            try
            {
                var uri = data.Data;
                // IOUtil.GetPath is tried first. If it gives nothing, a media-store URI is kept as
                // its full string and any other URI as its path.
                string filePath = IOUtil.GetPath(ApplicationContext, uri);
                if (string.IsNullOrEmpty(filePath))
                {
                    filePath = IOUtil.IsMediaStore(uri.Scheme) ? uri.ToString() : uri.Path;
                }
                string fileName = IOUtil.GetFileName(ApplicationContext, uri);

                // If no existing local file backs the URI, its content is copied to temporary
                // storage on a background thread. The event and Finish then run back on the main
                // thread.
                if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                {
                    Task.Run(() =>
                    {
                        filePath = IOUtil.SaveUriToTemps(ApplicationContext, uri, fileName);

                        if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                        {
                            Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(() =>
                            {
                                OnFilePickCancelled();
                                Finish();
                                return;
                            });
                        }

                        else
                        {
                            Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(() =>
                            {
                                OnFilePicked(new FilePickerEventArgs(fileName, filePath));
                                Finish();
                                return;
                            });
                        }
                    });
                }

                else
                {
                    OnFilePicked(new FilePickerEventArgs(fileName, filePath));
                    Finish();
                    return;
                }
            }
            catch (Exception)
            {
                OnFilePickCancelled();
                Finish();
                return;
            }
        }
    }
    /// <summary>
    /// Carries the picked file's display name and its local path.
    /// </summary>
    public class FilePickerEventArgs : EventArgs
    {
        public FilePickerEventArgs()
        {
        }

        public FilePickerEventArgs(string fileName, string filePath)
        {
            FilePath = filePath;
            FileName = fileName;
        }

        public string FileName { get; set; }
        public string FilePath { get; set; }
    }
}
