// Stand-in for SQL Server: stored procedures and named SQL commands, found by reflection on [StoredProcedure] classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Stubs.SqlServer
{
    /// <summary>A stored procedure or named command: a real query over <see cref="Database.Data"/>.</summary>
    public interface IStoredProcedure
    {
        /// <summary>Returns a DataTable (rows of the table named ResultTable), a DataSet, a scalar or null.</summary>
        object Execute(Database db, IReadOnlyDictionary<string, object> parameters);
    }

    /// <summary>
    /// Registers an <see cref="IStoredProcedure"/> under a procedure name (matched case-insensitively,
    /// without "dbo." and brackets) or under the exact SQL text the code builds (whitespace collapsed).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class StoredProcedureAttribute : Attribute
    {
        public StoredProcedureAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>Name given to a DataTable result: the entity/table its rows are.</summary>
        public string ResultTable { get; set; }

        /// <summary>
        /// The name is the start of a SQL text whose rest the code generates: every command text
        /// that begins with it (whitespace collapsed) runs this procedure.
        /// </summary>
        public bool Prefix { get; set; }
    }

    internal static class ProcedureRegistry
    {
        private static readonly Lazy<Dictionary<string, Entry>> Names = new Lazy<Dictionary<string, Entry>>(() => Build(false));
        private static readonly Lazy<Dictionary<string, Entry>> Commands = new Lazy<Dictionary<string, Entry>>(() => Build(true));
        private static readonly Lazy<List<KeyValuePair<string, Entry>>> Prefixes = new Lazy<List<KeyValuePair<string, Entry>>>(BuildPrefixes);

        /// <summary>Finds the registration for a procedure name, an "exec[ute] Name ..." text or a registered SQL text.</summary>
        public static Entry Find(string nameOrSql)
        {
            string text = Collapse(nameOrSql);
            if (Commands.Value.TryGetValue(text, out Entry entry) || Names.Value.TryGetValue(NameOf(text), out entry))
            {
                return entry;
            }
            return Prefixes.Value.Where(p => text.StartsWith(p.Key, StringComparison.Ordinal)).Select(p => p.Value).FirstOrDefault();
        }

        private static List<KeyValuePair<string, Entry>> BuildPrefixes()
        {
            var result = new List<KeyValuePair<string, Entry>>();
            foreach (Type type in typeof(ProcedureRegistry).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(IStoredProcedure).IsAssignableFrom(t)))
            {
                foreach (StoredProcedureAttribute attribute in type.GetCustomAttributes(typeof(StoredProcedureAttribute), false).Where(a => ((StoredProcedureAttribute)a).Prefix))
                {
                    var procedure = (IStoredProcedure)Activator.CreateInstance(type, true);
                    result.Add(new KeyValuePair<string, Entry>(Collapse(attribute.Name), new Entry(procedure, attribute.ResultTable, true)));
                }
            }
            return result;
        }

        private static Dictionary<string, Entry> Build(bool commands)
        {
            var result = new Dictionary<string, Entry>(commands ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);
            foreach (Type type in typeof(ProcedureRegistry).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(IStoredProcedure).IsAssignableFrom(t)))
            {
                foreach (StoredProcedureAttribute attribute in type.GetCustomAttributes(typeof(StoredProcedureAttribute), false))
                {
                    if (attribute.Prefix)
                    {
                        continue;
                    }
                    string text = Collapse(attribute.Name);
                    if (IsCommandText(text) != commands)
                    {
                        continue;
                    }
                    string key = commands ? text : NameOf(text);
                    if (result.ContainsKey(key))
                    {
                        throw new InvalidOperationException("Two stored procedure stand-ins are registered as '" + key + "'.");
                    }
                    var procedure = (IStoredProcedure)Activator.CreateInstance(type, true);
                    result.Add(key, new Entry(procedure, attribute.ResultTable));
                }
            }
            return result;
        }

        private static bool IsCommandText(string text)
        {
            return text.IndexOf(' ') >= 0 && !Regex.IsMatch(text, @"^exec(ute)?\s", RegexOptions.IgnoreCase);
        }

        /// <summary>"exec dbo.[Name] @a, @b" and "dbo.Name" both give "Name".</summary>
        private static string NameOf(string text)
        {
            Match exec = Regex.Match(text, @"^exec(ute)?\s+([^\s,;]+)", RegexOptions.IgnoreCase);
            string name = (exec.Success ? exec.Groups[2].Value : text).Replace("[", string.Empty).Replace("]", string.Empty);
            return name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase) ? name.Substring(4) : name;
        }

        private static string Collapse(string text)
        {
            return Regex.Replace(text ?? string.Empty, @"\s+", " ").Trim();
        }

        internal sealed class Entry
        {
            public Entry(IStoredProcedure procedure, string resultTable, bool isPrefix = false)
            {
                Procedure = procedure;
                ResultTable = resultTable;
                IsPrefix = isPrefix;
            }

            public IStoredProcedure Procedure { get; }

            public string ResultTable { get; }

            public bool IsPrefix { get; }
        }
    }
}
