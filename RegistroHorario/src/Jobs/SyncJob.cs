/*
 * Background job that sends locally stored time records that are still pending to the web service.
 * Run lets one execution at a time proceed through a process-wide semaphore, reads pending records
 * from DBManager and passes them to syncPostWS, then broadcasts a reload message. For each record,
 * syncPostWS uploads its photo and signature files to cloud storage and deletes the local copies
 * that uploaded, then posts the record only if no attempted upload failed. A reply starting with
 * "ok" marks the record synced and saves it, while failures leave AppSettings.AnyRegisterPending
 * set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RegistroHorario.Conexion;
using RegistroHorario.Data;
using RegistroHorario.Models;
using RegistroHorario.Models.Sync;
using RegistroHorario.Resx;
using Shiny.Jobs;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace RegistroHorario.Jobs
{
    public class SyncJob : IJob
    {
        /// <summary>
        /// A single permit shared by every SyncJob instance, so at most one run handles pending
        /// records at a time. Lazy creates the semaphore on first use.
        /// </summary>
        static readonly Lazy<Semaphore> _semaphore = new Lazy<Semaphore>(() => new Semaphore(1, 1));

        static Semaphore Semaphore => _semaphore.Value;

        public async Task Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
            await Task.Run(async () =>
            {
                // Returning here, before the try block, skips the finally, so no permit is
                // released that was never taken.
                if (cancelToken.IsCancellationRequested)
                    return;

                try
                {
                    Semaphore.WaitOne();

                    // Checked again because waiting for the permit may take long. This return
                    // still passes through the finally, which releases the permit.
                    if (cancelToken.IsCancellationRequested)
                        return;

                    var registros = await DBManager.Shared.GetRegistrosPendingAsync();

                    if (registros.Any())
                    {
                        await syncPostWS(registros);
                        // Sent after every pass that had records, even when some of them failed,
                        // so listeners reload from the database.
                        MessagingCenter.Send(Microsoft.Maui.Controls.Application.Current, AppSettings.ReloadRegistrosMessage);
                    }
                }
                catch (Exception) 
                {
                    // Any failure while reading or syncing marks work as pending for a later run.
                    AppSettings.AnyRegisterPending = true;
                }
                finally
                {
                    Semaphore.Release();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Handles records in list order. A record stays unsynced when a file upload fails or the
        /// reply does not start with "ok". An exception stops the loop, and the remaining records
        /// are skipped.
        /// </summary>
        public static async Task syncPostWS(List<Registro> registros)
        {
            try
            {
                foreach (Registro registro in registros)
                {
                    // Starts as true, so a record with no attachments, or whose files no longer
                    // exist locally, goes straight to the post.
                    var uploaded = true;
                    string localPath;

                    if (!string.IsNullOrEmpty(registro.Foto))
                    {
                        // Photos are read from the cache directory on Android and from the
                        // documents folder elsewhere; signatures follow a different rule below.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            localPath = Path.Combine(FileSystem.CacheDirectory, registro.Foto);
                        }
                        else
                            localPath = Path.Combine(AppSettings.DocumentsFolder, registro.Foto);


                        if (File.Exists(localPath))
                        {
                            // The object name is prefixed with the company id: company 12 and
                            // photo a.jpg give "12/a.jpg". The local file is deleted only after a
                            // successful upload, so a later run can find it again.
                            uploaded = await GCloudHelper.Upload(localPath, $"{AppSettings.EmpresaId}/{registro.Foto}");
                            if (uploaded)
                                File.Delete(localPath);
                        }
                    }

                    if (!string.IsNullOrEmpty(registro.Firma))
                    {
                        // Signatures are read from the temp folder on WinUI and from the documents
                        // folder on other platforms.
                        if (Device.RuntimePlatform == "WinUI")
                            localPath = Path.Combine(Path.GetTempPath(), registro.Firma);
                        else
                            localPath = Path.Combine(AppSettings.DocumentsFolder, registro.Firma);

                        if (File.Exists(localPath))
                        {
                            // uploaded stays false when the photo failed, so the record waits for
                            // both files.
                            uploaded &= await GCloudHelper.Upload(localPath, $"{AppSettings.EmpresaId}/{registro.Firma}");
                            // The &= operator still runs the signature upload when the photo
                            // failed, but the result stays false, so the local signature file is
                            // kept.
                            if (uploaded)
                                File.Delete(localPath);
                        }
                    }

                    // While any attachment upload has failed, the record is not posted and keeps
                    // IsSynced false.
                    if(uploaded)
                    {
                        var responseText = await Conexion.Conexion.PostToWS(registro);
                        // The reply is lower-cased and must begin with "ok", so the test ignores
                        // case; a null reply counts as a failure.
                        if (responseText != null && responseText.ToLower().StartsWith("ok", StringComparison.Ordinal))
                        {
                            registro.IsSynced = true;

                            // WTA Response syntax OK + [Registro.id]
                            if (Int32.TryParse(responseText.ToLower().Replace("ok", "").Trim(), out int rId))
                            {
                                if (rId > 0)
                                    registro.RemoteId = rId;
                            }

                            // Saves IsSynced and RemoteId before the logs are cleaned.
                            await DBManager.Shared.UpdateAsync(registro);
                            await DBManager.Shared.CleanLogs();
                            // Cleared only when no record of this run is left unsynced; a later
                            // failed post in the same run sets it again.
                            AppSettings.AnyRegisterPending = registros.Any(r => !r.IsSynced);
                        }
                        else
                        {
                            AppSettings.AnyRegisterPending = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, whether from file access, an upload or the post, ends the loop
                // and marks work as pending.
                AppSettings.AnyRegisterPending = true;
            }
        }
    }
}
