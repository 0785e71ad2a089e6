/*
 * Pushes the workday state to the home-screen widget by building RemoteViews from the widget
 * layout and handing them to AppWidgetManager for the Widget provider. It is declared as a
 * non-exported Android service, but nothing binds to it: OnBind returns null.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Appwidget;
using Android.Widget;
using RegistroHorario.Helpers;
using RegistroHorario.Models;
using RegistroHorario.Resx;

namespace RegistroHorario.Andrid
{
    [Service(Exported = false)]
    public class UpdateWidgetService : Service, IWidgetService
    {
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnCreate()
        {
            base.OnCreate();            
        }
        
        /// <summary>
        /// Shows the day's state, its start time and the pause total on every instance of Widget.
        /// </summary>
        public void UpdateWidgetInfo(CurrentState currentState, double pauseTime, DateTime startDate)
        {
            var context = Android.App.Application.Context;
            var views = new RemoteViews(context.PackageName, Resource.Layout.widget);
            // Working and Paused have their own labels. Every other state shows the finished
            // label.
            views.SetTextViewText(Resource.Id.widget_state, currentState.State switch
            {
                State.Working => AppResources.StartOfWorkday,
                State.Paused => AppResources.WorkdayPaused,
                _ => AppResources.WorkdayFinished,
            });
            views.SetTextViewText(Resource.Id.widget_start, startDate.ToString("HH:mm"));
            // pauseTime is in milliseconds, e.g. 90000 becomes a 1 minute 30 second span before
            // formatting.
            views.SetTextViewText(Resource.Id.widget_pause, TimeSpan.FromMilliseconds(pauseTime).ToWTAString());
            AppWidgetManager.GetInstance(context).UpdateAppWidget(new ComponentName(context, Java.Lang.Class.FromType(typeof(Widget))), views);
        }

        /// <summary>
        /// Does nothing on Android; the widget shows no maximum time.
        /// </summary>
        public void UpdateMaxTimeInfo(TimeSpan? time)
        {
        }
    }
}
