using System;
using System.Runtime.InteropServices;

namespace FT8XXXOnOffTester
{
    /// <summary>
    /// Port mapping of a programmer board, filled by DllDebuggerAPI.DLL_GPDwnLibGetUSBPortInfoByIdx.
    /// </summary>
    public class DevicesInfo
    {
        /// <summary>
        /// Hub and port index of the board, then its serial as 64 inline UTF-16 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct S_DevMapInfo
        {
            public UInt16 wHubIndex;
            public UInt16 wPortIndex;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public char[] tszDevSN;
        }
    }
}
