/*
 * Turns logon and logoff records into LogInOutInfo rows, stamped with the host name and a tenant
 * id read once at construction. The protected helpers find the previous day's session file from
 * the date in sessionfilename and fetch that day's trailing logon entry.
 */
using APIConnector;
using APIConnector.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;

namespace PCInformation.implementations
{
    public class BaseSession
    {
        private string deviceName = string.Empty;
        private string tenantid = string.Empty;
        protected string sessionfilename = string.Empty;
        public BaseSession()
        {
            deviceName = Dns.GetHostName();
            InitializeTenantid();
        }

        public BaseSession(string filename) : this()
        {
            sessionfilename = filename;
        }

        private void InitializeTenantid()
        {
            using (PCAgentIDService idService = new PCAgentIDService())
            {
                tenantid = idService.GetValue(PCAgentIDType.tenant_id.ToString()).ToString();
            }
        }

        /// <summary>
        /// Pairs the login and logout at the same index, so logoutentries must be at least as long
        /// as loginentries or indexing throws; pairs where either time is default are skipped.
        /// </summary>
        public virtual List<LogInOutInfo> Compute(List<LogData> loginentries, List<LogData> logoutentries)
        {
            List<LogInOutInfo> lstLIOInfo = new List<LogInOutInfo>();
            for (int index = 0; index < loginentries.Count; index++)
            {
                DateTime logout;
                if ((default(DateTime) == loginentries[index].log_time) || (default(DateTime) == logoutentries[index].log_time))
                {
                    continue;
                }

                // A same-day logout earlier than or equal to the login is clamped to the login
                // time. Example: login 10:00 and logout 09:00 give a session ending at 10:00. A
                // logout on another date is kept.
                if ((loginentries[index].log_time.Date == logoutentries[index].log_time.Date) &&
                    (loginentries[index].log_time.TimeOfDay >= logoutentries[index].log_time.TimeOfDay))
                {
                    logout = loginentries[index].log_time;
                }
                else
                {
                    logout = logoutentries[index].log_time;
                }

                lstLIOInfo.Add(new LogInOutInfo()
                {
                    user_name = loginentries[index].user_id,
                    system_name = deviceName,
                    logged_in_time = loginentries[index].log_time,
                    logged_out_time = logout,
                    logging_date = logout,
                    tenant_id = tenantid
                });
            }
            return lstLIOInfo;
        }

        protected LogData GetPreviousDayLoginEntry()
        {
            try
            {
                var logdatas = NuGetJsonConverter.DeserializeJsonfile<List<LogData>>(GetPreviousDaySessionfile(), true);
                // Only a trailing logon is returned; otherwise, or on any read error, the result
                // is a Logon entry with a default log_time, which Compute skips.
                if (logdatas[logdatas.Count - 1].type.ToLower().Equals("logon"))
                {
                    return logdatas[logdatas.Count - 1];
                }
            }
            catch (Exception) { }

            return new LogData
            {
                type = "Logon"
            };
        }

        protected DateTime GetDateFormat(string sessionfname)
        {
            var datestr = Path.GetFileNameWithoutExtension(sessionfname);
            return DateTime.ParseExact(datestr.Substring(datestr.LastIndexOf('_') + 1), "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        protected string GetPreviousDaySessionfile()
        {
            // Needs sessionfilename from the filename constructor, since with the parameterless
            // one it is empty and the parse throws. AddDays handles month and year rollover.
            var loggedDate = GetDateFormat(sessionfilename).AddDays(-1);
            var sessionFileName = string.Format("{0}{1}{2:00}{3:00}.json", HttpClientUtility.GetSessionFilePrefix(), loggedDate.Year, loggedDate.Month, loggedDate.Day);
            return Path.Combine(HttpClientUtility.GetAppDataPath(), sessionFileName);
        }
    }
}
