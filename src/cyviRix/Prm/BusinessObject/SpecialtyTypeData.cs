/*
 * Reads the Specialty child elements under the SpecialtyTypes root of an XML column into a list of
 * named specialty objects.
 */
using System.Collections.Generic;
using System.Linq;
using Neo.Core;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// The specialty types of a directory pharmacy: &lt;SpecialtyTypes&gt;&lt;Specialty&gt;MailOrder&lt;/Specialty&gt;...
    /// </summary>
    public class SpecialtyTypeData : XmlData
    {
        public SpecialtyTypeData(IEntityObject owner, string column) : base(owner, column, "SpecialtyTypes") { }

        /// <summary>
        /// Builds a fresh list in document order on every read, so adding to or removing from the
        /// returned list does not change the XML.
        /// </summary>
        public IList<Specialty> Specialtys => Root.Elements("Specialty").Select(e => new Specialty(e.Value)).ToList();

        public class Specialty
        {
            public Specialty(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }
    }
}
