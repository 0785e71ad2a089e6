/*
 * Holds one day's work log: a start record, an ordered list of pause start and end records, and an
 * optional end record, from which it derives worked time and display strings. PausasTotal is a
 * cached value that only ComputePuasas sets, so call it after Pausas changes and before reading
 * TotalTimeSpan, Total or TiempoPausas.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using RegistroHorario.Helpers;

namespace RegistroHorario.Models
{
    public class Log
    {

        public DateTime Fecha { get; set; }

        public Registro Inicio { get; set; }

        public List<Registro> Pausas { get; set; } = new List<Registro>();

        public Registro Fin { get; set; }

        public TimeSpan PausasTotal { get; private set; }

        /// <summary>
        /// Worked time runs from Inicio to Fin, or to the current local time while Fin is unset,
        /// minus the cached pause total. Inicio is read without a null check.
        /// </summary>
        public TimeSpan TotalTimeSpan
        {
            get
            {
                if (Fin == null)
                {
                    return (DateTime.Now - Inicio.Fecha) - PausasTotal;
                }

                return (Fin.Fecha - Inicio.Fecha) - PausasTotal;
            }
        }

        public bool HasIncidencia { get; set; }

        /// <summary>
        /// Pairs each InicioPausa with the next FinPausa in list order; the list is not sorted
        /// here. A newer InicioPausa replaces an unclosed one, a FinPausa with no open start is
        /// ignored, and a pause still open at the end adds nothing. Example: pauses 10:00–10:15 and
        /// 13:00–13:45 give 01:00:00.
        /// </summary>
        public void ComputePuasas()
        {
            TimeSpan total = new TimeSpan();

            if (this.Pausas.Any())
            {
                Registro lastPausa = null;
                foreach (var pausa in Pausas)
                {
                    if (pausa.RTipo == RegistroTipo.InicioPausa)
                    {
                        lastPausa = pausa;
                    }
                    else if (pausa.RTipo == RegistroTipo.FinPausa)
                    {
                        if (lastPausa != null)
                        {
                            // A FinPausa that is not later than its start still closes the pair,
                            // but adds no time.
                            if (pausa.Fecha > lastPausa.Fecha)
                            {
                                total += pausa.Fecha - lastPausa.Fecha;
                            }
                            lastPausa = null;
                        }
                    }
                }
            }

            this.PausasTotal = total;
        }

        public string TiempoPausas
        {
            get
            {
                // The hh:mm:ss format below drops whole days, so a span of one day or more goes to
                // TimeUtils.ToWTAString instead; Total does the same.
                if (PausasTotal.Days > 0)
                {
                    return TimeUtils.ToWTAString(PausasTotal);
                }

                return PausasTotal.ToString("hh\\:mm\\:ss");

            }
        }

        public string Total
        {
            get
            {
                if (this.TotalTimeSpan.Days > 0)
                {
                    return TimeUtils.ToWTAString(this.TotalTimeSpan);
                }

                return TotalTimeSpan.ToString("hh\\:mm\\:ss");
            }
        }

        public string FinString
        {
            get
            {
                if (this.Fin == null)
                {
                    return null;
                }

                string s = Fin.Fecha.ToString("HH\\:mm\\:ss");

                if (this.Inicio != null)
                {
                    // A Fin on a later calendar day than Inicio gets a day suffix: a start at
                    // 22:00 and an end at 06:30 the next day give "06:30:00 +1".
                    if (Fin.Fecha.Date > Inicio.Fecha.Date)
                    {
                        var dif = Fin.Fecha.Date - Inicio.Fecha.Date;

                        s += string.Format(" +{0}", dif.Days);
                    }
                }

                


                return s;
            }
        }

        public List<Registro> Registros
        {
            get
            {
                List<Registro> registros = new List<Registro>();
                // Inicio is added even when it is null, and the pauses keep their stored order.
                registros.Add(this.Inicio);
                registros.AddRange(this.Pausas);


                if (Fin != null)
                {
                    registros.Add(this.Fin);
                }

                return registros;

            }
        }
    }
}
