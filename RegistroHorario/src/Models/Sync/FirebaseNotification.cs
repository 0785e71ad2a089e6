/*
 * Push notification kept in a SQLite table with an auto-increment id that is left out of JSON. The
 * date is kept as text, and each entry records its user and company.
 */
using Newtonsoft.Json;
using SQLite;

namespace RegistroHorario.Models.Sync
{
    public class FirebaseNotification
    {
        [JsonIgnore, PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Body { get; set; }
        public string Title { get; set; }
        public string Date { get; set; }

        public int UserId { get; set; }
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }

        public bool IsAllSelected { get; set; }
    }
}
