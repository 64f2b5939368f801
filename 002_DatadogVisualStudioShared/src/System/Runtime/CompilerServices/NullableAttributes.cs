/*
 * Internal copies of attribute types that the C# language finds by name in this namespace. It uses
 * them for ref safety rules and nullable reference annotations, so this assembly has them to hand.
 */
namespace System.Runtime.CompilerServices
{
#pragma warning disable SA1600 // Elements should be documented
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// The ref safety rules version that applies to the module.
        /// </summary>
        public readonly int Version;

        public RefSafetyRulesAttribute(int version)
        {
            this.Version = version;
        }
    }

    [AttributeUsage(
        AttributeTargets.Class
            | AttributeTargets.Property
            | AttributeTargets.Field
            | AttributeTargets.Event
            | AttributeTargets.Parameter
            | AttributeTargets.ReturnValue
            | AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// Holds one byte per type position; the single-byte constructor keeps this shape by
        /// wrapping its flag, so flag 1 becomes { 1 }.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte[] flags)
        {
            NullableFlags = flags;
        }

        public NullableAttribute(byte flag)
        {
            NullableFlags = new[] { flag };
        }
    }

    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate | AttributeTargets.Struct,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// The default nullable flag for everything inside the marked type or method.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte flag)
        {
            Flag = flag;
        }
    }
#pragma warning restore SA1600 // Elements should be documented
}
