/*
 * Wraps page navigation behind an interface: each method resolves INavigation from the injected
 * service provider at call time, which throws if none is registered, then pushes or pops pages on
 * the regular or modal stack.
 */
using Microsoft.Extensions.DependencyInjection;

namespace RegistroHorario.Helpers
{
    public class NavigationService : INavigationService
    {
        private readonly IServiceProvider _serviceProvider;

        public NavigationService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task NavigateToAsync(Page page)
        {
            var navigation = _serviceProvider.GetRequiredService<INavigation>();
            await navigation.PushAsync(page);
        }

        public async Task GoBackAsync()
        {
            var navigation = _serviceProvider.GetRequiredService<INavigation>();
            await navigation.PopAsync();
        }

        /// <summary>
        /// The dialog is pushed like a normal page, and true only means the push completed, not any
        /// choice made in it.
        /// </summary>
        public async Task<bool> ShowDialogAsync(Page dialog)
        {
            var navigation = _serviceProvider.GetRequiredService<INavigation>();
           
            await navigation.PushAsync(dialog);

            return true;
        }

        public async Task<bool> ShowModalDialogAsync(Page dialog)
        {
            var navigation = _serviceProvider.GetRequiredService<INavigation>();

            await navigation.PushModalAsync(dialog);

            return true;
        }
        public async Task PopModalAsync()
        {
            var navigation = _serviceProvider.GetRequiredService<INavigation>();
            // Skips the pop when no modal page is open, so extra calls are harmless.
            if (navigation.ModalStack.Count > 0)
            {

                await navigation.PopModalAsync();

            }
        }
    }
}
