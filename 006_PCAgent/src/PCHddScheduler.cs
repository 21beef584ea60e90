using APIConnector;
using PCAgent.Interfaces;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace PCAgent
{
    /// <summary>
    /// This class is used to log the PC HDD SMART Information
    /// </summary>
    class PCHddScheduler
    {
        /// <summary>
        /// Cleared by StopScheduler so that a pending delayed run does nothing.
        /// </summary>
        bool schedulerStatus = false;

        List<PCHddClientController> listOfPcHddClientController = new List<PCHddClientController>();

        public virtual void StartScheduler()
        {
            schedulerStatus = true;
            InvokePCHddPost();
        }

        public void StopScheduler()
        {
            schedulerStatus = false;
            Dispose();
        }

        //This method will invoke the PC detail information for every day
        public void InvokePCHddPost()
        {
            if (!schedulerStatus)
                return;
            // Cleanup runs on every tick, even when today's data already exists.
            RemoveOldHDDJsonfiles();  //This method will identify its outdated Smart_HDD_Data Json file and deletes it.
            RemoveWrapperAppfiles();  //This method will identify its outdated (or) deleted wrapper application and deletes it.
            RemoveOldPollingJsonfiles();  //This method will identify its outdated PollingData Json files and deletes it as per 60 Days Policy
            if (!IsPCHddPosted())
            {
                LogHddInformation();  //this is main method to calulate the data and write it to the SMART HDD JSON file.
            }

            // Each run schedules the next one; a run that started after StopScheduler does not
            // reschedule.
            InitializeScheduler();
        }
        //This method calculates the data and writes it to the SMART HDD JSON file.
        protected void PostPCHddInformation()
        {
            PCHddClientController pcHddClientController = new PCHddClientController();
            pcHddClientController.clientProcessCompletedEvent += PcHddClientController_clientProcessCompletedEvent;
            listOfPcHddClientController.Add(pcHddClientController);
            pcHddClientController.PostPCHddInformation();
        }

        private void PcHddClientController_clientProcessCompletedEvent(PCHddClientController pcHddClientController)
        {
            pcHddClientController.clientProcessCompletedEvent -= PcHddClientController_clientProcessCompletedEvent;
            pcHddClientController.Dispose();
            listOfPcHddClientController.Remove(pcHddClientController);
            RemoveWrapperAppfiles();  //This method will identify its outdated (or) deleted wrapper application and deletes it.
        }

        private void InitializeScheduler()
        {
            if (!schedulerStatus)
                return;
            // The schedule time must be "H:m:s". A missing part or a bad number throws and stops
            // scheduling.
            string[] time = (AppConfiguration.GetInstance()).PCHddDataInformations.PC_Agent_Service_ScheduleTime.Split(':');
            DateTime now = DateTime.Now;
            DateTime date = new DateTime(now.Year, now.Month, now.Day, int.Parse(time[0]), int.Parse(time[1]), int.Parse(time[2]));
            TimeSpan ts;
            // If today's time has already passed, the next run is tomorrow at that time. For
            // example, at 10:00 with 09:30 configured, the delay is 23.5 hours.
            if (date > System.DateTime.Now)
                ts = date - System.DateTime.Now;
            else
            {
                date = date.AddDays(1);
                ts = date - System.DateTime.Now;
            }
            //Execute at the above date; each run schedules the next one
            Task.Delay(ts).ContinueWith((x) => InvokePCHddPost());
        }

        //This method will identify its already posted or not and it will give correct response based on scheduler time
        protected bool IsPCHddPosted()
        {
            bool isPosted = false;
            string[] time = (AppConfiguration.GetInstance()).PCHddDataInformations.PC_Agent_Service_ScheduleTime.Split(':');
            DateTime now = DateTime.Now;
            DateTime date = new DateTime(now.Year, now.Month, now.Day, int.Parse(time[0]), int.Parse(time[1]), int.Parse(time[2]));
            // The name follows the pattern PCHDDSMARTData_yyyyMMdd.json using today's date, for
            // example PCHDDSMARTData_20240105.json.
            var currentdate = string.Format("{0}{1}{2:00}{3:00}.json", PCAgentConstants.HDD_LOG_FILE_NAME_PREFIX, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            // Before today's scheduled time the data counts as posted, so nothing runs early.
            isPosted = (date > System.DateTime.Now);
            if (!isPosted)
            {
                isPosted = (date <= System.DateTime.Now && File.Exists(Path.Combine(HttpClientUtility.GetCommonLocationPath(), currentdate)));
            }
            return isPosted;
        }

        public void Dispose()
        {
        }

        //This method will identify its outdated Smart_HDD_Data Json file and deletes it.
        private void RemoveOldHDDJsonfiles()
        {
            try
            {
                var files = Directory.GetFiles(HttpClientUtility.GetCommonLocationPath()).Where(path => Regex.IsMatch(Path.GetFileName(path), HttpClientUtility.GetHDDFilePrefix()));
                foreach (var fileName in files)
                {
                    string dateInfo = Path.GetFileNameWithoutExtension(fileName);
                    // The date is the text after the last '_'. Names that do not parse are
                    // skipped.
                    string dateText = dateInfo.Substring(dateInfo.LastIndexOf('_') + 1);
                    try
                    {
                        var fileCreated = DateTime.ParseExact(dateText, "yyyyMMdd", CultureInfo.InvariantCulture).Date;
                        // Deletes files dated 5 or more days ago. For example, on the 10th a file
                        // from the 5th is removed.
                        if (fileCreated <= System.DateTime.Now.Date.AddDays(-5))
                        {
                            // Directory.GetFiles already returns full paths, so Path.Combine
                            // returns fileName unchanged.
                            File.Delete(Path.Combine(HttpClientUtility.GetCommonLocationPath(), fileName));
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            catch
            {
                //any exceptions while deleting the old file is out of scope of this project.
            }
        }
        //This method will identify its outdated (or) deleted wrapper application and deletes it.
        private void RemoveWrapperAppfiles()
        {
            try
            {
                foreach (string fileName in Directory.GetFiles(HttpClientUtility.GetCommonLocationPath()))
                {
                    // Any file whose name contains "wrapper" is deleted, regardless of age.
                    if (Path.GetFileNameWithoutExtension(fileName).ToLower().Contains("wrapper"))
                    {
                        File.Delete(fileName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        protected void LogHddInformation()
        {
            //This is to detect all the HDD SMART Classes available with the application
            List<HddReaderBaseClass> instanceList = new List<HddReaderBaseClass>();
            // Every concrete HddReaderBaseClass subclass in this assembly is created through its
            // parameterless constructor.
            foreach (var curType in Assembly.GetAssembly(typeof(HddReaderBaseClass)).GetTypes().Where(myType => myType.IsClass && !myType.IsAbstract && myType.IsSubclassOf(typeof(HddReaderBaseClass))))
            {
                instanceList.Add((HddReaderBaseClass)Activator.CreateInstance(curType));
            }
            // The reverse order is only the reverse of the reflection order, which the runtime
            // does not guarantee.
            instanceList.Reverse();//This is to changed the list just to do logging from the end
            foreach (var item in instanceList)//Do logging using SMART_HDD_Data.JSON file , this will log only missing validation.
            {
                item.LogHddInformation();
            }
            RemoveWrapperAppfiles();
        }

        //This method will identify its outdated PollingData Json files and deletes it as per 60 Days Policy
        private void RemoveOldPollingJsonfiles()
        {
            try
            {
                var files = Directory.GetFiles(HttpClientUtility.GetCommonLocationPath()).Where(path => Regex.IsMatch(Path.GetFileName(path), HttpClientUtility.GetPollingFilePrefix()));
                foreach (var fileName in files)
                {
                    string dateInfo = Path.GetFileNameWithoutExtension(fileName);
                    string dateText = dateInfo.Substring(dateInfo.LastIndexOf('_') + 1);
                    try
                    {
                        var fileCreated = DateTime.ParseExact(dateText, "yyyyMMdd", CultureInfo.InvariantCulture).Date;
                        // Same rule with a 60-day limit: a file dated exactly 60 days ago is
                        // deleted.
                        if (fileCreated <= System.DateTime.Now.Date.AddDays(-60))
                        {
                            File.Delete(Path.Combine(HttpClientUtility.GetCommonLocationPath(), fileName));
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            catch
            {
                //any exceptions while deleting the old file is out of scope of this project.
            }
        }

    }
}
