/*
 * Gives a property grid a short summary of a list and one read-only, expandable row per item of
 * type T. Each row reads its item live from the list by index.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace CalviNor.Generic
{
    /// <summary>
    /// Shows a list property in a property grid: its count as text, and each item of type T
    /// as an expandable entry.
    /// </summary>
    public class ListConverter<T> : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only string conversion of a collection is handled here: three items with T named
            // Pattern show as "3 Pattern". Other conversions go to the base converter.
            if (destinationType == typeof(string) && value is ICollection list)
                return list.Count + " " + typeof(T).Name;
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            var properties = new PropertyDescriptorCollection(null);
            // Items not of type T, nulls included, get no row, but each row keeps its list index,
            // so [a, x, b] with x of another type gives rows [0] and [2].
            if (value is IList list)
                for (int i = 0; i < list.Count; i++)
                    if (list[i] is T)
                        properties.Add(new ItemDescriptor(list, i));
            return properties;
        }

        private class ItemDescriptor : PropertyDescriptor
        {
            private readonly IList list;
            private readonly int index;

            public ItemDescriptor(IList list, int index) : base("[" + index + "]", null)
            {
                this.list = list;
                this.index = index;
            }

            /// <summary>
            /// The row caption is the item's own text, while the property name stays the bracketed
            /// index.
            /// </summary>
            public override string DisplayName { get { return Convert.ToString(list[index]); } }
            public override Type ComponentType { get { return list.GetType(); } }
            public override bool IsReadOnly { get { return true; } }
            public override Type PropertyType { get { return typeof(T); } }
            public override bool CanResetValue(object component) { return false; }
            public override object GetValue(object component) { return list[index]; }
            /// <summary>
            /// Reset and set do nothing, in line with IsReadOnly and CanResetValue.
            /// </summary>
            public override void ResetValue(object component) { }
            public override void SetValue(object component, object value) { }
            public override bool ShouldSerializeValue(object component) { return false; }
            public override TypeConverter Converter { get { return new ExpandableObjectConverter(); } }
        }
    }
}
