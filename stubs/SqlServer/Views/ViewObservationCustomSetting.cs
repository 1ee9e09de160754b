// Stand-in for SQL Server: the view dbo.ViewObservationCustomSetting (ObservationCustomSetting joined to ObservationDefaultSetting).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Stubs.SqlServer.Procedures.ProcedureRows;

namespace Stubs.SqlServer.Views
{
    /// <summary>
    /// The custom items of the vitals flow sheet: the observation item and label of each
    /// ObservationCustomSetting row of an existing ObservationDefaultSetting, in DisplayOrder (the
    /// order of the flow sheet's custom rows). An item listed twice is shown once, at its first place
    /// (the view's key is the item).
    /// </summary>
    [View("ViewObservationCustomSetting")]
    internal sealed class ViewObservationCustomSetting : IView
    {
        public void Fill(Database db, DataTable view)
        {
            var settings = new HashSet<Guid>(Rows(db, "ObservationDefaultSetting").Select(r => Uid(r, "ObservationDefaultSettingUid")).Where(uid => uid != Guid.Empty));
            var shown = new HashSet<Guid>();
            foreach (DataRow item in Rows(db, "ObservationCustomSetting")
                .Where(r => settings.Contains(Uid(r, "ObservationDefaultSettingUid")))
                .OrderBy(r => SqlValue.ChangeType(Cell(r, "DisplayOrder"), typeof(int)) is int order ? order : int.MinValue))
            {
                Guid itemUid = Uid(item, "ObservationItemUid");
                if (itemUid == Guid.Empty || !shown.Add(itemUid))
                {
                    continue;
                }
                DataRow row = view.NewRow();
                row["ObservationItemUid"] = itemUid;
                row["LabelText"] = SqlValue.ChangeType(Cell(item, "LabelText"), typeof(string));
                view.Rows.Add(row);
            }
        }
    }
}
