// Stand-in for SQL Server: the view dbo.ViewFindPEDescription (PEDescription joined to its PESymptom, PESystem and parent PESystem).
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Views
{
    /// <summary>
    /// One row per finding description of a symptom of a system: the system's template and parent
    /// system, the description's gender, age group, DefaultFlag and Hide, AnyInactive when the
    /// description, symptom, system or parent system is inactive, EffectiveDefaultFlag when the
    /// description is a default or one of its overrides makes it one, and the clinic-center and
    /// provider override columns of the four levels.
    /// </summary>
    [View("ViewFindPEDescription")]
    internal sealed class ViewFindPEDescription : IView
    {
        public void Fill(Database db, DataTable view)
        {
            ILookup<Guid, DataRow> symptoms = Rows(db, "PESymptom").ToLookup(r => Uid(r, "PESymptomUid"));
            ILookup<Guid, DataRow> systems = Rows(db, "PESystem").ToLookup(r => Uid(r, "PESystemUid"));
            foreach (DataRow description in Rows(db, "PEDescription"))
            {
                DataRow symptom = symptoms[Uid(description, "PESymptomUid")].FirstOrDefault();
                DataRow system = systems[Uid(symptom, "PESystemUid")].FirstOrDefault();
                if (system == null)
                {
                    continue;
                }
                DataRow parent = systems[Uid(system, "ParentSystemUid")].FirstOrDefault();
                DataRow row = view.NewRow();
                row["PEDescriptionUid"] = Uid(description, "PEDescriptionUid");
                row["PETemplateUid"] = Uid(system, "PETemplateUid");
                row["PEParentSystemUid"] = Uid(system, "ParentSystemUid");
                row["PESystemUid"] = Uid(system, "PESystemUid");
                row["AgeGroupUid"] = Uid(description, "AgeGroupUid");
                row["GenderUid"] = Uid(description, "GenderUid");
                row["AnyInactive"] = new[] { description, symptom, system, parent }.Any(r => IsSet(r, "Inactive"));
                row["DefaultFlag"] = IsSet(description, "DefaultFlag");
                row["EffectiveDefaultFlag"] = IsSet(description, "DefaultFlag")
                    || MakesDefault(description, "ClinicCenterOverride") || MakesDefault(description, "ProviderOverride");
                row["Hide"] = IsSet(description, "Hide");
                Overrides(row, "ParentSystem", parent);
                Overrides(row, "System", system);
                Overrides(row, "Symptom", symptom);
                Overrides(row, "Description", description);
                view.Rows.Add(row);
            }
        }

        private static void Overrides(DataRow row, string level, DataRow source)
        {
            row[level + "ClinicCenterOverride"] = Cell(source, "ClinicCenterOverride");
            row[level + "ProviderOverride"] = Cell(source, "ProviderOverride");
        }

        /// <summary>Whether an entry of the override column sets DefaultFlag.</summary>
        private static bool MakesDefault(DataRow row, string column)
        {
            return Cell(row, column) is string xml && xml.Trim().Length > 0
                && XElement.Parse(xml).Elements("Override").Any(e => SqlValue.Parse((string)e.Attribute("DefaultFlag") ?? string.Empty, typeof(bool)) is bool set && set);
        }
    }
}
