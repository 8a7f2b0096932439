/*
 * Screenshot formats Raw 0 and Png 1; an unset value reads Raw.
 */
namespace Unity.Screenshots
{
    public enum ScreenshotType {
        Raw = 0,
        Png = 1,
    }
} 
