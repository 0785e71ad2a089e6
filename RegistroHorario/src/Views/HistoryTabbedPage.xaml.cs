
/*
 * Builds a tabbed history page that gains a notifications tab for admins; while visible, it jumps
 * back to the first tab whenever a state-change value is stored in preferences.
 */
namespace RegistroHorario.Views;

public partial class HistoryTabbedPage : TabbedPage
{
	public HistoryTabbedPage()
	{
		InitializeComponent();

        NavigationPage.SetHasNavigationBar(this, true);

        // Only admins get this tab, appended after the tabs declared in XAML.
        if (AppSettings.IsAdmin)
        {
            var notifyPage = new NavigationPage(new NotificationsPage())
            {
                Title = Resx.AppResources.Notifications,
                IconImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["FontAwesomeSolid"],
                    Glyph = "\uF27A",
                    Size = 20
                }
            };
            this.Children.Add(notifyPage);
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Listening only between appearing and disappearing keeps hidden pages from reacting; the
        // direct call below catches a change stored before subscribing.
        MessagingCenter.Subscribe<Application>(this, AppSettings.ChangeState, sender => {
            CheckChangeStatusMsg();
        });
        CheckChangeStatusMsg();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        MessagingCenter.Unsubscribe<Application>(this, AppSettings.ChangeState);
    }

    private void CheckChangeStatusMsg()
    {
        // Any non-empty stored value counts as pending, and it is not cleared here, so every check
        // repeats the switch.
        if (!string.IsNullOrEmpty(Preferences.Get(AppSettings.ChangeState, null)))
        {
            if (CurrentPage is not MainPage)
            {
                CurrentPage = Children[0];  // Go to first tab
            }
        }
    }

    private void NavigationPage_ChildRemoved(object sender, ElementEventArgs e)
    {

    }
}
