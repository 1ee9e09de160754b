/*
 * Builds the immunization part of a history document and lays out the observation columns for it.
 * InitializeWorkareas fills offsets, which maps an observation item key to its column slot, and
 * titles, which holds the heading for each slot, from a fixed set plus any custom items.
 * GetImmunizationHistory walks immunizationList and drops rows that SameAsLastRow finds identical
 * to the previous kept row, or that fall after asOfDate. It then writes a four-column table and a
 * details list through the shared writer. SpecialStringCompare backs the string checks in that
 * comparison.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using Neo.Core;

using cyviRix.Prm.BusinessObject;

namespace FrameworkBO.Util.DataFormatters
{
	/// <summary>
	/// Data source for the history document.
	/// </summary>
	public partial class HistoryContentSource : ContentSourceBase
	{
		#region Utilities
		/// <summary>
		/// Initializes the column headers.
		/// </summary>
		private void InitializeWorkareas()
		{
            // Any custom observation item turns off the last four standard slots (8 to 11), so
            // only the first eight keys are added as defaults.
            bool useCustom = (custObsItems != null && custObsItems.Count > 0);
			offsets.Add(SystemGuid.Vital_MetricWeight, 1);
			offsets.Add(SystemGuid.Vital_MetricHeight, 2);
			offsets.Add(SystemGuid.Vital_BMI, 3);
			offsets.Add(SystemGuid.Vital_Temperature, 4);
			// Both temperature keys share slot 4, so with no custom items offsets holds twelve
			// keys for eleven slots.
			offsets.Add(SystemGuid.Vital_MetricTemp, 4);
			offsets.Add(SystemGuid.Vital_RR, 5);
			offsets.Add(SystemGuid.Vital_Heart_Rate_1, 6);
			offsets.Add(SystemGuid.Vital_MetricBloodPressure1, 7);
			if (!useCustom)
			{
				offsets.Add(SystemGuid.Vital_MetricBloodPressure2, 8);
				offsets.Add(SystemGuid.Vital_HeadCircumference, 9);
				offsets.Add(SystemGuid.Vital_SpO2, 10);
				offsets.Add(SystemGuid.Vital_WaistMeasure, 11);
			}

			// defaultCount counts keys, not slots, so it is 12 with no custom items and 8 with
			// them. titles copies that many entries from defaultTitles, which must be at least
			// that long.
			int defaultCount = offsets.Count;
			int ArraySize = defaultCount;
			// Example: three custom items give 8 + 3 = 11 titles, with the custom items at indexes
			// 8, 9 and 10. An empty but non-null list adds nothing, and the error slot is added
			// only when custObsItems is null.
			if (custObsItems != null)
				ArraySize += custObsItems.Count;
			else if (observationDefaultSettingError)
				ArraySize++;
			titles = new string[ArraySize];

			for (int i = 0; i < defaultCount; ++i)
				titles[i] = defaultTitles[i];

			if (custObsItems != null)
			{
				int custIdx = defaultCount;
				foreach (ViewObservationCustomSetting item in custObsItems)
				{
					// A custom item whose key is already mapped, such as one of the standard
					// vitals, gets a key built from its index instead. Its label still gets its
					// own slot and title.
					if (!offsets.ContainsKey(item.ObservationItemUid))
							offsets.Add(item.ObservationItemUid, custIdx);
					else
						offsets.Add(new Guid(custIdx, 0, 0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0), custIdx);
					titles[custIdx] = item.LabelText;
					++custIdx;
				}
			}
			else
				if (observationDefaultSettingError)
				{
					// With no custom settings and a settings error, one extra slot at defaultCount
					// carries the error message as its title, under a key built from that index.
					offsets.Add(new Guid(defaultCount, 0, 0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0), defaultCount);
					titles[defaultCount] = "Unable to locate Observation Default Settings";
				}
		}

		/// <summary>
		/// Creates the XML for the immunization history portion of the document.
		/// </summary>
		private void GetImmunizationHistory()
		{
			// Nothing is written unless there are records and NeedsImmunizationHistory agrees. The
			// section element is also skipped if every record is filtered out.
			if (immunizationList != null && immunizationList.Count > 0 && NeedsImmunizationHistory())
			{
				// Loop the records outputting individual output
				List<List<string>> rows = new List<List<string>>();
				ArrayList details = new ArrayList();
				StringBuilder sb = new StringBuilder();

				// lastrow only moves forward for rows that are kept, so a duplicate is judged
				// against the last row written, not against a row skipped for its date.
				ImmunizationHistory lastrow = null;
				foreach (ImmunizationHistory row in immunizationList)
				{
					// Filter out same as last row items.
					// * ImmunizationHistoryBase implementation of ==() is different from comparison of UIDs
					if (SameAsLastRow(row, lastrow))
						continue;

					// Skip records that were not performed at an earlier date than the as of date.
					if (!withinVisit || row.VisitUid != WithinVisit)
						if (row.AdministeredDateTime.HasValue && row.AdministeredDateTime.Value > asOfDate)
							continue;

					// Create the HTML snippet for the columns
					sb.Length = 0;
					// When withinVisit is set, rows whose visit is WithinVisit bypass the asOfDate
					// check above. cols collects the table cells for one row, while sb builds the
					// matching free-text detail line.
					List<string> cols = new List<string>();
					if (!string.IsNullOrEmpty(row.VaccineName))
					{
						if (row.IsDelete)
							cols.Add(FormatWithStrikethru(row.VaccineName));
						else
							cols.Add(row.VaccineName);
						sb.Append(row.VaccineName);
					}
					else
						cols.Add(" ");

					// Build table and details entries.
					if (row.TypeofVaccineName != null)
					{
						if (row.IsDelete)
							cols.Add(FormatWithStrikethru(row.TypeofVaccineName));
						else
							cols.Add(row.TypeofVaccineName);
						sb.Append("  Type: " + row.TypeofVaccineName);
					}
					else
						cols.Add(" ");

					// In the third column, completion and refusal names, when set, take the place
					// of the plain date. For example, both set gives Completion: Refusal followed
					// by the formatted date, if there is one.
					if (row.AdministeredDateTime.HasValue || row.ImmzCompletionUid != Guid.Empty || row.ImmzRefusalUid != Guid.Empty)
					{
						if (row.ImmzCompletionUid != Guid.Empty || row.ImmzRefusalUid != Guid.Empty)
						{
							// Create the text
							StringBuilder data = new StringBuilder();
							if (row.ImmzCompletionUid != Guid.Empty)
							{
								data.Append(row.ImmzCompletion.Name);
							}
							if (row.ImmzRefusalUid != Guid.Empty)
							{
								if (data.Length > 0)
									data.Append(": ");
								data.Append(row.ImmzRefusal.Name);
							}
							if (row.AdministeredDateTime.HasValue)
								data.Append(" " + row.AdministeredDateTime.ToString(dateFormatNumbers));
							if (data.Length > 0)
							{
								cols.Add(data.ToString());
								sb.Append("  " + data.ToString());
							}
						}
						else
						{
							if (row.IsDelete)
								cols.Add(row.AdministeredDateTime.ToString(dateFormatNumbers));
							else
								cols.Add(row.AdministeredDateTime.ToString(dateFormatNumbers));
							sb.Append("  Date Administered: " + row.AdministeredDateTime.ToString(dateFormatNumbers));
						}
					}
					else
						cols.Add(" ");

					// Route and dose go only into the detail text, not into the table.
					if (row.VaccineRouteName != null)
					{
						sb.Append("  Route: " + row.VaccineRouteName);
					}

					if (row.VaccineDose != null)
					{
						sb.Append("  Dose: " + row.VaccineDose);
					}

					// Notes fill the fourth column and end the detail line, giving for example Flu
					// Type: X  Route: Y  Dose: Z  Notes: N.
					if (row.Notes != null)
					{
						if (row.IsDelete)
							cols.Add(row.Notes);
						else
							cols.Add(row.Notes);
						sb.Append("  Notes: " + row.Notes);
					}
					else
						cols.Add(" ");

					// Deleted rows reach the table and the details list, struck through.
					rows.Add(cols);
					// Details rows are sortable, so modify text if this has been deleted
					if (row.IsDelete)
						details.Add(FormatWithStrikethru(sb.ToString()));
					else
						details.Add(sb.ToString());

					lastrow = row;
				}

				// Concert the information to XML
				if (rows.Count > 0 || details.Count > 0)
				{
					// Each WriteStartElement here is matched by a WriteEndElement, so the section,
					// table and row elements close in nesting order.
					writer.WriteStartElement(Prefix + "ImmunizationHistory");

					if (rows.Count > 0)
					{
						writer.WriteStartElement("Table");

						// Create the header row
						List<string> coldefs = new List<string>();
						// Each header is written from a name/value list: field name, title, Width
						// and the width value. The four headers match the four cells built for
						// each row.
						coldefs.Add(_fieldName);
						coldefs.Add("Vaccine");
						coldefs.Add("Width");
						coldefs.Add("60");
						FormatElementNoPrefix(FieldNames.Header.ToString(), "", coldefs);
						coldefs.Clear();
						coldefs.Add(_fieldName);
						coldefs.Add("Type");
						coldefs.Add("Width");
						coldefs.Add("30");
						FormatElementNoPrefix(FieldNames.Header.ToString(), "", coldefs);
						coldefs.Clear();
						coldefs.Add(_fieldName);
						coldefs.Add("Date Administered");
						coldefs.Add("Width");
						coldefs.Add("30");
						FormatElementNoPrefix(FieldNames.Header.ToString(), "", coldefs);
						coldefs.Clear();
						coldefs.Add(_fieldName);
						coldefs.Add("Notes");
						coldefs.Add("Width");
						coldefs.Add("30");
						FormatElementNoPrefix(FieldNames.Header.ToString(), "", coldefs);

						// Output all the information
						foreach (List<string> l in rows)
						{
							writer.WriteStartElement("Row");
							foreach (string s in l)
								FormatElementNoPrefix("Column", s);
							writer.WriteEndElement();
						}

						writer.WriteEndElement();
					}

					// details holds one string per kept row, already struck through for deleted
					// records.
					if (details.Count > 0)
						FormatElementList(details);

					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Determnes if the row is the same as the last.
		/// </summary>
		/// <param name="row"></param>
		/// <param name="lastrow"></param>
		private bool SameAsLastRow(ImmunizationHistory row, ImmunizationHistory lastrow)
		{
			// Compares nearly every stored field one by one and returns true only when all match;
			// the first difference returns false. A null on either side counts as different, so
			// the first record is never dropped.
			if (lastrow == null || row == null)
				return false;
			if (row.VaccineUid != lastrow.VaccineUid)
				return false;
			if (row.TypeofVaccineUid != lastrow.TypeofVaccineUid)
				return false;
			if (!SpecialStringCompare(row.VaccineDose, lastrow.VaccineDose))
				return false;
			if (!SpecialStringCompare(row.VaccineUnits, lastrow.VaccineUnits))
				return false;
			// Nullable dates match when both are empty or both hold equal values. One empty and
			// one set counts as a difference.
			if (row.AdministeredDateTime.HasValue && lastrow.AdministeredDateTime.HasValue)
			{
				if (!row.AdministeredDateTime.Equals(lastrow.AdministeredDateTime))
					return false;
			}
			else if (row.AdministeredDateTime.HasValue || lastrow.AdministeredDateTime.HasValue)
				return false;
			if (row.VaccineSiteUid != lastrow.VaccineSiteUid)
				return false;
			if (row.VaccineRouteUid != lastrow.VaccineRouteUid)
				return false;
			if (row.VaccineFundingSourceUid != lastrow.VaccineFundingSourceUid)
				return false;
			if (row.VFCEligibilityUid != lastrow.VFCEligibilityUid)
				return false;
			if (row.DateOnVIS.HasValue && lastrow.DateOnVIS.HasValue)
			{
				if (!row.DateOnVIS.Equals(lastrow.DateOnVIS))
					return false;
			}
			else if (row.DateOnVIS.HasValue || lastrow.DateOnVIS.HasValue)
				return false;
			if (row.ExpirationDate.HasValue && lastrow.ExpirationDate.HasValue)
			{
				if (!row.ExpirationDate.Equals(lastrow.ExpirationDate))
					return false;
			}
			else if (row.ExpirationDate.HasValue || lastrow.ExpirationDate.HasValue)
				return false;
			if (row.VaccineMfrUid != lastrow.VaccineMfrUid)
				return false;
			if (!SpecialStringCompare(row.VaccineLotNo, lastrow.VaccineLotNo))
				return false;
			if (row.DateVISGiven.HasValue && lastrow.DateVISGiven.HasValue)
			{
				if (!row.DateVISGiven.Equals(lastrow.DateVISGiven))
					return false;
			}
			else if (row.DateVISGiven.HasValue || lastrow.DateVISGiven.HasValue)
				return false;
			if (!SpecialStringCompare(row.Initials, lastrow.Initials))
				return false;
			if (!SpecialStringCompare(row.Notes, lastrow.Notes))
				return false;
			if (row.VisitProcedureUid != lastrow.VisitProcedureUid)
				return false;
			if (row.VaccinatorUid != lastrow.VaccinatorUid)
				return false;
			if (row.VisitUid != lastrow.VisitUid)
				return false;
			if (row.ImmzHistorySourceUid != lastrow.ImmzHistorySourceUid)
				return false;
			if (row.ImmzReminderRecallUid != lastrow.ImmzReminderRecallUid)
				return false;
			if (row.ImmzRefusalUid != lastrow.ImmzRefusalUid)
				return false;
			if (row.ImmzCompletionUid != lastrow.ImmzCompletionUid)
				return false;
			if (row.ImmzReactionUid != lastrow.ImmzReactionUid)
				return false;
			if (row.PatientRefused != lastrow.PatientRefused)
				return false;
			if (!SpecialStringCompare(row.CyvirixAccessionNumber, lastrow.CyvirixAccessionNumber))
				return false;
			// Presence is read from OriginCreateTimeNull, but the value compared is
			// OriginCreateTime.
			if (row.OriginCreateTimeNull.HasValue && lastrow.OriginCreateTimeNull.HasValue)
			{
				if (!row.OriginCreateTime.Equals(lastrow.OriginCreateTime))
					return false;
			}
			else if (row.OriginCreateTimeNull.HasValue || lastrow.OriginCreateTimeNull.HasValue)
				return false;
			if (row.InactiveDate.HasValue && lastrow.InactiveDate.HasValue)
			{
				if (!row.InactiveDate.Equals(lastrow.InactiveDate))
					return false;
			}
			else if (row.InactiveDate.HasValue || lastrow.InactiveDate.HasValue)
				return false;
			return true;
		}

		/// <summary>
		/// Compares two strings ignoring leading and trailing white space; two nulls are equal.
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		private bool SpecialStringCompare(string left, string right)
		{
			// Examples: " abc" and "abc " match, and null and null match. null and "" do not
			// match, since only one side is null.
			bool result = true;
			if (left != null || right != null)
			{
				if (left == null || right == null)
					result = false;
				else
					result = left.Trim().Equals(right.Trim());
			}
			return result;
		}
		#endregion
	}
}
