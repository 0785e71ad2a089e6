/*
 * Validator contract: Check returns whether a string passes, and Message holds settable text.
 */
namespace RegistroHorario.Validators.Contracts
{
    public interface IValidator
    {
        string Message { get; set; }

        bool Check( string value );
    }
}
