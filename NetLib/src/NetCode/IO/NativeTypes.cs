using System.Runtime.InteropServices;

namespace NetCode.IO
{
    public unsafe static partial class Native
    {
        // Opaque handles: only pointers to these cross into native code.
        [StructLayout(LayoutKind.Sequential)]
        public struct netcode_server
        {

        };

        [StructLayout(LayoutKind.Sequential)]
        public struct netcode_client
        {

        };
    }
}
