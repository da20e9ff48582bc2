using Android.Content;

namespace DormeLia.BLL_Android.Receiver
{
    /// <summary>
    /// After an app update (MY_PACKAGE_REPLACED) or a restart the services are started again, as
    /// RestartReceiver does. MainActivity registers it for both broadcasts.
    /// </summary>
    [BroadcastReceiver(Exported = true)]
    public class AppUpdateReceiver : RestartReceiver
    {
    }
}
