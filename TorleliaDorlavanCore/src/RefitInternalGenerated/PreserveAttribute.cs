/*
 * Declares a behavior-free marker attribute, excluded from coverage. It is allowed on types,
 * members, delegates and events. The Xamarin and Mono linker recognizes an attribute named
 * Preserve, with AllMembers and Conditional fields, when choosing what code to keep.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torlelia.Dorlavan.Core.RefitInternalGenerated
{
    [ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Struct)]
    internal sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;

        public PreserveAttribute()
        {
        }
    }
}
