using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PCAgent.ACSandNVMeApplication
{
    /// <summary>
    /// Reads the NVMe SMART / health information log page through the Windows storage property
    /// IOCTL. Where the device cannot be opened or queried, ReadSmartData returns false.
    /// </summary>
    public class SsdSmartHddReader
    {
        private const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x002D1400;
        private const int StorageDeviceProtocolSpecificProperty = 50;
        private const int ProtocolTypeNvme = 3;
        private const int NVMeDataTypeLogPage = 2;
        private const int NVME_LOG_PAGE_HEALTH_INFO = 2;
        private const int ProtocolSpecificDataSize = 40;
        private const int HealthLogSize = 512;

        public long Temperature { get; private set; } = -1;
        public long PowerOnHours { get; private set; } = -1;

        public bool ReadSmartData(string deviceId)
        {
            try
            {
                using (SafeFileHandle handle = CreateFile(deviceId, FileAccess.ReadWrite, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, 0, IntPtr.Zero))
                {
                    if (handle.IsInvalid)
                    {
                        return false;
                    }
                    // STORAGE_PROPERTY_QUERY (property id, query type) followed by
                    // STORAGE_PROTOCOL_SPECIFIC_DATA asking for the health log page.
                    byte[] buffer = new byte[8 + ProtocolSpecificDataSize + HealthLogSize];
                    BitConverter.GetBytes(StorageDeviceProtocolSpecificProperty).CopyTo(buffer, 0);
                    BitConverter.GetBytes(ProtocolTypeNvme).CopyTo(buffer, 8);
                    BitConverter.GetBytes(NVMeDataTypeLogPage).CopyTo(buffer, 12);
                    BitConverter.GetBytes(NVME_LOG_PAGE_HEALTH_INFO).CopyTo(buffer, 16);
                    BitConverter.GetBytes(ProtocolSpecificDataSize).CopyTo(buffer, 24);
                    BitConverter.GetBytes(HealthLogSize).CopyTo(buffer, 28);
                    if (!DeviceIoControl(handle, IOCTL_STORAGE_QUERY_PROPERTY, buffer, buffer.Length, buffer, buffer.Length, out int returned, IntPtr.Zero))
                    {
                        return false;
                    }
                    // The answer is STORAGE_PROTOCOL_DATA_DESCRIPTOR (version, size, protocol data)
                    // with the log page behind it: temperature in kelvin at byte 1, power-on hours
                    // from byte 128.
                    int log = 8 + ProtocolSpecificDataSize;
                    Temperature = BitConverter.ToUInt16(buffer, log + 1) - 273;
                    PowerOnHours = (long)BitConverter.ToUInt64(buffer, log + 128);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, FileAccess access, FileShare share, IntPtr security,
            FileMode mode, int flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint ioControlCode, byte[] inBuffer, int inSize,
            byte[] outBuffer, int outSize, out int bytesReturned, IntPtr overlapped);
    }
}
