using System;
using cyviRix.Framework.Context;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Services
{
    /// <summary>
    /// Adds procedures to visits.
    /// </summary>
    public class VisitProcedureService : IVisitProcedureService
    {
        /// <summary>
        /// The procedure must exist; the new visit procedure is linked to the visit and stays
        /// unsaved until the context is saved.
        /// </summary>
        public VisitProcedure AddVisitProcedure(ObjectContext objectContext, Visit visit, Guid procedureUid, CurrentUserDto user)
        {
            if (visit == null)
            {
                throw new ArgumentNullException(nameof(visit));
            }

            if (objectContext.GetObject<ListProcedure>(procedureUid) == null)
            {
                throw new ArgumentException("The procedure " + procedureUid + " does not exist.", nameof(procedureUid));
            }

            VisitProcedure visitProcedure = objectContext.CreateObject<VisitProcedure>();
            visitProcedure.VisitUid = visit.VisitUid;
            visitProcedure.ProcedureUid = procedureUid;
            return visitProcedure;
        }
    }
}
