using NetCode.IO;

namespace NetLib
{
    public static class Library
    {
        private static bool isInitialized_ = false;

        public static bool isInitialized {
             get { return isInitialized_; }
        }
        
        public static void DeInit()
        {
            if (isInitialized_)
            {
                // Teardown runs in the reverse order from setup, and only if initialization
                // happened, so a second DeInit does nothing.
                NetCode.IO.Native.netcode_term();
                Reliable.IO.Native.reliable_term();
                NetworkNext.Native.next_term();
                isInitialized_ = false;
            }
        }

        /// <summary>
        /// The delegates are held in static fields so the garbage collector does not collect them
        /// while native code still holds the function pointers.
        /// </summary>
        private static NetCode.IO.Native.netcode_printf_function netcodePrintFDelegate = NetCode_Printf;
        private static Reliable.IO.Native.reliable_printf_function reliablePrintFDelegate = Reliable_Printf;
        private static NetworkNext.Native.next_lb_log_function_delegate networkNextPrintFDelegate = NetworkNext_Printf;

        /// <summary>
        /// MonoPInvokeCallback lets this static method be called from native code under AOT. The
        /// body is empty, so native log output is discarded.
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
