/*
 * Custom Android Application subclass. The JNI-handle constructor lets the runtime instantiate it,
 * and OnCreate only calls the base.
 */
using System;
using Android.App;
using Android.Runtime;


namespace DormeLia.Droid
{
    [Application]
    class MainApp : Application
    {
        public MainApp(IntPtr javaReference, JniHandleOwnership transfer) :
            base(javaReference, transfer)
        { }

        public override void OnCreate()
        {
            base.OnCreate();
        }
    }
}
