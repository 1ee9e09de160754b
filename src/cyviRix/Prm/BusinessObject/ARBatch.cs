using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using cyviRix.Framework.Reporting;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class ARBatch : EntityObject
    {
        public ARBatch(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid ARBatchUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public Guid OwnerUid { get => Get<Guid>(); set => Set(value); }
        public DateTime GLDate { get => Get<DateTime>(); set => Set(value); }
        public bool IsClosed { get => Get<bool>(); set => Set(value); }

        /// <summary>Gives the name of a new month-based batch from the batch (its GLDate is set).</summary>
        public abstract class ArBatchNameProvider
        {
            public abstract string GetName(ARBatch arBatch);
        }

        /// <summary>
        /// Returns the open month-based batch of batchUserUid for the current month (GLDate = the
        /// first of the month) whose name is the one nameProvider gives it, or any open batch of
        /// that user and month when there is no provider. When none exists and createIfNotFound is
        /// set, a new open batch is created in context and named by nameProvider (default: the GL
        /// date as yyyyMMdd). Returns null, with hasValidationMessages true and the reasons added
        /// to validationMessages (when given) and wfLog, when no batch can be had.
        /// </summary>
        public static ARBatch GetValidARBatch(Guid batchUserUid, ObjectContext context, IList<string> validationMessages,
            out bool hasValidationMessages, bool createIfNotFound, WorkflowLog wfLog, ArBatchNameProvider nameProvider)
        {
            List<string> messages = new List<string>();
            ARBatch batch = null;
            DateTime today = DateTime.Today;
            DateTime glDate = new DateTime(today.Year, today.Month, 1);

            if (batchUserUid == Guid.Empty)
            {
                messages.Add("No batch user is defined, so no AR batch can be found or created.");
            }
            else
            {
                ARBatchFactory factory = new ARBatchFactory(context);
                IEntityObjectList<ARBatch> openBatches = factory.Find("OwnerUid = {0} AND GLDate = {1} AND IsClosed = {2}", batchUserUid, glDate, false);
                batch = openBatches.FirstOrDefault(b => nameProvider == null || b.Name == nameProvider.GetName(b));

                if (batch != null)
                {
                    wfLog?.Add(string.Format("Using AR batch {0} ({1}).", batch.Name, batch.ARBatchUid));
                }
                else if (createIfNotFound)
                {
                    batch = factory.CreateObject(Guid.NewGuid());
                    batch.OwnerUid = batchUserUid;
                    batch.GLDate = glDate;
                    batch.IsClosed = false;
                    batch.Name = nameProvider != null ? nameProvider.GetName(batch) : glDate.ToString("yyyyMMdd");
                    wfLog?.Add(string.Format("Created AR batch {0} ({1}).", batch.Name, batch.ARBatchUid));
                }
                else
                {
                    messages.Add(string.Format("No open AR batch for {0} exists for the user.", glDate.ToString("MM/yyyy")));
                }
            }

            foreach (string message in messages)
            {
                wfLog?.Add(message);
                validationMessages?.Add(message);
            }
            hasValidationMessages = messages.Count > 0;
            return batch;
        }
    }

    public class ARBatchFactory : ObjectFactory<ARBatch>
    {
        public ARBatchFactory(ObjectContext context) : base(context) { }
    }
}
