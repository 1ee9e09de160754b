/*
 * Named UI configuration whose payload is a Json.NET JObject, tagged with a data type id and
 * last-modified time.
 */
using System;
using Newtonsoft.Json.Linq;

namespace AppService.Core.Models.Configuration
{
    public class UIConfigurationDto
    {
        public Guid Pk { get; set; }
        public string Name { get; set; }
        public int DataTypeId { get; set; }
        public JObject Data { get; set; }
        public DateTime LastModifiedDate { get; set; }
    }
}
