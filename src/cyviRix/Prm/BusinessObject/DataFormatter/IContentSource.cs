using System;
using System.Collections.Generic;
using cyviRix.FrameworkBO.Util;
using cyviRix.FrameworkBO.Util.ChartAccess;
using cyviRix.Prm.BusinessObject.NonEntityObjects.GenericBusinessObject;
using Neo.Core;

namespace cyviRix.Prm.BusinessObject.DataFormatter
{
    /// <summary>
    /// A content source: named by a ListDataFormatter row, created by its assembly-qualified name,
    /// loaded for one object and saved as XML whose root is the row's RootObjectType.
    /// </summary>
    public interface IContentSource
    {
        /// <summary>Read the objects from the given context only, not from the database.</summary>
        bool UseContextObjects { get; set; }

        RPNOptions RPNOptions { get; set; }

        /// <summary>True when Navigate left out items that the patient's restrictions hide.</summary>
        bool AnyItemsRestricted { get; }

        /// <summary>
        /// Loads the object uid and writes the requested fields ("&lt;Fields&gt;&lt;Field Name=".."/&gt;…&lt;/Fields&gt;").
        /// </summary>
        void Load(ObjectContext context, string fieldsRequestedDocument, Guid uid, string data, string fieldParameters,
            IEnumerable<GenericBusinessObject> subObjects = null);

        /// <summary>The XML written by Load, or an empty string when nothing was loaded.</summary>
        string Save();

        /// <summary>The uids of this source's objects that belong to fromUid (an object of type fromRootObject).</summary>
        List<Guid> Navigate(ObjectContext context, string fromRootObject, Guid fromUid, string querySpecification,
            RestrictedPatient restrictedPatientInfo);
    }
}
