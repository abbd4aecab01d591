// Stand-in for Mono.Android: Android.Runtime (the attribute on generated enums, the handle ownership
// of bound constructors, the resource-id hook that Resource.Designer.cs calls).
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    public static class ResourceIdManager
    {
        /// <summary>Resource ids are the constants compiled into Resource; nothing to update.</summary>
        public static void UpdateIdValues() { }
    }
}
