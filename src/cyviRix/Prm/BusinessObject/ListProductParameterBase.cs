/*
 * Holds the column properties that ListProductParameter inherits and builds its lookup and update
 * helpers on. Each parameter row carries several value columns side by side; those helpers use
 * BoolValue when the requested type is bool and StringValue otherwise.
 */
using System;
using System.Data;
using Neo.Core;

namespace cyviRix.Prm.BusinessObject
{
    public abstract partial class ListProductParameterBase : EntityObject
    {
        protected ListProductParameterBase(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid ProductParameterUid { get => Get<Guid>(); set => Set(value); }
        public string ParameterName { get => Get<string>(); set => Set(value); }
        public string StringValue { get => Get<string>(); set => Set(value); }
        public string XMLValue { get => Get<string>(); set => Set(value); }
        public bool BoolValue { get => Get<bool>(); set => Set(value); }
        public int IntegerValue { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// Reads and writes the same IntegerValue column as IntegerValue by naming it explicitly,
        /// but as int?, so the two properties are two views of one value.
        /// </summary>
        public int? IntegerValueNull { get => Get<int?>("IntegerValue"); set => Set(value, "IntegerValue"); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }

        public static class Column
        {
            public const string ProductParameterUid = "ProductParameterUid";
        }
    }
}
