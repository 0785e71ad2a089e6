/*
 * Holds the main page view model, resolved from App.Services once at construction;
 * GetRequiredService throws if it is not registered.
 */
using Microsoft.Extensions.DependencyInjection;
using RegistroHorario.ViewModels;

namespace RegistroHorario.Services;

public class BackgroundStartAudio
{
    private readonly MainPageViewModel viewmodel;

    public BackgroundStartAudio()
    {
        viewmodel = App.Services.GetRequiredService<MainPageViewModel>();
    }

    public void CreateStart()
    {
    }

    public void CreatePause()
    {
    }

    public void CreateFinish()
    {
    }

}
