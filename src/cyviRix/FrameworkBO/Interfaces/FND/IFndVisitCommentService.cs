using System;
using System.Collections.Generic;
using AppService.Core.Models.FND.VisitComment;
using AppService.Frameworks.Validation;
using cyviRix.Framework.Context;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces.FND
{
    /// <summary>
    /// The visit note comment of each FND tile: the current visit's and the previous visits'.
    /// </summary>
    public interface IFndVisitCommentService
    {
        CommandResult<FndVisitCommentDto> GetContent(ObjectContext objectContext, Visit visit, List<Guid> restrictedVisitUids, CurrentUserDto user, Guid tileId);
        CommandResult<FndVisitCommentDto> UpdateContent(ObjectContext objectContext, Guid visitId, Guid tileId, FndVisitCommentDto visitCommentDto);
        bool MergeDSTPlansToPlanTile(Visit visit);
        void SaveDSTToVisitComment(Visit visit, Guid dstConfigId);
    }
}
