/*
 * Pairs a drug reaction name with its answer Guid.
 */
using System;

namespace AppService.Core.Models.FNC.Rx
{
    public class DrugReactionDto
    {
        public Guid AnswerId { get; set; }
        public string Name { get; set; }
    }
}
