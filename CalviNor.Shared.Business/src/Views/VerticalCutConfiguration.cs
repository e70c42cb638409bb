/*
 * Holds the settings for a vertical cut: densify factor, depth inversion, Z range, vertical
 * distortion, layer count, cut direction and start/end indices on I, J and K.
 */
namespace CalviNor.Shared.Business.Views
{
    public class VerticalCutConfiguration
    {
        public double DensifyFactor { get; set; }
        public bool Inverted { get; set; }
        public double InversionFactor
        {
            get
            {
                // With the default Inverted = true this is -1, so a depth of 5 multiplied by it
                // becomes -5.
                return Inverted ? -1 : 1;
            }
        }
        public double MinZ { get; set; }
        public double MaxZ { get; set; }
        public enum VerticalCutDirections
        {
            AxisX,
            AxisY,
            Generic
        }
        public bool Geographic { get; set; }
        /// <summary>
        /// CutDirection is left unset here, so it keeps AxisX, the first enum member. All six
        /// Start/End indices stay 0 until assigned.
        /// </summary>
        public VerticalCutConfiguration()
        {
            this.DensifyFactor = 4;
            this.Inverted = true;
            this.MinZ = -100;
            this.MaxZ = 5;
            this.Geographic = true;
            this.VerticalDistortion = 10;
            this.nLayers = 100;
        }
        public double VerticalDistortion { get; set; }
        public int nLayers { get; set; }
        public VerticalCutDirections CutDirection { get; set; }
        public int StartI
        {
            get;
            set;
        }
        public int EndI
        {
            get;
            set;
        }

        public int StartJ
        {
            get;
            set;
        }
        public int EndJ
        {
            get;
            set;
        }
        public int StartK
        {
            get;
            set;
        }
        public int EndK
        {
            get;
            set;
        }
    }
}
