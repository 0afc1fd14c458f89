/*
 * Gathers constants and kernel32 P/Invoke declarations for device access: opening, two
 * DeviceIoControl overloads, closing, zeroing memory and the tick counter. The status constants
 * repeat matching IOCTLreturnCode bit patterns as uint. CTL_CODE and DEVICE_TYPE_FROM_CTL_CODE
 * build and split Windows control codes.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TSAgentModel.win32
{
    public class TSADriverWin32
    {
        public const uint SUCCESS = 0x00000000;
        public const uint INVALID_SECURITY_KEY = 0x80000001;
        public const uint INVALID_DUP_SESSION_ID = 0x80000002;
        public const uint INVALID_SESSION_ID = 0x80000003;
        public const uint INVALID_COMMAND = 0x80000004;
        public const uint COMMAND_NOT_IMPLEMENTED = 0x80000005;

        /// <summary>
        /// CreateFile reports failure with -1, not zero, so handles must be compared against this
        /// value rather than IntPtr.Zero.
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        public const int NULL = 0;
        public const int ERROR_SUCCESS = 0;

        public const int FILE_READ_DATA = 0x0001; // file & pipe
        public const int FILE_SHARE_READ = 0x00000001;
        public const int OPEN_EXISTING = 3;

        /// <summary>
        /// unchecked reinterprets 0x80000000 as int.MinValue, since the literal does not fit a
        /// signed int.
        /// </summary>
        public const int GENERIC_READ = unchecked((int)0x80000000);

        public const int METHOD_BUFFERED = 0;
        public const int METHOD_NEITHER = 3;

        public const int FILE_ANY_ACCESS = 0;
        public const int FILE_SPECIAL_ACCESS = FILE_ANY_ACCESS;
        public const int FILE_DEVICE_VIRTUAL_DISK = 0x00000024;
        public static readonly Guid KLD_SECURITY_KEY = new Guid("00000000-0000-0000-0000-000000000000");
        /// <summary>
        /// The \\.\ prefix names an object in the Win32 device namespace rather than a file;
        /// SVDDPROXY_PATH is the same string.
        /// </summary>
        public const string KLD_PATH = "\\\\.\\SvDDProxy";
        public const string SVDDPROXY_PATH = KLD_PATH;
        public const uint CTLCODE = 0xDAF52480;

        /// <summary>
        /// With SetLastError, the failure code can be read through Marshal.GetLastWin32Error. The
        /// FileAccess, FileShare, FileMode and FileOptions arguments reach CreateFile as their raw
        /// numeric values.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateFile(string filename, FileAccess access, FileShare sharing, IntPtr SecurityAttributes, FileMode mode, FileOptions options, IntPtr template);

        /// <summary>
        /// This overload copies the reply back into an IOCTLDATA; the next one writes into a
        /// caller-allocated IntPtr buffer of outbufferSize bytes.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(IntPtr device, uint ctlcode, ref IOCTLDATA inbuffer, int inbuffersize, out IOCTLDATA outbuffer, int outbufferSize, out int pBytesReturned, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(IntPtr device, uint ctlcode, ref IOCTLDATA inbuffer, int inbuffersize, IntPtr outbuffer, int outbufferSize, out int pBytesReturned, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = false)]
        public static extern void CloseHandle(IntPtr hdl);

        /// <summary>
        /// Zeroes length bytes at dst, so the caller must own at least that many.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = false)]
        public static extern void RtlZeroMemory(IntPtr dst, int length);

        /// <summary>
        /// The 64-bit count does not wrap after about 49.7 days the way the 32-bit GetTickCount
        /// does.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = false)]
        public static extern ulong GetTickCount64();

        /// <summary>
        /// Uses the same layout as KLDRequestHandler.CTL_CODE. For example,
        /// FILE_DEVICE_VIRTUAL_DISK with function 0x800, METHOD_BUFFERED and FILE_ANY_ACCESS gives
        /// 0x242000. A device type of 0x8000 or more sets the sign bit.
        /// </summary>
        public static int CTL_CODE(int DeviceType, int Function, int Method, int Access)
        {
            return ((DeviceType << 16) | (Access << 14) | (Function << 2) | Method);
        }

        /// <summary>
        /// Undoes the DeviceType shift; for example, 0x242000 gives 0x24. The uint cast keeps the
        /// shift logical, so a negative code still yields its full 16-bit type.
        /// </summary>
        public static int DEVICE_TYPE_FROM_CTL_CODE(int ctrlCode)
        {
            return unchecked((int)(((uint)(ctrlCode) & 0xffff0000) >> 16));
        }
    }
}
