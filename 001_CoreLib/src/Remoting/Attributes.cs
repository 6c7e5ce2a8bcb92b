using System;

namespace Remoting
{
    /// <summary>
    /// Kinds of classes that the other side of a connection may build. A class names its kinds
    /// with <see cref="ConstructClassAttribute"/>; <see cref="ContractHelper.Init"/> registers the
    /// classes whose kinds meet the kinds it is given.
    /// </summary>
    [Flags]
    public enum ConstructType
    {
        None = 0,
        Default = 1 << 0,
        Public = 1 << 1,
        Client = 1 << 2,
        Server = 1 << 3,
        Service = 1 << 4,
        Configuration = 1 << 5,
        DataTransfer = 1 << 6,
        Dictionary = 1 << 7,
        Equatable = 1 << 8,
        Serializable = 1 << 9,
        Serializer = 1 << 10,
        Hub = 1 << 11,
        InaccessibleStandard = 1 << 12,
        Message = 1 << 13,
        Model = 1 << 14,
        Msgpack = 1 << 15,
        PublishGroup = 1 << 16,
        Quote = 1 << 17,
        Surrogate = 1 << 18,
        TransparentProxy = 1 << 19,
        All = (1 << 20) - 1,
        /// <summary>The program's service process builds every kind.</summary>
        IxdaRexService = All,
    }

    /// <summary>Marks an interface as a wire contract, with its version.</summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum)]
    public sealed class ContractAttribute : Attribute
    {
        public ContractAttribute(int version)
        {
            Version = version;
        }

        public int Version { get; }
    }

    /// <summary>Numbers a member of a wire contract.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Event | AttributeTargets.Field)]
    public sealed class MemberAttribute : Attribute
    {
        public MemberAttribute(int id)
        {
            ID = id;
        }

        public int ID { get; }
    }

    /// <summary>Marks a class that the other side of a connection may build.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class ConstructClassAttribute : Attribute
    {
        public ConstructClassAttribute(ConstructType type)
        {
            Type = type;
        }

        public ConstructType Type { get; }
    }

    /// <summary>
    /// Names the type that is sent in this class's place; the surrogate converts from the class
    /// through an implicit operator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class HasSurrogateTypeAttribute : Attribute
    {
        public HasSurrogateTypeAttribute(Type surrogateType)
        {
            SurrogateType = surrogateType;
        }

        public Type SurrogateType { get; }
    }

    /// <summary>Marks the method the serializer calls on an object before it is sent.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class BeforeSerializeAttribute : Attribute { }

    /// <summary>Marks the method the serializer calls on an object after it is received.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class AfterDeserializeAttribute : Attribute { }
}
