// Stand-in for the Android platform (see Phone.cs): Android (Manifest, Resource), Android.Graphics,
// Android.Text, Android.Util, Android.Provider and Android.Net.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string Internet = "android.permission.INTERNET";
        }
    }

    /// <summary>
    /// The platform's own resources that the app names.
    /// </summary>
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleListItemSingleChoice = 0x0109000f;
            public const int SimpleListItemMultipleChoice = 0x01090010;
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            A = (byte)(argb >> 24);
            R = (byte)(argb >> 16);
            G = (byte)(argb >> 8);
            B = (byte)argb;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color Gray => new Color(unchecked((int)0xff888888));

        public static Color Argb(int alpha, int red, int green, int blue) => new Color((alpha << 24) | (red << 16) | (green << 8) | blue);

        /// <summary>
        /// Reads "#RRGGBB" or "#AARRGGBB".
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            // Color names such as "red", which Android's Color.parseColor accepts, throw here.
            if (colorString == null || colorString[0] != '#' || (colorString.Length != 7 && colorString.Length != 9))
            {
                throw new ArgumentException("Unknown color");
            }
            uint value = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber);
            return new Color(unchecked((int)(colorString.Length == 7 ? value | 0xff000000 : value)));
        }

        public override string ToString() => $"#{A:x2}{R:x2}{G:x2}{B:x2}";
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        private readonly string name;

        internal Drawable(string name)
        {
            this.name = name;
        }

        public override string ToString() => name;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) : base(color.ToString())
        {
            Color = color;
        }

        public Color Color { get; }
    }
}

namespace Android.Text
{
    public enum SpanTypes
    {
        ExclusiveExclusive = 33
    }

    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        private readonly string text;

        public SpannableString(string source)
        {
            text = source;
        }

        internal List<(Java.Lang.Object What, int Start, int End)> Spans { get; } = new List<(Java.Lang.Object, int, int)>();

        /// <summary>
        /// The flags are ignored, and setting the same object again adds a second span. Android
        /// instead moves an attached span to its new range. A bad range throws
        /// IndexOutOfRangeException, not IndexOutOfBoundsException.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > text.Length || start > end)
            {
                throw new IndexOutOfRangeException($"setSpan ({start} ... {end}) ends beyond length {text.Length}");
            }
            Spans.Add((what, start, end));
        }

        /// <summary>
        /// The text with each span in brackets.
        /// </summary>
        internal string Marked()
        {
            string marked = text;
            foreach (var span in Spans.OrderByDescending(span => span.Start))
            {
                marked = marked.Insert(span.End, "]").Insert(span.Start, "[");
            }
            return marked;
        }

        public override string ToString() => text;
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    /// <summary>
    /// Lets a text view's clickable spans take clicks.
    /// </summary>
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
    }
}

namespace Android.Text.Style
{
    public abstract class ClickableSpan : Java.Lang.Object
    {
        public abstract void OnClick(Views.View widget);
    }
}

namespace Android.Util
{
    public class SparseBooleanArray : Java.Lang.Object
    {
        private readonly List<(int Key, bool Value)> entries = new List<(int, bool)>();

        /// <summary>
        /// Each call appends, so a repeated key is kept twice and KeyAt follows the order of the
        /// calls. Android keeps the keys sorted and replaces the value of a key already present.
        /// </summary>
        public void Put(int key, bool value) => entries.Add((key, value));

        public int Size() => entries.Count;

        public int KeyAt(int index) => entries[index].Key;

        public bool ValueAt(int index) => entries[index].Value;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
    }
}
