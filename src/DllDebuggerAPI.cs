/*
 * Declares the managed side of a native USB downloader library: struct layouts and a callback
 * delegate that have to match native memory, the event-type enum the callback receives, and the
 * P/Invoke entry points. The native library reports device and task events through
 * _DeviceStatusCallback. It maps each event type to one of the CBCODE_ values and records step
 * counts, a status value and the latest status text in static fields shared by every instance.
 * DLL_GPL32DownloaderInitialize is the entry point that receives the callback pointer.
 */
using System.Runtime.InteropServices;
using System.Text;
using System;

namespace FT8XXXOnOffTester
{
    partial class DllDebuggerAPI
    {
        #region _ST _Struct_

        /// <summary>
        /// With Sequential layout and Unicode CharSet, ptszParam is marshaled inline as a fixed
        /// 256-character UTF-16 buffer (512 bytes) right after the 4-byte dwParam, not as a
        /// pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct S_UParam
        {
            public UInt32 dwParam;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string ptszParam;
        };

        /// <summary>
        /// With default packing, one padding byte follows byFlag so wCBCode sits on a 2-byte
        /// boundary. Then come a 64-character inline UTF-16 buffer and a pointer-sized handle,
        /// whose size differs between 32- and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct S_StatusParam
        {
            public byte byFlag;
            public UInt16 wCBCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string ptszDevSN;
            public IntPtr hStatusReportWnd;
        };


        /// <summary>
        /// Any array assigned here must have exactly 64 elements, because marshaling an embedded
        /// array whose length differs from SizeConst throws an ArgumentException.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct S_ByteArrayDef
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byStatusBuf;
        }


        /// <summary>
        /// Each array must be allocated with exactly MAX_REG_NUM (384) elements. Worked layout: the
        /// count sits at offset 0, the byte array at 2, and the two four-byte arrays at 388 and
        /// 1924, for 3460 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct S_PreReg
        {
            public UInt16 byRegisterNum;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_REG_NUM)]
            public byte[] byCheckOpt;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_REG_NUM)]
            public UInt32[] adwRegAdd;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_REG_NUM)]
            public UInt32[] adwRegVal;
        }

        /// <summary>
        /// Passed by reference into the callback. eParamType decides whether _DeviceStatusCallback
        /// reads sParam (numbers and text) or only the serial number in sStatusParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct S_GPL32DownloaderCallbackParam
        {
            public S_UParam sParam;
            public E_GPL32_DOWNLOADER_CALLBACK_PARAM_TYPE eParamType;
            public S_StatusParam sStatusParam;
        };

        /// <summary>
        /// Declared Cdecl, unlike the StdCall imports, so native code has to invoke it with the C
        /// calling convention.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void PFN_GPL32DownloaderCallback(ref S_GPL32DownloaderCallbackParam psParam);
        #endregion _ST_

        #region _EN_Enum_

        /// <summary>
        /// The numbers have to match the event codes the native side writes into eParamType. A
        /// value outside 0..9 matches no case in _DeviceStatusCallback and leaves its code at 0.
        /// </summary>
        public enum E_GPL32_DOWNLOADER_CALLBACK_PARAM_TYPE
        {
            eGPL32_DOWNLOADER_CALLBACK_DEVICE_PLUGGED = 0,
            eGPL32_DOWNLOADER_CALLBACK_DEVICE_UNPLUGGED = 1,

            eGPL32_DOWNLOADER_CALLBACK_BEGIN_TASK = 2,
            eGPL32_DOWNLOADER_CALLBACK_DONE_TASK_STEP = 3,
            eGPL32_DOWNLOADER_CALLBACK_END_TASK = 4,
            eGPL32_DOWNLOADER_CALLBACK_TEXT_CHANGED = 5,
            eGPL32_DOWNLOADER_CALLBACK_WRITE_CODE_FILE = 6,
            eGPL32_DOWNLOADER_CALLBACK_SET_PROGRESS_MAX_POS = 7,
            eGPL32_DOWNLOADER_CALLBACK_SET_PROGRESS_POS = 8,
            eGPL32_DOWNLOADER_CALLBACK_SEND_TRACK_INFO = 9,
        };

        public enum E_GPL32_MORTO_STATUS_TYPE
        {
            eFT8213_MOTOR_STATUS_IDLE = 0,
            eFT8213_MOTOR_STATUS_INITIAL = 1,
            eFT8213_MOTOR_STATUS_ISD = 2,
            eFT8213_MOTOR_STATUS_START = 3,
            eFT8213_MOTOR_STATUS_RUN = 4,
            eFT8213_MOTOR_STATUS_BRAKE = 5,
            eFT8213_MOTOR_STATUS_ALIGN = 6,
            eFT8213_MOTOR_STATUS_FAULT = 7,
            eFT8213_MOTOR_STATUS_SLEEP = 8,
            eFT8213_MOTOR_STATUS_IPD = 9,
        }
        #endregion _EN_

        /// <summary>
        /// These are the codes _DeviceStatusCallback assigns per event. They are not contiguous and
        /// differ from the enum values (DEVICE_PLUGGED is enum 0 but code 1; SET_PROGRESS_MAX_POS
        /// is enum 7 but code 8), so one cannot be computed from the other.
        /// </summary>
        public const int CBCODE_DEVICEPLUGED = 1;
        public const int CBCODE_DEVICEPULLOUTED = 2;
        public const int CBCODE_BEGINTASK = 3;
        public const int CBCODE_DOTASK = 4;
        public const int CBCODE_ENDTASK = 5;
        public const int CBCODE_STATUSTXTCHANGED = 6;
        public const int CBCODE_BEGINSUBTASK = 8;
        public const int CBCODE_DOSUBTASK = 9;
        public const int CBCODE_WRITECODEFILE = 16;
        public const int CBCODE_RESETTYPE = 17;
        public const int CBCODE_SENDTRACKINFO = 18;

        // Max efuse num
        public const int MAX_EFUSE_NUM = 1024;
        // Max storage register number
        public const int MAX_REG_NUM = 384;
        // Max storage value number
        public const int MAX_VALUE = 250;

        /// <summary>
        /// Static, so every instance and the callback share one copy, written on whichever thread
        /// the native library invokes the callback from. END_TASK clears neither count, and
        /// BEGIN_TASK replaces only the total, so _sCurrentStepCnt keeps the previous task's last
        /// step until the new task's first step arrives.
        /// </summary>
        public static int _sTotalStepCnt;
        public static int _sCurrentStepCnt;
        public static string _strTextChanged;
        /// <summary>
        /// Set to 4 at BEGIN_TASK, 2 at each DONE_TASK_STEP and 3 at END_TASK; other events leave
        /// it unchanged.
        /// </summary>
        public static uint _dwDevStatus;

        #region _FN_IMPORT_

        /// <summary>
        /// The delegate passed here must stay reachable for as long as native code may call it. If
        /// it is garbage-collected while still registered, the next native call jumps into freed
        /// memory.
        /// </summary>
        [DllImport("FTechUsbWrapperDllU.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool DLL_GPL32DownloaderInitialize(string ptszConfigFile, string ptszScriptFile, PFN_GPL32DownloaderCallback pfnCallback);

        [DllImport("FTechUsbWrapperDllU.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool DLL_GPL32DownloaderEnumerateDevices();

        [DllImport("FTechUsbWrapperDllU.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int DLL_GPL32DownloaderGetDeviceCount();
        /// <summary>
        /// The native side writes into the StringBuilder's buffer, so the caller must set a large
        /// enough Capacity before the call.
        /// </summary>
        [DllImport("FTechUsbWrapperDllU.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int DLL_GPL32DownloaderGetDeviceSerial(int i32DeviceIndex, StringBuilder strBldDevSn);

        [DllImport("FTechUsbWrapperDllU.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool DLL_GPL32DownloadPlugInDevice(UInt16 wHubId, UInt16 wPortId, string ptszDeviceSN);

        [DllImport("FTechUsbWrapperDllU.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool DLL_GPL32DownloadPlugOutDevice(UInt16 wHubId, UInt16 wPortId, string ptszDeviceSN);

        [DllImport("FTechUsbWrapperDllU.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool DLL_GPL32DownloaderSelectDevice(string ptszDeviceSN);

        [DllImport("FTechUsbWrapperDllU.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool DLL_GPL32DownloaderCloseDevice(int i32DeviceIndex);

        [DllImport("FTechUsbWrapperDllU.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int DLL_GPLB32DownloaderUninit(string ptszDevSN);

        [DllImport("FTechUsbWrapperDllU.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int DLL_GPL32DownloadUninitUSBAgentLib();

        [DllImport("FTechUsbWrapperDllU.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool DLL_GPDwnLibGetUSBPortInfoByIdx(int i32DevIndex, ref DevicesInfo.S_DevMapInfo psMapInfo);

        [DllImport("FTechUsbWrapperDllU.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool DLL_GPLB32SetOptType(byte byOptType, byte byAccType);

        /// <summary>
        /// S_PreReg is passed by ref, so the register arrays go to native code and any values it
        /// writes come back in the same struct.
        /// </summary>
        [DllImport("FTechUsbWrapperDllU.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int DLL_GPLB32CmdPassThrough(byte byWriteData, ref S_PreReg psPreReg);

        [DllImport("FTechUsbWrapperDllU.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int DLL_FT8215CmdPassThrough(byte byWriteData, ref S_PreReg psPreReg);

        [DllImport("FTechUsbWrapperDllU.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int DLL_GPLB32DownloaderGetNandID(string ptszDeviceSN, UInt32 dwStartAddr, ref S_ByteArrayDef pbyNandID, UInt32 dwDataCnt);

        #endregion _FN_
        /// <summary>
        /// Holding the delegate in a field keeps it reachable while this object lives. It wraps the
        /// static callback, so every instance feeds the same static fields.
        /// </summary>
        PFN_GPL32DownloaderCallback pfnStatusCallback = new PFN_GPL32DownloaderCallback(_DeviceStatusCallback);

        MainWindow _mainWindow;
        public MainWindow mainWindow
        {
            get { return _mainWindow; }
            set { _mainWindow = value; }
        }
        /// <summary>
        /// App.Current.MainWindow can only be read on the WPF UI thread, and only after the main
        /// window has been set. The cast throws InvalidCastException if that window is not a
        /// MainWindow.
        /// </summary>
        public DllDebuggerAPI()
        {
            mainWindow = (MainWindow)App.Current.MainWindow;
        }
        /// <summary>
        /// Uparam starts as the event type number and keeps it for the text events. sParam starts
        /// as the device serial and is replaced by the text buffer for TEXT_CHANGED,
        /// WRITE_CODE_FILE and SEND_TRACK_INFO.
        /// </summary>
        public static void _DeviceStatusCallback(ref S_GPL32DownloaderCallbackParam pParam)
        {
            uint dCbCode = 0;
            uint Uparam = (uint)pParam.eParamType;
            string sParam = pParam.sStatusParam.ptszDevSN;

            switch (pParam.eParamType)
            {
                case E_GPL32_DOWNLOADER_CALLBACK_PARAM_TYPE.eGPL32_DOWNLOADER_CALLBACK_DEVICE_PLUGGED:
                    dCbCode = CBCODE_DEVICEPLUGED;
                    Uparam = 0;
                    break;

                case E_GPL32_DOWNLOADER_CALLBACK_PARAM_TYPE.eGPL32_DOWNLOADER_CALLBACK_DEVICE_UNPLUGGED:
                    dCbCode = CBCODE_DEVICEPULLOUTED;
                    Uparam = 0;
                    break;

                case E_GPL32_DOWNLOADER_CALLBACK_PARAM_TYPE.eGPL32_DOWNLOADER_CALLBACK_BEGIN_TASK:
                    dCbCode = CBCODE_BEGINTASK;
                    Uparam = pParam.sParam.dwParam;
                    _sTotalStepCnt = (int)Uparam;
                    _dwDevStatus = 4;
                    break;

                case E_GPL32_DOWNLOADER_CALLBACK_PARAM_TYPE.eGPL32_DOWNLOADER_CALLBACK_DONE_TASK_STEP:
                    dCbCode = CBCODE_DOTASK;
                    // Only the low 16 bits of dwParam survive this cast: a dwParam of 0x00010005
                    // is stored as step 5.
                    Uparam = (UInt16)pParam.sParam.dwParam;
                    _sCurrentStepCnt = (int)Uparam;
                    _dwDevStatus = 2;
                    break;

                case E_GPL32_DOWNLOADER_CALLBACK_PARAM_TYPE.eGPL32_DOWNLOADER_CALLBACK_END_TASK:
                    dCbCode = CBCODE_ENDTASK;
                    Uparam = pParam.sParam.dwParam;
                    _dwDevStatus = 3;
                    break;

                case E_GPL32_DOWNLOADER_CALLBACK_PARAM_TYPE.eGPL32_DOWNLOADER_CALLBACK_TEXT_CHANGED:
                    dCbCode = CBCODE_STATUSTXTCHANGED;
                    sParam = pParam.sParam.ptszParam;
                    // Only this text is stored statically; the file and track-info text in the
                    // later cases stays in the local sParam.
                    _strTextChanged = sParam;
                    break;

                case E_GPL32_DOWNLOADER_CALLBACK_PARAM_TYPE.eGPL32_DOWNLOADER_CALLBACK_WRITE_CODE_FILE:
                    dCbCode = CBCODE_WRITECODEFILE;
                    sParam = pParam.sParam.ptszParam;
                    break;

                case E_GPL32_DOWNLOADER_CALLBACK_PARAM_TYPE.eGPL32_DOWNLOADER_CALLBACK_SET_PROGRESS_MAX_POS:
                    dCbCode = CBCODE_BEGINSUBTASK;
                    Uparam = pParam.sParam.dwParam;
                    break;

                case E_GPL32_DOWNLOADER_CALLBACK_PARAM_TYPE.eGPL32_DOWNLOADER_CALLBACK_SET_PROGRESS_POS:
                    dCbCode = CBCODE_DOSUBTASK;
                    Uparam = pParam.sParam.dwParam;
                    break;

                case E_GPL32_DOWNLOADER_CALLBACK_PARAM_TYPE.eGPL32_DOWNLOADER_CALLBACK_SEND_TRACK_INFO:
                    dCbCode = CBCODE_SENDTRACKINFO;
                    sParam = pParam.sParam.ptszParam;
                    break;
            }
            // The code is the callback's only output; an unlisted event type prints 0.
            Console.WriteLine(dCbCode);
        }
    }
}
