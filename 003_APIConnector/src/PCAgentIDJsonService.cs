/*
 * Stores agent settings as one JSON file under the user's roaming application data and reads them
 * back by property name. The operation type chosen in the constructor decides whether the file is
 * read as IDData or PCLogStatus. GetValue rereads and deserializes the whole file on each call,
 * then looks up a public property by reflection. A missing or unreadable file yields a fresh
 * default instance instead of an error, and Serialize replaces the file's contents with compact
 * JSON through Logger.Write.
 */
using System;
using System.IO;

namespace APIConnector
{
    public class PCAgentIDJsonService : IIDService, IDisposable
    {

        public string filepath = string.Empty;
        /// <summary>
        /// GetDataObject maps only PCAgent_Ids and PCAgent_LastLogStatus; any other value gives a
        /// null data object.
        /// </summary>
        private PCAgentOperationType operationType = PCAgentOperationType.None;
        public PCAgentIDJsonService()
        {
            operationType = PCAgentOperationType.PCAgent_Ids;
            filepath = Path.Combine(HttpClientUtility.GetAppPath(), @"Lanvano-Office\pcagent_ids.json");
        }

        public PCAgentIDJsonService(PCAgentOperationType opertype, string filename)
        {
            operationType = opertype;
            filepath = Path.Combine(HttpClientUtility.GetAppPath(), "Lanvano-Office", filename);
        }

        private T Deserialize<T>()
        {
            try
            {
                return NuGetJsonConverter.DeserializeJsonfile<T>(filepath);
            }
            catch
            {
                // Activator needs a public parameterless constructor on T. This fallback is used
                // for any failure, including malformed JSON.
                return Activator.CreateInstance<T>();
            }
        }

        public void Serialize(object dataObject)
        {
            try
            {
                using (Logger logger = new Logger(filepath))
                {
                    logger.Write(NuGetJsonConverter.SerializeStatusJson(dataObject));
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        public void Dispose()
        {
            
        }

        public object GetValue(string keyName)
        {
            var dataobj = GetDataObject();
            // keyName must match a public property name exactly, including case. An unknown name
            // makes GetProperty return null, and the call then throws NullReferenceException.
            return dataobj.GetType().GetProperty(keyName).GetValue(dataobj);
        }

        public void SetValue(string keyName,string keyValue)
        {
         
        }

        public void SetValues(string[] keyargs)
        {
           
        }

        /// <summary>
        /// Returns true only for a non-empty string or a DateTime other than default(DateTime); any
        /// other property type returns false.
        /// </summary>
        public bool IsKeyExists(string keyName)
        {
            var tempVal = GetValue(keyName);
            bool status = false;
            if(typeof(string) == tempVal.GetType())
            {
                status = !string.IsNullOrEmpty(tempVal.ToString());
            }
            if(typeof(DateTime) == tempVal.GetType())
            {
                status = default(DateTime) != (DateTime)tempVal;
            }
            return status;
        }

        public bool IsFileExists()
        {
            return File.Exists(filepath);
        }

        private BaseData GetDataObject()
        {
            BaseData baseData = null;
            switch(operationType)
            {
                case PCAgentOperationType.PCAgent_Ids:
                    baseData = Deserialize<IDData>();
                    break;
                case PCAgentOperationType.PCAgent_LastLogStatus:
                    baseData = Deserialize<PCLogStatus>();
                    break;
            }
            return baseData;
        }
    }
}
