// Stand-in for Mono.Android's Java.Lang and Android.Runtime (not served here), a plain stand-in:
// the Java root type, the linker's Preserve attribute and the resource id updater that the
// Resource designer calls. Nothing is bridged to Java.
using System;

namespace Java.Lang
{
    /// <summary>The root of the Android types here; it holds nothing.</summary>
    public class Object
    {
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }

        public bool Conditional { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>The designer's ids are final here, so there is nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
