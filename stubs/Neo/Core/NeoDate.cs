// Stand-in for the Neo ORM: NeoDate, a date column value that can be null.
using System;

namespace Neo.Core
{
    /// <summary>
    /// A date that may be null (a DBNull column). Ordering puts null first; the relational operators
    /// are false when either side is null, as for Nullable&lt;DateTime&gt;.
    /// </summary>
    [Serializable]
    public struct NeoDate : IComparable
    {
        public static readonly NeoDate Null = default(NeoDate);

        private readonly System.DateTime? value;

        private NeoDate(System.DateTime? value)
        {
            this.value = value;
        }

        public static NeoDate Today => new NeoDate(System.DateTime.Today);

        public bool HasValue => value.HasValue;

        /// <summary>The date; throws when null.</summary>
        public System.DateTime Value => value.Value;

        /// <summary>The date, or DateTime.MinValue when null.</summary>
        public System.DateTime DateTime => value ?? System.DateTime.MinValue;

        /// <summary>The year of the date (of DateTime.MinValue when null).</summary>
        public int Year => DateTime.Year;

        public static bool IsNullOrEmpty(NeoDate date)
        {
            return !date.HasValue;
        }

        public static explicit operator NeoDate(System.DateTime date)
        {
            return new NeoDate(date);
        }

        public static explicit operator NeoDate(System.DateTime? date)
        {
            return new NeoDate(date);
        }

        public static implicit operator System.DateTime(NeoDate date)
        {
            return date.DateTime;
        }

        /// <summary>The date, or null when null.</summary>
        public static implicit operator System.DateTime?(NeoDate date)
        {
            return date.value;
        }

        public static bool operator ==(NeoDate left, NeoDate right)
        {
            return left.value == right.value;
        }

        public static bool operator !=(NeoDate left, NeoDate right)
        {
            return left.value != right.value;
        }

        public static bool operator <(NeoDate left, NeoDate right)
        {
            return left.value < right.value;
        }

        public static bool operator >(NeoDate left, NeoDate right)
        {
            return left.value > right.value;
        }

        public int CompareTo(NeoDate other)
        {
            return Nullable.Compare(value, other.value);
        }

        public int CompareTo(System.DateTime other)
        {
            return CompareTo(new NeoDate(other));
        }

        int IComparable.CompareTo(object obj)
        {
            switch (obj)
            {
                case null:
                    return HasValue ? 1 : 0;
                case NeoDate date:
                    return CompareTo(date);
                case System.DateTime date:
                    return CompareTo(date);
                default:
                    throw new ArgumentException("A NeoDate compares only with a NeoDate or a DateTime.");
            }
        }

        public override bool Equals(object obj)
        {
            return obj is NeoDate date && date.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        /// <summary>The date as DateTime.ToString gives it; empty when null.</summary>
        public override string ToString()
        {
            return value.HasValue ? value.Value.ToString() : string.Empty;
        }

        public string ToString(string format)
        {
            return value.HasValue ? value.Value.ToString(format) : string.Empty;
        }

        public string ToShortDateString()
        {
            return value.HasValue ? value.Value.ToShortDateString() : string.Empty;
        }
    }
}
