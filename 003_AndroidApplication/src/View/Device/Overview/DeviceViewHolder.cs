/*
 * Caches a device row's views, button and alert builder in the row's Tag, so recycled rows skip
 * the view lookups.
 */
using Android.App;
using Android.Widget;
using Java.Lang;

namespace AndroidApplication.View.Device.Overview
{
    class DeviceViewHolder : Java.Lang.Object
    {
        public TextView Name { get; set; }

        public TextView Id { get; set; }

        public TextView Status { get; set; }

        public Button Button { get; set; }

        public AlertDialog.Builder alert { get; set; }
    }
}
