/*
 * Shared string constants: log file names, the file-name prefixes for HDD and print count data, a
 * WMI error message prefix and a property name.
 */
namespace PCAgent
{
    class PCAgentConstants
    {
        public const string PCSTATUS_LOG_FILENAME = "pcstatuslog_updated.log";
        public const string HDD_LOG_FILE_NAME_PREFIX = "PCHDDSMARTData_";
        public const string ERROR_HAPPENED_WHILE_QUERYING_FOR_WMI = "An error occurred while querying for WMI data: ";
        public const string VENDOR_SPECIFIC_PROPERTY = "VendorSpecific";
        public const string PRINT_COUNT_LOG_FILE_NAME_PREFIX = "PRINTCOUNTLOGData_";

    }
}
