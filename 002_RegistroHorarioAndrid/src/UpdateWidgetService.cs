using Android.App;
using Android.Content;
using Android.OS;
using Android.Appwidget;
using RegistroHorario.Helpers;

namespace RegistroHorario.Andrid
{
    [Service(Exported = false)]
    public class UpdateWidgetService : Service
    {
        /// <summary>
        /// Returning null means clients cannot bind to this service.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnCreate()
        {
            base.OnCreate();            
            // The SDK version is read but not used.
            int version = (int)Android.OS.Build.VERSION.SdkInt;
        }
        
    }
}
