/*
 * Wraps the native NetworkNext server that NetLib.Server uses for datagrams. The object pins
 * itself with a GCHandle whose pointer is the native context. Each received datagram comes back
 * through the static NextPacketReceived callback to the listener, along with its source address.
 * The server also reports and requests session upgrades per address, and picks its data center
 * name from the configured availability zone.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using AOT;

namespace NetworkNext {
public class Server {
    public interface Listener {
        unsafe void NextPacketReceived(Native.next_server* server, IntPtr context, IntPtr address, byte* packet_data, int packet_bytes);
    }
        
    unsafe Native.next_server* server_;
    GCHandle gcHandle;
    /// <summary>
    /// Static so the callback delegate stays alive for as long as native code may call it.
    /// </summary>
    static readonly unsafe Native.packet_received_callback_server packetReceivedCallback = NextPacketReceived;
            
    Listener listener;

    /// <summary>
    /// Throws when the native server cannot be created, e.g. when the bind address is taken.
    /// </summary>
    public unsafe Server(string serverAddress, string bindAddress, NetLib.ServerConfig serverConfig, Listener listener) {
        this.listener = listener;
        gcHandle = GCHandle.Alloc(this);
        // A null data center name is passed when the zone is missing or unlisted.
        server_ = Native.next_server_create((IntPtr) gcHandle, serverAddress, bindAddress, GetDataCenter(serverConfig.availabilityZone), packetReceivedCallback);
        if (server_ == null) {
            // Destroy never runs for an object whose constructor threw, so the handle is released
            // here.
            gcHandle.Free();
            throw new NetLib.NetLibException(NetLib.NetLibException.ErrorCode.InternalError, "Could not create server on " + bindAddress);
        }
    }

    public unsafe void Update() {
        Native.next_server_update(server_);
    }
        
    /// <summary>
    /// address is a native address pointer, as received in NextPacketReceived or cached per client
    /// by NetLib.Server.
    /// </summary>
    public unsafe void SendPacketToAddress(IntPtr address, byte* packet_data, int size) {
        Native.next_server_send_packet(server_, address, packet_data, size);
    }
            
    /// <summary>
    /// The native server goes first, then the handle its callbacks depend on.
    /// </summary>
    public unsafe void Destroy() {
        Native.next_server_destroy(server_);
        gcHandle.Free();
        listener = null;
    }
            
    [MonoPInvokeCallback(typeof(Native.packet_received_callback_server))]
    public static unsafe void NextPacketReceived(Native.next_server* server, IntPtr context, IntPtr address, byte* packet_data, int packet_bytes) {
        (GCHandle.FromIntPtr(context).Target as Server).listener.NextPacketReceived(server, context, address, packet_data, packet_bytes);
    }

    /// <summary>
    /// Native code returns an int; nonzero means upgraded.
    /// </summary>
    public unsafe bool SessionUpgraded(IntPtr address) {
        return Native.next_server_session_upgraded(server_, address) != 0;
    }

    public unsafe void UpgradeSession(IntPtr address) {
        Native.next_server_upgrade_session(server_, address, 0, 0, null);
    }
            
    /// <summary>
    /// Builds one hex string of the key, eight bytes per line; a 10-byte key gives a line of eight
    /// entries, then a line of two.
    /// </summary>
    static void PrintKey(byte[] key) {
        string buf = "";
        for (int i = 0; i < key.Length; i++) {
            buf += string.Format("0x{0:x2}, ", key[i]);
            if ((i+1) % 8 == 0)
                buf += "\n";
        }
        Console.WriteLine(buf);
    }
    
    /// <summary>
    /// Exact, case-sensitive match from zone string to data center name; a null or unlisted zone
    /// returns null.
    /// </summary>
    static string GetDataCenter(string availabilityZone) {
        string datacenter = null;
        {
            if (availabilityZone != null) {
                switch (availabilityZone) {
                    case "us-west-1b": datacenter = "amazon.sanjose.3"; break;
                    case "us-west-1c": datacenter = "amazon.sanjose.1"; break;
                    case "us-east-2a": datacenter = "amazon.ohio.1"; break;
                    case "us-east-2b": datacenter = "amazon.ohio.2"; break;
                    case "us-east-2c": datacenter = "amazon.ohio.3"; break;
                    case "ca-central-1a": datacenter = "amazon.montreal.1"; break;
                    case "ca-central-1b": datacenter = "amazon.montreal.2"; break;
                    case "eu-central-1a": datacenter = "amazon.frankfurt.2"; break;
                    case "eu-central-1b": datacenter = "amazon.frankfurt.3"; break;
                    case "eu-central-1c": datacenter = "amazon.frankfurt.1"; break;
                    case "eu-west-2a": datacenter = "amazon.london.2"; break;
                    case "eu-west-2b": datacenter = "amazon.london.3"; break;
                    case "eu-west-2c": datacenter = "amazon.london.1"; break;
                    case "ap-southeast-2a": datacenter = "amazon.sydney.3"; break;
                    case "ap-southeast-2b": datacenter = "amazon.sydney.1"; break;
                    case "ap-southeast-2c": datacenter = "amazon.sydney.2"; break;
                    case "ap-northeast-1a": datacenter = "amazon.tokyo.4"; break;
                    case "ap-northeast-1c": datacenter = "amazon.tokyo.1"; break;
                    case "ap-northeast-1d": datacenter = "amazon.tokyo.2"; break;
                    case "sa-east-1a": datacenter = "amazon.saopaulo.1"; break;
                    case "sa-east-1b": datacenter = "amazon.saopaulo.2"; break;
                    case "sa-east-1c": datacenter = "amazon.saopaulo.3"; break;
                }
            }
        }
        return datacenter;
    }
}
}
