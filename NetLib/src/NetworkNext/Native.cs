/*
 * Declares the managed bindings to the native next library: result codes, log levels, the init
 * config, packet callback delegates, and create, update, send, session and destroy calls for
 * servers and clients. next_init takes a next_config filled on the managed side and runs before
 * servers or clients are created, with next_term closing use of the library. Servers and clients
 * receive packets through the delegate given at creation and are driven by calling their update
 * function repeatedly until destroy.
 */
using System;
using System.Runtime.InteropServices;

namespace NetworkNext
{
    public unsafe static partial class Native
    {
        #region NetworkNext
        /// <summary>
        /// Native library name shared by every import in this region.
        /// </summary>
        private const string LIB = "next";

        /// <summary>
        /// Success is 0 and failure -1, unlike netcode-io where OK is 1; a next_init result of 0
        /// compared with NETCODE_OK (1) would look like a failure.
        /// </summary>
        public const int NEXT_OK = 0;
        public const int NEXT_ERROR = -1;

        // next_init
        [StructLayout(LayoutKind.Sequential)]
        public struct next_config
        {
            /// <summary>
            /// Two inline 256-byte buffers hold the keys within the struct; fill them through a
            /// fixed pointer before next_init.
            /// </summary>
            public fixed byte customer_public_key[256];
            public fixed byte customer_private_key[256];
            public int socket_send_buffer_size;
            public int socket_receive_buffer_size;
            /// <summary>
            /// Marshaled as a single byte to match a one-byte native bool; without I1 the default
            /// marshaling uses a four-byte BOOL and shifts every field after it.
            /// </summary>
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
            public bool disable_network_next;
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
            public bool try_before_you_buy;
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
            public bool high_priority_server_thread;
        };

        /// <summary>
        /// Config is passed by ref; compare the result with NEXT_OK.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int next_init(IntPtr context, ref next_config config);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void next_term();

        /// <summary>
        /// Five levels where netcode-io has four: WARN takes 3, so debug is 4 here but 3 in
        /// netcode-io.
        /// </summary>
        public const int NEXT_LOG_LEVEL_NONE = 0;
        public const int NEXT_LOG_LEVEL_ERROR = 1;
        public const int NEXT_LOG_LEVEL_INFO = 2;
        public const int NEXT_LOG_LEVEL_WARN = 3;
        public const int NEXT_LOG_LEVEL_DEBUG = 4;

        // next_log_level
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void next_log_level(int level);

        // next_lb_log_function
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void next_lb_log_function_delegate([MarshalAs(UnmanagedType.LPStr)] string message);

        /// <summary>
        /// Native code keeps a pointer to the delegate, so the instance passed here must stay
        /// referenced while logging can occur.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void next_lb_log_function(next_lb_log_function_delegate function);


        /// <summary>
        /// Native code calls this with the server, a context, the sender address pointer and the
        /// packet bytes; keep the delegate instance referenced for the whole life of the server it
        /// was passed to.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void packet_received_callback_server(
            next_server* server, IntPtr context, IntPtr from, byte* packet_data, int packet_bytes);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void packet_received_callback_client(
            next_client* client, IntPtr context, byte* packet_data, int packet_bytes);

        // next_server_create
        // next_server_destroy
        // next_server_update
        // next_server_send_packet
        // next_server_upgrade_session
        // next_server_session_upgraded

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern next_server* next_server_create(IntPtr context,
            [MarshalAs(UnmanagedType.LPStr)] string server_address,
            [MarshalAs(UnmanagedType.LPStr)] string bind_address,
            [MarshalAs(UnmanagedType.LPStr)] string datacenter,
            packet_received_callback_server packet_received_callback);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void next_server_destroy(next_server* server);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void next_server_update(next_server* server);

        /// <summary>
        /// packet_bytes counts bytes at packet_data, which the caller must pin; to_address is a
        /// native address pointer such as the from argument of the server callback.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int next_server_send_packet(next_server* server, IntPtr to_address, byte* packet_data, int packet_bytes);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong next_server_upgrade_session(
            next_server* server, IntPtr address, ulong user_id, uint platform_id,
            [MarshalAs(UnmanagedType.LPStr)] string tag);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int next_server_session_upgraded(next_server* server, IntPtr address);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern next_client* next_client_create(IntPtr context,
            packet_received_callback_client packet_received_callback);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void next_client_open_session(next_client* client,
            [MarshalAs(UnmanagedType.LPStr)] string server_address);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void next_client_close_session(next_client* client );

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void next_client_update(next_client* client );


        /// <summary>
        /// Array overload pins the array for the call; the pointer overload below needs the caller
        /// to pin the data.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void next_client_send_packet(next_client * client, byte[] packet_data, int packet_bytes);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void next_client_send_packet(next_client* client, byte * packet_data, int packet_bytes);

        // next_client_destroy
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void next_client_destroy(next_client* client);
        #endregion
    }
}
