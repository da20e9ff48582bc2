using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Plugin.CurrentActivity;

namespace DormeLia.BLL_Android
{
    /// <summary>
    /// Bluetooth for beacon scanning: from API 31 BLUETOOTH_SCAN and BLUETOOTH_CONNECT are runtime
    /// permissions; the adapter itself is switched on by the user through the system dialog.
    /// </summary>
    public class BluetoothControll
    {
        public int RequestBluetoothId { get; } = 61;

        private static readonly string[] _bluetoothpermissions =
        {
            Android.Manifest.Permission.BluetoothScan,
            Android.Manifest.Permission.BluetoothConnect
        };

        /// <summary>
        /// Asks the user to switch bluetooth on; nothing happens when it is on or the phone has none.
        /// </summary>
        public void TurnBluetoothOn()
        {
            var adapter = BluetoothAdapter.DefaultAdapter;
            if (adapter == null || adapter.IsEnabled)
                return;

            var intent = new Intent(BluetoothAdapter.ActionRequestEnable);
            intent.AddFlags(ActivityFlags.NewTask);
            ((Context)CrossCurrentActivity.Current.Activity ?? Application.Context).StartActivity(intent);
        }

        /// <summary>
        /// True when both permissions are held (always below API 31); otherwise requests them and
        /// returns false, the answer arriving in the activity's OnRequestPermissionsResult.
        /// </summary>
        public bool CheckPermission(Activity activity)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.S)
                return true;

            if (_bluetoothpermissions.All(x => ContextCompat.CheckSelfPermission(activity, x) == Permission.Granted))
                return true;

            if (activity != null)
                ActivityCompat.RequestPermissions(activity, _bluetoothpermissions, RequestBluetoothId);
            return false;
        }
    }
}
