// Stand-in for NHibernate.Mapping.Attributes, which no registry here serves: the mapping
// attributes and enums that the domain classes set, with only the named properties they use.
// HbmSerializer (beside this file) writes NHibernate hbm.xml mappings from them.
using System;

namespace NHibernate.Mapping.Attributes
{
    public enum Laziness { False, Proxy, NoProxy }

    public enum FetchMode { Unspecified, Join, Select }

    /// <summary>Base of the mapping attributes: the position orders several attributes on one member.</summary>
    public abstract class BaseAttribute : Attribute
    {
        protected BaseAttribute(int position) { Position = position; }

        public int Position { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false)]
    public class ClassAttribute : BaseAttribute
    {
        public ClassAttribute() : this(0) { }
        public ClassAttribute(int position) : base(position) { }
        public string Table { get; set; }
        public bool DynamicUpdate { get; set; }
        public bool Lazy { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false)]
    public class JoinedSubclassAttribute : BaseAttribute
    {
        public JoinedSubclassAttribute() : this(0) { }
        public JoinedSubclassAttribute(int position) : base(position) { }
        public Type ExtendsType { get; set; }
        public string Table { get; set; }
        public bool DynamicUpdate { get; set; }
        public bool Lazy { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class KeyAttribute : BaseAttribute
    {
        public KeyAttribute() : this(0) { }
        public KeyAttribute(int position) : base(position) { }
        public string Column { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class IdAttribute : BaseAttribute
    {
        public IdAttribute() : this(0) { }
        public IdAttribute(int position) : base(position) { }
        public string Name { get; set; }
        public string Column { get; set; }
        public string UnsavedValue { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class GeneratorAttribute : BaseAttribute
    {
        public GeneratorAttribute() : this(0) { }
        public GeneratorAttribute(int position) : base(position) { }
        public string Class { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class PropertyAttribute : BaseAttribute
    {
        public PropertyAttribute() : this(0) { }
        public PropertyAttribute(int position) : base(position) { }
        public string Name { get; set; }
        public string Column { get; set; }
        public bool NotNull { get; set; }
        public bool Unique { get; set; }
        public string UniqueKey { get; set; }
        public string Type { get; set; }
        public Type TypeType { get; set; }
        public int Length { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class ManyToOneAttribute : BaseAttribute
    {
        public ManyToOneAttribute() : this(0) { }
        public ManyToOneAttribute(int position) : base(position) { }
        public string Name { get; set; }
        public string Column { get; set; }
        public Type ClassType { get; set; }
        public bool NotNull { get; set; }
        public string Cascade { get; set; }
        public Laziness Lazy { get; set; } = Laziness.Proxy;
        public FetchMode Fetch { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class BagAttribute : BaseAttribute
    {
        public BagAttribute() : this(0) { }
        public BagAttribute(int position) : base(position) { }
        public string Name { get; set; }
        public bool Inverse { get; set; }
        public string Cascade { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class OneToManyAttribute : BaseAttribute
    {
        public OneToManyAttribute() : this(0) { }
        public OneToManyAttribute(int position) : base(position) { }
        public Type ClassType { get; set; }
    }

    /// <summary>A member's description, as a property grid shows it.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class DescriptionAttribute : System.ComponentModel.DescriptionAttribute
    {
        public DescriptionAttribute(string description) : base(description) { }
    }
}
