namespace cyviRix.Framework.Security
{
    /// <summary>
    /// The product features that are licensed separately.
    /// </summary>
    public static class ProductFeatures
    {
        public static class FeatureList
        {
            /// <summary>
            /// Features counted per user; the name is also the stem of the user's licence column
            /// ("EPCS" -> UserPRM.EPCSLicense).
            /// </summary>
            public enum Stores
            {
                EPCS
            }
        }
    }
}
