using System.Runtime.InteropServices;

namespace PCAgent.Model
{
    /// <summary>
    /// ATA SMART attribute ids. Lower-cased, a member name equals the HDDSMARTData property name
    /// without underscores.
    /// </summary>
    public enum SmartAttributeType : byte
    {
        ReadErrorRate = 0x01,
        ThroughputPerformance = 0x02,
        SpinUpTime = 0x03,
        StartStopCount = 0x04,
        ReallocatedSectorsCount = 0x05,
        SeekErrorRate = 0x07,
        SeekTimePerformance = 0x08,
        PowerOnHoursPOH = 0x09,
        SpinRetryCount = 0x0A,
        PowerCycleCount = 0x0C,
        ReportedUncorrectableErrors = 0xBB,
        AirflowTemperature = 0xBE,
        Temperature = 0xC2,
        CurrentPendingSectorCount = 0xC5,
        UncorrectableSectorCount = 0xC6,
        FreeFallProtection = 0xFE
    }

    /// <summary>
    /// One 12-byte attribute record of the ATA SMART data: id, flags, current and worst value,
    /// six raw bytes and a reserved byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SmartAttribute
    {
        public SmartAttributeType AttributeType;
        public ushort Flags;
        public byte Current;
        public byte Worst;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] VendorData;
        public byte Reserved;

        /// <summary>
        /// The raw value, little-endian over the six raw bytes.
        /// </summary>
        public long Value
        {
            get
            {
                long value = 0;
                for (int i = (VendorData?.Length ?? 0) - 1; i >= 0; i--)
                {
                    value = (value << 8) | VendorData[i];
                }
                return value;
            }
        }
    }
}
