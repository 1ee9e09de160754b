using System;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>Print flags of an attachment; IsHeaderRequired and IsFooterRequired test single bits.</summary>
    [Flags]
    public enum PrintingOptions
    {
        HEADER = 1,
        FOOTER = 2
    }
}
