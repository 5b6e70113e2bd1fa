// Part of the stand-in marketplace service: parses an OData $filter into a test of one entity.
// It knows the forms that the client writes: eq, ne, gt, ge, lt, le, and, or, not, parentheses,
// indexof(a, b), string, number, true, false and null literals, and property paths.
namespace StandInServer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    internal class FilterParser
    {
        /// <summary>
        /// Tokens are limited to quoted strings, numbers, names and paths, and the characters ( )
        /// and comma. OData $filter also defines arithmetic operators such as add and mul and
        /// functions other than indexof, which this parser does not understand and rejects with
        /// FormatException.
        /// </summary>
        private static readonly Regex TokenPattern = new Regex(@"\s*('(?:[^']|'')*'|-?\d+(?:\.\d+)?(?:[eE][-+]?\d+)?[LlMmDdFf]?|[A-Za-z_][\w./]*|[(),])");

        private readonly Marketplace marketplace;
        private readonly List<string> tokens = new List<string>();
        private int position;

        public FilterParser(Marketplace marketplace, string text)
        {
            this.marketplace = marketplace;
            int index = 0;
            while (index < text.Length && text.Substring(index).Trim().Length > 0)
            {
                var match = TokenPattern.Match(text, index);
                if (!match.Success || match.Index != index) throw new FormatException("Bad $filter at '" + text.Substring(index) + "'.");
                this.tokens.Add(match.Groups[1].Value);
                index += match.Length;
            }
        }

        public Func<XElement, object> Parse()
        {
            var result = this.ParseOr();
            if (this.position != this.tokens.Count) throw new FormatException("Bad $filter at '" + this.tokens[this.position] + "'.");
            return result;
        }

        private Func<XElement, object> ParseOr()
        {
            var left = this.ParseAnd();
            while (this.Accept("or"))
            {
                var l = left;
                var r = this.ParseAnd();
                left = e => l(e) as bool? == true || r(e) as bool? == true;
            }

            return left;
        }

        private Func<XElement, object> ParseAnd()
        {
            var left = this.ParseComparison();
            while (this.Accept("and"))
            {
                var l = left;
                var r = this.ParseComparison();
                left = e => l(e) as bool? == true && r(e) as bool? == true;
            }

            return left;
        }

        private Func<XElement, object> ParseComparison()
        {
            var left = this.ParsePrimary();
            foreach (var op in new[] { "eq", "ne", "gt", "ge", "lt", "le" })
            {
                if (this.Accept(op))
                {
                    var right = this.ParsePrimary();
                    return e => Compare(op, left(e), right(e));
                }
            }

            return left;
        }

        private Func<XElement, object> ParsePrimary()
        {
            string token = this.Next();
            if (token == "(")
            {
                var inner = this.ParseOr();
                this.Expect(")");
                return inner;
            }

            if (token == "not")
            {
                var operand = this.ParsePrimary();
                return e => !(operand(e) as bool? == true);
            }

            if (token == "indexof")
            {
                this.Expect("(");
                var text = this.ParseOr();
                this.Expect(",");
                var part = this.ParseOr();
                this.Expect(")");
                return e =>
                {
                    var t = text(e) as string;
                    var p = part(e) as string;
                    return t == null || p == null ? null : (object)(double)t.IndexOf(p, StringComparison.Ordinal);
                };
            }

            if (token[0] == '\'')
            {
                string value = token.Substring(1, token.Length - 2).Replace("''", "'");
                return e => value;
            }

            if (token[0] == '-' || char.IsDigit(token[0]))
            {
                // Every number, even one with an L or M suffix, becomes a double, unlike OData's
                // typed Int64 and Decimal, so integers beyond 2 to the 53rd lose precision when
                // compared.
                double number = double.Parse(token.TrimEnd('L', 'l', 'M', 'm', 'D', 'd', 'F', 'f'), CultureInfo.InvariantCulture);
                return e => number;
            }

            if (token == "true" || token == "false")
            {
                bool value = token == "true";
                return e => value;
            }

            if (token == "null")
            {
                return e => null;
            }

            if (char.IsLetter(token[0]) || token[0] == '_')
            {
                return e => this.marketplace.Evaluate(e, token);
            }

            throw new FormatException("Bad $filter at '" + token + "'.");
        }

        private static object Compare(string op, object left, object right)
        {
            if (op == "eq") return Equals(left, right);
            if (op == "ne") return !Equals(left, right);
            if (left == null || right == null) return false;
            int order = Marketplace.ValueComparer.Instance.Compare(left, right);
            return op == "gt" ? order > 0 : op == "ge" ? order >= 0 : op == "lt" ? order < 0 : order <= 0;
        }

        private bool Accept(string token)
        {
            if (this.position < this.tokens.Count && this.tokens[this.position] == token)
            {
                this.position++;
                return true;
            }

            return false;
        }

        private void Expect(string token)
        {
            if (!this.Accept(token)) throw new FormatException("Expected '" + token + "' in $filter.");
        }

        private string Next()
        {
            if (this.position >= this.tokens.Count) throw new FormatException("Unexpected end of $filter.");
            return this.tokens[this.position++];
        }
    }
}
