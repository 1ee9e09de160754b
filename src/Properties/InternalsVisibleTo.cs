using System.Runtime.CompilerServices;

// The tests reach the internal helpers that have no public caller in the tree (EligibilityRequestBenefitTracker).
[assembly: InternalsVisibleTo("FrameworkBO.Tests")]
