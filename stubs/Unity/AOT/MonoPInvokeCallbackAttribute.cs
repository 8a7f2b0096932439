// Stand-in for the Unity engine's AOT.MonoPInvokeCallbackAttribute: it marks a static method that native
// code calls back. It matters only to ahead-of-time compilers; on this runtime it only records the delegate type.
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public Type type;

        public MonoPInvokeCallbackAttribute(Type type)
        {
            this.type = type;
        }
    }
}
