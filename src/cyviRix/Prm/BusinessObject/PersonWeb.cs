/*
 * Maps a person's web portal account row, keyed by PersonUid as the Entity attributes declare, so
 * a person has at most one such row. PersonWebBase holds the columns; PersonWeb is the concrete
 * type the factory returns.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "PersonUid")]
    public abstract partial class PersonWebBase : EntityObject
    {
        protected PersonWebBase(DataRow row, ObjectContext context) : base(row, context) { }

        public static class Column
        {
            public const string PersonUid = "PersonUid";
        }

        public Guid PersonUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Nullable, so an unset value reads as null, distinct from false.
        /// </summary>
        public bool? FacilityPortalWebAccess { get => Get<bool?>(); set => Set(value); }
    }

    /// <summary>
    /// A person's web (portal) account; keyed by the person.
    /// </summary>
    [Entity(PrimaryKey = "PersonUid")]
    public partial class PersonWeb : PersonWebBase
    {
        public PersonWeb(DataRow row, ObjectContext context) : base(row, context) { }
    }

    public class PersonWebFactory : ObjectFactory<PersonWeb>
    {
        public PersonWebFactory(ObjectContext context) : base(context) { }
    }
}
