// Stand-in for the AltBeacon library (AltBeaconOrg.BoundBeacon): the beacon manager keeps
// the regions the app monitors and ranges and its notifiers; beacons the phone sees
// (Android.Phone.BeaconAppears/Disappears) make it report entering, leaving and ranging.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace AltBeaconOrg.BoundBeacon
{
    public class Identifier : Java.Lang.Object
    {
        readonly string _value;
        Identifier(string value) { _value = value; }
        /// <summary>UUIDs are kept in lower case, numbers as given.</summary>
        public static Identifier Parse(string value) => new Identifier(value.Trim().ToLowerInvariant());
        public override string ToString() => _value;
        public override bool Equals(object obj) => obj is Identifier i && i._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
    }

    public class Beacon : Java.Lang.Object
    {
        public Beacon(Identifier id1, Identifier id2, Identifier id3) { Id1 = id1; Id2 = id2; Id3 = id3; }
        public Identifier Id1 { get; }
        public Identifier Id2 { get; }
        public Identifier Id3 { get; }
    }

    public class Region : Java.Lang.Object
    {
        public Region(string uniqueId, Identifier id1, Identifier id2, Identifier id3) { UniqueId = uniqueId; Id1 = id1; Id2 = id2; Id3 = id3; }
        public string UniqueId { get; }
        public Identifier Id1 { get; }
        public Identifier Id2 { get; }
        public Identifier Id3 { get; }

        /// <summary>A null identifier matches any value.</summary>
        public bool Matches(Beacon b) => (Id1 == null || Id1.Equals(b.Id1)) && (Id2 == null || Id2.Equals(b.Id2)) && (Id3 == null || Id3.Equals(b.Id3));
    }

    public class BeaconParser : Java.Lang.Object
    {
        public string Layout { get; private set; }
        public BeaconParser SetBeaconLayout(string layout) { Layout = layout; return this; }
    }

    public interface IMonitorNotifier
    {
        void DidEnterRegion(Region region);
        void DidExitRegion(Region region);
        void DidDetermineStateForRegion(int state, Region region);
    }

    public interface IRangeNotifier
    {
        void DidRangeBeaconsInRegion(ICollection<Beacon> beacons, Region region);
    }

    public class BeaconManager : Java.Lang.Object
    {
        readonly List<Region> _monitored = new List<Region>();
        readonly List<Region> _ranged = new List<Region>();
        readonly HashSet<string> _inside = new HashSet<string>();

        public static BeaconManager GetInstanceForApplication(Context context) => Android.Phone.BeaconManager;

        public IList<BeaconParser> BeaconParsers { get; } = new List<BeaconParser>();
        public long BackgroundScanPeriod { get; set; }
        public long BackgroundBetweenScanPeriod { get; set; }
        public bool RegionStatePersistenceEnabled { get; set; }
        public bool ScheduledScanJobsEnabled { get; private set; } = true;
        public List<IMonitorNotifier> MonitorNotifiers { get; } = new List<IMonitorNotifier>();
        public List<IRangeNotifier> RangeNotifiers { get; } = new List<IRangeNotifier>();
        public ICollection<Region> MonitoredRegions { get { lock (_monitored) return _monitored.ToList(); } }
        public ICollection<Region> RangedRegions { get { lock (_ranged) return _ranged.ToList(); } }

        public void SetEnableScheduledScanJobs(bool enabled) { ScheduledScanJobsEnabled = enabled; }
        /// <summary>
        /// Does nothing, so the scan period properties set above change no timing here; the library
        /// applies them to its running scans.
        /// </summary>
        public void UpdateScanPeriods() { }

        public void AddMonitorNotifier(IMonitorNotifier notifier) { lock (MonitorNotifiers) if (!MonitorNotifiers.Contains(notifier)) MonitorNotifiers.Add(notifier); }
        public void AddRangeNotifier(IRangeNotifier notifier) { lock (RangeNotifiers) if (!RangeNotifiers.Contains(notifier)) RangeNotifiers.Add(notifier); }
        public bool RemoveMonitorNotifier(IMonitorNotifier notifier) { lock (MonitorNotifiers) return MonitorNotifiers.Remove(notifier); }
        public bool RemoveRangeNotifier(IRangeNotifier notifier) { lock (RangeNotifiers) return RangeNotifiers.Remove(notifier); }

        /// <summary>Starts watching a region; if beacons of it are in sight already, it is entered.</summary>
        public void StartMonitoring(Region region)
        {
            lock (_monitored) { _monitored.RemoveAll(r => r.UniqueId == region.UniqueId); _monitored.Add(region); }
            lock (_inside) _inside.Remove(region.UniqueId);
            Seen();
        }

        public void StopMonitoring(Region region)
        {
            lock (_monitored) _monitored.RemoveAll(r => r.UniqueId == region.UniqueId);
            lock (_inside) _inside.Remove(region.UniqueId);
        }

        /// <summary>Ranging reports the region's beacons in sight now and each time one appears.</summary>
        public void StartRangingBeacons(Region region)
        {
            lock (_ranged) { _ranged.RemoveAll(r => r.UniqueId == region.UniqueId); _ranged.Add(region); }
            Range(region);
        }

        public void StopRangingBeacons(Region region) { lock (_ranged) _ranged.RemoveAll(r => r.UniqueId == region.UniqueId); }

        void Range(Region region)
        {
            var beacons = Android.Phone.VisibleBeacons.Where(region.Matches).ToList();
            // Notifiers hear nothing while no matching beacon is in sight, whereas the library
            // calls them after each scan cycle, with an empty collection if need be.
            if (beacons.Count > 0)
                foreach (var n in RangeNotifiers.ToList()) n.DidRangeBeaconsInRegion(beacons, region);
        }

        /// <summary>Compares the beacons in sight with the monitored regions: enter and exit, and ranging.</summary>
        internal void Seen()
        {
            var visible = Android.Phone.VisibleBeacons;
            foreach (var region in MonitoredRegions)
            {
                bool now = visible.Any(region.Matches), was;
                lock (_inside) { was = _inside.Contains(region.UniqueId); if (now) _inside.Add(region.UniqueId); else _inside.Remove(region.UniqueId); }
                if (now == was) continue;
                foreach (var n in MonitorNotifiers.ToList())
                {
                    n.DidDetermineStateForRegion(now ? 1 : 0, region);
                    if (now) n.DidEnterRegion(region); else n.DidExitRegion(region);
                }
            }
            foreach (var region in RangedRegions) Range(region);
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification _notification;
        /// <summary>A message with data (none: an empty map, as Firebase gives) and a notification payload (may be null).</summary>
        public RemoteMessage(IDictionary<string, string> data, Notification notification) { Data = data ?? new Dictionary<string, string>(); _notification = notification; }
        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => _notification;

        public class Notification : Java.Lang.Object
        {
            public Notification(string title, string body) { Title = title; Body = body; }
            public string Title { get; }
            public string Body { get; }
        }
    }

    /// <summary>The app's messaging service; the host delivers messages and tokens (Android.Phone.Push/NewToken).</summary>
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
        public override Android.OS.IBinder OnBind(Intent intent) => null;
    }
}
