/*
 * Resolves the main page view model from the current window's services and passes the shortcut
 * action to its Autostart.
 */
using Microsoft.Extensions.DependencyInjection;
using RegistroHorario.ViewModels;

namespace RegistroHorario.Services;

public class AutostartService
{
    public async void InitAutostart(string shorcutAction)
    {
        var vm = App.Current.Handler.MauiContext.Services.GetRequiredService<MainPageViewModel>();
        vm.Autostart(shorcutAction);
    }
}
