// Stand-in for the Neo ORM: the parser of Neo qualifier text ("VisitUid = {0} AND Inactive = 0").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Neo.Core
{
    /// <summary>
    /// Grammar: or := and (OR and)*; and := group (AND group)*; group := '(' or ')' | predicate;
    /// predicate := operand (op operand | IS [NOT] NULL | [NOT] IN '(' operand, ... ')' | [NOT] LIKE operand);
    /// operand := 'text' | number | {n} | true | false | null | name(operand, ...) | dotted.path.
    /// </summary>
    internal sealed class QualifierParser
    {
        private static readonly string[] Operators = { "!=", "<>", ">=", "<=", "==", "=", "<", ">", "&" };
        private readonly List<Token> tokens;
        private readonly object[] args;
        private readonly string text;
        private int position;

        private QualifierParser(string text, object[] args)
        {
            this.text = text;
            this.args = args;
            tokens = Tokenize(text);
        }

        public static Qualifier Parse(string format, object[] args)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return null;
            }
            format = format.Trim();
            if (Regex.IsMatch(format, @"^[A-Za-z_][\w.]*$"))
            {
                format += " = {0}";
            }
            var parser = new QualifierParser(format, args);
            Qualifier qualifier = parser.ParseOr();
            parser.Expect(Kind.End, null);
            return qualifier;
        }

        /// <summary>Parses a column given to DynamicQualifier: a path or a function call.</summary>
        public static Operand ParseOperand(string column)
        {
            var parser = new QualifierParser(column, null);
            Operand operand = parser.ParseValue();
            parser.Expect(Kind.End, null);
            return operand;
        }

        private Qualifier ParseOr()
        {
            var parts = new List<Qualifier> { ParseAnd() };
            while (Accept("OR"))
            {
                parts.Add(ParseAnd());
            }
            return parts.Count == 1 ? parts[0] : new LogicalQualifier(false, parts);
        }

        private Qualifier ParseAnd()
        {
            var parts = new List<Qualifier> { ParseGroup() };
            while (Accept("AND"))
            {
                parts.Add(ParseGroup());
            }
            return parts.Count == 1 ? parts[0] : new LogicalQualifier(true, parts);
        }

        private Qualifier ParseGroup()
        {
            if (Peek.Kind == Kind.Symbol && Peek.Text == "(")
            {
                position++;
                Qualifier inner = ParseOr();
                Expect(Kind.Symbol, ")");
                return inner;
            }
            return ParsePredicate();
        }

        private Qualifier ParsePredicate()
        {
            Operand left = ParseValue();
            if (Accept("IS"))
            {
                bool isNot = Accept("NOT");
                Expect(Kind.Identifier, "NULL");
                return new ComparisonQualifier(left, isNot ? "!=" : "=", new ValueOperand(null));
            }
            bool negated = Accept("NOT");
            if (Accept("IN"))
            {
                Expect(Kind.Symbol, "(");
                var values = new List<object>();
                do
                {
                    values.AddRange(ParseValue().Evaluate(null));
                }
                while (AcceptSymbol(","));
                Expect(Kind.Symbol, ")");
                return new InQualifier(left, Values.Flatten(values), negated);
            }
            if (Accept("LIKE"))
            {
                return new LikeQualifier(left, ParseValue(), negated);
            }
            if (negated || Peek.Kind != Kind.Symbol || Array.IndexOf(Operators, Peek.Text) < 0)
            {
                throw Error("a comparison operator");
            }
            string op = tokens[position++].Text;
            return new ComparisonQualifier(left, op, ParseValue());
        }

        private Operand ParseValue()
        {
            Token token = tokens[position++];
            switch (token.Kind)
            {
                case Kind.String:
                case Kind.Number:
                    return new ValueOperand(token.Value);
                case Kind.Parameter:
                    return new ValueOperand(Argument((int)token.Value));
                case Kind.Symbol when token.Text == "-" && Peek.Kind == Kind.Number:
                    return new ValueOperand(-(decimal)tokens[position++].Value);
                case Kind.Identifier:
                    switch (token.Text.ToUpperInvariant())
                    {
                        case "NULL":
                            return new ValueOperand(null);
                        case "TRUE":
                            return new ValueOperand(true);
                        case "FALSE":
                            return new ValueOperand(false);
                    }
                    if (!AcceptSymbol("("))
                    {
                        return new PathOperand(token.Text);
                    }
                    var arguments = new List<Operand>();
                    if (!AcceptSymbol(")"))
                    {
                        do
                        {
                            arguments.Add(ParseValue());
                        }
                        while (AcceptSymbol(","));
                        Expect(Kind.Symbol, ")");
                    }
                    return new FunctionOperand(token.Text, arguments);
                default:
                    position--;
                    throw Error("a value or property");
            }
        }

        private object Argument(int index)
        {
            if (args == null && index == 0)
            {
                return null;
            }
            if (args == null || index >= args.Length)
            {
                throw new FormatException("Qualifier '" + text + "' uses {" + index + "} but has fewer arguments.");
            }
            return args[index];
        }

        private Token Peek => tokens[position];

        private bool Accept(string keyword)
        {
            if (Peek.Kind == Kind.Identifier && string.Equals(Peek.Text, keyword, StringComparison.OrdinalIgnoreCase))
            {
                position++;
                return true;
            }
            return false;
        }

        private bool AcceptSymbol(string symbol)
        {
            if (Peek.Kind == Kind.Symbol && Peek.Text == symbol)
            {
                position++;
                return true;
            }
            return false;
        }

        private void Expect(Kind kind, string textOrKeyword)
        {
            if (Peek.Kind != kind || (textOrKeyword != null && !string.Equals(Peek.Text, textOrKeyword, StringComparison.OrdinalIgnoreCase)))
            {
                throw Error(textOrKeyword ?? kind.ToString());
            }
            position++;
        }

        private FormatException Error(string expected)
        {
            return new FormatException("Qualifier '" + text + "': expected " + expected + " at '" + (Peek.Text ?? "end") + "'.");
        }

        private static List<Token> Tokenize(string text)
        {
            var result = new List<Token>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '\'')
                {
                    var value = new StringBuilder();
                    for (i++; i < text.Length && !(text[i] == '\'' && (i + 1 >= text.Length || text[i + 1] != '\'')); i++)
                    {
                        value.Append(text[i]);
                        i += text[i] == '\'' ? 1 : 0;
                    }
                    if (i >= text.Length)
                    {
                        throw new FormatException("Qualifier '" + text + "' has an unclosed string.");
                    }
                    i++;
                    result.Add(new Token(Kind.String, value.ToString(), value.ToString()));
                }
                else if (c == '{')
                {
                    int end = text.IndexOf('}', i);
                    if (end < 0)
                    {
                        throw new FormatException("Qualifier '" + text + "' has an unclosed parameter.");
                    }
                    string index = text.Substring(i + 1, end - i - 1);
                    result.Add(new Token(Kind.Parameter, index, int.Parse(index, CultureInfo.InvariantCulture)));
                    i = end + 1;
                }
                else if (char.IsDigit(c))
                {
                    int start = i;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
                    {
                        i++;
                    }
                    string number = text.Substring(start, i - start);
                    result.Add(new Token(Kind.Number, number, decimal.Parse(number, CultureInfo.InvariantCulture)));
                }
                else if (char.IsLetter(c) || c == '_' || c == '[' || c == '@' || c == '#')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || "_.[]@#$".IndexOf(text[i]) >= 0))
                    {
                        i++;
                    }
                    string name = text.Substring(start, i - start).Replace("[", string.Empty).Replace("]", string.Empty);
                    result.Add(new Token(Kind.Identifier, name, null));
                }
                else
                {
                    string symbol = Array.Find(Operators, o => string.CompareOrdinal(text, i, o, 0, o.Length) == 0)
                        ?? ("(),-".IndexOf(c) >= 0 ? c.ToString() : null)
                        ?? throw new FormatException("Qualifier '" + text + "' has an unexpected '" + c + "'.");
                    result.Add(new Token(Kind.Symbol, symbol, null));
                    i += symbol.Length;
                }
            }
            result.Add(new Token(Kind.End, null, null));
            return result;
        }

        private enum Kind
        {
            Identifier,
            String,
            Number,
            Parameter,
            Symbol,
            End
        }

        private struct Token
        {
            public Token(Kind kind, string text, object value)
            {
                Kind = kind;
                Text = text;
                Value = value;
            }

            public Kind Kind { get; }

            public string Text { get; }

            public object Value { get; }
        }
    }
}
