namespace FrameworkBO.Util.DataFormatters.ContentSourceUtils
{
    /// <summary>
    /// Control type names of designer forms, as they end the layout's type names and name the
    /// elements of the control DTOs.
    /// </summary>
    public static class ControlTypes
    {
        public const string PrmGroupBox = "PrmGroupBox";
        public const string GroupBox = "GroupBox";
        public const string RadioButton = "RadioButton";
        public const string CheckBox = "CheckBox";
        public const string ControlProcedureUnits = "ControlProcedureUnits";
    }
}
