using System;
using System.Collections;
using System.Text;

using Neo.Core;
using Neo.Framework;

using cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO.Util.RxFDB
{
  /*
   * <summary>
   * This is a IComparer class used for sorting a collection of RelPatientMedication. If this code is modified it should be reviewed by an architect.
   * Items are ordered by drug description, then active medications and meds with no stop date before inactive or deleted medications,
   * then by stop date and start date, most recent first.
   * </summary>
   */
  public class DrugHistoryListSortCompare : IComparer
  {
    public DrugHistoryListSortCompare()
    {
    }

    #region Functional Functions
    /// <summary>
    /// The DrugDescription.
    /// </summary>
    /// <param name="sigDetail">The sigDetail<see cref="SIGDetail"/>.</param>
    /// <param name="includeFrequency">The includeFrequency<see cref="bool"/>.</param>
    /// <returns>The <see cref="string"/>.</returns>
    public static string DrugDescription(SIGDetail sigDetail, bool includeFrequency)
    {
      var builder = new StringBuilder();
      if (sigDetail != null)
      {
        if (!(sigDetail.MedicationSIG as MedicationSIG).IsDBNullValue("DrugName"))
        {
          builder.Append((sigDetail.MedicationSIG as MedicationSIG).DrugName);
        }
        else
        {
          // A null drug name gives an empty description, even when route or strength are present.
          return "";
        }
        if (!(sigDetail.MedicationSIG as MedicationSIG).IsDBNullValue("Route"))
        {
          builder.Append(" " + ((MedicationSIG)sigDetail.MedicationSIG).Route);
        }
        if (!(sigDetail.MedicationSIG as MedicationSIG).IsDBNullValue("Strength"))
        {
          builder.Append(" " + ((MedicationSIG)sigDetail.MedicationSIG).Strength);
        }
        if (!(sigDetail.MedicationSIG as MedicationSIG).IsDBNullValue("StrengthUnits"))
        {
          builder.Append(" " + ((MedicationSIG)sigDetail.MedicationSIG).StrengthUnits);
        }
        if (includeFrequency && !sigDetail.IsDBNullValue("Frequency"))
        {
          builder.Append(" " + sigDetail.Frequency);
        }
      }
      return builder.ToString();
    }
    #endregion

    #region Support Functions
    /// <summary>
    /// Builds a string from a RelPatientMedication so IComparer can compare strings
    /// </summary>
    /// <param name="item">The item<see cref="RelPatientMedication"/>.</param>
    /// <returns>The <see cref="string"/>.</returns>
    private string BuildTag(RelPatientMedication item)
    {
      string tagStr = string.Empty;

      if (item.MedicationSIG.SIGDetailMedicationSIG.Count > 0)
      {
        // Only the first SIG detail supplies the description, without frequency, so entries that
        // differ only in frequency group together.
        tagStr = DrugDescription(item.MedicationSIG.SIGDetailMedicationSIG[0], false);
        tagStr += PatientMedicationHxSortItem.AppendMedIDToGroup(item.MedicationSIG.FDB_MEDID);
        // A missing stop date counts as MaxValue, which keeps the entry active and makes its stop
        // span zero, so it sorts first; a missing start date counts as MinValue and sorts last
        // among equal stop dates.
        DateTime startDate = DateTime.MinValue, stopDate = DateTime.MaxValue;
        if (!item.MedicationSIG.IsDBNullValue("OverallStartDate"))
        {
          startDate = (DateTime)item.MedicationSIG.OverallStartDate;
        }

        if (!item.MedicationSIG.IsDBNullValue("OverallStopDate"))
        {
          stopDate = (DateTime)item.MedicationSIG.OverallStopDate;
        }
        // "A" sorts before "I", so within one drug and product, active entries come before those
        // stopped before now or deleted.
        tagStr += ((stopDate < DateTime.Now) || (item.IsDeletedDrug()))? "I" : "A";
        TimeSpan tickSpan = DateTime.MaxValue - stopDate;
        // Ticks are padded to a fixed width so string order matches numeric order; subtracting
        // from MaxValue reverses it, so a later stop date gives a smaller value and sorts first.
        tagStr += tickSpan.Ticks.ToString("00000000000000000000000000#");
        tickSpan = DateTime.MaxValue - startDate;
        tagStr += tickSpan.Ticks.ToString("00000000000000000000000000#");
      }
      else if(!string.IsNullOrEmpty(item.MedicationSIG.FullTextSIG))
      {
        tagStr = item.MedicationSIG.FullTextSIG;
      }

      return tagStr;
    }
    #endregion

    #region IComparer Implmentation
    /// <summary>
    /// The Compare.
    /// </summary>
    /// <param name="x">The x<see cref="object"/>.</param>
    /// <param name="y">The y<see cref="object"/>.</param>
    /// <returns>The <see cref="int"/>.</returns>
    int IComparer.Compare(object x, object y)
    {
      RelPatientMedication itemX = (RelPatientMedication)x;
      RelPatientMedication itemY = (RelPatientMedication)y;

      // The comparison ignores case, so descriptions differing only in case group together.
      return new CaseInsensitiveComparer().Compare(BuildTag(itemX), BuildTag(itemY));
    }
    #endregion

  }
}
