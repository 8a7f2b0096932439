/*
 * Wraps a native reliable endpoint for one client slot. The constructor fills a native config from
 * defaults and stores its own GCHandle pointer as context and the two static callbacks as function
 * pointers. Native code then calls these callbacks to put packets on the wire and to hand received
 * payloads up, and they forward to the Listener. NextPacketSequence, GetAcks and ClearAcks let the
 * owner tie its own packets to the endpoint's acks.
 */
using System;
using System.Runtime.InteropServices;
using AOT;

namespace Reliable.IO {
    public class Endpoint {
        public interface Listener {
            unsafe void ReliableTransmitPacket(IntPtr context, int index, ushort sequence, byte* packet_data, int packet_bytes);
            unsafe int ReliableProcessPacket(IntPtr context, int index, ulong sequence, byte* packet_data, int packet_bytes);       
        }
        
        unsafe Native.reliable_endpoint* reliableEndpoint;
        Native.reliable_config config;
        GCHandle gcHandle;
        
        Listener listener;

        /// <summary>
        /// Packets above FRAGMENT_ABOVE bytes are split, with enough fragments for maxPacketSize.
        /// </summary>
        public unsafe Endpoint(int index, int maxPacketSize, int sentPacketBufferSize, double time, Listener listener) {
            this.listener = listener;
            gcHandle = GCHandle.Alloc(this);
            // Defaults load first so fragment_size and other unset fields have values before the
            // overrides below.
            Native.reliable_default_config(ref config);
            config.context = GCHandle.ToIntPtr(gcHandle);
            config.index = index;
            config.max_packet_size = maxPacketSize;
            config.fragment_above = NetLib.Constants.FRAGMENT_ABOVE;
            // Ceiling division of maxPacketSize by the default fragment_size: with a fragment_size
            // of 1024, 4096 bytes gives 4 fragments and 4097 gives 5.
            config.max_fragments = (maxPacketSize + config.fragment_size - 1) / config.fragment_size;
            config.sent_packets_buffer_size = sentPacketBufferSize;
            // Static methods stored as callbacks; they find this Endpoint again through
            // config.context.
            config.transmit_packet_function = ReliableTransmitPacket;
            config.process_packet_function = ReliableProcessPacket;
            reliableEndpoint = Native.reliable_endpoint_create(ref config, time);
        }
        
        public unsafe void Update(double time) {
            Native.reliable_endpoint_update(reliableEndpoint, time);
        }
        
        public unsafe void SendPacket(byte[] packetData, int packetBytes) {
            Native.reliable_endpoint_send_packet(reliableEndpoint, packetData, packetBytes);
        }
        
        public unsafe void SendPacket(IntPtr packetData, int packetBytes) {
            Native.reliable_endpoint_send_packet(reliableEndpoint, packetData, packetBytes);
        }
        
        /// <summary>
        /// Received payloads reach the listener's ReliableProcessPacket through the native process
        /// callback.
        /// </summary>
        public unsafe void ReceivePacket(byte[] packetData, int packetBytes) {
            Native.reliable_endpoint_receive_packet(reliableEndpoint, packetData, packetBytes);
        }
        
        public unsafe void ReceivePacket(IntPtr packetData, int packetBytes) {
            Native.reliable_endpoint_receive_packet(reliableEndpoint, packetData, packetBytes);
        }
        
        public unsafe float RoundTripTime() {
            return Native.reliable_endpoint_rtt(reliableEndpoint);
        }
        
        public unsafe ushort NextPacketSequence() {
            return Native.reliable_endpoint_next_packet_sequence(reliableEndpoint);
        }
        
        /// <summary>
        /// Returns a native array of acked sequences; numAcks receives its length through the ref.
        /// </summary>
        public unsafe ushort* GetAcks(ref int numAcks) {
            return Native.reliable_endpoint_get_acks(reliableEndpoint, ref numAcks);
        }
        
        public unsafe void ClearAcks() {
            Native.reliable_endpoint_clear_acks(reliableEndpoint);
        }
        
        public unsafe void Reset() {
            Native.reliable_endpoint_reset(reliableEndpoint);
        }
        
        public unsafe void Destroy() {
            // The native endpoint goes first, then the handle the callbacks use.
            Native.reliable_endpoint_destroy(reliableEndpoint);
            gcHandle.Free();
            listener = null;
        }
        
        [MonoPInvokeCallback (typeof(Native.reliable_config.transmit_packet_function_))]
        public static unsafe void ReliableTransmitPacket(IntPtr context, int index, ushort sequence, byte* packet_data, int packet_bytes)
        {
            (GCHandle.FromIntPtr(context).Target as Endpoint).listener.ReliableTransmitPacket(context, index, sequence, packet_data, packet_bytes);
        }
        
        /// <summary>
        /// The native sequence arrives as ushort and widens to the listener's ulong parameter.
        /// </summary>
        [MonoPInvokeCallback (typeof(Native.reliable_config.process_packet_function_))]
        public static unsafe int ReliableProcessPacket(IntPtr context, int index, ushort sequence, byte* packet_data, int packet_bytes)
        {
            return (GCHandle.FromIntPtr(context).Target as Endpoint).listener.ReliableProcessPacket(context, index, sequence, packet_data, packet_bytes);
        }
    }
}
