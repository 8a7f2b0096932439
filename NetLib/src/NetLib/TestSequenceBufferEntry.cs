/*
 * Minimal class with a parameterless constructor, so it meets SequenceBuffer's element
 * constraints.
 */
namespace NetLib
{
    public class TestSequenceBufferEntry
    {
        public int sequence;
    }
}
