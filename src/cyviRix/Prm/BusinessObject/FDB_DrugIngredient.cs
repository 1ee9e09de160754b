/*
 * Links a medication (MEDID) to one ingredient (HIC_SEQN) and that ingredient's name, with a Guid
 * key for each row. Its factory is bound to the ObjectContext that rows are built with.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// FDB: an ingredient (HIC_SEQN) of a medication (MEDID), used by allergy screening.
    /// </summary>
    public partial class FDB_DrugIngredient : EntityObject
    {
        public FDB_DrugIngredient(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid FDB_DrugIngredientUid { get => Get<Guid>(); set => Set(value); }
        public int MEDID { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// Each row holds a single ingredient code, so a medication with several ingredients needs
        /// one row per ingredient under the same MEDID.
        /// </summary>
        public int HIC_SEQN { get => Get<int>(); set => Set(value); }
        public string IngredientName { get => Get<string>(); set => Set(value); }
    }

    public class FDB_DrugIngredientFactory : ObjectFactory<FDB_DrugIngredient>
    {
        public FDB_DrugIngredientFactory(ObjectContext context) : base(context) { }
    }
}
