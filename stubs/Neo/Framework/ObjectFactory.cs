// Stand-in for the Neo ORM: the typed entity factories (base of every generated XFactory) and the untyped one.
using System;
using System.Linq;
using Neo.Core;

namespace Neo.Framework
{
    /// <summary>Finds and creates the entities of T in a context.</summary>
    public class ObjectFactory<T> where T : EntityObject
    {
        private readonly ObjectContext context;

        public ObjectFactory(ObjectContext context)
        {
            this.context = context;
        }

        public IEntityMap EntityMap => Neo.Framework.EntityMap.For(typeof(T));

        public T FindObject(Guid primaryKey)
        {
            return context.GetObject<T>(primaryKey);
        }

        public T FindObject(object primaryKey)
        {
            return (T)context.FindByKey(Neo.Framework.EntityMap.For(typeof(T)), primaryKey, false);
        }

        /// <summary>The objects matching a qualifier (see <see cref="Qualifier.Format"/>; a bare name means "name = {0}").</summary>
        public IEntityObjectList<T> Find(string qualifierFormat, params object[] parameters)
        {
            return Find(new FetchSpecification(EntityMap) { Qualifier = Qualifier.Format(qualifierFormat, parameters) });
        }

        public IEntityObjectList<T> Find(IFetchSpecification fetchSpecification)
        {
            return context.GetObjects<T>(AsFetchSpecification(fetchSpecification));
        }

        public T FindFirst(string whereClause, params object[] args)
        {
            return FindFirst(new FetchSpecification(EntityMap) { Qualifier = Qualifier.Format(whereClause, args), FetchLimit = 1 });
        }

        public T FindFirst(IFetchSpecification fetchSpecification)
        {
            return Find(fetchSpecification).FirstOrDefault();
        }

        /// <summary>The one matching object, or null; more than one is an error.</summary>
        public T FindUnique(string qualifierFormat, params object[] parameters)
        {
            IEntityObjectList<T> found = Find(qualifierFormat, parameters);
            if (found.Count > 1)
            {
                throw new InvalidOperationException("FindUnique found " + found.Count + " " + typeof(T).Name + " objects for '" + qualifierFormat + "'.");
            }
            return found.FirstOrDefault();
        }

        public IEntityObjectList<T> FindAllObjects()
        {
            return Find(new FetchSpecification(EntityMap));
        }

        public T CreateObject()
        {
            return context.CreateObject<T>();
        }

        public T CreateObject(Guid primaryKey)
        {
            return (T)context.CreateObject(typeof(T), primaryKey);
        }

        /// <summary>Runs a stored procedure ("@name", value, ... pairs); all result tables join the context; returns the T rows.</summary>
        public IEntityObjectList<T> FetchEntityList(string storedProcedure, params object[] nameValuePairs)
        {
            return new EntityObjectList<T>(context.RunProcedure(storedProcedure, nameValuePairs, Neo.Framework.EntityMap.For(typeof(T))).Cast<T>());
        }

        public IEntityObjectList<T> FindStoredProcedure(string storedProcedure, params object[] nameValuePairs)
        {
            return FetchEntityList(storedProcedure, nameValuePairs);
        }

        private static FetchSpecification AsFetchSpecification(IFetchSpecification fetchSpecification)
        {
            return fetchSpecification as FetchSpecification ?? new FetchSpecification(fetchSpecification.EntityMap)
            {
                Qualifier = fetchSpecification.Qualifier,
                SortOrderings = fetchSpecification.SortOrderings,
                FetchLimit = fetchSpecification.FetchLimit
            };
        }
    }

    /// <summary>Finds the entities of a type given at run time.</summary>
    public class ObjectFactory
    {
        private readonly ObjectContext context;
        private readonly Type type;

        public ObjectFactory(ObjectContext context, Type type)
        {
            this.context = context;
            this.type = type;
        }

        public IEntityObject FindObject(Guid primaryKey)
        {
            return context.FindByKey(EntityMap.For(type), primaryKey, false);
        }
    }
}
