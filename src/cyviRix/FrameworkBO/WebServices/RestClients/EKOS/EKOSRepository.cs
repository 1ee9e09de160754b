using System;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.IntermediateObjects;
using cyviRix.FrameworkBO.WebServices.RestClients.EKOS.Objects.Misc;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS
{
    /// <summary>
    /// Picks the business object an outbound EKOS transmission is about and how it is to be sent.
    /// </summary>
    public class EKOSRepository
    {
        /// <summary>
        /// The transmission's description decides the method and handling: a description ending
        /// in DELETE (for example "PATIENTDELETE") sends a DELETE, "SUPERBILLCLAIMNOTE" sends only
        /// the superbill's note, anything else a POST of the whole object. The object is found by
        /// its uid among the entities of the given type (EKOS takes Patient, Provider, Superbill
        /// and AccountResponsibleParty); Obj is null when it is gone.
        /// </summary>
        public Intermediate CreateIntermediateFromBusinessObject(ObjectContext objectContext, (Guid, Type) objectInformation, Guid transmissionOutboundUid)
        {
            TransmissionOutbound transmission = new TransmissionOutboundFactory(objectContext).FindObject(transmissionOutboundUid);
            string description = transmission?.Description?.Trim().ToUpperInvariant() ?? string.Empty;

            Intermediate intermediate = new Intermediate
            {
                Method = description.EndsWith("DELETE", StringComparison.Ordinal) ? CommonBase.HTTPMethod.DELETE : CommonBase.HTTPMethod.POST,
                HowToHandle = description == "SUPERBILLCLAIMNOTE" ? Intermediate.HandlingMethods.CLAIMNOTE : Intermediate.HandlingMethods.DEFAULT
            };

            (Guid uid, Type type) = objectInformation;
            if (uid == Guid.Empty || type == null)
            {
                return intermediate;
            }
            intermediate.Obj = new ObjectFactory(objectContext, type).FindObject(uid);
            return intermediate;
        }
    }
}
