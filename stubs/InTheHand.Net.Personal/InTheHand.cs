// Stand-in for 32feet.NET v3 (InTheHand.Net.Personal): a PC without a Bluetooth radio.
// Discovery finds no device, pairing fails, the device dialog selects nothing.
using System;
using System.Windows.Forms;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public string DeviceName = "";
        public InTheHand.Net.BluetoothAddress DeviceAddress = new InTheHand.Net.BluetoothAddress();

        public void SetServiceState(Guid service, bool state, bool throwOnError)
        {
        }
    }

    public class BluetoothClient
    {
        public BluetoothDeviceInfo[] DiscoverDevices()
        {
            return new BluetoothDeviceInfo[0];
        }

        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly)
        {
            return new BluetoothDeviceInfo[0];
        }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }

    public static class BluetoothSecurity
    {
        public static bool PairRequest(InTheHand.Net.BluetoothAddress device, string pin)
        {
            return false;
        }

        public static bool RemoveDevice(InTheHand.Net.BluetoothAddress device)
        {
            return false;
        }
    }

    public class BluetoothWin32AuthenticationEventArgs : EventArgs
    {
        public bool Confirm;
    }

    public class BluetoothWin32Authentication
    {
        /// <summary>
        /// The handler is discarded in this stub and never raised; 32feet.NET calls it for each
        /// Windows Bluetooth authentication request.
        /// </summary>
        public BluetoothWin32Authentication(EventHandler<BluetoothWin32AuthenticationEventArgs> handler)
        {
        }
    }
}

namespace InTheHand.Windows.Forms
{
    public class SelectBluetoothDeviceDialog
    {
        public InTheHand.Net.Sockets.BluetoothDeviceInfo SelectedDevice = null;

        public DialogResult ShowDialog()
        {
            return DialogResult.Cancel;
        }
    }
}
