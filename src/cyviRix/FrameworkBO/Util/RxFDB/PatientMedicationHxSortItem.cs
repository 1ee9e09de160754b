using System.Globalization;

namespace cyviRix.FrameworkBO.Util.RxFDB
{
    /// <summary>
    /// One entry of a patient's medication history as it is sorted and grouped.
    /// </summary>
    public class PatientMedicationHxSortItem
    {
        /// <summary>
        /// The part of a sort tag that follows the drug description, so that medications of one
        /// description but different products (FDB MEDIDs) form separate groups: the MEDID at a fixed
        /// width, so that what the tag carries after it lines up.
        /// </summary>
        public static string AppendMedIDToGroup(int medId)
        {
            return "|" + medId.ToString("D10", CultureInfo.InvariantCulture);
        }
    }
}
