using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace CalviNor.Generic.Interfaces.PathEditor
{
    /// <summary>
    /// Edits a file path property in a property grid through a file-open dialog, with the filter
    /// and title of the property's <see cref="OfdParamsAttribute"/>.
    /// </summary>
    public class PathEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var dialog = new OpenFileDialog())
            {
                var ofdParams = context?.PropertyDescriptor?.Attributes[typeof(OfdParamsAttribute)] as OfdParamsAttribute;
                if (ofdParams != null)
                {
                    dialog.Filter = ofdParams.Filter;
                    dialog.Title = ofdParams.Title;
                }
                dialog.FileName = value as string;
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : value;
            }
        }
    }

    /// <summary>
    /// The filter and title of the file-open dialog that <see cref="PathEditor"/> shows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OfdParamsAttribute : Attribute
    {
        public OfdParamsAttribute(string filter, string title)
        {
            Filter = filter;
            Title = title;
        }

        public string Filter { get; private set; }

        public string Title { get; private set; }
    }
}
