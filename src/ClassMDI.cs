using System;

namespace _817_WPF {
    public class ClassMDI {
        public MdiLibCSharp.MdiLib.MdiMsgCallback MCallback;
        public MdiLibCSharp.MdiLib.MdiDataCallback DCallback;

        static int MaxDeviceCount = 100;
        private bool DataCallbackRegistered = false;

        int iResult;
        public UInt32 NumDevices = 0;
        private int LastTick;
        private bool Measuring = false;

        public MdiLibCSharp.MdiLib.sMdiDevice[] aMdiDevice = new MdiLibCSharp.MdiLib.sMdiDevice[MaxDeviceCount];
        MdiLibCSharp.MdiLib.sMdiVersion ver = new MdiLibCSharp.MdiLib.sMdiVersion();
        private bool LibLoaded = false;

        public bool DoContinuous = false;

        public ClassMDI() {
            int mdi_result = MdiLibCSharp.MdiLib.MdiInitializeLibraryForWinForms(out NumDevices);
            LibLoaded = true;
            IntPtr pVersion = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(ver));
            mdi_result = MdiLibCSharp.MdiLib.MdiGetVersion(pVersion);
            ver = (MdiLibCSharp.MdiLib.sMdiVersion)System.Runtime.InteropServices.Marshal.PtrToStructure(pVersion, typeof(MdiLibCSharp.MdiLib.sMdiVersion));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pVersion);

            MCallback = new MdiLibCSharp.MdiLib.MdiMsgCallback(MsgCallback);
            MdiLibCSharp.MdiLib.MdiRegisterMsgCallback(MCallback);

            GetDevices();
        }

        public void CloseLib() {
            if (!LibLoaded) return;
            if (DataCallbackRegistered == true)
                MdiLibCSharp.MdiLib.MdiUnregisterDataCallback(DCallback);
            MdiLibCSharp.MdiLib.MdiUnregisterMsgCallback();
            MdiLibCSharp.MdiLib.MdiFreeLibrary();
            LibLoaded = false;
        }

        public void GetDevices() {
            MdiLibCSharp.MdiLib.MdiStopContinuousRequestAllData();
            D.PostMessage(App.AppWindowHandle, 35768, (int)NumDevices, 0);
            for (int i = 0; i < NumDevices; i++) {
                if (i < MaxDeviceCount) {
                    IntPtr pDev = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(aMdiDevice[i]));
                    iResult = MdiLibCSharp.MdiLib.MdiGetDevice((uint)i, pDev);
                    aMdiDevice[i] = (MdiLibCSharp.MdiLib.sMdiDevice)System.Runtime.InteropServices.Marshal.PtrToStructure(pDev, typeof(MdiLibCSharp.MdiLib.sMdiDevice));
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pDev);
                }
            }
            if (DataCallbackRegistered == true)
                MdiLibCSharp.MdiLib.MdiUnregisterDataCallback(DCallback);
            RegisterDataCallback();
            DataCallbackRegistered = true;
            if (NumDevices > 0) {
                if (DoContinuous) StartContinuousDevice0();
                else StopContinuousDevice0();
            }
        }

        public void StartContinuousDevice0() {
            DoContinuous = true;
            if (NumDevices > 0)
                MdiLibCSharp.MdiLib.MdiStartContinuousRequestAllData(0, 0);
        }

        public void StopContinuousDevice0() {
            DoContinuous = false;
            if (NumDevices > 0)
                MdiLibCSharp.MdiLib.MdiStopContinuousRequestAllData();
        }

        public void MsgCallback(int msg, uint deviceNo, int param) {
            switch (msg) {
                case 4025:
                break;
                case 4027:
                NumDevices = (uint)param;
                GetDevices();
                break;
                case 4030:
                break;
            }
        }

        public void DataCallback(int numChannels, IntPtr pChannelIdxArray, IntPtr pData, IntPtr context) {
            if (Environment.TickCount > LastTick + 10 || Environment.TickCount < LastTick) {
                int[] pchIdx = new int[numChannels];
                double[] pdat = new double[numChannels];
                System.Runtime.InteropServices.Marshal.Copy(pChannelIdxArray, pchIdx, 0, numChannels);
                System.Runtime.InteropServices.Marshal.Copy(pData, pdat, 0, numChannels);
                for (int i = 0; i < numChannels; i++) {
                    D.PostMessage(App.AppWindowHandle, 35769, (int)Math.Round(pdat[i] * 10000.0), 0);
                    break;
                }
                LastTick = Environment.TickCount;
            }
        }

        public void RegisterDataCallback() {
            int iResult;
            UInt32[] uiDevNo = new UInt32[MaxDeviceCount];
            //Here the device indexes of all registered MDI devices are put into array uiDevNo.
            //Thus, this loop replicates the behavour of setting device index to ALL.
            IntPtr pContext = new System.IntPtr(0);
            for (int i = 0; i < NumDevices; i++) {
                uiDevNo[i] = (uint)aMdiDevice[i].DevNo;
            }
            DCallback = new MdiLibCSharp.MdiLib.MdiDataCallback(DataCallback);
            MdiLibCSharp.MdiLib.MdiRegisterDataCallback(DCallback, (int)NumDevices, uiDevNo, pContext);
        }

    }
}
