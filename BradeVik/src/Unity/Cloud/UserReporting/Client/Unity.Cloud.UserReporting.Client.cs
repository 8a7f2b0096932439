/*
 * Explicit values 0 to 2; a default value reads as Automatic.
 */
namespace Unity.Cloud.UserReporting.Client
{
    public enum MetricsGatheringMode {
        Automatic = 0,
        Manual = 1,
        Disabled = 2,
    }
} 
