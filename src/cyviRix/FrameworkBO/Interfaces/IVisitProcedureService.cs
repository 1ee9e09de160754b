using System;
using cyviRix.Framework.Context;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces
{
    /// <summary>
    /// The procedures done in a visit.
    /// </summary>
    public interface IVisitProcedureService
    {
        /// <summary>
        /// Adds the procedure to the visit in the given context (saved with the context).
        /// </summary>
        VisitProcedure AddVisitProcedure(ObjectContext objectContext, Visit visit, Guid procedureUid, CurrentUserDto user);
    }
}
