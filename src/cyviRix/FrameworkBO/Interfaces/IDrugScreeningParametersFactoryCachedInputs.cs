using System;
using System.Collections.Generic;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces
{
    /// <summary>
    /// Inputs that can be fetched once and reused across several calls to the factory.
    /// </summary>
    public interface IDrugScreeningParametersFactoryCachedInputs
    {
        /// <summary>
        /// This is the only member with a setter, so callers may replace the lactation list.
        /// </summary>
        List<String> LactationDiagnosisList { get; set; }
        /// <summary>
        /// The context that the factory uses when these inputs are supplied in place of an explicit
        /// ObjectContext.
        /// </summary>
        ObjectContext ObjectContext { get; }
        String PracticeDrugScreeningCriteria { get; }
        List<String> PregnancyDiagnosisList { get; }
        /// <summary>
        /// This could happen if nobody is logged in, it's for the case where another actor
        /// (e.g. an automated process) calls up a drug screen.
        /// The existence of this parameter closes a loophole where ResponsibleProvider can't
        /// be determined because there is no provider uid.  This provider uid can be optional,
        /// (it's only added if it's not already present in outputs.ResponsibleProvider.)
        /// </summary>
        Guid? ProviderUid { get; }
    }
}
