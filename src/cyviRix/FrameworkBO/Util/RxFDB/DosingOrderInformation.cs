namespace cyviRix.FrameworkBO.Util.RxFDB
{
    /// <summary>
    /// A usual dose range of a drug.
    /// </summary>
    public class DosingOrderInformation
    {
        public string DoseType { get; set; }
        public decimal MinDose { get; set; }
        public decimal MaxDose { get; set; }
        public string DoseUnit { get; set; }
        public string Frequency { get; set; }
    }
}
