// Stand-in for the AndroidX libraries (Xamarin.AndroidX.*): compat helpers for permissions,
// notifications and html text, and FragmentActivity. Permissions answer from the phone's
// table; a request waits on the phone until the host answers it (Android.Phone).
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Activity
{
    /// <summary>Placeholder: the namespace is only imported.</summary>
    public static class AndroidXActivityPlaceholder { }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity() { }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
            => Android.Phone.IsGranted(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace AndroidX.Core.Text
{
    public static class HtmlCompat
    {
        public const int FromHtmlModeLegacy = 0;
        public static Android.Text.ISpanned FromHtml(string source, int flags) => Android.Text.Html.FromHtml(source, (Android.Text.FromHtmlOptions)flags);
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>True after the user denied the permission once (a second denial means "don't ask again").</summary>
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission)
            => !Android.Phone.IsGranted(permission) && Android.Phone.Denials(permission) == 1;

        /// <summary>The system prompt: it waits on the phone until the host answers (Android.Phone.AnswerPermissions).</summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            // Permissions the app holds already are answered at once, without a prompt.
            if (permissions.All(Android.Phone.IsGranted))
            {
                activity?.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Android.Content.PM.Permission.Granted).ToArray());
                return;
            }
            Android.Phone.PermissionRequest = (activity, permissions, requestCode);
            Android.Phone.Show($"permission request {requestCode}: {string.Join(", ", permissions.Select(p => p.Split('.').Last()))}");
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
        public bool AreNotificationsEnabled() => Android.Phone.NotificationsEnabled;
        public void Notify(int id, Notification notification) => Android.Phone.NotificationManager.Notify(id, notification);
    }

    public static class NotificationCompat
    {
        public const int PriorityDefault = 0;

        public abstract class Style : Java.Lang.Object { internal string Big; }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string text) { Big = text; return this; }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification.Builder _b;
            int _priority, _number;
            bool _autoCancel;
            public Builder(Context context, string channelId) { _b = new Notification.Builder(context, channelId); }
            /// <summary>
            /// This stub uses only a BigTextStyle's text, and it replaces the notification's
            /// content text. On Android the big-text style shows that text only in the expanded
            /// notification, and the collapsed view keeps its own content text.
            /// </summary>
            public Builder SetStyle(Style style) { if (style?.Big != null) _b.SetContentText(style.Big); return this; }
            public Builder SetContentTitle(string title) { _b.SetContentTitle(title); return this; }
            public Builder SetSmallIcon(int icon) { _b.SetSmallIcon(icon); return this; }
            public Builder SetAutoCancel(bool autoCancel) { _autoCancel = autoCancel; return this; }
            public Builder SetNumber(int number) { _number = number; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _b.SetContentIntent(intent); return this; }
            public Builder SetPriority(int priority) { _priority = priority; return this; }
            public Builder SetColor(int color) { _b.SetColor(color); return this; }
            public Notification Build()
            {
                var n = _b.Build();
                n.AutoCancel = _autoCancel; n.Number = _number; n.Priority = _priority;
                return n;
            }
        }
    }
}
