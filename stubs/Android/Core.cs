// Stand-in for the Android OS as the app calls it (Mono.Android): a quiet phone
// that the host (stubs/Phone or a test) drives. Only the members the app uses.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public void Dispose() { }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
        public Context BaseContext { get; }
    }
}

namespace Android.App
{
    public class Activity : Android.Content.ContextWrapper
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity() { }
    }
}
