/*
 * Visit comment data for one Fnd tile: the current visit date and comment, PlanTextPlusDST text,
 * an optional previous date and comment, the current user's previous comment, and macro strings.
 * OptionalMacros starts empty.
 */
using System;
using System.Collections.Generic;

namespace AppService.Core.Models.FND.VisitComment
{
    public class FndVisitCommentDto
    {
        public Guid FndTileId { get; set; }
        public DateTime CurrentVisitDate { get; set; }
        public string CurrentComment { get; set; }
        public string PlanTextPlusDST { get; set; }
        public DateTime? PreviousDate { get; set; }
        public string PreviousComment { get; set; }
        public string CurrentUserPreviousComment { get; set; }

        public List<string> OptionalMacros { get; set; } = new List<string>();
    }
}
