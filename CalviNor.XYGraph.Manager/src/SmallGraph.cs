/*
 * Abstract base for graph settings: a template file plus a time window in hours before and after a
 * point. The XmlInclude attributes let XmlSerializer write and read both subclasses through a
 * SmallGraph reference.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace CalviNor.XYGraph.Manager
{
    [Serializable]
    [XmlInclude(typeof(RealTimeGraph))]
    [XmlInclude(typeof(TimeSeriesGraph))]
    public abstract class SmallGraph
    {
        public string TemplateFile { get; set; }
        public double BackHours { get; set; }
        public double ForwardHours { get; set; }

        public override string ToString()
        {
            // Gives the bare template name, so a path such as C:\t\flow.xml displays as "flow".
            return Path.GetFileNameWithoutExtension(TemplateFile);
        }
    }
}
