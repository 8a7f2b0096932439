/*
 * Declares the managed entry points into the native netcode-io library: constants for its sizes,
 * result codes and log levels, two config structs whose layout must match the native ones, and
 * Cdecl P/Invoke signatures for server, client, connect token and loopback calls. The calls run in
 * order: netcode_init, then a default config call to fill a config, create, start (server) or
 * connect (client), repeated update calls with a growing time value while packets are sent,
 * received and freed, then stop, destroy and finally netcode_term. Server and client handles are
 * raw native pointers, so the caller owns their lifetime and must not use one after its destroy
 * call.
 */
using System;
using System.Runtime.InteropServices;

namespace NetCode.IO
{
    public unsafe static partial class Native
    {
        #region NetCode
        /// <summary>
        /// Library name the runtime's native loader resolves; every DllImport in this region binds
        /// to it, so renaming the native binary means changing only this constant.
        /// </summary>
        private const string LIB = "netcode-io";

        /// <summary>
        /// Native code receives a function pointer to this delegate, so the instance passed to
        /// netcode_set_printf_function must stay referenced for as long as native code may log, or
        /// the garbage collector can free it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void netcode_printf_function(
           [MarshalAs(UnmanagedType.LPStr)] string message
        );

        /// <summary>
        /// Sequential layout keeps fields in declaration order so the struct can be passed by ref;
        /// field order and widths must match the native server config, or every later field is read
        /// at the wrong offset.
        /// </summary>
        [StructLayout( LayoutKind.Sequential )]
        public struct netcode_server_config
        {
            public ulong protocol_id;
            /// <summary>
            /// Inline 32-byte buffer (NETCODE_KEY_BYTES) stored inside the struct rather than
            /// behind a pointer; write it through a fixed statement, and remember the struct is
            /// copied by value.
            /// </summary>
            public fixed byte private_key[NETCODE_KEY_BYTES];
            public IntPtr allocator_context;
            public IntPtr allocate_function;
            public IntPtr free_function;
            public IntPtr network_simulator;
            public IntPtr callback_context;
            public IntPtr connect_disconnect_callback;

            /// <summary>
            /// Delegate fields are marshaled as function pointers when the struct is passed to
            /// native code; the delegate object must also be held elsewhere for as long as the
            /// server can call it.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void send_loopback_packet_callback_(
                IntPtr context, int client_index, byte* packet_data, int packet_bytes, ulong packet_sequence);
            public send_loopback_packet_callback_ send_loopback_packet_callback;

            /// <summary>
            /// Four-byte integer flag that accompanies the send and receive override delegates
            /// below.
            /// </summary>
            public int override_send_and_receive;
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void send_packet_override_(
                    IntPtr context, IntPtr address, byte* packet_data, int packet_bytes);
            public send_packet_override_ send_packet_override;

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int receive_packet_override_(
                    IntPtr context, IntPtr address, byte* packet_data, int packet_bytes);
            public receive_packet_override_ receive_packet_override;
        };

        /// <summary>
        /// No StructLayout attribute is given, but C# structs default to sequential layout, so
        /// field order must still mirror the native client config; it has state_change_callback
        /// where the server config has connect_disconnect_callback, and no protocol id or key.
        /// </summary>
        public struct netcode_client_config
        {
            public IntPtr allocator_context;
            public IntPtr allocate_function;
            public IntPtr free_function;
            public IntPtr network_simulator;
            public IntPtr callback_context;
            public IntPtr state_change_callback;
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void send_loopback_packet_callback_(
                IntPtr context, int client_index, byte* packet_data, int packet_bytes, ulong packet_sequence);
            public send_loopback_packet_callback_ send_loopback_packet_callback;

            public int override_send_and_receive;
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void send_packet_override_( 
                IntPtr context, IntPtr address, byte* packet_data, int packet_bytes);
            public send_packet_override_ send_packet_override;

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public unsafe delegate int receive_packet_override_(
                    IntPtr context, IntPtr address, byte* packet_data, int packet_bytes);
            public receive_packet_override_ receive_packet_override;
        };

        /// <summary>
        /// Success and failure codes for int-returning calls such as netcode_init and
        /// netcode_generate_connect_token; OK is 1 here while the NetworkNext binding uses 0 for
        /// success, so compare each result with its own library's constant.
        /// </summary>
        public const int NETCODE_OK = 1;
        public const int NETCODE_ERROR = 0;

        /// <summary>
        /// Buffer sizes: keys are 32 bytes, a connect token 2048, user data 256; arrays passed to
        /// native code should be at least these lengths because only a pointer crosses over, not
        /// the array length.
        /// </summary>
        public const int NETCODE_KEY_BYTES = 32;
        public const int NETCODE_CONNECT_TOKEN_BYTES = 2048;
        public const int NETCODE_USER_DATA_BYTES = 256;

        /// <summary>
        /// Values for netcode_log_level, from 0 (no output) to 3 (debug).
        /// </summary>
        public const int NETCODE_LOG_LEVEL_NONE = 0;
        public const int NETCODE_LOG_LEVEL_ERROR = 1;
        public const int NETCODE_LOG_LEVEL_INFO = 2;
        public const int NETCODE_LOG_LEVEL_DEBUG = 3;

        /// <summary>
        /// Call before creating servers or clients; compare the result with NETCODE_OK.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int netcode_init();

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_set_printf_function(netcode_printf_function func);

        /// <summary>
        /// Fills the struct in place through ref, so declare it, call this, then overwrite only the
        /// fields to change (for example protocol_id and private_key) before netcode_server_create.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_default_server_config(ref netcode_server_config config);

        /// <summary>
        /// The address is marshaled as a null-terminated ANSI string; the time argument sets the
        /// server's clock, and later netcode_server_update calls should pass values on the same
        /// time base. The returned pointer is owned by the caller until netcode_server_destroy.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern netcode_server* netcode_server_create(
            [MarshalAs(UnmanagedType.LPStr)]
            string server_address,
            ref netcode_server_config config,
            double time
        );

        /// <summary>
        /// max_clients bounds the client_index values used by the per-client calls below, from 0 to
        /// max_clients - 1; with 4, indices 0 to 3.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_server_start( netcode_server* server, int max_clients);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_server_update( netcode_server* server, double time);

        /// <summary>
        /// Array overload: the runtime pins the byte array for the call, so no fixed block is
        /// needed; packet_bytes must not exceed the array length.
        /// </summary>
        [DllImport( LIB, CallingConvention = CallingConvention.Cdecl )]
        public static extern void netcode_server_send_packet(
            netcode_server* server,
            int client_index, byte[] packet_data, int packet_bytes
        );

        // 指针类型。
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_server_send_packet(
            netcode_server* server,
            int client_index, byte * packet_data, int packet_bytes
        );

        /// <summary>
        /// Feeds a packet the caller obtained itself into the server, with from as a native address
        /// pointer.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_server_process_packet(
            netcode_server* server,
            IntPtr from, byte* packet_data, int packet_bytes
        );


        /// <summary>
        /// Returns a pointer to a native buffer and writes its size and sequence through the ref
        /// parameters; check for IntPtr.Zero, copy the bytes out, then pass the same pointer to
        /// netcode_server_free_packet on the same server.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr netcode_server_receive_packet(
            netcode_server* server,
            int client_index,
            ref int packet_bytes,
            ref ulong packet_sequence
        );

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_server_free_packet( netcode_server* server, IntPtr packet );

        [DllImport( LIB, CallingConvention = CallingConvention.Cdecl )]
        public static extern int netcode_server_client_connected( netcode_server* server, int client_index );

        /// <summary>
        /// Points to NETCODE_USER_DATA_BYTES bytes owned by the server; copy them out rather than
        /// freeing the pointer.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern byte* netcode_server_client_user_data(
            netcode_server* server, int client_index);

        /// <summary>
        /// Returns a native address pointer, the same kind of value as the from argument of
        /// netcode_server_process_packet.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr netcode_server_client_address(
            netcode_server* server, int client_index);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_server_disconnect_client( netcode_server* server, int client_index );

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_server_stop( netcode_server* server );

        /// <summary>
        /// Call after netcode_server_stop; afterwards the pointer must not be used again.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_server_destroy( netcode_server* server);

        /// <summary>
        /// Fills connect_token (NETCODE_CONNECT_TOKEN_BYTES long) in place; the pinned array makes
        /// native writes visible after the call. Each string array goes over as an array of ANSI
        /// string pointers and num_server_addresses says how many entries to read, so for one
        /// server both arrays hold at least one address. protocol_id and private_key must match the
        /// server config; the result is NETCODE_OK or NETCODE_ERROR.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int netcode_generate_connect_token(
            int num_server_addresses,
            [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr )]
            string[] public_server_addresses,
            [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr )]
            string[] internal_server_addresses,
            int expire_seconds,
            int timeout_seconds,
            ulong client_id,
            ulong protocol_id,
            byte[] private_key,
            byte[] user_data,
            byte[] connect_token
        );

        /// <summary>
        /// Attaches a client slot that exchanges packets in-process rather than over a socket;
        /// user_data points to NETCODE_USER_DATA_BYTES bytes.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_server_connect_loopback_client(
            netcode_server* server, int client_index, ulong client_id, IntPtr user_data);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_server_disconnect_loopback_client(
            netcode_server* server, int client_index);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_server_process_loopback_packet(
            netcode_server* server, int client_index, byte* packet_data, int packet_bytes, ulong packet_sequence );

        /// <summary>
        /// Same fill-then-override pattern as netcode_default_server_config.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_default_client_config(ref netcode_client_config config);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern netcode_client* netcode_client_create(
            [MarshalAs(UnmanagedType.LPStr)]
            string server_address,
            ref netcode_client_config config,
            double time
        );

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr netcode_client_server_address(
            netcode_client* client);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_client_destroy(netcode_client* client);

        /// <summary>
        /// connect_token should be the NETCODE_CONNECT_TOKEN_BYTES array produced by
        /// netcode_generate_connect_token, passed unchanged.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_client_connect(
            netcode_client* client, byte[] connect_token);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_client_disconnect(netcode_client* client);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int netcode_client_state(
            netcode_client* client);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_client_update(netcode_client* client, double time);

        // 接收数据接口.
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_client_process_packet(
            netcode_client* client,
            IntPtr from, byte* packet_data, int packet_bytes
        );

        // 发送数据接口..
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_client_send_packet(netcode_client * client_, byte[] packet_data, int packet_bytes);

        /// <summary>
        /// Pointer overload of the array version above; the caller pins the data, for example with
        /// fixed, for the length of the call.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_client_send_packet(netcode_client* client_, byte* packet_data, int packet_bytes);


        /// <summary>
        /// Same receive contract as the server version: IntPtr.Zero when empty, ref outputs for
        /// size and sequence, and each non-zero result handed back through
        /// netcode_client_free_packet.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr netcode_client_receive_packet(
            netcode_client* client,
            ref int packet_bytes,
            ref ulong packet_sequence
        );

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_client_free_packet(
            netcode_client* client, IntPtr packet);

        /// <summary>
        /// Second overload bound to the same native function, taking the handle as an IntPtr for
        /// callers that store it untyped.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_client_destroy(IntPtr client);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_log_level(int log_level);

        /// <summary>
        /// Counterpart of netcode_init; call after all servers and clients are destroyed.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_term();

        /// <summary>
        /// client_index and max_clients should match the slot passed to
        /// netcode_server_connect_loopback_client and the count passed to netcode_server_start.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_client_connect_loopback(
            netcode_client* client, int client_index, int max_clients);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_client_disconnect_loopback(
            netcode_client* client);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void netcode_client_process_loopback_packet(
            netcode_client* client, byte* packet_data, int packet_bytes, ulong packet_sequence);
        #endregion
    }
}
