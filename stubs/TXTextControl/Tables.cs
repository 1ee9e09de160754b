// Stand-in for TX Text Control (a commercial document engine that cannot be had): tables — a grid of cells, each a small text of its own, standing in the main text as one object character.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace TXTextControl
{
    public class TableBaseCollection : IEnumerable
    {
        internal readonly ServerTextControl Control;

        internal TableBaseCollection(ServerTextControl control)
        {
            Control = control;
        }

        internal List<Table> Items()
        {
            return Control.Body.Owners<Table>(SpanKind.Object);
        }

        public int Count => Items().Count;

        public TableEnumerator GetEnumerator()
        {
            return new TableEnumerator(Items());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public sealed class TableEnumerator : ItemEnumerator<Table>
        {
            internal TableEnumerator(List<Table> items)
                : base(items)
            {
            }
        }
    }

    public class TableCollection : TableBaseCollection
    {
        internal TableCollection(ServerTextControl control)
            : base(control)
        {
        }

        /// <summary>
        /// Inserts a table at the input position, its columns sharing the width between the page
        /// margins; false when a table with that id exists.
        /// </summary>
        public bool Add(int rows, int columns, int id)
        {
            if (rows < 1 || columns < 1 || GetItem(id) != null)
                return false;
            int width = (int)((Control.PageSize.Width - Control.PageMargins.Left - Control.PageMargins.Right) * 14.4);
            Table table = new Table(rows, columns, Math.Max(1, width / columns)) { Id = id };
            TextPart body = Control.Body;
            int at = body.SelStart;
            body.Delete(at, body.SelLength);
            body.Insert(at, TextPart.ObjectChar.ToString(), body.FormatAt(at));
            body.AddSpan(table.Span, at, 1);
            table.Attach(Control);
            body.SetSelection(at + 1, 0);
            return true;
        }

        public Table GetItem(int id)
        {
            return Items().FirstOrDefault(t => t.Id == id);
        }
    }

    public class Table
    {
        internal readonly Span Span;
        internal int Id;
        internal readonly List<TableRow> RowList = new List<TableRow>();
        internal readonly List<TableColumn> ColumnList = new List<TableColumn>();
        internal ServerTextControl Control;
        private int selectedStartRow;
        private int selectedStartColumn;
        private int selectedEndRow;
        private int selectedEndColumn;

        internal Table(int rows, int columns, int columnWidth)
        {
            Span = new Span(SpanKind.Object, this);
            for (int c = 0; c < columns; c++)
                ColumnList.Add(new TableColumn { Width = columnWidth });
            for (int r = 0; r < rows; r++)
            {
                TableRow row = new TableRow(this);
                for (int c = 0; c < columns; c++)
                    row.Cells.Add(new TableCell(this, new TextPart(null)));
                RowList.Add(row);
            }
        }

        public TableRowCollection Rows => new TableRowCollection(this);

        public TableColumnCollection Columns => new TableColumnCollection(this);

        public TableCellCollection Cells => new TableCellCollection(this);

        /// <summary>Selects a block of cells (1-based) for MergeCells.</summary>
        public void Select(int startRow, int startColumn, int endRow, int endColumn)
        {
            selectedStartRow = startRow;
            selectedStartColumn = startColumn;
            selectedEndRow = endRow;
            selectedEndColumn = endColumn;
        }

        /// <summary>Merges the selected cells of each selected row into the first one.</summary>
        public void MergeCells()
        {
            for (int r = selectedStartRow; r <= selectedEndRow; r++)
            {
                TableCell first = Cell(r, selectedStartColumn);
                if (first == null)
                    continue;
                int span = 1;
                for (int c = selectedStartColumn + 1; c <= selectedEndColumn; c++)
                {
                    TableCell cell = Cell(r, c);
                    if (cell == null)
                        break;
                    cell.Merged = true;
                    span++;
                }
                first.ColumnSpan = Math.Max(first.ColumnSpan, span);
            }
            Control?.Invalidate();
        }

        internal TableCell Cell(int row, int column)
        {
            if (row < 1 || row > RowList.Count || column < 1 || column > RowList[row - 1].Cells.Count)
                return null;
            return RowList[row - 1].Cells[column - 1];
        }

        /// <summary>Joins the table and its cells to the control they are now in.</summary>
        internal void Attach(ServerTextControl control)
        {
            Control = control;
            foreach (TableRow row in RowList)
                foreach (TableCell cell in row.Cells)
                    cell.Part.Control = control;
        }
    }

    public class TableRow
    {
        internal readonly Table Table;
        internal readonly List<TableCell> Cells = new List<TableCell>();

        internal TableRow(Table table)
        {
            Table = table;
        }

        /// <summary>Selects the table in the main text (a saved selection then holds the table).</summary>
        public void Select()
        {
            // This stub selects the whole table's object character in the main text, not the row
            // as the real TableRow.Select does, so anything applied to the selection afterwards
            // affects the entire table.
            ServerTextControl control = Table.Control;
            if (control == null || Table.Span.Part == null)
                return;
            control.Active = control.Body;
            control.Body.SetSelection(Table.Span.Pos, 1);
        }
    }

    public class TableColumn
    {
        /// <summary>In twips.</summary>
        public int Width { get; set; }
    }

    public class TableCell
    {
        internal readonly Table Table;
        internal readonly TextPart Part;
        internal int ColumnSpan = 1;
        internal bool Merged;

        internal TableCell(Table table, TextPart part)
        {
            Table = table;
            Part = part;
            CellFormat = new TableCellFormat();
        }

        public string Text
        {
            get { return Part.Text; }
            set
            {
                CharFormat format = Part.Length > 0 ? Part.Formats[0] : Part.FormatAt(0);
                Part.Delete(0, Part.Length);
                Part.Insert(0, value ?? string.Empty, format);
            }
        }

        public TableCellFormat CellFormat { get; }

        /// <summary>Selects the cell's text, so the control's Selection acts on it.</summary>
        public void Select()
        {
            if (Table.Control != null)
                Table.Control.Active = Part;
            Part.SetSelection(0, Part.Length);
        }
    }

    /// <summary>Cell background and borders (widths in twips).</summary>
    public class TableCellFormat
    {
        public Color BackColor { get; set; } = Color.Empty;
        public int LeftBorderWidth { get; set; }
        public int RightBorderWidth { get; set; }
        public int TopBorderWidth { get; set; }
        public int BottomBorderWidth { get; set; }
        public Color LeftBorderColor { get; set; } = Color.Black;
        public Color RightBorderColor { get; set; } = Color.Black;
        public Color TopBorderColor { get; set; } = Color.Black;
        public Color BottomBorderColor { get; set; } = Color.Black;
    }

    public class TableRowCollection
    {
        private readonly Table table;

        internal TableRowCollection(Table table)
        {
            this.table = table;
        }

        public int Count => table.RowList.Count;

        /// <summary>1-based.</summary>
        public TableRow GetItem(int row)
        {
            return row >= 1 && row <= table.RowList.Count ? table.RowList[row - 1] : null;
        }
    }

    public class TableColumnCollection
    {
        private readonly Table table;

        internal TableColumnCollection(Table table)
        {
            this.table = table;
        }

        public int Count => table.ColumnList.Count;

        /// <summary>1-based.</summary>
        public TableColumn GetItem(int column)
        {
            return column >= 1 && column <= table.ColumnList.Count ? table.ColumnList[column - 1] : null;
        }
    }

    public class TableCellCollection
    {
        private readonly Table table;

        internal TableCellCollection(Table table)
        {
            this.table = table;
        }

        /// <summary>1-based row and column.</summary>
        public TableCell GetItem(int row, int column)
        {
            return table.Cell(row, column);
        }
    }
}
