// Stand-in for the Neo ORM: lists of entity objects (fetch results and to-many relations) and their sorting.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Neo.Core
{
    public enum SortDirection
    {
        Ascending,
        Descending
    }

    public interface IEntityObjectList : IList
    {
        void Sort(string property);

        void Sort(string property, SortDirection direction);
    }

    public interface IEntityObjectList<T> : IEntityObjectList, IList<T>
    {
        new int Count { get; }

        new T this[int index] { get; set; }

        /// <summary>The list itself (the objects of a to-many relation).</summary>
        IEntityObjectList<T> RelatedEntityObjects { get; }

        /// <summary>The objects that match a qualifier (see <see cref="Qualifier.Format"/>).</summary>
        IEntityObjectList<T> Find(string qualifierFormat, params object[] parameters);

        T FindFirst(string qualifierFormat, params object[] parameters);

        IEntityObjectList<T> GetSortedList(string property, SortDirection direction);
    }

    /// <summary>Orders objects by the value at a property path; null first, strings case-insensitive.</summary>
    public class PropertyComparer : IComparer, IComparer<object>
    {
        private readonly string property;
        private readonly SortDirection direction;

        public PropertyComparer(string property, SortDirection direction)
        {
            this.property = property;
            this.direction = direction;
        }

        public int Compare(object x, object y)
        {
            object left = Key(x);
            object right = Key(y);
            int result = left == null ? (right == null ? 0 : -1) : right == null ? 1 : Values.Compare(left, right);
            return direction == SortDirection.Descending ? -result : result;
        }

        /// <summary>A stable sort of items by the comparers, first comparer first.</summary>
        internal static List<T> Sort<T>(IEnumerable<T> items, IEnumerable<PropertyComparer> comparers)
        {
            IOrderedEnumerable<T> ordered = null;
            foreach (PropertyComparer comparer in comparers ?? Enumerable.Empty<PropertyComparer>())
            {
                ordered = ordered == null ? items.OrderBy(item => (object)item, comparer) : ordered.ThenBy(item => (object)item, comparer);
            }
            return (ordered ?? items).ToList();
        }

        private object Key(object item)
        {
            return item == null ? null : Values.Normalize(Values.ResolvePath(item, property).FirstOrDefault());
        }
    }

    internal sealed class EntityObjectList<T> : List<T>, IEntityObjectList<T>
    {
        public EntityObjectList()
        {
        }

        public EntityObjectList(IEnumerable<T> items)
            : base(items)
        {
        }

        public IEntityObjectList<T> RelatedEntityObjects => this;

        public IEntityObjectList<T> Find(string qualifierFormat, params object[] parameters)
        {
            Qualifier qualifier = Qualifier.Format(qualifierFormat, parameters);
            return new EntityObjectList<T>(this.Where(item => qualifier == null || qualifier.Matches(item)));
        }

        public T FindFirst(string qualifierFormat, params object[] parameters)
        {
            return Find(qualifierFormat, parameters).FirstOrDefault();
        }

        public void Sort(string property)
        {
            Sort(property, SortDirection.Ascending);
        }

        public void Sort(string property, SortDirection direction)
        {
            List<T> sorted = PropertyComparer.Sort(this, new[] { new PropertyComparer(property, direction) });
            Clear();
            AddRange(sorted);
        }

        public IEntityObjectList<T> GetSortedList(string property, SortDirection direction)
        {
            return new EntityObjectList<T>(PropertyComparer.Sort(this, new[] { new PropertyComparer(property, direction) }));
        }
    }
}
