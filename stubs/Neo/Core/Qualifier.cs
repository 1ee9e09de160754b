// Stand-in for the Neo ORM: qualifiers (the where clause of a fetch) and their evaluation over entity objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Neo.Core
{
    /// <summary>
    /// A condition on entity objects, evaluated in memory with SQL semantics: a comparison with a
    /// null column is false except "= null" / "!= null"; a path through a to-many relation is
    /// true when any element matches.
    /// </summary>
    public abstract class Qualifier
    {
        /// <summary>
        /// Parses Neo qualifier text: "A = {0} AND (B != null OR C.D > 5)", quoted strings, numbers,
        /// true/false, in (...), like, is [not] null. A bare property name means "name = {0}".
        /// </summary>
        public static Qualifier Format(string format, params object[] args)
        {
            return QualifierParser.Parse(format, args);
        }

        internal abstract bool Matches(object item);
    }

    internal sealed class LogicalQualifier : Qualifier
    {
        public LogicalQualifier(bool isAnd, IEnumerable<Qualifier> parts)
        {
            IsAnd = isAnd;
            Parts = parts.ToList();
        }

        public bool IsAnd { get; }

        public List<Qualifier> Parts { get; }

        internal override bool Matches(object item)
        {
            return IsAnd ? Parts.All(p => p.Matches(item)) : Parts.Any(p => p.Matches(item));
        }
    }

    /// <summary>left op right, op one of = != &lt; &lt;= &gt; &gt;= and &amp; (bitwise and, true when not 0).</summary>
    internal sealed class ComparisonQualifier : Qualifier
    {
        private readonly Operand left;
        private readonly string op;
        private readonly Operand right;

        public ComparisonQualifier(Operand left, string op, Operand right)
        {
            this.left = left;
            this.op = op == "==" ? "=" : op == "<>" ? "!=" : op;
            this.right = right;
        }

        internal override bool Matches(object item)
        {
            List<object> rights = right.Evaluate(item).Select(Values.Normalize).ToList();
            return left.Evaluate(item).Select(Values.Normalize).Any(l => rights.Any(r => Test(l, r)));
        }

        private bool Test(object l, object r)
        {
            if (l == null || r == null)
            {
                return op == "=" ? l == null && r == null : op == "!=" && l != null;
            }
            if (op == "&")
            {
                return (Convert.ToInt64(l, CultureInfo.InvariantCulture) & Convert.ToInt64(r, CultureInfo.InvariantCulture)) != 0;
            }
            int c = Values.Compare(l, r);
            switch (op)
            {
                case "=": return c == 0;
                case "!=": return c != 0;
                case "<": return c < 0;
                case "<=": return c <= 0;
                case ">": return c > 0;
                case ">=": return c >= 0;
                default: throw new NotSupportedException("Unknown qualifier operator '" + op + "'.");
            }
        }
    }

    /// <summary>left [NOT] IN (values); a null left is never in or out.</summary>
    internal sealed class InQualifier : Qualifier
    {
        private readonly Operand left;
        private readonly List<object> values;
        private readonly bool negated;

        public InQualifier(Operand left, IEnumerable<object> values, bool negated)
        {
            this.left = left;
            this.values = values.Select(Values.Normalize).Where(v => v != null).ToList();
            this.negated = negated;
        }

        internal override bool Matches(object item)
        {
            return left.Evaluate(item).Select(Values.Normalize)
                .Any(l => l != null && values.Any(v => Values.Compare(l, v) == 0) != negated);
        }
    }

    internal sealed class LikeQualifier : Qualifier
    {
        private readonly Operand left;
        private readonly Operand pattern;
        private readonly bool negated;

        public LikeQualifier(Operand left, Operand pattern, bool negated)
        {
            this.left = left;
            this.pattern = pattern;
            this.negated = negated;
        }

        internal override bool Matches(object item)
        {
            object like = pattern.Evaluate(item).FirstOrDefault();
            return left.Evaluate(item).Select(Values.Normalize).Any(l => l != null && like != null && Values.Like(l, like) != negated);
        }
    }

    /// <summary>A side of a comparison: a value, a property path or a database function call.</summary>
    internal abstract class Operand
    {
        public abstract IEnumerable<object> Evaluate(object item);
    }

    internal sealed class ValueOperand : Operand
    {
        public ValueOperand(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public override IEnumerable<object> Evaluate(object item)
        {
            return new[] { Value };
        }
    }

    internal sealed class PathOperand : Operand
    {
        private readonly string path;

        public PathOperand(string path)
        {
            this.path = path;
        }

        public override IEnumerable<object> Evaluate(object item)
        {
            return Values.ResolvePath(item, path);
        }
    }

    /// <summary>
    /// A SQL function such as dbo.GetHideFlag(...): run in the entity's database as the stored
    /// procedure of that name, the arguments passed as parameters "0", "1", ...
    /// </summary>
    internal sealed class FunctionOperand : Operand
    {
        private readonly string name;
        private readonly List<Operand> arguments;

        public FunctionOperand(string name, List<Operand> arguments)
        {
            this.name = name;
            this.arguments = arguments;
        }

        public override IEnumerable<object> Evaluate(object item)
        {
            ObjectContext context = (item as EntityObject)?.Context;
            if (context?.DbDataStore == null)
            {
                throw new NotSupportedException("The qualifier function " + name + " needs an entity of a context with a database.");
            }
            var parameters = new Dictionary<string, object>();
            for (int i = 0; i < arguments.Count; i++)
            {
                parameters[i.ToString(CultureInfo.InvariantCulture)] = Values.Normalize(arguments[i].Evaluate(item).FirstOrDefault());
            }
            return new[] { ObjectContext.Scalar(context.DbDataStore.Execute(name, parameters)) };
        }
    }
}
