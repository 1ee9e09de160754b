/*
 * A phone number string with its phone type id, type name and a separate type-name Guid.
 */
using System;

namespace AppService.Core.Models.Common
{
    public class PhoneNumberDto
    {
        public string PhoneNumber { get; set; }
        public Guid PhoneTypeId { get; set; }
        public string PhoneTypeName { get; set; }
        public Guid PhoneTypeNameUid { get; set; }
    }
}
