using System.ComponentModel;

namespace CalviNor.Generic
{
    /// <summary>
    /// Lets a property grid expand an object into its own properties.
    /// </summary>
    public class ListExpandableConverter : ExpandableObjectConverter
    {
    }
}
