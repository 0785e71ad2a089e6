using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RegistroHorario.ViewModels
{
	public class BaseViewModel : INotifyPropertyChanged
	{
        /// <summary>
        /// Static and mutable. A change applies to every view model.
        /// </summary>
        public static int ReferenceHeigth = 750;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called without an argument, it raises the calling member's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
