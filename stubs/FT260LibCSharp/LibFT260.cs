// Stand-in for FTDI's LibFT260 C# wrapper (FT260LibCSharp): no FT260 device attached, so opening fails.
// Only the calls the program's FT260 class makes: open, close, UART write/read.
using System;

namespace FT260LibCSharp
{
    public enum FT260_STATUS { FT260_OK, FT260_INVALID_HANDLE, FT260_DEVICE_NOT_FOUND }

    public static class LibFT260
    {
        public static FT260_STATUS FT260_OpenByVidPid(ushort vid, ushort pid, uint deviceIndex, out IntPtr handle)
        {
            handle = IntPtr.Zero;
            return FT260_STATUS.FT260_DEVICE_NOT_FOUND;
        }

        public static FT260_STATUS FT260_Close(IntPtr handle)
        {
            return FT260_STATUS.FT260_INVALID_HANDLE;
        }

        public static FT260_STATUS FT260_UART_Write(IntPtr handle, byte[] buffer, uint bufferLength, uint bytesToWrite, out uint bytesWritten)
        {
            bytesWritten = 0;
            return FT260_STATUS.FT260_INVALID_HANDLE;
        }

        public static FT260_STATUS FT260_UART_Read(IntPtr handle, byte[] buffer, uint bufferLength, uint bytesToRead, out uint bytesRead)
        {
            bytesRead = 0;
            return FT260_STATUS.FT260_INVALID_HANDLE;
        }
    }
}
