/*
 * Builds the text of a SQL-style WHERE clause from control values in an XML document, where each
 * control is a Control element under the root with a Name attribute and a Guid or Value attribute.
 * Derived classes call GenerateFindWhere or GenerateWhere to find a control by name. When the
 * control has a non-empty value, they escape it and pass it to AppendWhere, which adds one
 * condition per line to a shared StringBuilder and joins them with AND. GetCheckbox reads a
 * boolean control by the same lookup.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;

namespace cyviRix.FrameworkBO.BatchProcessHandlers
{
    abstract class BatchProcessDetailCreatorBase
    {
        protected string GenerateFindWhere(string s)
        {
            // A value such as "a;b" becomes " IN ('a', 'b')" and a single value "a" becomes " =
            // 'a'". Single quotes inside a value are doubled so the value stays within its quoted
            // literal.
            string[] guids = s.Split(new[] { ';' });
            if (guids.Length == 1)
            {
                return string.Format(" = '{0}'", guids[0].Replace("'", "''"));
            }

            StringBuilder sb = new StringBuilder();
            foreach (string guid in guids)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.AppendFormat("'{0}'", guid.Replace("'", "''"));
            }
            return string.Format(" IN ({0})", sb.ToString());
        }


        protected void GenerateFindWhere(XDocument xd, string controlName, StringBuilder where, string condition)
        {
            var e = xd.Root.XPathSelectElement("./Control[@Name='" + controlName + "']");
            string s = (e == null) ? null : (string)e.Attribute("Guid");
            if (!string.IsNullOrEmpty(s))
            {
                // The condition is a format string whose {0} receives the whole " = ..." or " IN
                // (...)" fragment built above.
                AppendWhere(where, condition, GenerateFindWhere(s));
            }
        }

        protected void GenerateWhere(XDocument xd, string controlName, StringBuilder where, string condition)
        {
            var e = xd.Root.XPathSelectElement("./Control[@Name='" + controlName + "']");
            string s = (e == null) ? null : (string)e.Attribute("Value");
            if (!string.IsNullOrEmpty(s))
            {
                AppendWhere(where, condition, s.Replace("'", "''"));
            }
        }

        protected bool GetCheckbox(XDocument xd, string controlName, bool defaultValue)
        {
            var e = xd.Root.XPathSelectElement("./Control[@Name='" + controlName + "']");
            string s = (e == null) ? null : (string)e.Attribute("Value");
            if (string.IsNullOrEmpty(s))
            {
                return defaultValue;
            }
            bool v;
            // bool.TryParse accepts only true or false, in any letter case, so values such as 1 or
            // yes reach the exception below.
            if (!bool.TryParse(s, out v))
            {
                throw new ArgumentException("Could not read the value for " + controlName + " it was " + s);

            }
            return v;

        }

        protected void AppendWhere(StringBuilder where, string condition, params object[] values)
		{
            if (where.Length > 0)
            {
                where.Append("AND ");
            }

            // Without values the condition is appended as it is, so braces in it are not read as
            // format items. With values, String.Format fills {0} and onward from them.
            if (values == null || values.Length == 0)
            {
                where.AppendLine(condition);
            }
            else
            {
                where.AppendFormat(condition, values).AppendLine();
            }

		}

    }
}
