/*
 * Static catalogue of GameLift service regions, each entry pairing a display name, a region code
 * and a host name. The static constructor fills the list once, before first use. GetEndpoints
 * returns that same mutable list, so a change made by one caller is seen by every other caller.
 */
using System.Collections.Generic;

namespace GameLogic.Utility
{
    public class RegionEndpoint
    {
        public string name;
        public string region;
        public string endpoint;
    }

    public static class RegionEndpoints
    {
        public static List<RegionEndpoint> endpoints = new List<RegionEndpoint>();

        static RegionEndpoints()
        {
            // Entries keep this insertion order, which is the order GetEndpoints returns.
            AddEndpoint("US East (Ohio)", "us-east-2", "gamelift.us-east-2.amazonaws.com");
            AddEndpoint("US West (N. California)", "us-west-1", "gamelift.us-west-1.amazonaws.com");
            AddEndpoint("Canada (Central)", "ca-central-1", "gamelift.ca-central-1.amazonaws.com");
            AddEndpoint("EU (London)", "eu-west-2", "gamelift.eu-west-2.amazonaws.com");
            AddEndpoint("EU (Frankfurt)", "eu-central-1", "gamelift.eu-central-1.amazonaws.com");
            AddEndpoint("Asia Pacific (Sydney)", "ap-southeast-2", "gamelift.ap-southeast-2.amazonaws.com");
            AddEndpoint("Asia Pacific (Tokyo)", "ap-northeast-1", "gamelift.ap-northeast-1.amazonaws.com");
            AddEndpoint("South America (Sao Paulo)", "sa-east-1", "gamelift.sa-east-1.amazonaws.com");
        }

        public static List<RegionEndpoint> GetEndpoints()
        {
            return endpoints;
        }

        static void AddEndpoint(string name, string region, string endpoint)
        {
            endpoints.Add(new RegionEndpoint() { name = name, region = region, endpoint = endpoint });
        }
    }
}
