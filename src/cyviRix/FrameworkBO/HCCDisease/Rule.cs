using System.Collections.Generic;

namespace cyviRix.FrameworkBO.HCCDisease
{
    /// <summary>
    /// An HCC hierarchy: its name and, in method, its categories from the highest ranked down.
    /// Only the highest ranked category present counts.
    /// </summary>
    public class Rule
    {
        public string Name { get; set; }
        public List<string> method { get; set; } = new List<string>();
    }
}
