namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A diagnosis as the services pass it around: codes, description and the HCC risk values.
    /// </summary>
    public class DxDto
    {
        public string Code10 { get; set; }
        public string Code9 { get; set; }
        public string CodeDescription { get; set; }
        public decimal? HccCommunityFactorsNull { get; set; }
        public int? HccModelCatNull { get; set; }
        public long? LexicalCodeNull { get; set; }
    }
}
