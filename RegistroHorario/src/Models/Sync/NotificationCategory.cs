namespace RegistroHorario.Models.Sync
{
    /// <summary>
    /// Values of the "sAction" key of a push payload.
    /// </summary>
    public static class NotificationCategory
    {
        /// A new message for the admin notifications screen
        public const string New = "new";
    }
}
