using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using cyviRix.FrameworkBO.Util;
using cyviRix.FrameworkBO.Util.ChartAccess;
using cyviRix.Prm.BusinessObject;
using cyviRix.Prm.BusinessObject.DataFormatter;
using cyviRix.Prm.BusinessObject.NonEntityObjects;
using cyviRix.Prm.BusinessObject.NonEntityObjects.GenericBusinessObject;
using Neo.Core;

namespace FrameworkBO.Util.DataFormatters
{
    /// <summary>
    /// Base of every content source. A source is loaded either on its own (5/6-argument Load, which
    /// starts its own output; Save then returns the XML) or nested inside another source
    /// (7-argument Load, which writes into the caller's writer under a prefix).
    /// Element names are written as Prefix + name; values are text, with the template markup tags
    /// (bold, italic, underline, strikethru, newline) kept as escaped text for the interpreter.
    /// </summary>
    public abstract class ContentSourceBase : IContentSource, IDisposable
    {
        #region Constants

        /// <summary>Attribute that carries a table header's (or a row's) name; also the Name column of a row.</summary>
        protected const string _fieldName = "Name";

        protected const string dateFormatNumbers = "MM/dd/yyyy";

        /// <summary>12-hour time with an AM or PM marker.</summary>
        protected const string dateFormatNumbersTime = "MM/dd/yyyy hh:mm tt";

        /// <summary>The value of a date element; the interpreter parses it for formatted date fields.</summary>
        protected const string dateFormatXml = "yyyy-MM-dd";

        /// <summary>Line break inside a text value; the interpreter turns it into a new line.</summary>
        protected readonly string newlineInXml = "<newline/>";

        /// <summary>Tab inside a text value.</summary>
        protected readonly string tableSeparator = "<tab/>";

        #endregion

        #region State

        /// <summary>The writer of this source, or of the source it is nested in.</summary>
        protected XmlTextWriter writer;

        /// <summary>The context of the first Load; later loads of the same instance keep it.</summary>
        protected ObjectContext objectContext;

        protected RPNOptions rpnOptions = new RPNOptions();

        /// <summary>While set, FormatRtfString writes RTF as it is (Encoded="true" Format="rtf") instead of its plain text.</summary>
        protected bool useEncoding;

        /// <summary>Put before the text of items that come from a private visit.</summary>
        protected string privateBanner = "Private Visit: ";

        private StringWriter output;
        private string savedOutput;
        private Dictionary<Guid, List<MapItem>> mappings;

        protected ContentSourceBase()
        {
            Prefix = string.Empty;
            Needs = new Dictionary<string, bool>();
        }

        /// <summary>Put in front of every element name this source writes (through FormatElement and the like).</summary>
        public string Prefix { get; set; }

        /// <summary>Read the objects from the given context only, not from the database.</summary>
        public bool UseContextObjects { get; set; }

        /// <summary>Set when the source is loaded inside another one; it then does not expand its own related sources.</summary>
        public bool NestedCall { get; set; }

        public RPNOptions RPNOptions
        {
            get { return rpnOptions; }
            set { rpnOptions = value; }
        }

        /// <summary>The restrictions of the patient being printed, when the caller knows them.</summary>
        public RestrictedPatient RestrictedPatient { get; set; }

        /// <summary>True when Navigate left out items that the patient's restrictions hide.</summary>
        public bool AnyItemsRestricted { get; protected set; }

        /// <summary>Cached answers of the Needs* tests, by key (see NeedsField).</summary>
        protected Dictionary<string, bool> Needs { get; private set; }

        #endregion

        #region Content source contract

        /// <summary>Writes the requested fields of object uid into inWriter, each element name starting with prefix.</summary>
        public abstract void Load(XmlTextWriter inWriter, string prefix, ObjectContext context, string fieldsRequestedDocument,
            Guid uid, string data, string fieldParameters);

        /// <summary>Starts this source's own output and writes the root element with the requested fields of object uid.</summary>
        public abstract void Load(ObjectContext context, string fieldsRequestedDocument, Guid uid, string data, string fieldParameters);

        /// <summary>The interpreter's call; the sub-objects are not used by these sources.</summary>
        public virtual void Load(ObjectContext context, string fieldsRequestedDocument, Guid uid, string data, string fieldParameters,
            IEnumerable<GenericBusinessObject> subObjects = null)
        {
            Load(context, fieldsRequestedDocument, uid, data, fieldParameters);
        }

        public abstract string Save();

        public abstract List<Guid> Navigate(ObjectContext context, string fromRootObject, Guid fromUid, string querySpecification,
            RestrictedPatient restrictedPatientInfo);

        /// <summary>Releases this source's own output; a writer handed in by another source is left open.</summary>
        public virtual void Dispose()
        {
            if (output != null)
            {
                if (savedOutput == null)
                {
                    writer.Close();
                }
                output.Dispose();
                output = null;
                writer = null;
            }
        }

        #endregion

        #region Output

        /// <summary>Starts this source's own output document; the root element is written by the caller.</summary>
        protected void InitializeOutput()
        {
            output = new StringWriter(CultureInfo.InvariantCulture);
            savedOutput = null;
            writer = new XmlTextWriter(output);
            writer.Formatting = Formatting.None;
            writer.WriteStartDocument();
        }

        /// <summary>
        /// Ends the document (closing every open element) and returns the XML written since
        /// InitializeOutput (again on later calls). A source that only wrote into another source's
        /// writer returns "".
        /// </summary>
        protected string TerminateOutput()
        {
            if (savedOutput != null)
            {
                return savedOutput;
            }
            if (output == null)
            {
                return string.Empty;
            }
            writer.WriteEndDocument();
            writer.Flush();
            savedOutput = output.ToString();
            writer.Close();
            return savedOutput;
        }

        #endregion

        #region Elements

        /// <summary>Writes Prefix + name with the value; a null value writes nothing, an empty one an empty element.</summary>
        protected void FormatElement(string name, string value)
        {
            if (value == null)
            {
                return;
            }
            writer.WriteStartElement(Prefix + name);
            writer.WriteString(value);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes Prefix + name with the attributes (a flat list: name, value, name, value…) and the
        /// value. With attributes the element is written even when the value is empty or null.
        /// </summary>
        protected void FormatElement(string name, string value, List<string> attributes)
        {
            WriteElement(Prefix + name, value, attributes);
        }

        /// <summary>An empty or null value writes nothing. Encoded adds Encoded="true".</summary>
        protected void FormatElement(string name, string value, bool encoded, bool includePrefix)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            writer.WriteStartElement(includePrefix ? Prefix + name : name);
            if (encoded)
            {
                writer.WriteAttributeString("Encoded", "true");
            }
            writer.WriteString(value);
            writer.WriteEndElement();
        }

        /// <summary>Writes name (without Prefix); an empty or null value writes nothing, so table cells pass " ".</summary>
        protected void FormatElementNoPrefix(string name, string value)
        {
            FormatElement(name, value, false, false);
        }

        /// <summary>Writes name (without Prefix) with the attributes (name, value, …) and the value, e.g. a table Header.</summary>
        protected void FormatElementNoPrefix(string name, string value, List<string> attributes)
        {
            WriteElement(name, value, attributes);
        }

        /// <summary>Writes &lt;List&gt; with one &lt;Item&gt; per non-empty item; nothing for an empty list.</summary>
        protected void FormatElementList(IList items)
        {
            if (items == null || items.Count < 1)
            {
                return;
            }
            writer.WriteStartElement("List");
            foreach (object item in items)
            {
                if (item != null)
                {
                    FormatElementNoPrefix("Item", item.ToString());
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes Prefix + name with the date as yyyy-MM-dd (what formatted date fields parse) and
        /// the date and time as a DateTime attribute (MM/dd/yyyy hh:mm tt).
        /// </summary>
        protected void FormatDateNode(string name, DateTime value)
        {
            writer.WriteStartElement(Prefix + name);
            writer.WriteAttributeString("DateTime", value.ToString(dateFormatNumbersTime, CultureInfo.InvariantCulture));
            writer.WriteString(value.ToString(dateFormatXml, CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>Adds an attribute to the element just started, the value as MM/dd/yyyy hh:mm tt.</summary>
        protected void FormatDateTimeAttributeString(string name, DateTime value)
        {
            writer.WriteAttributeString(name, value.ToString(dateFormatNumbersTime, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes prefix + AddressLine1, AddressLine2, AddressCity, AddressState, AddressZip and
        /// AddressFormatted (the lines joined by newlines); empty parts are left out.
        /// </summary>
        protected void FormatAddress(string prefix, Address address)
        {
            if (address == null)
            {
                return;
            }
            FormatNonEmpty(prefix + "AddressLine1", address.Address1);
            FormatNonEmpty(prefix + "AddressLine2", address.Address2);
            FormatNonEmpty(prefix + "AddressCity", address.City);
            FormatNonEmpty(prefix + "AddressState", address.State);
            FormatNonEmpty(prefix + "AddressZip", address.Zip);
            FormatNonEmpty(prefix + "AddressFormatted", address.FullAddress.Replace("\r\n", newlineInXml));
        }

        /// <summary>
        /// Writes prefix + FirstName, LastName, MiddleName, MiddleInitial, FullName,
        /// LastCommaFirstName, Suffix and Title (the person's prefix, e.g. "Dr."); empty parts are left out.
        /// </summary>
        protected void FormatName(string prefix, Person person)
        {
            if (person == null)
            {
                return;
            }
            FormatNonEmpty(prefix + "FirstName", person.FirstName);
            FormatNonEmpty(prefix + "LastName", person.LastName);
            FormatNonEmpty(prefix + "MiddleName", person.MiddleName);
            if (IsNotEmptyString(person.MiddleName))
            {
                FormatElement(prefix + "MiddleInitial", person.MiddleName.Trim().Substring(0, 1));
            }
            FormatNonEmpty(prefix + "FullName", person.FullName);
            FormatNonEmpty(prefix + "LastCommaFirstName", person.Name);
            FormatNonEmpty(prefix + "Suffix", person.Suffix);
            FormatNonEmpty(prefix + "Title", person.Prefix);
        }

        /// <summary>
        /// Writes an RTF text as Prefix + name with its uid (tag): as RTF (Encoded="true"
        /// Format="rtf") while useEncoding is set, else as plain text.
        /// </summary>
        protected void FormatRtfString(string rtfText, string name, string tag)
        {
            FormatRtfString(rtfText, name, tag, Guid.Empty, DateTime.MinValue, true, null);
        }

        /// <summary>
        /// Writes an RTF text as name (Prefix + name when includePrefix) with the attributes Uid (tag),
        /// Caption, ModifiedBy (the person's formal name) and ModifiedDate when given. Returns false,
        /// writing nothing, when the text is empty.
        /// </summary>
        protected bool FormatRtfString(string rtfText, string name, string tag, Guid modifiedByUid, DateTime modifiedDate,
            bool includePrefix, string caption)
        {
            if (string.IsNullOrEmpty(rtfText))
            {
                return false;
            }
            bool isRtf = rtfText.TrimStart().StartsWith("{\\rtf", StringComparison.Ordinal);
            bool asRtf = useEncoding && isRtf;
            string text = asRtf ? rtfText : (isRtf ? StringConverts.ConvertHtmlToText(StringConverts.ConvertRtfToHtml(rtfText)) : rtfText);
            if (!asRtf && string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            writer.WriteStartElement(includePrefix ? Prefix + name : name);
            if (asRtf)
            {
                writer.WriteAttributeString("Encoded", "true");
                writer.WriteAttributeString("Format", "rtf");
            }
            if (!string.IsNullOrEmpty(tag))
            {
                writer.WriteAttributeString("Uid", tag);
            }
            if (!string.IsNullOrEmpty(caption))
            {
                writer.WriteAttributeString("Caption", caption);
            }
            if (modifiedByUid != Guid.Empty && objectContext != null)
            {
                Person by = new PersonFactory(objectContext).FindObject(modifiedByUid);
                if (by != null)
                {
                    writer.WriteAttributeString("ModifiedBy", by.FullNameFormal);
                }
            }
            if (modifiedDate != DateTime.MinValue)
            {
                FormatDateTimeAttributeString("ModifiedDate", modifiedDate);
            }
            writer.WriteString(asRtf ? text : text.Trim());
            writer.WriteEndElement();
            return true;
        }

        /// <summary>
        /// Writes the last comment of the queue (groups of five: text, uid, modified-by uid,
        /// modified date, first-in-order flag) as the current comment, Prefix + name.
        /// </summary>
        protected void ProcessCommentQueue(string name, Queue comments)
        {
            string text = null;
            string tag = null;
            while (comments != null && comments.Count >= 5)
            {
                text = (string)comments.Dequeue();
                tag = (string)comments.Dequeue();
                comments.Dequeue();
                comments.Dequeue();
                comments.Dequeue();
            }
            if (text != null)
            {
                FormatRtfString(text, name, tag);
            }
        }

        /// <summary>
        /// Writes every comment of the queue (groups of five, see ProcessCommentQueue) as an RTF text
        /// list under Prefix + name: "Initial Comment", "Intermediate Comment"…, and the last one as
        /// "Final Comment" with its author and date. Nothing is written for fewer than two comments.
        /// </summary>
        protected void ProcessCommentAddendumQueue(string name, Queue comments)
        {
            if (comments == null || comments.Count < 10)
            {
                return;
            }
            writer.WriteStartElement(Prefix + name);
            writer.WriteAttributeString("Encoded", "true");
            writer.WriteAttributeString("Format", "rtf");
            writer.WriteAttributeString("Type", "rtftextlist");
            int remaining = comments.Count / 5;
            string caption = "Initial Comment";
            while (comments.Count >= 5)
            {
                string text = (string)comments.Dequeue();
                string tag = (string)comments.Dequeue();
                Guid modifiedBy = (Guid)comments.Dequeue();
                DateTime modifiedDate = (DateTime)comments.Dequeue();
                comments.Dequeue();
                remaining--;
                if (remaining == 0)
                {
                    FormatRtfString(text, "RtfText", tag, modifiedBy, modifiedDate, false, "Final Comment");
                }
                else if (FormatRtfString(text, "RtfText", tag, Guid.Empty, DateTime.MinValue, false, caption))
                {
                    caption = "Intermediate Comment";
                }
            }
            writer.WriteEndElement();
        }

        #endregion

        #region Text helpers

        /// <summary>"notes: text", then " (by Name on date)" when showModified.</summary>
        protected string FormatNotesString(string notes, string prefix, bool showModified, Guid modifiedByUid, DateTime modifiedDate)
        {
            if (!IsNotEmptyString(notes))
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder((prefix ?? string.Empty) + "notes: " + notes.Trim());
            if (showModified)
            {
                Person by = modifiedByUid == Guid.Empty || objectContext == null ? null : new PersonFactory(objectContext).FindObject(modifiedByUid);
                sb.Append(" (");
                if (by != null)
                {
                    sb.Append("by " + by.FullNameFormal + " ");
                }
                sb.Append("on " + modifiedDate.ToString(dateFormatNumbersTime, CultureInfo.InvariantCulture) + ")");
            }
            return sb.ToString();
        }

        /// <summary>"Addendum: notes" and a newline; "" for no notes.</summary>
        protected string FormatAddendumNotes(string notes)
        {
            return IsNotEmptyString(notes) ? "Addendum: " + notes.Trim() + newlineInXml : string.Empty;
        }

        /// <summary>One line "date: addendum notes" per addendum medication of the list, oldest first.</summary>
        protected string FormatAddendumHistory(IEntityObjectList<RelVisitMedication> medications)
        {
            if (medications == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            foreach (RelVisitMedication medication in medications.Where(m => m.IsAddendum && IsNotEmptyString(m.AddendumNotes)).OrderBy(m => m.LastModifiedDate))
            {
                sb.Append(medication.LastModifiedDate.ToString(dateFormatNumbersTime, CultureInfo.InvariantCulture) + ": " + medication.AddendumNotes.Trim() + newlineInXml);
            }
            return sb.ToString();
        }

        /// <summary>The text marked as struck through.</summary>
        protected string FormatWithStrikethru(string text)
        {
            return "<strikethru>" + text + "</strikethru>";
        }

        /// <summary>The text, struck through when isDeleted.</summary>
        protected string FormatWithDelete(string text, bool isDeleted)
        {
            return isDeleted ? FormatWithStrikethru(text) : text;
        }

        /// <summary>The first character upper-cased; strings shorter than two characters are returned unchanged.</summary>
        protected string Capitalize(string input)
        {
            if (input == null || input.Length < 2)
            {
                return input;
            }
            return input.Substring(0, 1).ToUpper() + input.Substring(1);
        }

        /// <summary>
        /// Every character that is not a letter or digit becomes "_", a leading digit gets a "_" in
        /// front, and the first letter is capitalised: "Blood-Pressure 1" gives "Blood_Pressure_1".
        /// </summary>
        protected string MakeValidXMLName(string name)
        {
            StringBuilder newName = new StringBuilder(name ?? string.Empty);
            for (int i = 0; i < newName.Length; i++)
            {
                if (!char.IsLetterOrDigit(newName[i]))
                {
                    newName[i] = '_';
                }
            }
            if (newName.Length > 0 && char.IsDigit(newName[0]))
            {
                newName.Insert(0, '_');
            }
            return Capitalize(newName.ToString());
        }

        /// <summary>MakeValidXMLName without the spaces (rather than turning them into "_").</summary>
        protected string MakeValidXMLNameRemoveSpaces(string name)
        {
            return MakeValidXMLName((name ?? string.Empty).Replace(" ", string.Empty));
        }

        /// <summary>True for a string with something other than white space.</summary>
        protected bool IsNotEmptyString(string text)
        {
            return !string.IsNullOrWhiteSpace(text);
        }

        /// <summary>Equal when trimmed, ignoring case; null counts as "".</summary>
        protected bool SameText(string a, string b)
        {
            return string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The bytes as decimal numbers separated by ",": {1, 255} gives "1,255".</summary>
        protected string ByteArrayToIntsString(byte[] bytes)
        {
            return bytes == null ? string.Empty : string.Join(",", bytes.Select(b => b.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>"a, b" + lastSeparator + "c": {"a","b","c"} with " and " gives "a, b and c".</summary>
        protected string CommaSeparatedList(IList items, string lastSeparator)
        {
            List<string> texts = Texts(items);
            if (texts.Count < 2)
            {
                return texts.Count == 0 ? string.Empty : texts[0];
            }
            return string.Join(", ", texts.Take(texts.Count - 1)) + lastSeparator + texts[texts.Count - 1];
        }

        /// <summary>Every item followed by the newline marker: {"a","b"} gives "a&lt;newline/&gt;b&lt;newline/&gt;".</summary>
        protected string NewLineSeparatedList(IList items)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string text in Texts(items))
            {
                sb.Append(text + newlineInXml);
            }
            return sb.ToString();
        }

        /// <summary>The items joined by "; ".</summary>
        protected string SemicolonSeparatedList(IList items)
        {
            return string.Join("; ", Texts(items));
        }

        #endregion

        #region Requested fields and mappings

        /// <summary>
        /// Whether the field list asks for name (a substring test). The first answer for a non-null
        /// list is cached in Needs under name and returned to every later call; with no cached
        /// answer a null list means "everything" and gives true.
        /// </summary>
        protected bool NeedsField(string fields, string name)
        {
            bool result;
            if (Needs.TryGetValue(name, out result))
            {
                return result;
            }
            if (fields == null)
            {
                return true;
            }
            result = fields.Contains(name);
            Needs.Add(name, result);
            return result;
        }

        /// <summary>
        /// Reads the mappings of the active map sources (MapItem: from-item uid to to-item uid and
        /// substitution text) for FindMappedValue. Without field parameters there is nothing to map.
        /// </summary>
        protected void PrepareMappings(string fieldParameters, ObjectContext context)
        {
            mappings = new Dictionary<Guid, List<MapItem>>();
            if (string.IsNullOrEmpty(fieldParameters) || context == null)
            {
                return;
            }
            HashSet<Guid> activeSources = new HashSet<Guid>(new MapSourceFactory(context).Find("Inactive = {0}", false).Select(s => s.MapSourceUid));
            foreach (MapItem item in new MapItemFactory(context).FindAllObjects())
            {
                if (item.FindTableFromItemUid == Guid.Empty || !activeSources.Contains(item.MapSourceUid))
                {
                    continue;
                }
                List<MapItem> items;
                if (!mappings.TryGetValue(item.FindTableFromItemUid, out items))
                {
                    items = new List<MapItem>();
                    mappings.Add(item.FindTableFromItemUid, items);
                }
                items.Add(item);
            }
        }

        /// <summary>
        /// The mappings of the selected item as "toUid,text;toUid,text" (what the interpreter's
        /// Mapped layout reads); items named for another control are left out. "" when none.
        /// </summary>
        protected string FindMappedValue(string controlName, Guid selectedUid)
        {
            List<MapItem> items;
            if (mappings == null || !mappings.TryGetValue(selectedUid, out items))
            {
                return string.Empty;
            }
            return string.Join(";", items
                .Where(i => string.IsNullOrEmpty(i.MapItemFromName) || i.MapItemFromName == controlName)
                .Select(i => i.FindTableToItemUid + "," + i.SubstitutionText));
        }

        #endregion

        #region Private helpers

        private void FormatNonEmpty(string name, string value)
        {
            if (IsNotEmptyString(value))
            {
                FormatElement(name, value.Trim());
            }
        }

        private void WriteElement(string name, string value, List<string> attributes)
        {
            bool hasAttributes = attributes != null && attributes.Count > 1;
            if (!hasAttributes && value == null)
            {
                return;
            }
            writer.WriteStartElement(name);
            if (hasAttributes)
            {
                for (int i = 0; i + 1 < attributes.Count; i += 2)
                {
                    writer.WriteAttributeString(attributes[i], attributes[i + 1] ?? string.Empty);
                }
            }
            if (!string.IsNullOrEmpty(value))
            {
                writer.WriteString(value);
            }
            writer.WriteEndElement();
        }

        private static List<string> Texts(IList items)
        {
            List<string> texts = new List<string>();
            if (items != null)
            {
                foreach (object item in items)
                {
                    if (item != null && item.ToString().Length > 0)
                    {
                        texts.Add(item.ToString());
                    }
                }
            }
            return texts;
        }

        #endregion
    }
}
