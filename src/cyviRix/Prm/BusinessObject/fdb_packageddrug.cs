/*
 * Maps a packaged-drug row onto a typed entity and provides its factory. The Entity attribute
 * makes pmid the key. The row gives the display description and the integer medication id.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// FDB packaged drug (by NDC, pmid) with its description and medication id.
    /// </summary>
    [Entity(PrimaryKey = "pmid")]
    public partial class fdb_packageddrug : EntityObject
    {
        public fdb_packageddrug(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// The key is a string, so any leading zeros in its value are kept.
        /// </summary>
        public string pmid { get => Get<string>(); set => Set(value); }
        public string descdisplay { get => Get<string>(); set => Set(value); }
        public int medid { get => Get<int>(); set => Set(value); }
    }

    public class fdb_packageddrugFactory : ObjectFactory<fdb_packageddrug>
    {
        public fdb_packageddrugFactory(ObjectContext context) : base(context) { }
    }
}
