// Stand-in for the SkyView PDF signature COM component (SkyViewCOMLib), an outside component that
// cannot be had here. Only the members TSVerification calls: it opens a file that exists and
// reports no signatures, so the program builds and its code can be followed.
using System.IO;

namespace SkyViewCOMLib
{
    public enum SVErrCode
    {
        SVERR_NOERROR = 0,
        SVERR_TARGET_OPEN_ERR = 1,
        SVERR_RESET = 2,
        SVERR_DOC_OPEN_ERR = 3
    }

    public enum svsStatus
    {
        SVS_UNKNOWN = 0,
        SVS_VALID = 1,
        SVS_INVALID = 2
    }

    public enum svTimestampStatus
    {
        SVTS_UNKNOWN,
        SVTS_VALID,
        SVTS_NOTTAMPERED,
        SVTS_NETWORK_ERROR,
        SVTS_TIMEOUT,
        SVTS_TIMEOUTCHAIN,
        SVTS_UNTRUSTEDCERTICATION,
        SVTS_NOTATSERVER,
        SVTS_INVALIDSIGNATURE,
        SVTS_WRONGHASHVALUE,
        SVTS_BROKENTIMESTAMP,
        SVTS_UNACCEPTABLE_POLICY,
        SVTS_POLICY_SIGNATURE_INVALID
    }

    public enum vts
    {
        VTS_SYSTEM_TIME = 0
    }

    public class SPSignatureVerifyPreference
    {
        public short VerifyTimeFlag { get; set; }
    }

    public class SPTimestampInfo
    {
        public short status { get; set; }
        public object tsacert { get; set; }
    }

    public class SPSignatureVerifyStatus
    {
        public int status { get; set; }
        public string VerifyTime { get; set; } = "";
        public int VerifyTimeStatus { get; set; }
        public string SignTime { get; set; } = "";
        public int SignTimeStatus { get; set; }
        public SPTimestampInfo TimestampInfo { get; set; }
    }

    public class SkyViewControl
    {
        public int Open(string fileName, string password, int flags)
        {
            return File.Exists(fileName) ? (int)SVErrCode.SVERR_NOERROR : (int)SVErrCode.SVERR_TARGET_OPEN_ERR;
        }

        public int GetSigCount(out int count)
        {
            count = 0;
            return (int)SVErrCode.SVERR_NOERROR;
        }

        public int GetSigStatusEx(int index, SPSignatureVerifyPreference preference, out SPSignatureVerifyStatus status)
        {
            status = null;
            return (int)SVErrCode.SVERR_DOC_OPEN_ERR;
        }

        public void Close()
        {
        }
    }
}
