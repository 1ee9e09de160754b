/*
 * Pairs an attachment's Guid with its file name string.
 */
using System;

namespace AppService.Core.Models.Attachment
{
    public class AttachmentInfoDto
    {
        public Guid AttachmentUid { get; set; }
        public string FileName { get; set; }
    }
}
