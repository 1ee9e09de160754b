// Stand-in for TX Text Control (a commercial document engine that cannot be had): the lines and pages of the main text, as the stand-in's layout breaks it.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace TXTextControl
{
    /// <summary>A line of the main text. Start and Number are 1-based; Text shows a paragraph end as CR LF.</summary>
    public class Line
    {
        internal Line(int number, int start, int length, string text, Rectangle textBounds)
        {
            Number = number;
            Start = start;
            Length = length;
            Text = text;
            TextBounds = textBounds;
        }

        public int Number { get; }

        public int Start { get; }

        public int Length { get; }

        public string Text { get; }

        /// <summary>In twips from the left page margin.</summary>
        public Rectangle TextBounds { get; }
    }

    public class LineCollection : IEnumerable
    {
        private readonly ServerTextControl control;

        internal LineCollection(ServerTextControl control)
        {
            this.control = control;
        }

        internal List<Line> Items()
        {
            return control.GetLayout().Lines();
        }

        public int Count => Items().Count;

        /// <summary>The line of that 1-based number, or null.</summary>
        public Line this[int number]
        {
            get
            {
                List<Line> items = Items();
                return number >= 1 && number <= items.Count ? items[number - 1] : null;
            }
        }

        /// <summary>The line that holds the character at a 0-based text position (the last line past the end).</summary>
        public Line GetItem(int textPosition)
        {
            List<Line> items = Items();
            return items.FirstOrDefault(l => textPosition >= l.Start - 1 && textPosition < l.Start - 1 + l.Length) ?? items.LastOrDefault();
        }

        public LineEnumerator GetEnumerator()
        {
            return new LineEnumerator(Items());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public sealed class LineEnumerator : ItemEnumerator<Line>
        {
            internal LineEnumerator(List<Line> items)
                : base(items)
            {
            }
        }
    }

    /// <summary>A page of the main text; Start and Number are 1-based.</summary>
    public class Page
    {
        private readonly ServerTextControl control;

        internal Page(ServerTextControl control, LayoutPage page)
        {
            this.control = control;
            Number = page.Number;
            Start = page.Start + 1;
            Length = page.Length;
        }

        public int Number { get; }

        public int Start { get; }

        public int Length { get; }

        public void Select()
        {
            control.Select(Start - 1, Length);
        }
    }

    public class PageCollection : IEnumerable
    {
        private readonly List<Page> items;

        internal PageCollection(List<Page> items)
        {
            this.items = items;
        }

        public int Count => items.Count;

        public ItemEnumerator<Page> GetEnumerator()
        {
            return new ItemEnumerator<Page>(items);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
