/*
 * Connects to a remote disk share through the Windows WNetUseConnection call in Mpr.dll, then
 * opens that path in Explorer. All the work happens in the Connector constructor. It fills a
 * NETRESOURCE with the remote path and passes it to the native call. Explorer starts only if the
 * call returns zero.
 */
using System;
using System.Runtime.InteropServices;

namespace Authenticator
{
    public class MprWrapper
    {
        /// <summary>
        /// Sequential layout keeps the fields in the declared order for marshalling to the native
        /// call, and the string fields default to empty strings rather than null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName = "";
            public string lpRemoteName = "";
            public string lpComment = "";
            public string lpProvider = "";
        }

        [DllImport("Mpr.dll")]
        public static extern int WNetUseConnection(
            nint hwndOwner,
            NETRESOURCE lpNetResource,
            string? lpPassword,
            string? lpUserID,
            int dwFlags,
            string? lpAccessName,
            string? lpBufferSize,
            string? lpResult);

        public class Connector
        {
            public Connector(string remotePath, string localPath)
            {
                NETRESOURCE netResource = new NETRESOURCE
                {
                    dwType = 1,      // RESOURCETYPE_DISK
                    lpRemoteName = remotePath
                };

                int ret = WNetUseConnection(IntPtr.Zero, netResource, "", "", 24, null, null, null);
                // Any nonzero return code becomes a Win32Exception, whose message comes from that
                // system error code.
                if (ret != 0)
                    throw new System.ComponentModel.Win32Exception(ret);

                // Open Explorer after successful connection
                System.Diagnostics.Process? p = System.Diagnostics.Process.Start("explorer.exe", remotePath);
                if (p != null)
                {
                    // The wait is capped at one second, so the constructor returns whether or not
                    // Explorer has exited.
                    p.WaitForExit(1000);
                }
            }
        }
    }
}
