/*
 * Wraps a native NetworkNext client. It pins itself with a GCHandle passed as native context, and
 * the static NextPacketReceived callback uses that handle to forward each incoming packet to the
 * Listener. Destroy releases the native client and then the handle.
 */
using AOT;
using System;
using System.Runtime.InteropServices;
using NetLib;

namespace NetworkNext {
public class Client {
    public interface Listener {
        unsafe void NextPacketReceived(Native.next_client* client, IntPtr context, byte* packet_data, int packet_bytes);
    }
        
    unsafe Native.next_client* client_;
    GCHandle gcHandle;
    /// <summary>
    /// Held in a static field so the delegate whose pointer native code keeps is never garbage
    /// collected.
    /// </summary>
    static readonly unsafe Native.packet_received_callback_client packetReceivedCallback = NextPacketReceived;
            
    Listener listener;
            
    public unsafe Client(ServerConfig serverConfig, Listener listener) {
        this.listener = listener;
        gcHandle = GCHandle.Alloc(this);
        // The handle pointer is the context native code passes back to NextPacketReceived.
        client_ = Native.next_client_create((IntPtr) gcHandle, packetReceivedCallback);
    }
            
    public unsafe void Update() {
        Native.next_client_update(client_);
    }
            
    public unsafe void SendPacket(byte* packet_data, int size) {
        Native.next_client_send_packet(client_, packet_data, size);
    }
            
    public unsafe void SendPacket(byte[] packet_data, int size) {
        Native.next_client_send_packet(client_, packet_data, size);
    }
            
    public unsafe void OpenSession(string address) {
        Native.next_client_open_session(client_, address);
    }
            
    public unsafe void OpenSessionInsecure(string address) {
        Native.next_client_open_session(client_, address);
    }

    public unsafe void OpenSessionDirect(string address) {
        Native.next_client_open_session(client_, address);
    }
            
    public unsafe void CloseSession() {
        Native.next_client_close_session(client_);
    }
            
    public unsafe void Destroy() {
        // The native client goes first, because a callback after gcHandle.Free could not resolve
        // this object.
        Native.next_client_destroy(client_);
        gcHandle.Free();
        listener = null;
    }
            
    /// <summary>
    /// Static so AOT runtimes can call it from native code.
    /// </summary>
    [MonoPInvokeCallback (typeof(Native.packet_received_callback_client))]
    public static unsafe void NextPacketReceived(Native.next_client* client, IntPtr context, byte* packet_data, int packet_bytes) {
        (GCHandle.FromIntPtr(context).Target as Client).listener.NextPacketReceived(client, context, packet_data, packet_bytes);
    }
}
}
