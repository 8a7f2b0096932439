/*
 * Explicit-valued enums for report event levels and appearance hints; default values are Info and
 * Normal.
 */
namespace Unity.Cloud.UserReporting
{
    public enum UserReportEventLevel {
        Info = 0,
        Success = 1,
        Warning = 2,
        Error = 3,
    }
} 


namespace Unity.Cloud.UserReporting
{
    public enum UserReportAppearanceHint {
        Normal = 0,
        Landscape = 1,
        Portrait = 2,
        Large = 3,
    }
} 
