// Stand-in for the Neo ORM: DynamicQualifier and FluentDynamicQualifier, builders of a Qualifier from conditions.
using System.Collections;
using System.Collections.Generic;

namespace Neo.Core.Qualifiers
{
    /// <summary>
    /// Builds a qualifier from conditions joined with AND. BeginGroupCondition opens a group whose
    /// conditions are joined with the given conjunctor; the group itself joins its parent like a
    /// condition. A column may be a dotted path or a database function call.
    /// </summary>
    public class DynamicQualifier
    {
        private readonly Stack<Group> groups = new Stack<Group>();

        public DynamicQualifier()
        {
            groups.Push(new Group(ConjunctorType.And));
        }

        public enum ComparisonType
        {
            Equal,
            EqualTo = Equal,
            Equals = Equal,
            NotEqual,
            NotEqualTo = NotEqual,
            GreaterThan,
            GreaterThanOrEqualTo,
            LessThan,
            LessThanOrEqualTo,
            LessThanEqualTo = LessThanOrEqualTo,
            BitwiseAnd,
            IsNotNull
        }

        public enum ConjunctorType
        {
            And,
            Or,
            OR = Or
        }

        /// <summary>The conditions as a qualifier; null when there are none. Open groups are closed.</summary>
        public Qualifier Qualifer
        {
            get
            {
                Qualifier result = null;
                foreach (Group group in groups)
                {
                    result = group.Build(result);
                }
                return result;
            }
        }

        /// <summary>column = value (column IS NULL when value is null).</summary>
        public DynamicQualifier AppendCondition(string column, object value)
        {
            return AppendCondition(column, ComparisonType.Equal, value);
        }

        public DynamicQualifier AppendCondition(string column, ComparisonType comparison, object value)
        {
            return Add(Condition(column, comparison, value));
        }

        /// <summary>column IN (values); arrays and lists among the values are expanded.</summary>
        public DynamicQualifier AppendInCondition(string column, params object[] values)
        {
            return Add(new InQualifier(QualifierParser.ParseOperand(column), Values.Flatten(values), false));
        }

        public DynamicQualifier AppendNotInCondition(string column, params object[] values)
        {
            return Add(new InQualifier(QualifierParser.ParseOperand(column), Values.Flatten(values), true));
        }

        /// <summary>(column op v1 OR column op v2 ...) for each of values.</summary>
        public DynamicQualifier AppendMultipleOrCondition(string column, ComparisonType comparison, IEnumerable values)
        {
            var parts = new List<Qualifier>();
            foreach (object value in Values.Flatten(values))
            {
                parts.Add(Condition(column, comparison, value));
            }
            return Add(new LogicalQualifier(false, parts));
        }

        public void BeginGroupCondition(ConjunctorType conjunctor)
        {
            groups.Push(new Group(conjunctor));
        }

        public void EndGroupCondition()
        {
            if (groups.Count > 1)
            {
                Group group = groups.Pop();
                Qualifier built = group.Build(null);
                if (built != null)
                {
                    Add(built);
                }
            }
        }

        internal DynamicQualifier AppendLike(string column, string pattern)
        {
            return Add(new LikeQualifier(QualifierParser.ParseOperand(column), new ValueOperand(pattern), false));
        }

        private static Qualifier Condition(string column, ComparisonType comparison, object value)
        {
            string op = comparison == ComparisonType.NotEqual || comparison == ComparisonType.IsNotNull ? "!="
                : comparison == ComparisonType.GreaterThan ? ">"
                : comparison == ComparisonType.GreaterThanOrEqualTo ? ">="
                : comparison == ComparisonType.LessThan ? "<"
                : comparison == ComparisonType.LessThanOrEqualTo ? "<="
                : comparison == ComparisonType.BitwiseAnd ? "&"
                : "=";
            return new ComparisonQualifier(QualifierParser.ParseOperand(column), op, new ValueOperand(comparison == ComparisonType.IsNotNull ? null : value));
        }

        private DynamicQualifier Add(Qualifier qualifier)
        {
            groups.Peek().Parts.Add(qualifier);
            return this;
        }

        private sealed class Group
        {
            private readonly ConjunctorType conjunctor;

            public Group(ConjunctorType conjunctor)
            {
                this.conjunctor = conjunctor;
            }

            public List<Qualifier> Parts { get; } = new List<Qualifier>();

            /// <summary>Joins the parts (and an inner, still open group) with the conjunctor; null when empty.</summary>
            public Qualifier Build(Qualifier openInner)
            {
                var parts = new List<Qualifier>(Parts);
                if (openInner != null)
                {
                    parts.Add(openInner);
                }
                if (parts.Count == 0)
                {
                    return null;
                }
                return parts.Count == 1 ? parts[0] : new LogicalQualifier(conjunctor == ConjunctorType.And, parts);
            }
        }
    }

    /// <summary>A chaining form of <see cref="DynamicQualifier"/>.</summary>
    public class FluentDynamicQualifier
    {
        private readonly DynamicQualifier conditions = new DynamicQualifier();

        /// <summary>The conditions as a qualifier; null when there are none.</summary>
        public Qualifier Qualifier => conditions.Qualifer;

        public FluentDynamicQualifier AppendCondition(string column, object value)
        {
            conditions.AppendCondition(column, value);
            return this;
        }

        public FluentDynamicQualifier AppendInCondition(string column, params object[] values)
        {
            conditions.AppendInCondition(column, values);
            return this;
        }

        public FluentDynamicQualifier AppendNotInCondition(string column, params object[] values)
        {
            conditions.AppendNotInCondition(column, values);
            return this;
        }

        /// <summary>column LIKE pattern (SQL wildcards % and _ as given).</summary>
        public FluentDynamicQualifier AppendConditionLike(string column, string pattern)
        {
            conditions.AppendLike(column, pattern);
            return this;
        }
    }
}
