namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Represents the corine land cover class table
    /// </summary>
    public class LandCoverClass
    {
        /// <summary>
        /// Creates an empty LandCoverClass instance
        /// </summary>
        public LandCoverClass() 
        {
        }
        /// <summary>
        /// Creates a LandCoverClass instance
        /// </summary>
        /// <param name="externalID">The external id (gid)</param>
        /// <param name="code">The corine code</param>
        /// <param name="label1">Label 1</param>
        /// <param name="label2">label 2</param>
        /// <param name="label3">label 3</param>
        /// <param name="rgb">rgb color</param>
        /// <param name="manning">Manning Value</param>
        /// <param name="impermeableFraction">impermeable fraction</param>
        public LandCoverClass(int externalID, string code, string label1, string label2, string label3, string rgb, double manning,double impermeableFraction):this() 
        {
            // The constructor copies the values only. Label1 to Label3 and RGB are stored as plain
            // strings without any check.
            this.ExternalID = externalID;
            this.CorineCode = code;
            this.Label1 = label1;
            this.Label2 = label2;
            this.Label3 = label3;
            this.RGB = rgb;
            // Manning and ImpermeableFraction are accepted without a range check.
            this.Manning = manning;
            this.ImpermeableFraction = impermeableFraction;
        }

        /// <summary>
        /// Gets or sets the external unique identifier (MOHID GID)
        /// </summary>
		public virtual int ExternalID { get; set; } 
        
        /// <summary>
        /// Gets or sets the CO-CODE
        /// </summary>
		public virtual string CorineCode { get; set; } 

        /// <summary>
        /// Gets or sets the CD-LABEL1
        /// </summary>
		public virtual string Label1 { get; set; } 

        /// <summary>
        /// Gets or sets the CD-LABEL2
        /// </summary>
		public virtual string Label2 { get; set; } 

        /// <summary>
        /// Gets or sets the CD-LABEL3
        /// </summary>
		public virtual string Label3 { get; set; } 

        /// <summary>
        /// Gets or sets the RGB Color
        /// </summary> 
		public virtual string RGB { get; set; } 

        /// <summary>
        /// Gets or sets the Manning value
        /// </summary> 
		public virtual double Manning { get; set; } 
        
        /// <summary>
        /// Gets or sets the impermeable fraction
        /// </summary> 
		public virtual double ImpermeableFraction { get; set; } 
    }
}
