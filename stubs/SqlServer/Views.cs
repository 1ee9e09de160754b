// Stand-in for SQL Server: database views, computed from the base tables each time they are read, found by reflection on [View] classes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Stubs.SqlServer
{
    /// <summary>A database view: a real query over the base tables of <see cref="Database.Data"/>.</summary>
    public interface IView
    {
        /// <summary>Adds the view's rows to view (empty, with the view entity's columns).</summary>
        void Fill(Database db, DataTable view);
    }

    /// <summary>Registers an <see cref="IView"/> under the view's name (matched case-insensitively).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewAttribute : Attribute
    {
        public ViewAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    internal static class ViewRegistry
    {
        private static readonly Lazy<Dictionary<string, IView>> Views = new Lazy<Dictionary<string, IView>>(() =>
            typeof(ViewRegistry).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(IView).IsAssignableFrom(t))
                .ToDictionary(
                    t => ((ViewAttribute)t.GetCustomAttributes(typeof(ViewAttribute), false).Single()).Name,
                    t => (IView)Activator.CreateInstance(t, true),
                    StringComparer.OrdinalIgnoreCase));

        /// <summary>The view of that name; null for a table.</summary>
        public static IView Find(string name)
        {
            return Views.Value.TryGetValue(name ?? string.Empty, out IView view) ? view : null;
        }

        /// <summary>Recomputes the rows of a view's table; its rows change only when the result does.</summary>
        public static void Refresh(Database db, DataTable table)
        {
            IView view = Find(table.TableName);
            if (view == null)
            {
                return;
            }
            DataTable rows = table.Clone();
            view.Fill(db, rows);
            List<DataRow> current = table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).ToList();
            if (current.Count == rows.Rows.Count
                && current.Zip(rows.Rows.Cast<DataRow>(), (a, b) => a.ItemArray.SequenceEqual(b.ItemArray)).All(same => same))
            {
                return;
            }
            table.Clear();
            foreach (DataRow row in rows.Rows)
            {
                table.ImportRow(row);
            }
            table.AcceptChanges();
        }
    }
}
