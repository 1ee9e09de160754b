/*
 * Carries one parsed direction as plain properties with no logic: each written part pairs with a
 * normalized counterpart, most of them Guid uids that read Guid.Empty until assigned.
 */
using System;

namespace cyviRix.FrameworkBO.Services.NCPDP
{
  /// <summary>
  /// The parts of a parsed direction as written, and their normalized codes.
  /// </summary>
  public class RxParseDirectionDto
  {
    public string Action { get; set; }
    public string DosageQuantity { get; set; }
    public string DosageUnit { get; set; }
    public string Route { get; set; }
    public string Frequency { get; set; }
    public string Prn { get; set; }
    public string PRNReason { get; set; }
    public string EndText { get; set; }
    public Guid NormalizedActionUid { get; set; }
    /// <summary>
    /// Unlike the other normalized parts, the quantity stays text rather than a uid.
    /// </summary>
    public string NormalizedDosageQuantity { get; set; }
    public Guid NormalizedDosageUnitUid { get; set; }
    public Guid NormalizedRouteUid { get; set; }
    public Guid NormalizedFrequencyUid { get; set; }
    public bool NormalizedIsPrn { get; set; }
    public Guid NormalizedPRNReasonUid { get; set; }
  }
}
