/*
 * Two render modes with implicit values 0 and 1; reordering changes them.
 */
namespace UiParticles
{
    public enum UiParticleRenderMode
    {
        Billboard,
        StreachedBillboard
    }
}
