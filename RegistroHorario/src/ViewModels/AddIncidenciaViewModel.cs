/*
 * Backs the page that attaches an incidence note to an existing time record and moves that record
 * to a new date and time. The constructor copies the record's date, time and type into bindable
 * properties, then starts a background load of all stored records to find the record's nearest
 * neighbours before (Min) and after (Max). On confirm, the new timestamp must lie between those
 * neighbours and not in the future, there must be internet access, and the user must accept a
 * warning. The record is then changed in place and posted to the web service up to three times. On
 * an ok reply it is also saved locally, and in every case where the service answers, the lists are
 * told to reload and navigation returns to the root page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using RegistroHorario.Conexion;
using RegistroHorario.Models;
using RegistroHorario.Resx;
using static RegistroHorario.Models.RegistroTipoExtensions;
using System.Timers;


namespace RegistroHorario.ViewModels
{
    public class AddIncidenciaViewModel : BaseViewModel
    {
        /// <summary>
        /// Only this setter skips the notification when the value is unchanged; the other simple
        /// setters always raise PropertyChanged.
        /// </summary>
        DateTime fecha;
        public DateTime Fecha
        {
            get => fecha;
            set
            {
                if (fecha != value)
                {
                    fecha = value;
                    OnPropertyChanged(nameof(Fecha));
                }
            }
        }

        TimeSpan hora;
        public TimeSpan Hora
        {
            get => hora;
            set
            {
                hora = value;
                OnPropertyChanged(nameof(Hora));
            }
        }

        string detalles;
        public string Detalles
        {
            get => detalles;
            set
            {
                detalles = value;
                OnPropertyChanged(nameof(Detalles));
            }
        }

        RegistroTipo tipo;
        public RegistroTipo Tipo
        {
            get => tipo;
            set
            {
                tipo = value;
                OnPropertyChanged(nameof(Tipo));
            }
        }

        /// <summary>
        /// A weak reference does not keep the navigation object alive. The getter returns null once
        /// the target has been collected or after null was assigned, so callers use Navigation?.
        /// </summary>
        WeakReference<INavigation> weak;
        public INavigation Navigation
        {
            get
            {
                INavigation result;

                if (weak != null && weak.TryGetTarget(out result))
                    return result;
                else
                    return null;
            }
            set
            {
                if (value != null)
                    weak = new WeakReference<INavigation>(value);
                else
                    weak = null;

            }
        }

        string title;
        public string Title
        {
            get => title;
            set
            {
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public ICommand ConfirmarCommand { get; private set; }

        /// <summary>
        /// This is the same object passed to the constructor; Confimar mutates it in place before
        /// posting and saving it.
        /// </summary>
        Models.Registro registro;
        public Models.Registro Registro { get => registro; private set
            {
                registro = value;
                OnPropertyChanged(nameof(Registro));
            }
        }

        /// <summary>
        /// The backing field starts as true, so Confimar does nothing until GetMaxMinDates has
        /// finished and cleared it on the main thread.
        /// </summary>
        public bool IsBusy
        {
            get => this.isBusy;
            set
            {
                this.isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public string TotalHours
        {
            get => this._totalHours;
            set
            {
                this._totalHours = value;
                OnPropertyChanged(nameof(TotalHours));
            }
        }
        public string TotalPause
        {
            get => this._totalPause;
            set
            {
                this._totalPause = value;
                OnPropertyChanged(nameof(TotalPause));
            }
        }
        public TimeSpan InicioReg
        {
            get => this._inicioReg;
            set
            {
                this._inicioReg = value;
                OnPropertyChanged(nameof(InicioReg));
            }
        }

        public TimeSpan FinReg
        {
            get => this._finReg;
            set
            {
                this._finReg = value;
                OnPropertyChanged(nameof(FinReg));
            }
        }

        /// <summary>
        /// Nearest other records before and after this one, filled by GetMaxMinDates. Null when no
        /// such record exists, and then that bound is not checked.
        /// </summary>
        public Models.Registro Min { get; private set; }
        public Models.Registro Max { get; private set; }

        public Command<DateTime> FechaSeleccionadaCommand { get; }


        /// <summary>
        /// Read by ConfirmarCommand's CanExecute delegate and changed only through
        /// ChangeCanExecute.
        /// </summary>
        bool canExecute = true;
        bool isBusy = true;
        private string _totalHours;
        private string _totalPause;
        private TimeSpan _inicioReg;
        private TimeSpan _finReg;

        /// <summary>
        /// The registro argument is dereferenced at once, so it must not be null. Fecha keeps the
        /// date part and Hora the time of day, so Fecha.Date + Hora in Confimar rebuilds the
        /// original timestamp until the user edits either one.
        /// </summary>
        public AddIncidenciaViewModel(INavigation navigation, Models.Registro registro)
        {
            this.Navigation = navigation;
            this.Fecha = registro.Fecha.Date;
            this.Hora = registro.Fecha.TimeOfDay;
            this.Tipo = registro.RTipo;
            this.Title = registro.RTipo.ToFriendlyString();
            this.Registro = registro;
            
            ConfirmarCommand = new Command(async args => await this.Confimar(), sender => canExecute);
            _ = Task.Run(GetMaxMinDates);
            FechaSeleccionadaCommand = new Command<DateTime>(FechaSelected);
        }

        void FechaSelected(DateTime fechaSeleccionada)
        {
            this.Fecha = fechaSeleccionada;
            Console.WriteLine("Fecha seleccionada: " + fechaSeleccionada.ToShortDateString());
        }

        /// <summary>
        /// Excludes the record itself by Id. Min is the latest other record at or before its Fecha,
        /// and Max the earliest at or after. With others at 08:00 and 14:00 and this one at 10:00,
        /// the new time must stay within 08:00–14:00. Another record with exactly the same Fecha
        /// becomes both Min and Max, so only that exact time passes.
        /// </summary>
        async Task GetMaxMinDates()
        {
            // IsBusy is bound to the UI, and this method runs on a pool thread via Task.Run, so
            // the change is marshalled to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.IsBusy = true;
            });

            var regs = await Data.DBManager.Shared.GetRegistrosAsync();
            this.Min = regs.Where(reg => reg.Id != this.Registro.Id).Where(reg => reg.Fecha <= this.Registro.Fecha).OrderBy(r => r.Fecha).LastOrDefault();
            this.Max = regs.Where(reg => reg.Id != this.Registro.Id).Where(reg => reg.Fecha >= this.Registro.Fecha).OrderBy(r => r.Fecha).FirstOrDefault();
            
            Device.BeginInvokeOnMainThread(() =>
            {
                this.IsBusy = false;
            });           
        }

        /// <summary>
        /// Updates the flag and raises CanExecuteChanged, so the bound confirm button re-queries
        /// canExecute.
        /// </summary>
        void ChangeCanExecute(bool can)
        {
            canExecute = can;
            (ConfirmarCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Returns silently while IsBusy or when Detalles is null or empty. The "validateForm"
        /// message is sent to any subscriber before Detalles is checked.
        /// </summary>
        async Task Confimar()
        {            
            if (!IsBusy)
            {
                MessagingCenter.Instance.Send(this, "validateForm");
                if (!string.IsNullOrEmpty(this.Detalles))
                {
                    // Combines the chosen day with the chosen time: a Fecha at midnight plus Hora
                    // 09:30 gives 09:30 on that day.
                    var newFecha = this.Fecha.Date + this.Hora;

                    // Checks run in a fixed order: below the previous record, above the next
                    // record, later than now, then network access. Only the first failing check is
                    // reported.
                    if (Min != null && newFecha < Min.Fecha)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Atencion, AppResources.DateUnderRegisterTo + this.Min.RTipo.ToFriendlyString() + AppResources.WithDate + this.Min.Fecha.ToString("dd-MM-yyyy HH:mm"), "OK");
                    }
                    else if (Max != null && newFecha > Max.Fecha)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Atencion, AppResources.DateUpperRegisterTo + this.Max.RTipo.ToFriendlyString() + AppResources.WithDate + this.Max.Fecha.ToString("dd-MM-yyyy HH:mm"), "OK");
                    }
                    else if (newFecha > DateTime.Now)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Atencion, AppResources.DateUpper, "OK");
                    }
                    else if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // DisplayAlert with accept and cancel buttons returns true only when the
                        // user taps Continue.
                        if (await Application.Current.MainPage.DisplayAlert(AppResources.AddingIncidence, AppResources.NotEditAgain, AppResources.Continue, AppResources.Cancel))
                        {
                            // Disables the confirm button for the whole post. The finally block
                            // re-enables it on the main thread, whether the post succeeds or
                            // fails.
                            ChangeCanExecute(false);

                            await Task.Run(async () =>
                            {
                                try
                                {
                                    // The incidence stores the record's original date and time as
                                    // text, so it must be built before Fecha is overwritten on the
                                    // next line.
                                    this.Registro.Incidencia = new Incidencia { Fecha = $"{this.Registro.Fecha.ToShortDateString()} {this.Registro.Fecha.ToShortTimeString()}", Description = this.Detalles };
                                    this.Registro.Fecha = newFecha;
                                    // Stays false unless the service replies with a text starting
                                    // with "ok".
                                    this.Registro.IsSynced = false;
                                    var retries = 0;
                                    var succes = false;
                                    // Up to three attempts, and only a thrown exception triggers
                                    // another one. Any reply that returns, ok or not, ends the
                                    // loop as a success, but only an ok reply marks the record
                                    // synced and saves it.
                                    while (retries < 3 && !succes)
                                    {
                                        try
                                        {
                                            var resultado = await Conexion.Conexion.PostToWS<Registro>(this.Registro);

                                            // Si hemos conseguido sincronizar
                                            if (resultado != null && resultado.ToLower().StartsWith("ok", StringComparison.Ordinal))
                                            {
                                                this.Registro.IsSynced = true;

                                                // Strips "ok" and parses the remainder as the remote
                                                // id. For example, "OK 57" becomes "ok 57", then "
                                                // 57", then 57. A bare "ok" leaves an empty string,
                                                // TryParse fails, and RemoteId keeps its value.
                                                if (int.TryParse(resultado.ToLower().Replace("ok", "").Trim(), out var syncResult) && syncResult > 0)
                                                    this.Registro.RemoteId = syncResult;

                                                await Data.DBManager.Shared.UpdateAsync(this.Registro);
                                            }

                                            // Comunicamos a las listas la carga de datos.
                                            succes = true;
                                            // Both reload messages are sent even when the reply
                                            // was not ok. Navigation then pops to the root on the
                                            // main thread, because this code runs inside Task.Run.
                                            MessagingCenter.Send(Application.Current, AppSettings.ReloadRegistrosMessage);

                                            MessagingCenter.Send(this, AppSettings.ReloadState);

                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                Navigation?.PopToRootAsync();
                                            });
                                        }
                                        catch (Exception)
                                        {
                                            retries++;
                                        }
                                    }

                                    // Reached only after three exceptions; the alert is dispatched
                                    // to the main thread because this runs on a pool thread.
                                    if (!succes)
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Application.Current.MainPage.DisplayAlert("Error", AppResources.FailToAddIssue, AppResources.Cancel);
                                        });
                                    }
                                }
                                finally
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ChangeCanExecute(true);
                                    });
                                }
                            }).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // Shown when Connectivity reports anything other than full internet
                        // access; nothing is changed or posted.
                        await Application.Current.MainPage.DisplayAlert("Error", AppResources.NoNetworkAvailable, AppResources.Cancel);
                    }
                }                
            }            
        }
    }
}
