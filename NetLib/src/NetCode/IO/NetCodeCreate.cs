/*
 * Creates the native netcode client and server behind the managed Client and Server. Each
 * constructor pins itself with a GCHandle and puts the handle's pointer in the config's callback
 * context, so native callbacks can get back to the managed object. Packet sending and receiving
 * are routed through managed overrides. A creation that returns null throws, and
 * ClientUseNetworkNext repeats that check before touching the native server.
 */
using System;
using System.Runtime.InteropServices;
using NetLib;

namespace NetCode.IO {
public partial class Client {
    /// <summary>
    /// The protocol id travels in the connect token, so the client config does not carry it. Packets
    /// go out and come in through the listener (send and receive override).
    /// </summary>
    public unsafe Client(ulong protocolId, string address, double time, ServerConfig serverConfig, Listener listener) {
        this.serverConfig = serverConfig;
        this.listener = listener;
        // Keeps this object from being collected while native code holds its pointer.
        gcHandle = GCHandle.Alloc(this);
        // Defaults are filled in first, so the fields set below are the only ones changed.
        Native.netcode_default_client_config(ref clientConfig);
        clientConfig.callback_context = GCHandle.ToIntPtr(gcHandle);
        clientConfig.send_loopback_packet_callback = NetCodeSendLoopbackPacket;
        clientConfig.override_send_and_receive = 1;
        clientConfig.send_packet_override = NetCodeSendPacket;
        clientConfig.receive_packet_override = NetCodeReceivePacket;
        client_ = Native.netcode_client_create(address, ref clientConfig, time);
        CheckCreated();
    }

    unsafe void CheckCreated() {
        if (client_ == null)
            throw new NetLibException(NetLibException.ErrorCode.InternalError, "NetCode client not created");
    }
}

public partial class Server {
    public unsafe Server(ulong protocolId, byte[] privateKey, string address, double time, Listener listener) {
        this.listener = listener;
        gcHandle = GCHandle.Alloc(this);
        Native.netcode_default_server_config(ref serverConfig);
        serverConfig.protocol_id = protocolId;
        // Copies exactly NETCODE_KEY_BYTES bytes: a shorter key throws IndexOutOfRangeException,
        // and any extra bytes are ignored.
        for (int i = 0; i < Native.NETCODE_KEY_BYTES; i++)
            serverConfig.private_key[i] = privateKey[i];
        serverConfig.callback_context = GCHandle.ToIntPtr(gcHandle);
        serverConfig.send_loopback_packet_callback = NetCodeSendLoopbackPacket;
        serverConfig.override_send_and_receive = 1;
        serverConfig.send_packet_override = NetCodeSendPacket;
        serverConfig.receive_packet_override = NetCodeReceivePacket;
        server_ = Native.netcode_server_create(address, ref serverConfig, time);
        CheckCreated();
    }

    unsafe void CheckCreated() {
        if (server_ == null)
            throw new NetLibException(NetLibException.ErrorCode.InternalError, "NetCode server not created");
    }

    /// <summary>
    /// Reads the routing flag that Token.Generate puts in the first user-data byte.
    /// </summary>
    public unsafe bool ClientUseNetworkNext(int clientIndex) {
        CheckCreated();
        // Any non-zero first byte counts as true.
        return Native.netcode_server_client_user_data(server_, clientIndex)[0] != 0;
    }
}
}
