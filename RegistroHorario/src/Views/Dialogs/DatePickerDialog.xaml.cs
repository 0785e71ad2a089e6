/*
 * Shows a date-picker popup that reports its outcome through DateSelected and then closes itself
 * with the Mopups service, passing the chosen date on accept or null on cancel.
 */
using Mopups.Pages;
using Mopups.Services;

namespace RegistroHorario.Views.Dialogs
{
    public partial class DatePickerDialog : PopupPage
    {
        /// <summary>
        /// Null means the user cancelled rather than picked a date.
        /// </summary>
        public event Action<DateTime?>? DateSelected;

        public DatePickerDialog()
        {
            InitializeComponent();
        }

        private void OnAcceptClicked(object sender, EventArgs e)
        {
            DateSelected?.Invoke(CustomDatePicker.Date);
            // Handlers run before the popup is closed.
            MopupService.Instance.PopAsync(true);
        }


        private void OnCancelClicked(object sender, EventArgs e)
        {
            DateSelected?.Invoke(null);
            MopupService.Instance.PopAsync(true);
        }
    }
}
