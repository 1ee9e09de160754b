/*
 * Wraps the list of IMO terms from a search; null until set.
 */
using System.Collections.Generic;

namespace AppService.Core.Models.IMO.ImoProblem.Results
{
    public class ImoSearchResultDto
    {
        public List<ImoTermDto> Results { get; set; }
    }
}
