using System.Collections.Generic;

namespace FrameworkBO.WebServices.RestClients.RXCouponSvc.DTO
{
    /// <summary>
    /// An LDM offer: its transaction and the programs offered, each with a Base64 PDF image.
    /// </summary>
    public class LDMOffer
    {
        public string TransactionID { get; set; }

        public List<LDMProgram> Program { get; set; }

        public class LDMProgram
        {
            public string ProgramID { get; set; }

            public string Image { get; set; }

            public string Description { get; set; }
        }
    }
}
