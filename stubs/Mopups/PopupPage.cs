// Stands in for Mopups' PopupPage (Mopups.Pages), the base page of the app's dialogs.
using Mopups.Animations.Base;
using Mopups.Services;

namespace Mopups.Pages;

public class PopupPage : ContentPage
{
	public IPopupAnimation Animation { get; set; }

	// Upstream returns CloseWhenBackgroundIsClicked, which defaults to true.
	protected virtual bool OnBackgroundClicked() => true;

	// A tap on the dimmed background: the popup closes unless OnBackgroundClicked says no.
	public void SendBackgroundClick()
	{
		if (OnBackgroundClicked() && MopupService.Instance.PopupStack.Contains(this))
			MopupService.Instance.RemovePageAsync(this);
	}
}
