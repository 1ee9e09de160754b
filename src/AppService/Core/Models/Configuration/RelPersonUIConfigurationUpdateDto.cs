/*
 * Update that adds one item Guid and removes a list of item Guids.
 */
using System;
using System.Collections.Generic;

namespace AppService.Core.Models.Configuration
{
    public class RelPersonUIConfigurationUpdateDto
    {
        public Guid itemToAdd { get; set; }
        public List<Guid> itemsToRemove { get; set; }
    }
}
