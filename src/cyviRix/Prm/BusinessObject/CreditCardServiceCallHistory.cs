using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The errors of one credit card service call (a credit card class and method), shown in the
    /// practice's credit card settings.
    /// </summary>
    public partial class CreditCardServiceCallHistory : EntityObject
    {
        public CreditCardServiceCallHistory(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid CreditCardServiceCallHistoryUid { get => Get<Guid>(); set => Set(value); }
        public DateTime CallDate { get => Get<DateTime>(); set => Set(value); }
        public string ClassName { get => Get<string>(); set => Set(value); }
        public string MethodName { get => Get<string>(); set => Set(value); }
        public string ErrorMessage { get => Get<string>(); set => Set(value); }
    }

    public class CreditCardServiceCallHistoryFactory : ObjectFactory<CreditCardServiceCallHistory>
    {
        public CreditCardServiceCallHistoryFactory(ObjectContext context) : base(context) { }
    }
}
