using SQLite;

namespace RegistroHorario.Models
{
    /// <summary>
    /// A company that sent push messages. Rows are inserted with the companyId of the message, so
    /// the key is not AutoIncrement.
    /// </summary>
    public class Company
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }

        [Ignore]
        public string Title => Name;
    }
}
