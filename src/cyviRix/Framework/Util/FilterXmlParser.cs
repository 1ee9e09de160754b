using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Xml;
using Neo.Core.Qualifiers;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// Reads the criteria of a saved search filter and turns its controls into qualifier
    /// conditions. The criteria is an XML document whose root may carry MaxRows and whose
    /// <c>Control</c> elements are named after the filter form's controls:
    /// <code>&lt;Filter MaxRows="100"&gt;&lt;Control Name="_findTextPatient" Guid="uid1;uid2" /&gt;&lt;/Filter&gt;</code>
    /// </summary>
    public class FilterXmlParser
    {
        private readonly XmlDocument _criteria;

        public FilterXmlParser(string filterCriteria)
        {
            var document = new XmlDocument { XmlResolver = null };
            if (!string.IsNullOrWhiteSpace(filterCriteria))
            {
                try
                {
                    document.LoadXml(filterCriteria);
                }
                catch (XmlException exception)
                {
                    throw new FilterSearchException("The filter criteria cannot be read: " + exception.Message);
                }
            }
            _criteria = document;
        }

        /// <summary>
        /// The criteria document, for XPath queries such as //Control[@Name="..."].
        /// </summary>
        public XmlNode XmlFilterCriteria
        {
            get { return _criteria; }
        }

        /// <summary>
        /// The most rows the search returns (root attribute MaxRows), or 0 for no limit.
        /// </summary>
        public int GetMaxRows()
        {
            XmlElement root = _criteria.DocumentElement;
            int maxRows;
            if (root != null
                && int.TryParse(root.GetAttribute("MaxRows"), NumberStyles.Integer, CultureInfo.InvariantCulture, out maxRows)
                && maxRows > 0)
            {
                return maxRows;
            }
            return 0;
        }

        /// <summary>
        /// Limits <paramref name="propertyName"/> to the uids chosen in the find control
        /// <paramref name="controlName"/> (its Guid attribute, separated by ';'). Nothing is added
        /// when the control is missing or has no uid.
        /// </summary>
        /// <exception cref="FilterSearchException">A chosen value is not a uid.</exception>
        public void GenerateFindQualifier(DynamicQualifier qualifier, string propertyName, string controlName)
        {
            XmlElement control = FindControl(controlName);
            if (control == null)
            {
                return;
            }

            var uids = new List<Guid>();
            foreach (string entry in control.GetAttribute("Guid").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Guid uid;
                if (!Guid.TryParse(entry.Trim(), out uid))
                {
                    throw new FilterSearchException(string.Format("The filter value '{0}' of {1} is not valid.", entry, controlName));
                }
                uids.Add(uid);
            }

            if (uids.Count > 0)
            {
                qualifier.AppendInCondition(propertyName, uids.ToArray());
            }
        }

        /// <summary>
        /// Limits <paramref name="propertyName"/> to the date range of the timespan control
        /// <paramref name="controlName"/>: its description attribute holds the escaped
        /// <see cref="TimespanCalculator"/> XML. Each bound that is set adds a condition (start and
        /// end both inclusive).
        /// </summary>
        public void GenerateTimespanQualifier(DynamicQualifier qualifier, string controlName, string propertyName)
        {
            XmlElement control = FindControl(controlName);
            string description = control?.GetAttribute("description");
            if (string.IsNullOrEmpty(description))
            {
                return;
            }

            var timespan = new XmlDocument { XmlResolver = null };
            try
            {
                timespan.LoadXml(XmlLib.Unescape(description));
            }
            catch (XmlException exception)
            {
                throw new FilterSearchException("The date range of the filter cannot be read: " + exception.Message);
            }

            var calculator = new TimespanCalculator(timespan);
            if (calculator.StartDate.HasValue)
            {
                qualifier.AppendCondition(propertyName, DynamicQualifier.ComparisonType.GreaterThanOrEqualTo, calculator.StartDate.Value);
            }
            if (calculator.EndDate.HasValue)
            {
                qualifier.AppendCondition(propertyName, DynamicQualifier.ComparisonType.LessThanOrEqualTo, calculator.EndDate.Value);
            }
        }

        private XmlElement FindControl(string controlName)
        {
            foreach (XmlNode node in _criteria.SelectNodes("//Control"))
            {
                var element = node as XmlElement;
                if (element != null && element.GetAttribute("Name") == controlName)
                {
                    return element;
                }
            }
            return null;
        }
    }
}
