using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using GameLogic.Utility;
using GameLogic.WebService.Model;

namespace BradeVik.KillerQueenX.Utility
{
    /// <summary>
    /// Measures the round trip to each region's endpoint (RegionEndpoints) with an echo request.
    /// The pings run in the background; Update, called each frame, hands a finished round to the
    /// callbacks waiting for it. A region that does not answer in time gets no entry.
    /// </summary>
    public class PingUtility
    {
        public const int TimeoutMS = 1000;

        /// <summary>
        /// The regions' stand-in on this machine; while set, it is pinged in place of each
        /// region's host. A start may point it elsewhere, or clear it to ping the hosts.
        /// </summary>
        public static string endpointHost = "127.0.0.1";

        private List<LatencyInfo> latencyInfo = new List<LatencyInfo>();
        private List<Action<List<LatencyInfo>>> callbacks = new List<Action<List<LatencyInfo>>>();
        private Task<LatencyInfo>[] pings;

        /// <summary>
        /// Calls back with the latency to every region that answered. With useLastResults a round
        /// already measured is given at once, unless the alwaysPing cvar asks for a new one.
        /// </summary>
        public void Start(Action<List<LatencyInfo>> callback, bool useLastResults)
        {
            var cvars = GameManager.GMInstance.cvars;
            if (useLastResults && latencyInfo.Count > 0 && !cvars.alwaysPing)
            {
                callback(latencyInfo);
                return;
            }

            callbacks.Add(callback);
            if (pings == null)
            {
                pings = RegionEndpoints.GetEndpoints().Select(endpoint => Measure(endpoint, cvars.failPings)).ToArray();
            }
        }

        public void Update()
        {
            if (pings == null || !pings.All(ping => ping.IsCompleted))
            {
                return;
            }

            latencyInfo = pings.Select(ping => ping.Result).Where(info => info != null).ToList();
            pings = null;
            var waiting = callbacks;
            callbacks = new List<Action<List<LatencyInfo>>>();
            foreach (var callback in waiting)
            {
                callback(latencyInfo);
            }
        }

        public List<LatencyInfo> GetLatencyInfo()
        {
            return latencyInfo;
        }

        /// <summary>
        /// With fail set (the --fail-pings option) the region is taken as not answering.
        /// </summary>
        private static async Task<LatencyInfo> Measure(RegionEndpoint endpoint, bool fail)
        {
            if (fail)
            {
                return null;
            }

            try
            {
                using (var ping = new Ping())
                {
                    PingReply reply = await ping.SendPingAsync(endpointHost ?? endpoint.endpoint, TimeoutMS);
                    return reply.Status == IPStatus.Success ? new LatencyInfo(endpoint.region, (int)reply.RoundtripTime) : null;
                }
            }
            catch (PingException)
            {
                return null;
            }
        }
    }
}
