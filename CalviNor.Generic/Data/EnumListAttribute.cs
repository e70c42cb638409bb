using System;

namespace CalviNor.Generic.Data
{
    /// <summary>
    /// Names the enum whose values a property offers in a drop-down list.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EnumListAttribute : Attribute
    {
        public EnumListAttribute(Type enumType)
        {
            EnumType = enumType;
        }

        public Type EnumType { get; private set; }
    }
}
