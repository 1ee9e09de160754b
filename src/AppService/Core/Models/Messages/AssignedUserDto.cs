/*
 * An assignee Guid with an IsUser flag telling whether it is a user.
 */
using System;

namespace AppService.Core.Models.Messages
{
    public class AssignedUserDto
    {
        public Guid UserId { get; set; }
        public bool IsUser { get; set; }
    }
}
