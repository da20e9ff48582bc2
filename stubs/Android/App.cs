// Stand-in for Android.App's notifications, dialogs and alarms and for Android.App.Job
// (Mono.Android): each keeps what the app gave it, so the host (Android.Phone) can show,
// answer or run it. Only the members the app uses.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.App
{
    public enum NotificationImportance { Default = 3, High = 4 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public int LightColor { get; set; }
        public bool Vibration { get; private set; }
        public bool Silent { get; private set; }
        public void EnableVibration(bool enable) { Vibration = enable; }
        /// <summary>
        /// Only records whether a sound was given; the attributes are ignored and no URI is kept,
        /// whereas Android's channel stores both.
        /// </summary>
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes attributes) { Silent = sound == null; }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public int SmallIcon { get; internal set; }
        public int Color { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public int Number { get; internal set; }
        public int Priority { get; internal set; }

        public override string ToString() => Text == null || Text == Title ? Title : $"{Title}: {Text}";

        public abstract class Style : Java.Lang.Object { internal string Big; }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string text) { Big = text; return this; }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification _n = new Notification();
            public Builder(Context context, string channelId) { _n.ChannelId = channelId; }
            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetContentText(string text) { _n.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }
            public Builder SetColor(int color) { _n.Color = color; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            /// <summary>
            /// Replaces the content text with the big text, so ToString shows it; Android keeps the
            /// content text and uses the big text only for the expanded view.
            /// </summary>
            public Builder SetStyle(Style style) { if (style?.Big != null) _n.Text = style.Big; return this; }
            public Notification Build() => _n;
        }
    }

    /// <summary>The phone's notification shade: channels and the notifications posted, by id.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();
        public Dictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel) { lock (Channels) Channels[channel.Id] = channel; }

        public void Notify(int id, Notification notification)
        {
            lock (Notifications) Notifications[id] = notification;
            Android.Phone.Show($"notification {id}: {notification}");
        }
    }

    public enum AlarmType { ElapsedRealtimeWakeup = 2 }

    /// <summary>The phone's alarms never go off: the app's work runs in its scheduled job.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) { }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class Dialog : Java.Lang.Object
    {
        public virtual void Show() { }
    }

    public class AlertDialog : Dialog
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public string PositiveText { get; private set; }
        public string NegativeText { get; private set; }
        EventHandler<DialogClickEventArgs> _positive, _negative;

        /// <summary>Shown dialogs wait on the phone until the host answers them.</summary>
        public override void Show()
        {
            lock (Android.Phone.Dialogs) Android.Phone.Dialogs.Add(this);
            Android.Phone.Show($"dialog: {Title} - {Message} [{PositiveText}{(NegativeText == null ? "" : "/" + NegativeText)}]");
        }

        /// <summary>Host: tap a button; the dialog closes and its handler runs.</summary>
        public void Answer(bool positive)
        {
            lock (Android.Phone.Dialogs) Android.Phone.Dialogs.Remove(this);
            if (positive) _positive?.Invoke(this, new DialogClickEventArgs(-1));
            else _negative?.Invoke(this, new DialogClickEventArgs(-2));
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _d = new AlertDialog();
            public Builder(Context context) { }
            public Builder SetTitle(string title) { _d.Title = title; return this; }
            public Builder SetCancelable(bool cancelable) { _d.Cancelable = cancelable; return this; }
            public Builder SetMessage(string message) { _d.Message = message; return this; }
            public Builder SetMessage(Java.Lang.ICharSequence message) { _d.Message = message?.ToString(); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _d.PositiveText = text; _d._positive = handler; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _d.NegativeText = text; _d._negative = handler; return this; }
            public AlertDialog Create() => _d;
        }
    }
}

namespace Android.App.Job
{
    public class JobInfo : Java.Lang.Object
    {
        public int Id { get; private set; }
        public ComponentName Service { get; private set; }
        public long IntervalMillis { get; private set; }
        public bool IsPersisted { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly JobInfo _j = new JobInfo();
            public Builder(int jobId, ComponentName jobService) { _j.Id = jobId; _j.Service = jobService; }
            /// <summary>
            /// Keeps any interval, whereas Android raises a period shorter than its fifteen-minute
            /// minimum to that minimum.
            /// </summary>
            public Builder SetPeriodic(long intervalMillis) { _j.IntervalMillis = intervalMillis; return this; }
            public Builder SetPersisted(bool persisted) { _j.IsPersisted = persisted; return this; }
            public JobInfo Build() => _j;
        }
    }

    public class JobParameters : Java.Lang.Object
    {
        public JobParameters(int jobId) { JobId = jobId; }
        public int JobId { get; }
    }

    /// <summary>The jobs scheduled; the host runs them (Android.Phone.RunJobs).</summary>
    public class JobScheduler : Java.Lang.Object
    {
        public const int ResultSuccess = 1;
        readonly List<JobInfo> _jobs = new List<JobInfo>();

        public IList<JobInfo> AllPendingJobs { get { lock (_jobs) return _jobs.ToList(); } }

        /// <summary>A job with the same id is replaced.</summary>
        public int Schedule(JobInfo job)
        {
            lock (_jobs)
            {
                _jobs.RemoveAll(j => j.Id == job.Id);
                _jobs.Add(job);
            }
            // Always reports success; Android's scheduler can also return failure.
            return ResultSuccess;
        }
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);

        /// <summary>Jobs that told the scheduler they are done, with their reschedule wish.</summary>
        public List<(int JobId, bool Reschedule)> Finished { get; } = new List<(int, bool)>();
        public void JobFinished(JobParameters @params, bool wantsReschedule) { lock (Finished) Finished.Add((@params.JobId, wantsReschedule)); }

        public override Android.OS.IBinder OnBind(Intent intent) => null;
    }
}
