/*
 * Measured latency to one region in milliseconds, set through the constructor.
 */
namespace GameLogic.WebService.Model
{
    public class LatencyInfo
    {
        public string region;
        public int latencyInMS;

        public LatencyInfo(string region, int latencyInMS) {
            this.region = region;
            this.latencyInMS = latencyInMS;
        }
    }
}
