/*
 * Declares operations on a patient's active problems within a visit: read content, delete,
 * resolve, edit, add diagnoses or problems, and replace a diagnosis. Every member takes the
 * current user, an ObjectContext, and patient and visit ids, and reports its outcome in a
 * CommandResult.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppService.Core.Models.FND.ActiveProblem;
using AppService.Core.Models.FNC;
using AppService.Frameworks.Validation;
using cyviRix.Framework.Context;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces.FND
{
    public interface IActiveProblemService
    {
        /// <summary>
        /// Only this reader also takes a filter id, a list of restricted visit uids and
        /// dstConfigIds.
        /// </summary>
        CommandResult<ActiveProblemDto> GetContent(CurrentUserDto user, ObjectContext objectContext, Guid patientId, Guid visitId, Guid filterId, List<Guid> restrictedVisitUids, IEnumerable<Guid> dstConfigIds);
        CommandResult<ActiveProblemItemDto> DeleteActiveProblem(CurrentUserDto user, ObjectContext objectContext, Guid patientId, Guid visitId, ActiveProblemDeleteItemDto deleteProblem);
        CommandResult<ActiveProblemItemDto> ResolvedActiveProblem(CurrentUserDto user, ObjectContext objectContext, Guid patientId, Guid visitId, ActiveProblemItemDto activeProblem);
        CommandResult<ActiveProblemItemDto> EditActiveProblem(CurrentUserDto user, ObjectContext objectContext, Guid patientId, Guid visitId, ActiveProblemItemDto activeProblem);
        /// <summary>
        /// This is one of the two asynchronous members, both yielding SaveDiagnosesResultDto. The
        /// save parameter defaults to true.
        /// </summary>
        Task<CommandResult<SaveDiagnosesResultDto>> AddDxs(CurrentUserDto user, ObjectContext objectContext, Guid patientId, Guid visitId, IList<DxDto> dxs, bool save = true);
        /// <summary>
        /// Takes a sequence of problem ids and returns a sequence of Guid inside its CommandResult.
        /// </summary>
        CommandResult<IEnumerable<Guid>> AddProblems(CurrentUserDto user, ObjectContext objectContext, Guid patientId, Guid visitId, IEnumerable<Guid> problems);
        /// <summary>
        /// Takes a single ActiveProblemItemToReplaceDto instead of a list.
        /// </summary>
        Task<CommandResult<SaveDiagnosesResultDto>> ReplaceDiagnosis(CurrentUserDto user, ObjectContext objectContext, Guid patientId, Guid visitId, ActiveProblemItemToReplaceDto itemToReplace);
    }
}
