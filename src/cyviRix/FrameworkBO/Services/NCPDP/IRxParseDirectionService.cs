namespace cyviRix.FrameworkBO.Services.NCPDP
{
  /// <summary>
  /// Parses the free text of a prescription's directions into its parts and their codes.
  /// </summary>
  public interface IRxParseDirectionService
  {
    RxParseDirectionDto InstructionPrnRouteFromParser(string directions);
  }
}
