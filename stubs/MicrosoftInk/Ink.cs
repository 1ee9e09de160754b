// Stand-in for Microsoft.Ink (the Tablet PC ink library, Windows-only COM, that cannot be had): ink that is loaded but not decoded, so it has no strokes and draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Microsoft.Ink
{
    public enum InkClipboardFormats
    {
        None,
        Bitmap
    }

    public enum InkClipboardModes
    {
        Default
    }

    /// <summary>A set of strokes; the stand-in's ink never has any.</summary>
    public class Strokes : IEnumerable
    {
        private readonly List<object> items = new List<object>();

        public int Count => items.Count;

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class Ink : IDisposable
    {
        private byte[] data = new byte[0];

        public Strokes Strokes { get; } = new Strokes();

        /// <summary>Keeps the serialized ink; its strokes are not read.</summary>
        public void Load(byte[] inkData)
        {
            data = inkData ?? new byte[0];
        }

        /// <summary>There are no strokes to copy, so the clipboard is left as it is.</summary>
        public void ClipboardCopy(Strokes strokes, InkClipboardFormats formats, InkClipboardModes modes)
        {
        }

        public void Dispose()
        {
        }
    }

    public class Renderer
    {
        private float scaleX = 1f;
        private float scaleY = 1f;

        public void Scale(float scaleX, float scaleY)
        {
            this.scaleX *= scaleX;
            this.scaleY *= scaleY;
        }

        /// <summary>Draws the strokes (none in the stand-in's ink).</summary>
        public void Draw(Graphics graphics, Strokes strokes)
        {
        }
    }
}
