/*
 * License levels ascend from None 0 to Pro 30, allowing numeric comparison.
 */
namespace Unity.Cloud.Authorization
{
    public enum LicenseLevel {
        None = 0,
        Personal = 10,
        Plus = 20,
        Pro = 30,
    }
} 
