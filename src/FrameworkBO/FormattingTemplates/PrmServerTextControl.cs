/*
 * Adapts TXTextControl's ServerTextControl to the ITextControl interface so code written against
 * that interface can use a server-side control, and supplies a factory that hands out new
 * instances through ITextControlFactory. Most interface members are implemented explicitly and
 * forward straight to the matching ServerTextControl member, so the document state, such as text,
 * pages, sections and margins, lives in the base control. IsServerTextControl and IsEditMode
 * report the fixed values true and false.
 */
using TXTextControl;
using cyviRix.FrameworkBO.Interfaces;
using System;

namespace FrameworkBO.FormattingTemplates
{
    public class PrmServerTextControlFactory : ITextControlFactory
    {
        /// <summary>
        /// Each call returns a separate control; nothing is pooled or shared between callers.
        /// </summary>
        public ITextControl Create()
        {
            return new PrmServerTextControl();
        }
    }

    public class PrmServerTextControl : ServerTextControl, ITextControl
    {
        /// <summary>
        /// Backing store for Tag; the control itself never reads it.
        /// </summary>
        object tag;

        public bool IsServerTextControl
        {
            get 
            {
                return true;
            }
        }

        /// <summary>
        /// Returns a new control of the same type; no text, settings or Tag are carried over from
        /// this instance.
        /// </summary>
        public ITextControl Clone()
        {
            return new PrmServerTextControl();
        }

        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        public System.Drawing.Size Size
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public TXTextControl.ViewMode ViewMode
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool Visible
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public void Paste(TXTextControl.ClipboardFormat format)
        {
            throw new NotImplementedException();
        }

        public void Paste()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always false: this control is never reported as being in edit mode.
        /// </summary>
        public bool IsEditMode
        {
            get { return false; }
        }

        /// <summary>
        /// Explicit interface members like this one are reachable only through an ITextControl
        /// reference; base. sends the call to ServerTextControl's own member.
        /// </summary>
        TXTextControl.InputPosition ITextControl.InputPosition
        {
            get
            {
                return base.InputPosition;
            }
            set
            {
                base.InputPosition = value;
            }
        }

        TXTextControl.MeasuringUnit ITextControl.PageUnit
        {
            get
            {
                return base.PageUnit;
            }
            set
            {
                base.PageUnit = value;
            }
        }

        TXTextControl.PageSize ITextControl.PageSize
        {
            get
            {
                return base.PageSize;
            }
            set
            {
                base.PageSize = value;
            }
        }

        TXTextControl.PageMargins ITextControl.PageMargins
        {
            get
            {
                return base.PageMargins;
            }
            set
            {
                base.PageMargins = value;
            }
        }

        /// <summary>
        /// Reads and writes the base control's text, like the other forwarded properties.
        /// </summary>
        string ITextControl.Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }

        System.Drawing.Font ITextControl.Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
            }
        }

        TXTextControl.HeaderFooterCollection ITextControl.HeadersAndFooters
        {
            get { return base.HeadersAndFooters; }
        }

        int ITextControl.Pages
        {
            get { return base.Pages; }
        }

        TXTextControl.SectionCollection ITextControl.Sections
        {
            get { return base.Sections; }
        }

        void ITextControl.Clear()
        {
            base.Clear();
        }

        /// <summary>
        /// Returns the base control's page collection as it is.
        /// </summary>
        TXTextControl.PageCollection ITextControl.GetPages()
        {
            return base.GetPages();
        }

        /// <summary>
        /// Not the factory's Create: this forwards to the base control's own Create on an existing
        /// instance and returns its bool result.
        /// </summary>
        bool ITextControl.Create()
        {
            return base.Create();
        }

        void ITextControl.Select(int start, int length)
        {
            base.Select(start, length);
        }

        /// <summary>
        /// Two Append overloads: string data with a string stream type, and byte data with a binary
        /// stream type; both pass AppendSettings through unchanged.
        /// </summary>
        void ITextControl.Append(string stringData, TXTextControl.StringStreamType stringStreamType, TXTextControl.AppendSettings appendSettings)
        {
            base.Append(stringData, stringStreamType, appendSettings);
        }

        void ITextControl.Append(byte[] byteData, TXTextControl.BinaryStreamType binaryStreamType, TXTextControl.AppendSettings appendSettings)
        {
            base.Append(byteData, binaryStreamType, appendSettings);
        }

        /// <summary>
        /// The Save overloads return the document through out parameters, as a string for string
        /// stream types or as bytes for binary ones; the third overload also passes SaveSettings.
        /// </summary>
        void ITextControl.Save(out string stringData, TXTextControl.StringStreamType stringStreamType)
        {
            base.Save(out stringData, stringStreamType);
        }

        void ITextControl.Save(out byte[] binaryData, TXTextControl.BinaryStreamType binaryStreamType)
        {
            base.Save(out binaryData, binaryStreamType);
        }

        void ITextControl.Save(out byte[] binaryData, TXTextControl.BinaryStreamType binaryStreamType, TXTextControl.SaveSettings saveSettings)
        {
            base.Save(out binaryData, binaryStreamType, saveSettings);
        }

        /// <summary>
        /// Load mirrors Save: bytes with a binary stream type, or a string with a string stream
        /// type, handed to the base control.
        /// </summary>
        void ITextControl.Load(byte[] binaryData, TXTextControl.BinaryStreamType binaryStreamType)
        {
            base.Load(binaryData, binaryStreamType);
        }

        void ITextControl.Load(string stringData, TXTextControl.StringStreamType stringStreamType)
        {
            base.Load(stringData, stringStreamType);
        }

    }
}
