using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.IntermediateObjects
{
    /// <summary>
    /// An EKOS object ready to be sent through Corepoint: the object (null for a delete), its
    /// type, which picks the EKOS resource, and the HTTP method.
    /// </summary>
    public class CorepointRequest
    {
        /// <summary>
        /// NONE has no EKOS resource, so a request of that type cannot be sent.
        /// </summary>
        public enum EKOSObjectType
        {
            NONE = 0,
            PATIENT = 1,
            PROVIDER = 2,
            SUPERBILL = 3,
            SUPERBILLCLAIMNOTE = 4,
            GUARANTOR = 5
        }

        public object Obj { get; set; }

        public EKOSObjectType Type { get; set; }

        public CommonBase.HTTPMethod Method { get; set; }
    }
}
