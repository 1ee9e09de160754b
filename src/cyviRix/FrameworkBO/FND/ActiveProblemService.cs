using System;
using System.Linq;

namespace cyviRix.FrameworkBO.FND
{
    /// <summary>
    /// Active problem rules shared by the FND tiles.
    /// </summary>
    public partial class ActiveProblemService
    {
        /// <summary>
        /// True when the ICD-10 code falls in the range: a list of codes, code starts ("E11") and
        /// spans ("E08-E13"), separated by commas or semicolons. A span takes every code whose
        /// start, as long as each bound, lies between the bounds, so "E08-E13" holds "E11.9" and
        /// "E13.10". Dots, blanks and case are ignored. An empty range or code is never in range.
        /// </summary>
        public static bool IsDiagnosisCodeInRange(string range, string icd10Code)
        {
            string code = Normalize(icd10Code);
            if (string.IsNullOrEmpty(range) || code.Length == 0)
            {
                return false;
            }

            foreach (string item in range.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] bounds = item.Split('-');
                if (bounds.Length == 1)
                {
                    string start = Normalize(bounds[0]);
                    if (start.Length > 0 && code.StartsWith(start, StringComparison.Ordinal))
                    {
                        return true;
                    }
                }
                else if (bounds.Length == 2)
                {
                    string low = Normalize(bounds[0]);
                    string high = Normalize(bounds[1]);
                    if (low.Length > 0 && high.Length > 0
                        && string.CompareOrdinal(Start(code, low.Length), low) >= 0
                        && string.CompareOrdinal(Start(code, high.Length), high) <= 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static string Normalize(string code)
        {
            return new string((code ?? string.Empty).Where(c => c != '.' && !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
        }

        private static string Start(string code, int length)
        {
            return code.Length > length ? code.Substring(0, length) : code;
        }
    }
}
