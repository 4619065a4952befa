/*
 * Declares a marker attribute with two public boolean flags and no behaviour of its own. It can be
 * placed on classes, structs, enums, constructors, methods, properties, fields, events, interfaces
 * and delegates, and is left out of code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torlelia.Dorlavan.Droid.RefitInternalGenerated
{
    [ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
    internal sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
