/*
 * Builds the Android MAUI app on top of the shared app setup and registers the New Science font
 * family plus the platform services, pages and view models. Login and main pages and their view
 * models are transient, so each resolution creates a new instance. The week-log page and view
 * model, navigation, device info, notification permission, file and secure-storage services are
 * singletons. The built provider stays reachable afterwards through the static Services property.
 */
using Android;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.UserSecrets;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RegistroHorario.Andrid.NativeImplementations;
using RegistroHorario.Andrid.Services;
using RegistroHorario.Helpers;
using RegistroHorario.ViewModels;
using RegistroHorario.Views;
using Shiny;

namespace RegistroHorario.Andrid;

public class MauiProgram
{
    public static IServiceProvider Services { get; private set; }
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseSharedMauiApp()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("New_Science_Bold.otf", "NewScienceBold");
                    fonts.AddFont("New_Science_Light.otf", "NewScienceLight");
                    fonts.AddFont("New_Science_Medium.otf", "NewScienceMedium");
                    fonts.AddFont("New_Science_Regular.otf", "NewScienceRegular");
                    fonts.AddFont("New_Science_SemiBold.otf", "NewScienceSemiBold");
                    fonts.AddFont("New_Science_Thin.otf", "NewScienceThin");
                });

        builder.Services.AddSingleton<RegistroHorario.Helpers.IDeviceInfo, DeviceInfoImplementation>();
        builder.Services.AddTransient<LoginPageViewModel>();
        builder.Services.AddTransient<LoginPage>();
        builder.Services.AddSingleton<INavigationService, NavigationService>();
        builder.Services.AddSingleton<IPostNotificationPermissionService, PostNotificationPermissionService>();

        builder.Services.AddTransient<MainPageViewModel>();
        builder.Services.AddTransient<MainPage>();

        // Adds Shiny's background job support to the container.
        builder.Services.AddJobs();

        builder.Services.AddSingleton<WeekLogsViewModel>();
        builder.Services.AddSingleton<WeekLogsPage>();

        builder.Services.AddSingleton<IFile, FileImplementation>();
        builder.Services.AddSingleton<ISecureStorageService, SecureStorageServiceAndroid>();
        // Goes into the MAUI DependencyService rather than builder.Services, so it is fetched with
        // DependencyService.Get and not by injection.
        DependencyService.Register<IWidgetService, UpdateWidgetService>();
        var app = builder.Build();
        // Set only after Build, so Services is null until CreateMauiApp has returned.
        Services = app.Services;
        return app;
    }
}
