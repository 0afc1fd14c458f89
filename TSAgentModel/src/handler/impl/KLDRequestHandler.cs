/*
 * Forwards each IKLDRequestHandler call to the matching TSADriverWin32 declaration. CreateFile
 * opens with FileMode.Open and FileShare.None, so a missing device is not created, and failure
 * returns INVALID_HANDLE_VALUE rather than throwing.
 */
using System;
using System.IO;
using TSAgentModel.win32;

namespace TSAgentModel.handler.impl
{
    public class KLDRequestHandler : IKLDRequestHandler
    {
        public IntPtr CreateFile(string filename)
        {
            return TSADriverWin32.CreateFile(filename, FileAccess.ReadWrite, FileShare.None, IntPtr.Zero, FileMode.Open, FileOptions.None, IntPtr.Zero);
        }

        public bool DeviceIoControl(IntPtr device, uint ctlcode, ref IOCTLDATA inbuffer, int inbuffersize, out IOCTLDATA outbuffer, int outbufferSize, out int pBytesReturned, IntPtr overlapped)
        {
            return TSADriverWin32.DeviceIoControl(device, ctlcode, ref inbuffer, inbuffersize, out outbuffer, outbufferSize, out pBytesReturned, overlapped);
        }

        /// <summary>
        /// Packs device type into bits 16 and up, access into 14-15, function into 2-13 and method
        /// into 0-1. For example, type 0x24 with function 1 gives 0x240004. Inputs are not masked,
        /// so a function above 0xFFF spills into the access bits.
        /// </summary>
        public int CTL_CODE(int DeviceType, int Function, int Method, int Access)
        {
            return ((DeviceType << 16) | (Access << 14) | (Function << 2) | Method);
        }

        public void CloseHandle(IntPtr hdl)
        {
            TSADriverWin32.CloseHandle(hdl);
        }

        public bool DeviceIoControl(IntPtr device, uint ctlcode, ref IOCTLDATA inbuffer, int inbuffersize, IntPtr outbuffer, int outbufferSize, out int pBytesReturned, IntPtr overlapped)
        {
            return TSADriverWin32.DeviceIoControl(device, ctlcode, ref inbuffer, inbuffersize, outbuffer, outbufferSize, out pBytesReturned, overlapped);
        }
    }
}
