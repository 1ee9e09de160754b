/*
 * Records one action, given by ActionType, on a business object named by ObjectType and ObjectUid.
 * Each action sits under an HL7 partner message and carries its last modified time. The factory is
 * bound to an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class HL7ActionTypeObject : EntityObject
    {
        public HL7ActionTypeObject(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid HL7ActionTypeObjectUid { get => Get<Guid>(); set => Set(value); }
        public Guid HL7PartnerMessageUid { get => Get<Guid>(); set => Set(value); }
        public string ActionType { get => Get<string>(); set => Set(value); }
        public string ObjectType { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// This is the key of the record of type ObjectType; nothing in this class loads that
        /// record.
        /// </summary>
        public Guid ObjectUid { get => Get<Guid>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }
    }

    public class HL7ActionTypeObjectFactory : ObjectFactory<HL7ActionTypeObject>
    {
        public HL7ActionTypeObjectFactory(ObjectContext context) : base(context) { }
    }
}
