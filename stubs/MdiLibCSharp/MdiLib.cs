// Stand-in for Mahr's MDI library (MdiLibCSharp): no MDI gauge attached (0 devices, no callbacks).
using System;
using System.Runtime.InteropServices;

namespace MdiLibCSharp
{
    public static class MdiLib
    {
        public delegate void MdiMsgCallback(int msg, uint deviceNo, int param);
        public delegate void MdiDataCallback(int numChannels, IntPtr chIdx, IntPtr data, IntPtr context);

        [StructLayout(LayoutKind.Sequential)]
        public struct sMdiDevice
        {
            public uint DevNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] DeviceName;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct sMdiVersion
        {
        }

        public static int MdiInitializeLibraryForWinForms(out uint numDevices)
        {
            numDevices = 0;
            return 0;
        }

        public static int MdiGetVersion(IntPtr version)
        {
            Marshal.StructureToPtr(new sMdiVersion(), version, false);
            return 0;
        }

        public static void MdiRegisterMsgCallback(MdiMsgCallback callback) { }

        public static void MdiUnregisterMsgCallback() { }

        public static void MdiRegisterDataCallback(MdiDataCallback callback, int count, uint[] devNos, IntPtr context) { }

        public static void MdiUnregisterDataCallback(MdiDataCallback callback) { }

        public static void MdiFreeLibrary() { }

        public static int MdiGetDevice(uint index, IntPtr device)
        {
            return -1;
        }

        public static void MdiStartContinuousRequestAllData(uint deviceNo, int param) { }

        public static void MdiStopContinuousRequestAllData() { }
    }
}
