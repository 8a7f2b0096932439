using System.Collections.Generic;
using System.Linq;
using BradeVik.KillerQueenX.Utility;
using GameLogic.Utility;
using GameLogic.WebService.Model;
using Xunit;

namespace Tests.Client
{
    /// <summary>
    /// Region select: PingUtility measures every region at its stand-in on this machine
    /// (PingUtility.endpointHost), and the region picked is kept in the player's preferences.
    /// </summary>
    [Collection("Working directory")]
    public class RegionSelectTests
    {
        [Fact]
        public void EveryRegionIsMeasuredOnThisMachineAndThePickedRegionIsKept()
        {
            GameManager gameManager = ClientRun.Started();
            List<LatencyInfo> measured = null;
            gameManager.pingUtility.Start(latencies => measured = latencies, false);
            for (int frame = 0; frame < 300 && measured == null; frame++)
            {
                System.Threading.Thread.Sleep(10);
                ClientRun.Steps(1);
            }

            List<RegionEndpoint> regions = RegionEndpoints.GetEndpoints();
            Assert.Equal(regions.Select(r => r.region), measured.Select(l => l.region));
            Assert.All(measured, l => Assert.InRange(l.latencyInMS, 0, PingUtility.TimeoutMS));

            // A later ask takes the round already measured.
            List<LatencyInfo> again = null;
            gameManager.pingUtility.Start(latencies => again = latencies, true);
            Assert.Same(measured, again);

            // As RegionSelect does on a click, and the main menu's panel on closing.
            RegionManager.RemoveAllPreferredRegions();
            RegionManager.AddPreferredRegion(regions[3]);
            RegionManager.AddPreferredRegion(regions[3]);
            RegionManager.StorePreferredRegions();
            Assert.Equal(regions[3].region, PlatformPlayerPrefs.GetString("regionSelect.preferredRegion"));
        }
    }
}
