using Neo.Core;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// When a problem started or ended, as answered: &lt;TimeFrame&gt;&lt;Answer&gt;2 years ago&lt;/Answer&gt;&lt;/TimeFrame&gt;.
    /// </summary>
    public class TimeFrameData : XmlData
    {
        public TimeFrameData(IEntityObject owner, string column) : base(owner, column, "TimeFrame") { }

        public string Answer
        {
            get => XmlValues.GetString(Root, "Answer");
            set => XmlValues.Set(Root, "Answer", value);
        }
    }
}
