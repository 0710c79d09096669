// Stand-in for the Android platform (see Phone.cs): Java.Lang and Android.Runtime.
using System;

namespace Java.Lang
{
    /// <summary>
    /// Base of every platform object.
    /// </summary>
    public class Object : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public interface ICharSequence
    {
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    [AttributeUsage(AttributeTargets.All)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Extensions
    {
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class
        {
            return (T)(object)instance;
        }
    }
}
