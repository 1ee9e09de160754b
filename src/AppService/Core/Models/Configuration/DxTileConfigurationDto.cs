/*
 * Configuration for one Dx tile: key, instance id, name, a Range string, auto-sync flag, default
 * state and width ints, display and inactive flags, and a list of observation item ids that starts
 * null.
 */
using System;
using System.Collections.Generic;

namespace AppService.Core.Models.Configuration
{
    public class DxTileConfigurationDto
    {
        public Guid Pk { get; set; }
        public Guid InstanceId { get; set; }
        public string Name { get; set; }
        public string Range { get; set; }
        public bool AutoSyncDxs { get; set; }
        public int DefaultState { get; set; }
        public int DefaultWidth { get; set; }
        public bool DisplayByDefault { get; set; }
        public bool Inactive { get; set; }
        public List<Guid> observationItemIds { get; set; }
    }
}
