/*
 * Starts three native networking libraries (netcode, reliable, then the next library) with logging
 * routed to managed callbacks, and remembers success in one static flag. Init and DeInit share
 * that flag, so each library is started once and stopped together.
 */
using System;
using GameLogic.Interfaces;
using NetCode.IO;

namespace NetLib
{
    public static class Library
    {
        /// <summary>
        /// Set only after all three libraries start; DeInit clears it again.
        /// </summary>
        private static bool isInitialized_ = false;

        public static bool isInitialized {
             get { return isInitialized_; }
        }
        
        /// <summary>
        /// Sets the logger (the console when null) and starts netcode, reliable and next in that
        /// order; false if one of them fails.
        /// </summary>
        public static unsafe bool Init(ILogger logger, string customerPublicKey, string customerPrivateKey)
        {
            // The logger is replaced on every call, even when the libraries are already running.
            Logger.logger = logger ?? new ConsoleLogger();
            if (isInitialized_)
                return true;

            NetCode.IO.Native.netcode_set_printf_function(netcodePrintFDelegate);
            // A failure here or at a later step returns false at once, with the flag still false,
            // so a later Init call starts again from netcode.
            if (NetCode.IO.Native.netcode_init() != NetCode.IO.Native.NETCODE_OK)
                return false;

            Reliable.IO.Native.reliable_set_printf_function(reliablePrintFDelegate);
            if (Reliable.IO.Native.reliable_init() != Reliable.IO.Native.RELIABLE_OK)
                return false;

            NetworkNext.Native.next_lb_log_function(networkNextPrintFDelegate);
            var config = new NetworkNext.Native.next_config();
            // Each key character is cast to a byte and at most 255 are copied. For example, "ab"
            // writes 0x61 and 0x62 into the first two bytes and leaves the rest of the array
            // untouched. A null or empty key copies nothing.
            for (int i = 0; customerPublicKey != null && i < customerPublicKey.Length && i < 255; i++)
                config.customer_public_key[i] = (byte)customerPublicKey[i];
            for (int i = 0; customerPrivateKey != null && i < customerPrivateKey.Length && i < 255; i++)
                config.customer_private_key[i] = (byte)customerPrivateKey[i];
            if (NetworkNext.Native.next_init(IntPtr.Zero, ref config) != NetworkNext.Native.NEXT_OK)
                return false;

            isInitialized_ = true;
            return true;
        }

        /// <summary>
        /// Stops all three libraries in the order they were started, and only when Init fully
        /// succeeded.
        /// </summary>
        public static void DeInit()
        {
            if (isInitialized_)
            {
                NetCode.IO.Native.netcode_term();
                Reliable.IO.Native.reliable_term();
                NetworkNext.Native.next_term();
                isInitialized_ = false;
            }
        }

        /// <summary>
        /// The delegates are kept in static fields so they stay reachable for the garbage collector
        /// while native code holds pointers to them.
        /// </summary>
        private static NetCode.IO.Native.netcode_printf_function netcodePrintFDelegate = NetCode_Printf;
        private static Reliable.IO.Native.reliable_printf_function reliablePrintFDelegate = Reliable_Printf;
        private static NetworkNext.Native.next_lb_log_function_delegate networkNextPrintFDelegate = NetworkNext_Printf;

        /// <summary>
        /// The attribute lets AOT-compiled runtimes call this method from native code; the body
        /// discards every message.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(NetCode.IO.Native.netcode_printf_function))]
        public static void NetCode_Printf(string message)
        {
        }

        [AOT.MonoPInvokeCallback(typeof(Reliable.IO.Native.reliable_printf_function))]
        public static void Reliable_Printf(string message)
        {
        }

        [AOT.MonoPInvokeCallback(typeof(NetworkNext.Native.next_lb_log_function_delegate))]
        public static void NetworkNext_Printf(string message)
        {
        }
    }
}
