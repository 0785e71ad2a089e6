namespace RegistroHorario
{
    public static class MauiProgramExtensions
    {
        /// <summary>
        /// The shared app for a platform head. The head registers the services the shared code
        /// resolves (INavigationService, the pages and view models, the platform implementations).
        /// </summary>
        public static MauiAppBuilder UseSharedMauiApp(this MauiAppBuilder builder)
        {
            builder.UseMauiApp<App>();

            return builder;
        }
    }
}
