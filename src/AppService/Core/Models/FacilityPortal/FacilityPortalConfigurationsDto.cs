/*
 * Facility portal settings: clinical summary templates and users or user groups, each as a nested
 * Guid-and-name type, plus attachment rules. AllowedAttachmentExtensions is a single string. The
 * size and count limits are nullable ints, so null means no limit value was supplied. The two
 * sequences are IEnumerable and start null.
 */
using System;
using System.Collections.Generic;

namespace AppService.Core.Models.FacilityPortal
{
    public class FacilityPortalConfigurationsDto
    {
        public IEnumerable<FormattingTemplateDto> ClinicalSummaryTemplates { get; set; }
        public IEnumerable<UserAndUserGroupDto> UsersAndUserGroups { get; set; }
        public string AllowedAttachmentExtensions { get; set; }
        public int? AttachmentSizeLimit { get; set; }
        public int? AttachmentNumberLimit { get; set; }

        public class FormattingTemplateDto
        {
            public Guid FormattingTemplateUid { get; set; }
            public string Name { get; set; }
        }

        public class UserAndUserGroupDto
        {
            public Guid Uid { get; set; }
            public string Name { get; set; }
        }
    }
}
