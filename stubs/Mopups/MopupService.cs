// Stands in for Mopups' popup navigation (Mopups.Services.MopupService, Mopups.Interfaces.IPopupNavigation):
// a real stack of popups shown above the current page.
using Mopups.Interfaces;
using Mopups.Pages;

namespace Mopups.Interfaces
{
	public interface IPopupNavigation
	{
		IReadOnlyList<PopupPage> PopupStack { get; }
		Task PushAsync(PopupPage page, bool animate = true);
		Task PopAsync(bool animate = true);
		Task RemovePageAsync(PopupPage page, bool animate = true);
	}
}

namespace Mopups.Services
{
	public class MopupService : IPopupNavigation
	{
		public static IPopupNavigation Instance { get; } = new MopupService();

		readonly List<PopupPage> stack = new();

		public IReadOnlyList<PopupPage> PopupStack { get { lock (stack) return stack.ToList(); } }

		public Task PushAsync(PopupPage page, bool animate = true)
		{
			lock (stack)
			{
				if (stack.Contains(page)) throw new InvalidOperationException("The page has been pushed already.");
				stack.Add(page);
			}
			// The window is the popup's parent so that its DisplayAlert reaches the window.
			page.Parent = Application.Current?.Windows.FirstOrDefault();
			return Task.CompletedTask;
		}

		public Task PopAsync(bool animate = true)
		{
			PopupPage page;
			lock (stack) page = stack.LastOrDefault() ?? throw new InvalidOperationException("No page in PopupStack.");
			return RemovePageAsync(page, animate);
		}

		public Task RemovePageAsync(PopupPage page, bool animate = true)
		{
			lock (stack)
				if (!stack.Remove(page)) throw new InvalidOperationException("The page has not been pushed.");
			page.Parent = null;
			return Task.CompletedTask;
		}
	}
}
