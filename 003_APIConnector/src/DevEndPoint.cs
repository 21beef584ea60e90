/*
 * Supplies the development endpoint settings: the parameterless constructor sets every field, and
 * the two-argument constructor runs it first and then replaces only the two schedule times.
 */
namespace APIConnector
{
    public class DevEndPoint : EndPointData
    {
        public DevEndPoint() {
            ApiKey = "CMJThbIkUJJEkEKLYx107g==";
            ScheduleTime = "00:00:00";
            ServiceName = "qa2-lmsgw-v1";
            EndPoint = "agent-api.example";
            RestAPI = "nas-agent/api/v1/data";
            PC_Agent_Service_ScheduleTime = "00:00:00";
        }
        public DevEndPoint(string scheduleTime, string pcAgentServiceScheduleTime) : this() {
            ScheduleTime = scheduleTime;
            PC_Agent_Service_ScheduleTime = pcAgentServiceScheduleTime;
        }
    }
}
