/*
 * Builds the session report in a SessionModel with the file path and a logged date. It locates the
 * session file to send, computes login and logout rows from it, and puts the first result of a
 * SessionLogoff built on the same file at the front. GetLogStatus reads the last reported time
 * from the current user's registry, and GetSessionfile walks forward to the first listed day file.
 * GetSessionValidateState sets sessionFilename, prevDaySession and loggedDate, and Compute relies
 * on all three.
 */
using APIConnector;
using APIConnector.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace PCInformation.implementations
{
    public class SessionLogCompute : IPCItemsInfo
    {
        /// <summary>
        /// A plain BaseSession reads the host name and tenant id on construction; Compute may
        /// replace it.
        /// </summary>
        BaseSession baseSession = new BaseSession();
        private SessionLogoff prevDaySession;
        private string sessionFilename = string.Empty;
        private DateTime loggedDate = DateTime.Now;
        private const int previousDay = -1;
        public List<LogInOutInfo> Compute()
        {
            List<LogData> lstLogon = null;
            List<LogData> lstLogoff = null;
            try
            {
                var logdatas = NuGetJsonConverter.DeserializeJsonfile<List<LogData>>(sessionFilename, true);
                lstLogon = logdatas.FindAll(item => item.type.ToLower().Equals("logon"));
                lstLogoff = logdatas.FindAll(item => item.type.ToLower().Equals("logoff"));
                // With equal counts and a first entry of logon, BaseSession is used on this file;
                // unequal counts use Sessionlogon. Equal counts starting with a logoff keep
                // whatever baseSession already holds.
                if (lstLogon.Count == lstLogoff.Count && (logdatas[0].type.ToLower().Equals("logon")))
                {
                    baseSession = new BaseSession(sessionFilename);
                }
                else if (lstLogon.Count != lstLogoff.Count)
                {
                    baseSession = new Sessionlogon(sessionFilename);
                }
            }
            catch (Exception)
            {
                // A missing, unreadable or empty file, where logdatas[0] throws, gives empty
                // lists. The current-day part is then empty, but the previous-day result is still
                // added.
                lstLogon = new List<LogData>();
                lstLogoff = new List<LogData>();
            }
            var currentdaySessions = baseSession.Compute(lstLogon, lstLogoff);
            // prevDaySession is only set by GetSessionValidateState; calling Compute before that
            // throws.
            var prevDaysession = prevDaySession.Compute();

            if (0 < prevDaysession.Count)
            {
                currentdaySessions.Insert(0, prevDaysession[0]);
            }

            return currentdaySessions;
        }

        public object GetPCItems()
        {
            PostMessageUpdated postMessage = GetLogStatus();
            return new SessionModel(GetSessionData(postMessage.LoggedTime),
                sessionFilename, loggedDate);
        }

        private List<LogInOutInfo> GetSessionData(DateTime loggedTime)
        {
            var validate = GetSessionValidateState(loggedTime);
            var sessionInfo = new List<LogInOutInfo>();
            try
            {
                if (HDDValidationState.NotValid != validate)
                {
                    sessionInfo = Compute();
                }
            }
            catch (Exception)
            {
                // If Compute throws, the stored time becomes loggedDate and no sessions are
                // reported.
                loggedDate = loggedTime;
            }

            return sessionInfo;
        }

        private HDDValidationState GetSessionValidateState(DateTime loggedTime)
        {
            HDDValidationState validationState = HDDValidationState.IsValid;

            try
            {
                sessionFilename = GetSessionfile(loggedTime);
                prevDaySession = new SessionLogoff(sessionFilename);

                string datestr = Path.GetFileNameWithoutExtension(sessionFilename);
                datestr = datestr.Substring(datestr.LastIndexOf('_') + 1);
                loggedDate = DateTime.ParseExact(datestr, "yyyyMMdd", CultureInfo.InvariantCulture);
                loggedDate = new DateTime(loggedDate.Year, loggedDate.Month, loggedDate.Day, 23, 59, 59);
                // The file's day at 23:59:59 is replaced by the stored time when the file has an
                // earlier date, or the same date with an earlier stored time. Example: a stored
                // 08:00 on the file's own day gives 08:00 that day, while a file two days later
                // keeps 23:59:59.
                if (default(DateTime) != loggedTime && loggedDate.Date < loggedTime.Date)
                {
                    loggedDate = loggedTime;
                }

                if (loggedDate.Date == loggedTime.Date
                    && loggedDate.TimeOfDay > loggedTime.TimeOfDay)
                {
                    loggedDate = loggedTime;
                }

                NuGetJsonConverter.DeserializeJsonfile<List<LogData>>(sessionFilename, true);
            }
            catch (Exception)
            {
                validationState = HDDValidationState.NotValid;
            }
            return validationState;
        }

        private string GetSessionfile(DateTime loggedTime)
        {
            var filedata = HttpClientUtility.GetSessionfilteredfiles();
            if (default(DateTime) == loggedTime)
            {
                // With no stored time the first filtered file is used; an empty list throws into
                // the caller's catch, giving NotValid.
                return filedata[0];
            }
            var dayFileName = string.Format("{0}{1}{2:00}{3:00}.json",
                HttpClientUtility.GetSessionFilePrefix(), loggedTime.Year, loggedTime.Month, loggedTime.Day);

            // The same forward day-by-day walk as the print-count search, under the app data path
            // and the session prefix.
            if (!filedata.Contains(Path.Combine(HttpClientUtility.GetAppDataPath(), dayFileName)))
            {
                loggedTime = loggedTime.AddDays(1);
                if (loggedTime < DateTime.Now)
                {
                    loggedDate = loggedTime;
                    return GetSessionfile(loggedTime);
                }
                else
                {
                    return string.Empty;
                }
            }

            return Path.Combine(HttpClientUtility.GetAppDataPath(), dayFileName);
        }

        private PostMessageUpdated GetLogStatus()
        {
            PostMessageUpdated postMessageUpdated = null;
            string[] timeParts = "23:59:59".Split(':');
            DateTime logDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(timeParts[0]), int.Parse(timeParts[1]), int.Parse(timeParts[2]));

            using (PCAgentIDService idService = new PCAgentIDService(Microsoft.Win32.Registry.CurrentUser,
                HttpClientUtility.GetCurrentUserRegPath()))
            {
                postMessageUpdated = NuGetJsonConverter.DeserializeJsonstring<PostMessageUpdated>(idService.GetValue(PCAgentIDType.sessionchange_updated.ToString()).ToString());
                if (null == postMessageUpdated)
                {
                    postMessageUpdated = new PostMessageUpdated();
                }
            }

            // A stored time of exactly 23:59:59 moves to the next day, so the file search starts
            // there.
            if (default(DateTime) != postMessageUpdated.LoggedTime && postMessageUpdated.LoggedTime.Hour == logDateTime.Hour
                && postMessageUpdated.LoggedTime.Minute == logDateTime.Minute && postMessageUpdated.LoggedTime.Second == logDateTime.Second)
            {
                postMessageUpdated.LoggedTime = postMessageUpdated.LoggedTime.AddDays(1);
            }

            return postMessageUpdated;
        }
    }
}
