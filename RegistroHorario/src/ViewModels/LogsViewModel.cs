/*
 * Loads the last seven days of time records, groups each start record with the pauses and end
 * record that follow it into a Log, and exposes one LogList per Log for binding. LoadLogs reads
 * from the database and posts the IsBusy and Logs updates through MainThread. HandledLogSelected
 * opens a detail page for a chosen Log and then clears the selection. Navigation is held through a
 * weak reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using RegistroHorario.Data;
using RegistroHorario.Models;
using RegistroHorario.Views;

namespace RegistroHorario.ViewModels
{
    public class LogsViewModel : BaseViewModel
    {
        private List<LogList> _logs;
        public List<LogList> Logs
        {
            get => _logs;
            set
            {
                _logs = value;
                OnPropertyChanged();
            }
        }

        public INavigation Navigation
        {
            // Returns null when no navigation was set or its target has been collected, which is
            // why callers use Navigation?.
            get => weak != null && weak.TryGetTarget(out INavigation target) ? target : null;
            set { if (value != null) weak = new WeakReference<INavigation>(value); else weak = null; }
        }

        private Log selectedLog;
        public Log SelectedLog
        {
            get
            {
                System.Console.WriteLine("SelectedLog");
                return selectedLog;
            }
            set
            {
                // Only execute if the value has actually changed to avoid redundant calls
                if (value != selectedLog)
                {
                    selectedLog = value;
                    System.Console.WriteLine($"SelectedLog set called with value: {value}");
                    OnPropertyChanged();
                }
            }
        }

        private bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                OnPropertyChanged();
            }
        }

        public LogsViewModel(INavigation navigation)
        {
            Navigation = navigation;
        }

        public async Task LoadLogs()
        {
            // The busy flag is queued to the main thread, so it may not be set yet when the
            // database call starts.
            MainThread.BeginInvokeOnMainThread(() => IsBusy = true);

            try
            {
                // Keeps records dated on or after today minus seven days. For example, if today is
                // the 10th, records from the 3rd onward are kept. The loop below assumes they
                // arrive in time order.
                var registros = (await DBManager.Shared.GetRegistrosAsync(false))
                    .Where(r => r.Fecha.Date >= DateTime.Today.AddDays(-7));

                var logs = new List<Log>();
                Log curLog = null;

                foreach (var r in registros)
                {
                    // A start record opens a new log. Any log still open at that point is replaced
                    // and not added to the list.
                    if (r.RTipo == RegistroTipo.Inicio)
                    {
                        curLog = new Log { Inicio = r, Fecha = r.Fecha.Date, HasIncidencia = r.HasIncidencia };
                        continue;
                    }
                    // Records that come before any start record are ignored.
                    if (curLog == null) continue;

                    // An end record dated before the start is skipped and leaves the log open.
                    if (r.RTipo == RegistroTipo.Fin && r.Fecha >= curLog.Inicio.Fecha)
                    {
                        curLog.Fin = r;
                        curLog.ComputePuasas();
                        logs.Add(curLog);
                        curLog = null;
                    }
                    else if (r.RTipo != RegistroTipo.Fin && r.Fecha >= curLog.Inicio.Fecha)
                    {
                        curLog.Pausas.Add(r);
                    }
                }
                // A start with no end yet is still listed.
                if (curLog != null) { curLog.ComputePuasas(); logs.Add(curLog); }

                var list = new List<LogList>();
                foreach (var log in logs)
                    list.Add(new LogList { Fecha = log.Fecha, Logs = new List<Log> { log } });

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Sunday is mapped to 7, so weeks sort Monday (1) through Sunday. Dates that
                    // fall on the same weekday are then sorted by date.
                    Logs = list
                        .OrderBy(l => l.Fecha.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)l.Fecha.DayOfWeek)
                        .ThenBy(l => l.Fecha)
                        .ToList();
                    IsBusy = false;
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // On failure, the list is cleared to null rather than kept stale.
                MainThread.BeginInvokeOnMainThread(() => { Logs = null; IsBusy = false; });
            }
        }
                
        public void HandledLogSelected(Log selectedLog)
        {
            if (selectedLog != null)
            {
                Navigation?.PushAsync(new LogDetailPage() { BindingContext = selectedLog });
            }
            // Clearing the selection lets the same item be tapped again, because the setter only
            // reacts to changes.
            SelectedLog = null;
        }

        private WeakReference<INavigation> weak;
    }
    /// <summary>
    /// LoadLogs sets only Fecha and Logs on each group, and each group holds a single log.
    /// </summary>
    public class LogList : List<Log>
    {
        public DateTime Fecha { get; set; }
        public List<Log> Logs { get; set; }
        public string TiempoRango { get; set; }
        public string TotalHoras { get; set; }
    }
}
