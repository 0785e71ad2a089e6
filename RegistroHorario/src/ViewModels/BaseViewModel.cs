/*
 * Base for the view models, implementing INotifyPropertyChanged; OnPropertyChanged defaults the
 * name to the calling member.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RegistroHorario.ViewModels;

public class BaseViewModel : INotifyPropertyChanged
{
    public static int ReferenceHeigth = 750;

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
