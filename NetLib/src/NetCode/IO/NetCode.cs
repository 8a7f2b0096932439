/*
 * Wraps native netcode client and server handles in managed classes, plus a Packet view over
 * native packet memory. Each Client or Server pins itself with a GCHandle whose pointer goes to
 * native code as the callback context. The static callback methods turn that pointer back into the
 * instance and forward the call to its Listener. Packets from ReceivePacket point into native
 * memory and must be handed back through the same object's FreePacket. Destroy tears down the
 * native object, frees the handle and drops the listener.
 */
using System;
using System.Runtime.InteropServices;
using Reliable.IO;
using NetLib;
using AOT;

namespace NetCode.IO {
public partial class Client {
    /// <summary>
    /// The values are cast directly from the native state, so they must match it: negatives are
    /// failure outcomes, zero is Disconnected, and positives count progress up to Connected (3).
    /// </summary>
    public enum ClientState {
        ConnectTokenExpired = -6,
        InvalidConnectToken = -5,
        ConnectionTimedOut = -4,
        ConnectionResponseTimedOut = -3,
        ConnectionRequestTimedOut = -2,
        ConnectionDenied = -1,
        Disconnected = 0,
        SendingConnectionRequest = 1,
        SendingConnectionResponse = 2,
        Connected = 3
    };
        
    /// <summary>
    /// Implemented by the owner to carry netcode traffic; every call receives the GCHandle pointer
    /// used as context, not the Client itself.
    /// </summary>
    public interface Listener
    {
        unsafe void NetCodeSendPacket(IntPtr context, IntPtr address, byte* packet_data, int packet_bytes);
        unsafe int NetCodeReceivePacket(IntPtr context, IntPtr address, byte* packet_data, int packet_bytes);
        unsafe void NetCodeSendLoopbackPacket(IntPtr context, int client_index, byte* packet_data, int packet_bytes, ulong packet_sequence);
    }

    ServerConfig serverConfig;

    unsafe Native.netcode_client* client_;

    Native.netcode_client_config clientConfig;

    /// <summary>
    /// Keeps this object reachable and gives native code a stable pointer to it; it is released in
    /// Destroy.
    /// </summary>
    GCHandle gcHandle;

    Listener listener;

    public unsafe ClientState state {
        get {
            CheckCreated();
            return (ClientState) Native.netcode_client_state(client_);
        }
    }
            
    /// <summary>
    /// Goes through state and its CheckCreated call rather than a cached flag.
    /// </summary>
    public bool isConnected { get { return state == ClientState.Connected; } }
        
    public unsafe void Destroy() {
        CheckCreated();
        // The native client is destroyed before the handle is freed, because native callbacks turn
        // the context pointer back into this object.
        Native.netcode_client_destroy(client_);
        client_ = null;
        gcHandle.Free();
        listener = null;
    }

    public unsafe void Connect(Token connectToken) {
        CheckCreated();
        Native.netcode_client_connect(client_, connectToken.TokenBytes);
    }
    
    public unsafe void ConnectLoopback() {
        CheckCreated();
        Native.netcode_client_connect_loopback(client_, 0, serverConfig.maxClientCount);
    }

    public unsafe void Disconnect() {
        CheckCreated();
        Native.netcode_client_disconnect(client_);
    }
    
    public unsafe void DisconnectLoopback() {
        CheckCreated();
        Native.netcode_client_disconnect_loopback(client_);
    }

    public unsafe void Update(double time) {
        CheckCreated();
        Native.netcode_client_update(client_, time);
    }

    public unsafe void ProcessPacket(byte* packetData, int size) {
        // The source address handed to native code is the server address the native client already
        // holds, so every packet fed in here is passed as coming from that server.
        Native.netcode_client_process_packet(client_, Native.netcode_client_server_address(client_), packetData, size);
    }
    
    public unsafe void ProcessLoopbackPacket(byte* packetData, int size, ulong packetSequence) {
        Native.netcode_client_process_loopback_packet(client_, packetData, size, packetSequence);
    }

    public unsafe void SendPacket(byte[] packetData, int size) {
        CheckCreated();
        Native.netcode_client_send_packet(client_, packetData, size);
    }
    
    public unsafe void SendPacket(byte* packetData, int size) {
        CheckCreated();
        Native.netcode_client_send_packet(client_, packetData, size);
    }

    /// <summary>
    /// Returns a Packet whose pointer is zero when nothing is waiting; packetBytes and
    /// packetSequence are filled by the native call through the refs.
    /// </summary>
    public unsafe Packet ReceivePacket() {
        CheckCreated();
        int packetBytes = 0;
        ulong packetSequence = 0;
        var packet = Native.netcode_client_receive_packet(client_, ref packetBytes, ref packetSequence);
        return new Packet(packet, packetBytes, packetSequence);
    }

    public unsafe void FreePacket(Packet packet) {
        CheckCreated();
        // Only a valid packet from ReceivePacket may be returned; a zero pointer is rejected here
        // instead of reaching native code.
        if (!packet.isValid)
            throw new ArgumentException("Trying to free invalid packet");
        Native.netcode_client_free_packet(client_, packet.packet);
    }

    /// <summary>
    /// Static so native code can call it on AOT runtimes; the Client is recovered from the context
    /// handle and the call is forwarded unchanged to its listener.
    /// </summary>
    [MonoPInvokeCallback (typeof(Native.netcode_client_config.send_packet_override_))]
    public static unsafe void NetCodeSendPacket(IntPtr context, IntPtr address, byte* packet_data, int packet_bytes)
    {
        (GCHandle.FromIntPtr(context).Target as Client).listener.NetCodeSendPacket(context, address, packet_data, packet_bytes);
    }

    [MonoPInvokeCallback (typeof(Native.netcode_client_config.receive_packet_override_))]
    public static unsafe int NetCodeReceivePacket(IntPtr context, IntPtr address, byte* packet_data, int packet_bytes)
    {
        // Whatever count the listener returns goes straight back to native code.
        return (GCHandle.FromIntPtr(context).Target as Client).listener.NetCodeReceivePacket(context, address, packet_data, packet_bytes);
    }

    /// <summary>
    /// This attribute names the send-loopback delegate type, which matches the method
    /// signature.
    /// </summary>
    [MonoPInvokeCallback (typeof(Native.netcode_client_config.send_loopback_packet_callback_))]
    public static unsafe void NetCodeSendLoopbackPacket(IntPtr context, int client_index, byte* packet_data, int packet_bytes, ulong packet_sequence)
    {
        (GCHandle.FromIntPtr(context).Target as Client).listener.NetCodeSendLoopbackPacket(context, client_index, packet_data, packet_bytes, packet_sequence);
    }
}

public partial class Server {
    /// <summary>
    /// Same callback contract as Client.Listener, used for the server side.
    /// </summary>
    public interface Listener {
        unsafe void NetCodeSendPacket(IntPtr context, IntPtr address, byte* packet_data, int packet_bytes);
        unsafe int NetCodeReceivePacket(IntPtr context, IntPtr address, byte* packet_data, int packet_bytes);
        unsafe void NetCodeSendLoopbackPacket(IntPtr context, int client_index, byte* packet_data, int packet_bytes, ulong packet_sequence);
    }
        
    unsafe Native.netcode_server* server_;
    Native.netcode_server_config serverConfig;
        
    /// <summary>
    /// Its pointer is the native context that the static callbacks below turn back into this
    /// Server.
    /// </summary>
    GCHandle gcHandle;
            
    Listener listener;

    /// <summary>
    /// maxPeerCount sets how many client slots the native server opens; NetLib.Server passes its
    /// maxClientCount.
    /// </summary>
    public unsafe void Start(int maxPeerCount) {
        CheckCreated();
        Native.netcode_server_start(server_, maxPeerCount);            
    }

    public unsafe void Update(double time) {
        CheckCreated();
        Native.netcode_server_update(server_, time);            
    }

    public unsafe void SendPacket(int clientIndex, byte[] packetData, int size) {
        CheckCreated();
        Native.netcode_server_send_packet(server_, clientIndex, packetData, size);
    }
    
    public unsafe void SendPacket(int clientIndex, byte* packetData, int size) {
        CheckCreated();
        Native.netcode_server_send_packet(server_, clientIndex, packetData, size);
    }

    /// <summary>
    /// NetLib.Server calls this in a loop until the returned packet is invalid, which drains every
    /// packet queued for that client slot.
    /// </summary>
    public unsafe Packet ReceivePacket(int clientIndex) {
        CheckCreated();
        int packetBytes = 0;
        ulong packetSequence = 0;
        var packet = Native.netcode_server_receive_packet(server_, clientIndex, ref packetBytes, ref packetSequence);
        return new Packet(packet, packetBytes, packetSequence);
    }

    /// <summary>
    /// from is a native address pointer; NetLib.Server passes the one that came with the received
    /// datagram.
    /// </summary>
    public unsafe void ProcessPacket(IntPtr from, byte* packetData, int size) {
        CheckCreated();
        Native.netcode_server_process_packet(server_, from, packetData, size);
    }
    
    public unsafe void ProcessLoopbackPacket(byte* packetData, int size, ulong packetSequence) {
        CheckCreated();
        Native.netcode_server_process_loopback_packet(server_, 0, packetData, size, packetSequence);
    }

    public unsafe void FreePacket(Packet packet) {
        CheckCreated();
        if (!packet.isValid)
            throw new ArgumentException("Trying to free invalid packet");
        Native.netcode_server_free_packet(server_, packet.packet);
    }
    
    public unsafe void DisconnectClient(int clientIndex) {
        CheckCreated();
        Native.netcode_server_disconnect_client(server_, clientIndex);
    }

    /// <summary>
    /// Native code returns an int; any nonzero value counts as connected.
    /// </summary>
    public unsafe bool ClientConnected(int clientIndex) {
        CheckCreated();
        return Native.netcode_server_client_connected(server_, clientIndex) != 0;
    }

    public unsafe IntPtr ClientAddress(int clientIndex) {
        CheckCreated();
        return Native.netcode_server_client_address(server_, clientIndex);
    }
    
    public unsafe void ConnectLoopbackClient() {
        CheckCreated();
        Native.netcode_server_connect_loopback_client(server_, 0, 0, IntPtr.Zero);
    }

    public unsafe void DisconnectLoopbackClient() {
        CheckCreated();
        Native.netcode_server_disconnect_loopback_client(server_, 0);
    }
    
    public unsafe void Stop() {
        CheckCreated();
        Native.netcode_server_stop(server_);            
    }

    /// <summary>
    /// Same teardown order as Client.Destroy: native server first, then the handle the callbacks
    /// depend on.
    /// </summary>
    public unsafe void Destroy() {
        CheckCreated();
        Native.netcode_server_destroy(server_);
        server_ = null;
        gcHandle.Free();
        listener = null;
    }
    
    /// <summary>
    /// Like the Client callbacks, these static methods resolve the Server from the context handle
    /// and forward to its listener.
    /// </summary>
    [MonoPInvokeCallback (typeof(Native.netcode_server_config.send_packet_override_))]
    public static unsafe void NetCodeSendPacket(IntPtr context, IntPtr address, byte* packet_data, int packet_bytes)
    {
        (GCHandle.FromIntPtr(context).Target as Server).listener.NetCodeSendPacket(context, address, packet_data, packet_bytes);
    }

    [MonoPInvokeCallback (typeof(Native.netcode_server_config.receive_packet_override_))]
    public static unsafe int NetCodeReceivePacket(IntPtr context, IntPtr address, byte* packet_data, int packet_bytes)
    {
        return (GCHandle.FromIntPtr(context).Target as Server).listener.NetCodeReceivePacket(context, address, packet_data, packet_bytes);
    }

    [MonoPInvokeCallback (typeof(Native.netcode_server_config.send_loopback_packet_callback_))]
    public static unsafe void NetCodeSendLoopbackPacket(IntPtr context, int client_index, byte* packet_data, int packet_bytes, ulong packet_sequence)
    {
        (GCHandle.FromIntPtr(context).Target as Server).listener.NetCodeSendLoopbackPacket(context, client_index, packet_data, packet_bytes, packet_sequence);
    }
}

/// <summary>
/// A view over one native packet buffer: copying the struct copies only the pointer, so every copy
/// refers to the same memory and none may be read after FreePacket.
/// </summary>
public struct Packet {
    public IntPtr packet { get; private set; }
    public int packetBytes { get; private set; }
    public ulong sequenceNum { get; private set; }
        
    /// <summary>
    /// A zero pointer is how native receive reports that no packet was waiting.
    /// </summary>
    public bool isValid { get { return packet != IntPtr.Zero; } }
    unsafe byte* bytes { get { return (byte*) packet.ToPointer(); } }

    public Packet(IntPtr packet, int packetBytes, ulong sequenceNum) {
        this.packet = packet;
        this.packetBytes = packetBytes;
        this.sequenceNum = sequenceNum;
    }

    /// <summary>
    /// Copies packetBytes bytes into a new managed array, so the result outlives FreePacket; a
    /// packet of 0 bytes gives an empty array.
    /// </summary>
    public byte[] GetBytes() {
        CheckCreated();
        byte[] packetBytes_ = new byte[packetBytes];
        Marshal.Copy(packet, packetBytes_, 0, packetBytes);
        return packetBytes_;
    }
        
    void CheckCreated() {
        if (!isValid)
            throw new NetLibException(NetLibException.ErrorCode.InternalError, "Packet not valid");
    }
}
}
