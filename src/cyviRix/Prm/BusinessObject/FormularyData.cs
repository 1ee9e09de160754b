/*
 * Exposes values of the Formulary XML kept in a visit medication column as typed properties. Each
 * getter reads a named value under Root. Each setter writes that value and then calls
 * SetChanged(true), so changes to the XML are flagged on the object.
 */
using Neo.Core;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Formulary and pharmacy benefit data of a visit medication (RelVisitMedication.FormularyXML).
    /// </summary>
    public class FormularyData : XmlData
    {
        /// <summary>
        /// Binds to the given owner entity and column, with "Formulary" as the name of the XML root
        /// element.
        /// </summary>
        public FormularyData(IEntityObject owner, string column) : base(owner, column, "Formulary") { }

        /// <summary>
        /// How the prescription reached the pharmacy; "E" is electronic.
        /// </summary>
        public string DeliveryMethod
        {
            get => XmlValues.GetString(Root, "DeliveryMethod");
            set { XmlValues.Set(Root, "DeliveryMethod", value); SetChanged(true); }
        }

        public bool? IsSpecialtySureScripts
        {
            // The property is nullable, so an unset flag can be told apart from an explicit false.
            get => XmlValues.GetNullableBool(Root, "IsSpecialtySureScripts");
            set { XmlValues.Set(Root, "IsSpecialtySureScripts", value); SetChanged(true); }
        }

        public string ORxBin
        {
            get => XmlValues.GetString(Root, "ORxBin");
            set { XmlValues.Set(Root, "ORxBin", value); SetChanged(true); }
        }

        public string ORxGroup
        {
            get => XmlValues.GetString(Root, "ORxGroup");
            set { XmlValues.Set(Root, "ORxGroup", value); SetChanged(true); }
        }

        public string ORxPCN
        {
            get => XmlValues.GetString(Root, "ORxPCN");
            set { XmlValues.Set(Root, "ORxPCN", value); SetChanged(true); }
        }
    }
}
