/*
 * Holds the settings of one control rule on a valve, pump or pipe, triggered by a node, a time or
 * a clock time, as plain properties with no logic of their own.
 */
namespace CalviNor.HydraulicStructures.Domain
{
    public class Control
    {
        public enum LinkType
        {
            /// <summary>
            /// Numbers are set explicitly, so stored or mapped integers keep their meaning even if
            /// members are reordered.
            /// </summary>
            Valve = 0,
            Pump = 1,
            Pipe = 2
        }

        public enum ControlType
        {
            Node = 0,
            Time = 1,
            ClockTime = 2
        }

        public LinkType AppliesTo { get; set; }

        public ControlType ControlledBy { get; set; }

        public string LinkExternalId { get; set; }

        public string LinkSetting { get; set; }

        public string NodeExternalId { get; set; }

        public double NodeSetting { get; set; }

        public string NodeSettingTrend { get; set; }

        public double TimeSetting { get; set; }

        public string ClockSetting { get; set; }
    }
}
