using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RegistroHorario.ViewModels;

public class BaseViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Without an argument, the compiler passes the calling member's name as propertyName.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
