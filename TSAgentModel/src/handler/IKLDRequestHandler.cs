/*
 * Wraps the Win32 device calls: opening a device by path, sending control codes into an IOCTLDATA
 * or a raw buffer, composing a control code, and closing the handle.
 */
using System;

namespace TSAgentModel.handler
{
    // Under model but win32 specific, 
    public interface IKLDRequestHandler
    {
        IntPtr CreateFile(string filename);

        bool DeviceIoControl(IntPtr device, uint ctlcode, ref IOCTLDATA inbuffer, int inbuffersize, out IOCTLDATA outbuffer, int outbufferSize, out int pBytesReturned, IntPtr overlapped);

        bool DeviceIoControl(IntPtr device, uint ctlcode, ref IOCTLDATA inbuffer, int inbuffersize, IntPtr outbuffer, int outbufferSize, out int pBytesReturned, IntPtr overlapped);

        int CTL_CODE(int DeviceType, int Function, int Method, int Access);

        void CloseHandle(IntPtr hdl);
    }
}
