/*
 * Plain data shapes for a formatted table: cells carry a value, a column span and text styling;
 * cells are grouped into rows; a table holds a header row, body rows and options. FormatTable in
 * the base formatter reads these shapes.
 */
using System.Collections.Generic;
using static FrameworkBO.Util.DataFormatters.ContentSourceFormatters.ContentSourceFormatterBase;

namespace FrameworkBO.Util.DataFormatters.ContentSourceDtos.TableDtos
{
    public class CSF_CellDto
    {
        public string Value { get; set; }

        public int ColSpan { get; set; } = 1;

        public CSF_CellFormatDto Format { get; set; } = new CSF_CellFormatDto();

    }

    public class CSF_RowDto
    {
        public List<CSF_CellDto> Columns { get; set; } = new List<CSF_CellDto>();
        /// <summary>
        /// Width of the row in grid columns, summing ColSpan instead of counting cells; e.g. spans
        /// 1, 2, 1 give 4. A null Columns list gives 0.
        /// </summary>
        public int Size
        {
            get
            {
                int size = 0;
                Columns?.ForEach(x => size += x.ColSpan);
                return size;
            }
        }
    }

    public class CSF_CellFormatDto
    {
        public bool Bold { get; set; } = false;
        public bool Italic { get; set; } = false;
        public bool Underline { get; set; } = false;
        public bool Strikeout { get; set; } = false;
    }

    public class CSF_TableDto
    {
        public CSF_RowDto Header { get; set; } = new CSF_RowDto();
        public List<CSF_RowDto> Rows { get; set; } = new List<CSF_RowDto>();
        public CSF_TableFormattingOptions Options { get; set; } = new CSF_TableFormattingOptions();
    }

    public class CSF_TableFormattingOptions
    {
        public bool ShowBorder { get; set; } = true;
        public bool ShowHeader { get; set; } = true;
        /// <summary>
        /// Written out as the Columns attribute of the Table element; defaults to 5.
        /// </summary>
        public int Columns { get; set; } = 5;
    }


}
