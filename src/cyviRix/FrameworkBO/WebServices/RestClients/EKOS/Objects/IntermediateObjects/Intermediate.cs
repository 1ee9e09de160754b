using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.IntermediateObjects
{
    /// <summary>
    /// A business object picked for an outbound EKOS transmission, with the method to send it with
    /// and how to handle it. Obj is null when the object no longer exists.
    /// </summary>
    public class Intermediate
    {
        /// <summary>
        /// CLAIMNOTE sends only the note of a superbill instead of the whole claim.
        /// </summary>
        public enum HandlingMethods
        {
            DEFAULT = 0,
            CLAIMNOTE = 1
        }

        public CommonBase.HTTPMethod Method { get; set; }

        public object Obj { get; set; }

        public HandlingMethods HowToHandle { get; set; }
    }
}
