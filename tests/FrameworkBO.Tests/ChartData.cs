/*
 * Builds chart records through the entity layer and runs a content source the way the template
 * interpreter runs it, returning the XML section it writes. Lookup finds the single
 * ListDataFormatter row with the given name and creates the class named by its assembly-qualified
 * name. Run opens its own context, passes the optional restriction, calls Load and then Save, and
 * checks the section's root name against the row. Value and Items read that section back with
 * assertions. The New* helpers create entities in the caller's context and leave saving to the
 * caller.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using ApplicationServer;
using cyviRix.Framework.Interfaces;
using cyviRix.FrameworkBO.Util.ChartAccess;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.DataFormatter;
using Framework.Activation;
using FrameworkBO.Util.DataFormatters;
using Neo.Core;
using Neo.Core.Qualifiers;
using Xunit;

namespace FrameworkBO.Tests
{
    /// <summary>
    /// Chart records made through the entity layer, and content sources called as the template
    /// interpreter calls them: the ListDataFormatter row of the name gives the class, TypeResolver
    /// makes it, Load + Save give the section's XML.
    /// </summary>
    internal static class ChartData
    {
        /// <summary>
        /// Each call returns a new context, which the caller owns and disposes, as Run does with
        /// its using block.
        /// </summary>
        internal static ObjectContext Context(CompositionRoot root)
        {
            return root.GetInstance<IDBContext>().GetObjectContext("chart data", true);
        }

        /// <summary>The content source named by the ListDataFormatter row, found as ProcessFieldsInTemplate finds it.</summary>
        internal static IContentSource Lookup(ObjectContext context, string name, out ListDataFormatter row)
        {
            DynamicQualifier names = new DynamicQualifier();
            names.AppendInCondition("Name", name);
            FetchSpecification fetch = new FetchSpecification(typeof(ListDataFormatter)) { Qualifier = names.Qualifer };
            // Single throws when no row or more than one row has this name, so a missing or
            // duplicated formatter name fails here rather than later.
            row = context.GetObjects(fetch).Cast<ListDataFormatter>().Single();
            // The source's class is taken from the row, not from the name passed in.
            return TypeResolver.CreateInstance<IContentSource>(row.ContentSourceAssemblyQualifiedName);
        }

        /// <summary>CallContentSource in this process (with the caller's restrictions, when given): Load with the field list and passthru parameters, then Save.</summary>
        internal static XElement Run(CompositionRoot root, string name, Guid uid, string fields = "", string parms = "", RestrictedPatient restricted = null)
        {
            using (ObjectContext context = Context(root))
            {
                IContentSource source = Lookup(context, name, out ListDataFormatter row);
                ((ContentSourceBase)source).RestrictedPatient = restricted;
                // The field list is wrapped in a Fields element, so the default empty string gives
                // "<Fields></Fields>", an empty list.
                source.Load(context, "<Fields>" + fields + "</Fields>", uid, null, parms, null);
                // PreserveWhitespace keeps text nodes exactly as Save wrote them, so Value returns
                // element text unchanged.
                XElement section = XDocument.Parse(source.Save(), LoadOptions.PreserveWhitespace).Root;
                // The root must carry the row's RootObjectType as its name; for example, a row
                // with "Patient" requires Save to return a Patient element.
                Assert.Equal(row.RootObjectType, section.Name.LocalName);
                return section;
            }
        }

        internal static string Value(XElement section, string name)
        {
            XElement element = section.Element(name);
            // Fails with a message naming the missing element and the whole section, instead of a
            // NullReferenceException on element.Value.
            Assert.True(element != null, name + " is missing in " + section);
            return element.Value;
        }

        internal static string[] Items(XElement section)
        {
            // Reads the text of each Item under the first List child, in document order; a section
            // without List throws NullReferenceException.
            return section.Element("List").Elements("Item").Select(e => e.Value).ToArray();
        }

        internal static Person NewPerson(ObjectContext c, string first, string last)
        {
            Person person = new PersonFactory(c).CreateObject();
            person.FirstName = first;
            person.LastName = last;
            return person;
        }

        internal static Provider NewProvider(ObjectContext c, string first, string last)
        {
            // Provider and Patient each get a new Person and are linked to it by PersonUid, so two
            // calls with the same names make two distinct people.
            return new ProviderFactory(c).CreateObject(NewPerson(c, first, last).PersonUid);
        }

        internal static Patient NewPatient(ObjectContext c, string first, string last)
        {
            return new PatientFactory(c).CreateObject(NewPerson(c, first, last).PersonUid);
        }

        internal static Phone NewPhone(ObjectContext c, string type, string number)
        {
            Phone phone = new PhoneFactory(c).CreateObject();
            phone.PhoneType = type;
            phone.PhoneNumber = number;
            return phone;
        }

        internal static Visit NewVisit(ObjectContext c, Guid patientUid, Guid providerUid, DateTime date)
        {
            Visit visit = new VisitFactory(c).CreateObject();
            visit.PatientUid = patientUid;
            visit.ProviderUid = providerUid;
            visit.VisitDate = (NeoDate)date;
            return visit;
        }
    }
}
