/*
 * Presets EndPointData for the staging gateway with its own key, service name and host but the
 * same API path as production; the second constructor runs the defaults first, then replaces both
 * schedule times.
 */
namespace APIConnector
{
    public class StagingEndPoint : EndPointData
    {
        public StagingEndPoint()
        {
            ApiKey = "STAGING_API_KEY_PLACEHOLDER";
            ScheduleTime = "00:00:00";
            ServiceName = "qa1-lmsgw-v1";
            EndPoint = "api.staging-gateway.example";
            RestAPI = "nas-agent/api/v1/data";
            PC_Agent_Service_ScheduleTime = "00:00:00";
        }
        public StagingEndPoint(string scheduleTime, string pcAgentServiceScheduleTime) : this()
        {
            ScheduleTime = scheduleTime;
            PC_Agent_Service_ScheduleTime = pcAgentServiceScheduleTime;
        }
    }
}
