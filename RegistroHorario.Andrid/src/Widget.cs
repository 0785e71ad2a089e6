/*
 * Declares the home-screen widget provider, described by the widget XML resource. OnUpdate does
 * nothing, so the widget's content comes from RemoteViews pushed by UpdateWidgetService.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;

namespace RegistroHorario.Andrid
{
    [Service(Exported = false)]
    [BroadcastReceiver(Label = "@string/widget_name", Exported = true)]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData ("android.appwidget.provider", Resource = "@xml/widget")]
    public class Widget : AppWidgetProvider
    {
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
        }
    }
}
