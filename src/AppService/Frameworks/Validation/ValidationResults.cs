/*
 * A read-only list of validation errors; a null list becomes empty, so Results is never null.
 */
using System.Collections.Generic;

namespace AppService.Frameworks.Validation
{
    public class ValidationResults
    {
        public ValidationResults(List<ValidationResult> results)
        {
            Results = results ?? new List<ValidationResult>();
        }

        public IReadOnlyList<ValidationResult> Results { get; }
    }
}
