/*
 * Presets EndPointData for the production gateway: the parameterless constructor fills in the key,
 * service name, host and API path, and the second constructor runs it through this() before
 * overwriting only the two schedule times.
 */
namespace APIConnector
{
    public class ProdEndPoint:EndPointData
    {
        public ProdEndPoint()
        {
            ApiKey = "PROD_API_KEY_PLACEHOLDER";
            ScheduleTime = "00:00:00";
            ServiceName = "lmsgw-v1";
            EndPoint = "api.cloud-gateway.example";
            RestAPI = "nas-agent/api/v1/data";
            PC_Agent_Service_ScheduleTime = "00:00:00";
        }
        public ProdEndPoint(string scheduleTime, string pcAgentServiceScheduleTime):this()
        {
            this.ScheduleTime = scheduleTime;
            this.PC_Agent_Service_ScheduleTime = pcAgentServiceScheduleTime;
        }
    }
}
