/*
 * Wraps one SQLite file in the app's local data folder behind a lazily created singleton, and
 * exposes generic insert, update and delete calls plus queries for Registro, FirebaseNotification,
 * Company and User rows. The first read of Shared runs the constructor, which opens the connection
 * and creates the four tables before any other call can reach the database. Most queries work on
 * Registro rows: lists by user or serial, the newest row, unsynced rows, and removal of old synced
 * ones. GetCurrentLogAsync and GetCurrentLogProfileAsync rebuild a work session as a Log from the
 * newest Fin, its matching Inicio and the rows between them.
 */
using System.Linq.Expressions;
using RegistroHorario.Models;
using RegistroHorario.Models.Sync;
using SQLite;
using SQLitePCL;

namespace RegistroHorario.Data
{
    public class DBManager
    {
        /// <summary>
        /// Lazy runs the factory once, on the first access to Shared, and its default mode makes
        /// concurrent first accesses share that single instance.
        /// </summary>
        private static readonly Lazy<DBManager> instance = new Lazy<DBManager>(() =>
        {
            return new DBManager(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RH.db3"));
        });
        /// <summary>
        /// Static and set only by the constructor, so every method works through the same
        /// connection.
        /// </summary>
        private static SQLiteAsyncConnection database;

        public static DBManager Shared
        {
            get
            {
                return instance.Value;
            }
        }

        //Constructor privado
        private DBManager(String dbPath)
        {
            // The second argument tells sqlite-net to store DateTime as ticks, so the Fecha
            // comparisons and orderings below compare numbers.
            database = new SQLiteAsyncConnection(dbPath, true);
            // Wait blocks until each table exists. CreateTableAsync creates a missing table or
            // adds new columns, and leaves existing rows in place.
            database.CreateTableAsync<Registro>().Wait();
            database.CreateTableAsync<FirebaseNotification>().Wait();
            database.CreateTableAsync<Company>().Wait();
            database.CreateTableAsync<User>().Wait();
        }


        /// <summary>
        /// These pass-throughs return the number of rows affected.
        /// </summary>
        public Task<int> InsertAllAsync<T>(IEnumerable<T> items)
        {
            return database.InsertAllAsync(items);
        }

        public Task<int> InsertAsync<T>(T item)
        {
            return database.InsertAsync(item);
        }

        public Task<int> UpdateAsync<T>(T item)
        {
            return database.UpdateAsync(item);
        }

        public Task<int> DeleteItemAsync<T>(T item)
        {
            return database.DeleteAsync(item);
        }

        public Task<int> DeleteAllAsync<T>()
        {
            return database.DeleteAllAsync<T>();
        }

        /// <summary>
        /// Newest first by default; passing false returns rows in table order with no sorting.
        /// </summary>
        public Task<List<Registro>> GetRegistrosAsync(bool orderByDate = true)
        {
            var table = database.Table<Registro>();

            if (!orderByDate)
            {
                return table.ToListAsync();
            }

            return table.OrderByDescending(r => r.Fecha).ToListAsync();
        }

        public Task<List<Registro>> GetRegistrosByUserAsync(int UserId) => database.Table<Registro>().Where(r => r.UserId == UserId).OrderByDescending(r => r.Fecha).ToListAsync();

        public Task<List<Registro>> GetRegistrosSerialAsync(String serial) => database.Table<Registro>().Where(r => r != null && !String.IsNullOrEmpty(serial) && r.Serial == serial).ToListAsync();

        /// <summary>
        /// Newest record for the user, or null when the user has none.
        /// </summary>
        public Task<Registro> GetLastRegistroUserIdAsync(int UserId) => database.Table<Registro>().Where(r => r != null && r.UserId == UserId)
            .OrderByDescending(r => r.Fecha)?.FirstOrDefaultAsync();

        public Task<Registro> GetLastRegistroSerialAsync(String serial) => database.Table<Registro>()
            .Where(r => r != null && !String.IsNullOrEmpty(serial) && !String.IsNullOrEmpty(r.Serial) && r.Serial == serial)
            .OrderByDescending(r => r.Fecha)?.FirstOrDefaultAsync();


        public Task<List<FirebaseNotification>> GetMessagesAsync() => database.Table<FirebaseNotification>().OrderByDescending(r => r.Date).ToListAsync();

        public Task<List<Company>> GetCompaniesAsync() => database.Table<Company>().ToListAsync();

        public Task<List<Company>> GetCompaniesAsync(int id) => database.Table<Company>().Where(c => c.Id == id).ToListAsync();

        /// <summary>
        /// An id of zero or less returns the notifications of every company, newest first.
        /// </summary>
        public Task<List<FirebaseNotification>> GetMessagesAsync(int id)
        {
            if (id > 0)
            {
                return database.Table<FirebaseNotification>().Where(m => m.CompanyId == id).OrderByDescending(r => r.Date).ToListAsync();
            }
            return GetMessagesAsync();
        }


        /// <summary>
        /// With state Stopped, the session is the newest Fin, the newest Inicio at or before it,
        /// and the rows between them. Otherwise it is the newest Inicio at or after the newest Fin,
        /// or the newest Inicio at all when there is no Fin, plus every later row, and Fin stays
        /// unset. Example rows: Inicio 08:00, InicioPausa 10:00, FinPausa 10:15, Fin 14:00, Inicio
        /// 15:00. Stopped gives 08:00–14:00 with two pauses, and running gives 15:00 with none. The
        /// method returns null when no Inicio matches.
        /// </summary>
        public async Task<Log> GetCurrentLogAsync(State state)
        {
            var fin = await database.Table<Registro>().Where(r => r.RTipo == RegistroTipo.Fin).OrderByDescending(r => r.Fecha).FirstOrDefaultAsync();
            Registro? inicio = null;

            if (state == State.Stopped && fin != null)
            {
                inicio = await database.Table<Registro>().Where(r => r.RTipo == RegistroTipo.Inicio && r.Fecha <= fin.Fecha).OrderByDescending(r => r.Fecha).FirstOrDefaultAsync();

                if (inicio != null)
                {
                    var log = new Log
                    {
                        Inicio = inicio
                    };
                    // Pauses are every row that is neither Inicio nor Fin, within inclusive
                    // bounds, ordered oldest first.
                    var pausas = await database.Table<Registro>()
                    .Where(r => r.RTipo != RegistroTipo.Inicio && r.RTipo != RegistroTipo.Fin && r.Fecha >= inicio.Fecha && r.Fecha <= fin.Fecha)
                    .OrderBy(r => r.Fecha)
                    .ToListAsync();
                    // Pausas is always a list, even an empty one.
                    log.Pausas = pausas ?? new List<Registro>();
                    log.Fin = fin;
                    return log;
                }
            }
            else if (state != State.Stopped)
            {
                if (fin != null)
                    inicio = await database.Table<Registro>().Where(r => r.RTipo == RegistroTipo.Inicio && r.Fecha >= fin.Fecha).OrderByDescending(r => r.Fecha).FirstOrDefaultAsync();
                else
                    inicio = await database.Table<Registro>().Where(r => r.RTipo == RegistroTipo.Inicio).OrderByDescending(r => r.Fecha).FirstOrDefaultAsync();

                if (inicio != null)
                {
                    var log = new Log
                    {
                        Inicio = inicio
                    };
                    var pausas = await database.Table<Registro>()
                    .Where(r => r.RTipo != RegistroTipo.Inicio && r.RTipo != RegistroTipo.Fin && r.Fecha >= inicio.Fecha)
                    .OrderBy(r => r.Fecha)
                    .ToListAsync();
                    log.Pausas = pausas ?? new List<Registro>();
                    return log;
                }
            }
            return null;
        }

        /// <summary>
        /// Same session logic as GetCurrentLogAsync, but every query also filters on UserId, so
        /// rows of other users stored on the device are left out.
        /// </summary>
        public async Task<Log> GetCurrentLogProfileAsync(State state, int UserId)
        {
            var fin = await database.Table<Registro>().Where(r => r.UserId == UserId && r.RTipo == RegistroTipo.Fin).OrderByDescending(r => r.Fecha).FirstOrDefaultAsync();
            Registro? inicio = null;

            if (state == State.Stopped && fin != null)
            {
                inicio = await database.Table<Registro>().Where(r => r.UserId == UserId && r.RTipo == RegistroTipo.Inicio && r.Fecha <= fin.Fecha).OrderByDescending(r => r.Fecha).FirstOrDefaultAsync();

                if (inicio != null)
                {
                    var log = new Log
                    {
                        Inicio = inicio
                    };
                    var pausas = await database.Table<Registro>()
                    .Where(r => r.UserId == UserId && r.RTipo != RegistroTipo.Inicio && r.RTipo != RegistroTipo.Fin && r.Fecha >= inicio.Fecha && r.Fecha <= fin.Fecha)
                    .OrderBy(r => r.Fecha)
                    .ToListAsync();
                    log.Pausas = pausas ?? new List<Registro>();
                    log.Fin = fin;
                    return log;
                }
            }
            else if (state != State.Stopped)
            {
                Console.WriteLine("Esta working");
                if (fin != null)
                    inicio = await database.Table<Registro>().Where(r => r.UserId == UserId && r.RTipo == RegistroTipo.Inicio && r.Fecha >= fin.Fecha).OrderByDescending(r => r.Fecha).FirstOrDefaultAsync();
                else
                    inicio = await database.Table<Registro>().Where(r => r.UserId == UserId && r.RTipo == RegistroTipo.Inicio).OrderByDescending(r => r.Fecha).FirstOrDefaultAsync();

                if (inicio != null)
                {
                    var log = new Log
                    {
                        Inicio = inicio
                    };
                    var pausas = await database.Table<Registro>()
                    .Where(r => r.UserId == UserId && r.RTipo != RegistroTipo.Inicio && r.RTipo != RegistroTipo.Fin && r.Fecha >= inicio.Fecha)
                    .OrderBy(r => r.Fecha)
                    .ToListAsync();
                    log.Pausas = pausas ?? new List<Registro>();
                    return log;
                }
            }
            return null;
        }

        public Task<List<Registro>> GetRegistrosPendingAsync()
        {
            // Rows not yet synced, in table order.
            return database.Table<Registro>().Where(r => !r.IsSynced).ToListAsync();
        }


        /// <summary>
        /// Removes synced records dated before midnight seven days before today and keeps unsynced
        /// rows of any age. Run on any day, a synced record from seven days earlier at 09:00
        /// survives. The result is the number of rows deleted.
        /// </summary>
        public Task<int> CleanLogs()
        {
            var sevenDaysAgo = DateTime.Today.AddDays(-7);
            return database.Table<Registro>().DeleteAsync(r => r.IsSynced && r.Fecha < sevenDaysAgo);
        }

        public Task<List<User>> GetUsersAsync() => database.Table<User>().ToListAsync();

        /// <summary>
        /// First user with this IdUsuario, or null when there is none.
        /// </summary>
        public Task<User> GetProfileAsync(int UserId) => database.Table<User>().Where(p => p != null && p.IdUsuario == UserId).FirstOrDefaultAsync();
        public Task<User> GetProfileAsync(String serial) => database.Table<User>().Where(p => p != null && p.Serial == serial).FirstOrDefaultAsync();
    }
}
