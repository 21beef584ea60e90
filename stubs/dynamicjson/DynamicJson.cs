// Stand-in for Codeplex.Data.DynamicJson, which no registry serves: Parse hands on to
// Newtonsoft.Json and returns the object as dynamic, whose members convert to strings.
namespace Codeplex.Data
{
    public static class DynamicJson
    {
        public static dynamic Parse(string json)
        {
            return Newtonsoft.Json.Linq.JObject.Parse(json);
        }
    }
}
