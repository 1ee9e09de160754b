// Stand-in for the Neo ORM: fetch specifications (entity, qualifier, ordering, limit) run by an ObjectContext.
using System;

namespace Neo.Core
{
    public interface IFetchSpecification
    {
        IEntityMap EntityMap { get; }

        Qualifier Qualifier { get; }

        PropertyComparer[] SortOrderings { get; }

        int FetchLimit { get; }
    }

    /// <summary>What to fetch. NoLock, Joins, Spans and Option tune the SQL and change nothing in memory.</summary>
    public class FetchSpecification : IFetchSpecification
    {
        public FetchSpecification(Type entityType)
            : this(ObjectContext.EntityMapFactory.GetMap(entityType))
        {
        }

        public FetchSpecification(IEntityMap entityMap)
        {
            EntityMap = entityMap;
        }

        public IEntityMap EntityMap { get; }

        /// <summary>The condition; null fetches every object.</summary>
        public Qualifier Qualifier { get; set; }

        public PropertyComparer[] SortOrderings { get; set; }

        /// <summary>The most objects to return; zero or less means no limit.</summary>
        public int FetchLimit { get; set; }

        public bool NoLock { get; set; }

        public FetchSpecificationJoin[] Joins { get; set; }

        public string[] Spans { get; set; }

        public string Option { get; set; }

        /// <summary>A join the SQL would add to narrow the rows read; the qualifier alone decides in memory.</summary>
        public class FetchSpecificationJoin
        {
            public FetchSpecificationJoin(string relationPath, Qualifier qualifier, bool outerJoin)
            {
            }
        }
    }

    /// <summary>A fetch specification bound to a context, returning typed results.</summary>
    public class FetchSpecification<T> : FetchSpecification where T : EntityObject
    {
        private readonly ObjectContext context;

        public FetchSpecification(ObjectContext context)
            : base(typeof(T))
        {
            this.context = context;
        }

        public IEntityObjectList<T> GetObjects(bool refresh = false)
        {
            return context.GetObjects<T>(this);
        }

        public T GetObject()
        {
            return context.GetObject<T>(this);
        }
    }
}
