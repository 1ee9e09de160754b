/*
 * Entity wrapper over a DataRow for a user setting, keyed by UserSettingUid. ClinicalNoteTypes has
 * no setter. Each read builds a new UidList from the stored string, so editing the returned list
 * never changes the column.
 */
using System;
using System.Data;
using cyviRix.Framework.Util;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "UserSettingUid")]
    public partial class ListUserSetting : EntityObject
    {
        public ListUserSetting(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid UserSettingUid { get => Get<Guid>(); set => Set(value); }

        /// <summary>The per clinical note type settings, read from the XML column ClinicalNoteTypes.</summary>
        [Column(typeof(string))]
        public UidList ClinicalNoteTypes => new UidList(Get<string>("ClinicalNoteTypes"));
    }

    /// <summary>
    /// Factory bound to the ObjectContext passed to it.
    /// </summary>
    public class ListUserSettingFactory : ObjectFactory<ListUserSetting>
    {
        public ListUserSettingFactory(ObjectContext context) : base(context) { }
    }
}
