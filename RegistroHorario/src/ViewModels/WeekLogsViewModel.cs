/*
 * Builds two summaries of locally stored time records for a page. LoadChart turns the current
 * Monday-to-Sunday week into a bar chart of worked hours per day, and LoadLogs lists the work
 * spans of roughly the last week grouped by date. Both walk the records in the order DBManager
 * returns them: each Inicio record opens a Log, later non-Fin records become Pausas and a Fin
 * closes it, and ComputePuasas is called before the Log's totals are read. Each method raises
 * IsBusy, queues its results onto the main thread, and on an exception reports to App Center
 * Crashes and clears IsBusy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RegistroHorario.Data;
using RegistroHorario.Models;
using Microsoft.Maui.ApplicationModel;
using Microcharts;
using SkiaSharp;
using Microsoft.Maui.Controls;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Devices;
using RegistroHorario.Resx;

namespace RegistroHorario.ViewModels
{
    public class WeekLogsViewModel : BaseViewModel
    {
        private BarChart _chart;
        public BarChart Chart
        {
            get => _chart;
            set
            {
                _chart = value;
                OnPropertyChanged(nameof(Chart));
            }
        }
        private float _totalHours;
        public float TotalHours
        {
            get => _totalHours;
            set
            {
                _totalHours = value;
                OnPropertyChanged(nameof(TotalHours));
            }
        }
        private string currentWeekRange;
        public string CurrentWeekRange
        {
            get => currentWeekRange;
            set
            {
                currentWeekRange = value;
                OnPropertyChanged(nameof(CurrentWeekRange));
            }
        }


        private bool isBusy = false;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        private List<LogList> _logs;
        public List<LogList> Logs
        {
            get => _logs;
            set
            {
                _logs = value;
                OnPropertyChanged(nameof(Logs));
            }
        }


        public async Task LoadChart()
        {
            try
            {
                // Queued, not awaited, so the database read below may start before the busy flag
                // reaches the UI.
                MainThread.BeginInvokeOnMainThread(() => { IsBusy = true; });

                UpdateWeekRange();
                // This puts start on the current Monday. On Thursday, for example, (4 + 6) % 7 = 3
                // days back; on Sunday 6.
                int DayWeek = ((int)DateTime.Now.DayOfWeek + 6) % 7;
                // start and end keep the current time of day; every comparison below uses .Date,
                // so only the calendar day counts.
                var start = DateTime.Now.AddDays(-DayWeek);
                var end = start.AddDays(6);

                var registros = await DBManager.Shared.GetRegistrosAsync(false);
                // Keeps only records from this week's Monday to Sunday, grouped by calendar day.
                // Within a group, records stay in the order the database returned them, which the
                // pairing below relies on.
                var registrosSemana = registros
                    .Where(r => r.Fecha.Date >= start.Date && r.Fecha.Date <= end.Date)
                    .GroupBy(r => r.Fecha.Date)
                    .Select(g => new { Fecha = g.Key, Registros = g.ToList() })
                    .ToList();

                var entries = new List<ChartEntry>();
                // The loop test runs before dayToCheck moves forward, so the last pass sets it to
                // end. i runs from 0 to 6, giving seven entries, Monday to Sunday; days without
                // records get a value of 0.
                var dayToCheck = start.Date;

                //Crear grafico
                for (int i = 0; dayToCheck.Date < end.Date; i++)
                {
                    dayToCheck = start.AddDays(i);
                    var total = new TimeSpan();

                    var day = registrosSemana.FirstOrDefault(d => d.Fecha.Date == dayToCheck.Date);
                    if (day != null)
                    {
                        // Holds the span opened by the latest Inicio of this day. Records before
                        // the first Inicio are skipped while it is null, and a new Inicio replaces
                        // an unclosed span without counting it.
                        Log log = null;

                        foreach (var r in day.Registros)
                        {
                            if (r.RTipo == RegistroTipo.Inicio)
                            {
                                log = new Log
                                {
                                    Inicio = r,
                                    Fecha = day.Fecha,
                                };
                            }
                            else if (log != null)
                            {
                                if (r.RTipo == RegistroTipo.Fin)
                                {
                                    // A Fin counts only when it is on the same day as the start
                                    // and not earlier. Either way the span ends, so a Fin that
                                    // fails this test drops that span's time.
                                    if (r.Fecha.Date == log.Inicio.Fecha.Date && r.Fecha >= log.Inicio.Fecha)
                                    {
                                        log.Fin = r;
                                        log.ComputePuasas();
                                        total += log.TotalTimeSpan;
                                    }

                                    log = null;
                                }
                                else if (r.RTipo != RegistroTipo.Fin && r.Fecha >= log.Inicio.Fecha)
                                {
                                    log.Pausas.Add(r);
                                }
                            }
                        }

                        // A span still open at the end of the day is counted too, using the
                        // TotalTimeSpan that Log reports without an end record.
                        if (log != null)
                        {
                            log.ComputePuasas();
                            total += log.TotalTimeSpan;
                        }
                    }

                    var color = total.TotalHours >= 8 ? SKColor.Parse("#58C800") : SKColor.Parse("#58C800");

                    // Label is the weekday name in the current culture; ValueLabel shows hours and
                    // minutes, so 7.5 hours appears as 07:30.
                    entries.Add(new ChartEntry((float)total.TotalHours)
                    {
                        Label = dayToCheck.ToString("dddd"),
                        ValueLabel = total.ToString(@"hh\:mm"),
                        Color = color,
                        ValueLabelColor = SKColor.Parse("#FFFFFF"),
                        TextColor = SKColor.Parse("#FFFFFF"),
                    });
                }

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var notificationSettings = AppSettings.NotificationConfig;
                    // MaxValue sets the top of the bar scale to the configured total time in
                    // hours, or 8 when there is no notification configuration. Labels use size 15
                    // on iOS and 20 elsewhere.
                    Chart = new BarChart()
                    {
                        Entries = entries,
                        LabelOrientation = Orientation.Vertical,
                        BackgroundColor = SKColor.Parse("#1D3C24"),
                        ValueLabelOrientation = Orientation.Vertical,
                        MaxValue = (float)(notificationSettings?.TotalTime.TotalHours ?? 8),
                        LabelTextSize = (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS) ? 15 : 20,
                        Margin = 10,
                    };
                    IsBusy = false;
                });
            }
            catch (Exception ex)
            {
                // Only IsBusy is reset, so the previous Chart stays on screen.
                Crashes.TrackError(ex);
                MainThread.BeginInvokeOnMainThread(() => { IsBusy = false; });
            }
        }

        private void UpdateWeekRange()
        {
            var today = DateTime.Today;
            // This yields Monday to Sunday of the current week. On Wednesday the 10th, for
            // example, it gives the 8th to the 14th.
            var firstDayOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            var lastDayOfWeek = firstDayOfWeek.AddDays(6);

            CurrentWeekRange = $"{firstDayOfWeek:dd.MM.yyyy} - {lastDayOfWeek:dd.MM.yyyy}";
        }
        /// <summary>
        /// Pairs records into Log spans across the whole window rather than per day, then groups
        /// the spans by start date into LogList rows, one text line per span.
        /// </summary>
        public async Task LoadLogs()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() => { IsBusy = true; });

                // Keeps records dated on or after seven days ago, so up to eight calendar days
                // including today; unlike LoadChart, there is no upper bound.
                var registros = (await DBManager.Shared.GetRegistrosAsync(false))
                                .Where(r => r.Fecha.Date >= DateTime.Today.AddDays(-7));

                List<Log> logs = new List<Log>();
                Log log = null;

                foreach (var r in registros)
                {
                    if (r.RTipo == RegistroTipo.Inicio)
                    {
                        log = new Log
                        {
                            Inicio = r,
                            Fecha = r.Fecha.Date,
                            HasIncidencia = r.HasIncidencia
                        };
                    }
                    else if (log != null)
                    {
                        // Unlike LoadChart, the end may fall on a later date than the start. A Fin
                        // dated before the start matches neither branch and is skipped, leaving
                        // the span open.
                        if (r.RTipo == RegistroTipo.Fin && r.Fecha >= log.Inicio.Fecha)
                        {
                            log.Fin = r;
                            log.ComputePuasas();
                            logs.Add(log);

                            log = null;
                        }
                        else if (r.RTipo != RegistroTipo.Fin && r.Fecha >= log.Inicio.Fecha)
                        {
                            log.Pausas.Add(r);
                        }
                    }
                }

                // A span still open after the last record is listed with "En curso" as its end.
                if (log != null)
                {
                    log.ComputePuasas();
                    logs.Add(log);
                }

                // A span that ends after midnight appears under the day it began. TiempoRango and
                // TotalHoras hold one line per span in the same order, for example "08:00 -
                // 12:00\n13:00 - En curso".
                var group = logs.GroupBy(l => l.Fecha.Date)
                                .Select(g =>
                                        new LogList
                                        {
                                            Fecha = g.Key,
                                            TiempoRango = string.Join("\n", g.Select(log => $"{log.Inicio.Fecha:HH:mm} - {(log.Fin != null ? log.Fin.Fecha.ToString("HH:mm") : "En curso")}")),
                                            TotalHoras = string.Join("\n", g.Select(log => $"{log.Total}h"))
                                        }).ToList();


                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Orders Monday as 1 through Sunday as 7 instead of .NET's Sunday-first
                    // numbering. The window can hold the same weekday twice, so ThenBy puts the
                    // earlier date first.
                    Logs = group.OrderBy(l => (l.Fecha.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)l.Fecha.DayOfWeek)).ThenBy(l => l.Fecha).ToList();
                    IsBusy = false;
                });
            }
            catch (Exception ex)
            {
                // Common exception handler
                Crashes.TrackError(ex);
                // Reset state
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Logs = null;
                    IsBusy = false;
                });
            }
        }
    }
}
