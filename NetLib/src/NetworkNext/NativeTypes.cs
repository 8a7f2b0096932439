using System.Runtime.InteropServices;

namespace NetworkNext
{
    public unsafe static partial class Native
    {
        // Opaque handles: only pointers to these cross into native code.
        [StructLayout(LayoutKind.Sequential)]
        public struct next_server
        {

        };

        [StructLayout(LayoutKind.Sequential)]
        public struct next_client
        {

        };
    }
}
