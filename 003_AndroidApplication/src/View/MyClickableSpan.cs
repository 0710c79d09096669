/*
 * A clickable text span that hands each tap to whatever delegate is assigned to Click, and does
 * nothing when none is set.
 */
using System;

using Android.Text;
using Android.Text.Style;
using Android.Views;

namespace AndroidApplication.View
{
    public class MyClickableSpan : ClickableSpan
    {
        public Action<Android.Views.View> Click;

        public override void OnClick(Android.Views.View widget)
        {
            Click?.Invoke(widget);
        }
    }
}
