using System;
using System.Runtime.InteropServices;

namespace Reliable.IO
{
    public unsafe static partial class Native
    {
        #region Reliable
        /// <summary>
        /// Native library name resolved by DllImport; each declaration below must match an exported
        /// cdecl function.
        /// </summary>
        private const string LIB = "reliable-io";

        /// <summary>
        /// Like netcode, success is 1 and failure 0, the opposite of Network Next.
        /// </summary>
        public const int RELIABLE_OK = 1;
        public const int RELIABLE_ERROR = 0;

        // reliable_init
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int reliable_init();

        // reliable_set_printf_function
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void reliable_printf_function(
            [MarshalAs(UnmanagedType.LPStr)]string message
        );

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void reliable_set_printf_function(reliable_printf_function func);

        // reliable_term
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int reliable_term();

        public const int RELIABLE_LOG_LEVEL_NONE = 0;
        public const int RELIABLE_LOG_LEVEL_ERROR = 1;
        public const int RELIABLE_LOG_LEVEL_INFO = 2;
        public const int RELIABLE_LOG_LEVEL_DEBUG = 3;

        // reliable_log_level
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int reliable_log_level(int level);

        // reliable_default_config
        [StructLayout(LayoutKind.Sequential)]
        public struct reliable_config
        {
            // configurable properties
            public fixed byte private_key[256];
            /// <summary>
            /// The inline 256-byte private_key precedes this field, so the key size must stay 256
            /// to keep every later offset aligned with the native struct.
            /// </summary>
            public IntPtr context;               // context pointer passed into overloaded alloc/free functions. optional.
            public int index;                       // external index of this endpoint. just set to zero if not used.
            public int max_packet_size;             // maximum transmit packet size in bytes (default = 16K)
            public int fragment_above;              // fragment packets above this size (bytes, default = 1024)
            public int max_fragments;               // maximum number of fragments per-packet (default = 16)
            public int fragment_size;               // size of a packet fragment (bytes, default = 1024)
            public int ack_buffer_size;             // number of sequence numbers (acks) to track per-endpoint (default = 256)
            public int sent_packets_buffer_size;    // maximum number of sent packets to track (for acks, rtt and packet loss) (default = 256)
            public int received_packets_buffer_size;// maximum number of received packets to track (for acks) (default = 256)
            public int fragment_reassembly_buffer_size; // maximum number of packets in flight with fragments that are being reassembled (default = 64)
            public float rtt_smoothing_factor;      // round trip time (RTT) smoothing factor. used to smooth round trip time estimate (default = 0.25)
            public float packet_loss_smoothing_factor;  // packet loss smoothing factor. used to smooth packet loss estimate (default = 0.1)
            public float bandwidth_smoothing_factor;    // bandwidth smoothing factor. used to smooth sent and received bandwidth estimates (default = 0.1)
            /// <summary>
            /// Added to each packet's size when estimating bandwidth; 28 is the IPv4 plus UDP
            /// header size.
            /// </summary>
            public int packet_header_size;               // packet header size per-packet (default = 28, UDP/IPv4)

            // functions
            // optional. if set this function takes over sending packets.
            // note that user must take care of passing packet to reliable_endpoint_receive_packet on the receiving side.
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public unsafe delegate void transmit_packet_function_(
                IntPtr _context, int index, ushort sequence, byte* packet_data, int packet_bytes);
            /// <summary>
            /// When set, the endpoint hands outgoing packets and fragments to this callback; the
            /// delegate must stay referenced for the endpoint's lifetime.
            /// </summary>
            public transmit_packet_function_ transmit_packet_function;

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public unsafe delegate int process_packet_function_(
                IntPtr context, int index, ushort sequence, byte* packet_data, int packet_bytes);
            /// <summary>
            /// Called with each reassembled packet; the return value tells the endpoint whether the
            /// packet was accepted for acking.
            /// </summary>
            public process_packet_function_ process_packet_function;

            /// <summary>
            /// Zero pointers here make the library use its default allocator.
            /// </summary>
            public IntPtr allocator_context;
            public IntPtr allocate_function;
            public IntPtr free_function;
        };

        // reliable_default_config
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void reliable_default_config(
            ref reliable_config config);

        // reliable_endpoint_create
        [StructLayout(LayoutKind.Sequential)]
        public struct reliable_endpoint
        {

        };

        /// <summary>
        /// The config is read when the endpoint is created; delegates stored in it must outlive the
        /// endpoint.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern reliable_endpoint* reliable_endpoint_create(
            ref reliable_config config, double time);

        // reliable_endpoint_update
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern reliable_endpoint *reliable_endpoint_update(
            reliable_endpoint *endpoint, double time
        );

        // reliable_endpoint_send_packet
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void reliable_endpoint_send_packet(
            reliable_endpoint* endpoint, byte[] packet_data, int packet_bytes);

        /// <summary>
        /// The IntPtr overload suits native buffers, such as those returned by netcode receive
        /// calls, without copying them into a managed array.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void reliable_endpoint_send_packet(
            reliable_endpoint* endpoint, IntPtr packet_data, int packet_bytes);

        // reliable_endpoint_receive_packet
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void reliable_endpoint_receive_packet(reliable_endpoint* endpoint,
            byte[] packet_data, int packet_bytes);

        /// <summary>
        /// Pass buffers taken from netcode receive calls here before freeing them, since the
        /// endpoint does not take ownership.
        /// </summary>
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void reliable_endpoint_receive_packet(reliable_endpoint* endpoint,
            IntPtr packet_data, int packet_bytes);

        // reliable_endpoint_rtt
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern float reliable_endpoint_rtt(reliable_endpoint* endpoint );

        // reliable_endpoint_reset
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void reliable_endpoint_reset(
            reliable_endpoint *endpoint
        );

        // reliable_endpoint_next_packet_sequence
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort reliable_endpoint_next_packet_sequence(
            reliable_endpoint* endpoint
        );

        // reliable_endpoint_get_acks
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort *reliable_endpoint_get_acks(
            reliable_endpoint *endpoint, ref int num_acks
        );

        // reliable_endpoint_clear_acks
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void reliable_endpoint_clear_acks(
            reliable_endpoint* endpoint
        );

        // reliable_endpoint_destroy
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void reliable_endpoint_destroy(
            reliable_endpoint* endpoint
        );
        #endregion
    }
}
