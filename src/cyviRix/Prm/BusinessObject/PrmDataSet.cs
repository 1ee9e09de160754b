using System.Data;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A data set of PRM tables, as sent between servers; each table is named after its entity.
    /// </summary>
    public class PrmDataSet : DataSet
    {
        public PrmDataSet() : base("PrmDataSet") { }
    }
}
