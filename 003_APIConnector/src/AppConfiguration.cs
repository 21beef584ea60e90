/*
 * Builds, once per instance, the endpoint settings the API client uses. The constructor reads an
 * environment name and two schedule times from the per-user registry key through PCAgentIDService,
 * and the environment name picks which EndPointData subclass is created with those times.
 * GetInstance keeps one shared instance, and the three public properties all hand out that same
 * endpoint object. Registry values are read only at construction, so an instance that already
 * exists does not see later changes.
 */
using Microsoft.Win32;
using System;

namespace APIConnector
{
    public class AppConfiguration
    {
        /// <summary>
        /// Set by GetInstance; it stays null until the first call.
        /// </summary>
        private static AppConfiguration appConfiguration;

        private AppConfigurationData configData;

        /// <summary>
        /// Get unique instance of <see cref="AppConfiguration"/>
        /// </summary>
        /// <returns></returns>
        public static AppConfiguration GetInstance()
        {
            // The first call creates and keeps the instance, and every later call returns it
            // unchanged.
            if (appConfiguration == null)
            {
                appConfiguration = new AppConfiguration();                
            }

            return appConfiguration;
        }
        /// <summary>
        /// The constructor is public, so code that calls new gets a separate instance that rereads
        /// the registry, apart from the shared one.
        /// </summary>
        public AppConfiguration()
        {
            ReadAppConfiguration();
        }
        private void ReadAppConfiguration()
        {
            try
            {
                string environment = "Prod";
                string format = @"hh\:mm\:ss";
                string scheduleTime = "00:00:00";
                string pc_agent_servicefilerun = "00:00:00";
                // Any exception raised while reading or converting these values lands in the catch
                // below, which discards whatever was read and uses ProdEndPoint's parameterless
                // constructor instead.
                using (PCAgentIDService idService = new PCAgentIDService(Registry.CurrentUser, HttpClientUtility.GetCurrentUserRegPath()))
                {
                    environment = idService.GetValue("endpoint").ToString();
                    scheduleTime = idService.GetValue("scheduletime").ToString();
                    pc_agent_servicefilerun = idService.GetValue("pc_agent_service_scheduletime").ToString();
                    TimeSpan timeobj;
                    // Only text that matches hh:mm:ss exactly is kept; the parsed TimeSpan is
                    // discarded and the string is passed on. For example "1:30" has no seconds
                    // part, so it fails the parse and becomes "00:00:00".
                    if (!TimeSpan.TryParseExact(scheduleTime, format, null, out timeobj) || scheduleTime == "")
                    {
                        scheduleTime = "00:00:00";
                    }
                    TimeSpan timeObj4service;
                    if (!TimeSpan.TryParseExact(pc_agent_servicefilerun, format, null, out timeObj4service) || pc_agent_servicefilerun == "")
                    {
                        pc_agent_servicefilerun = "00:00:00";
                    }
                }

                // Matching is case-insensitive, so "DEV" and "Dev" both select DevEndPoint. An
                // unrecognised name such as "test" falls to the default branch and gets
                // ProdEndPoint with the times that were read.
                switch (environment.ToLower())
                {
                    case "dev":
                        configData = new AppConfigurationData
                        {
                            PCEndPoint = new DevEndPoint(scheduleTime,pc_agent_servicefilerun)
                        };
                        break;
                    case "staging":
                        configData = new AppConfigurationData
                        {
                            PCEndPoint = new StagingEndPoint(scheduleTime, pc_agent_servicefilerun)
                        };
                        break;
                    case "prod":
                        configData = new AppConfigurationData
                        {
                            PCEndPoint = new ProdEndPoint(scheduleTime, pc_agent_servicefilerun)
                        };
                        break;
                    default:
                            configData = new AppConfigurationData
                        {
                            PCEndPoint = new ProdEndPoint(scheduleTime, pc_agent_servicefilerun)
                        };
                        break;
                }
            }
            catch
            {
                configData = new AppConfigurationData
                {
                    PCEndPoint = new ProdEndPoint()
                };
            }
        }

        /// <summary>
        /// PCStatus, PCOperational and PCHddDataInformations all return the same
        /// configData.PCEndPoint object, so a change made through one is seen through the others.
        /// </summary>
        public EndPointData PCStatus
        {
            get
            {
                return configData.PCEndPoint;
            }
        }

        public EndPointData PCOperational
        {
            get
            {
                return configData.PCEndPoint;
            }
        }

        public EndPointData PCHddDataInformations
        {
            get
            {
                return configData.PCEndPoint;
            }
        }
    }
}
