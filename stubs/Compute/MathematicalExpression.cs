// Stand-in for the Em2s platform's mathematical expression interpreter (Lordetro.Em2s.MathematicalExpression):
// parses and evaluates the formulas of the calculator compute methods, e.g. "IF(flow > 0, 1, 0)".
using System.Globalization;

namespace Lordetro.Em2s.MathematicalExpression
{
    /// <summary>A formula that cannot be parsed or evaluated.</summary>
    public partial class MathematicalExpressionException : Exception
    {
        public MathematicalExpressionException(string message, int position = -1)
            : base(position >= 0 ? $"{message} (at {position})" : message)
        {
            Position = position;
        }

        public int Position { get; }
    }
}

namespace Lordetro.Em2s.MathematicalExpression.Interpreter
{
    /// <summary>
    /// A parsed formula. Numbers, variables, + - * / % ^, comparisons (&lt; &lt;= &gt; &gt;= = == != &lt;&gt;), logical
    /// operators (&amp;&amp; || ! and AND / OR / NOT functions), and functions IF, ABS, MIN, MAX, SQRT, POW, EXP, LN, LOG,
    /// LOG10, ROUND, FLOOR, CEILING, SIGN, SIN, COS, TAN. True is 1, false is 0.
    /// </summary>
    public sealed partial class CompiledExpression
    {
        private readonly Func<Func<string, double>, double> evaluate;

        private CompiledExpression(string text, Func<Func<string, double>, double> evaluate, IReadOnlyCollection<string> variables)
        {
            Text = text;
            this.evaluate = evaluate;
            Variables = variables;
        }

        public string Text { get; }

        /// <summary>The variable names the formula reads.</summary>
        public IReadOnlyCollection<string> Variables { get; }

        public static CompiledExpression Parse(string text)
        {
            var parser = new Parser(text ?? throw new ArgumentNullException(nameof(text)));
            var node = parser.ParseAll();
            return new CompiledExpression(text, node, parser.Variables);
        }

        public double Evaluate(IReadOnlyDictionary<string, double> variables)
            => evaluate(name => variables != null && variables.TryGetValue(name, out double value)
                ? value
                : throw new MathematicalExpressionException($"The variable '{name}' has no value."));

        public double Evaluate(Func<string, double> variables) => evaluate(variables);

        private sealed class Parser
        {
            private readonly string text;
            private int position;

            public Parser(string text)
            {
                this.text = text;
            }

            public HashSet<string> Variables { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            public Func<Func<string, double>, double> ParseAll()
            {
                var node = ParseOr();
                SkipSpaces();
                if (position < text.Length)
                {
                    throw new MathematicalExpressionException($"Unexpected '{text[position]}'", position);
                }
                return node;
            }

            private Func<Func<string, double>, double> ParseOr()
            {
                var left = ParseAnd();
                while (Accept("||"))
                {
                    var l = left;
                    var r = ParseAnd();
                    left = v => l(v) != 0 || r(v) != 0 ? 1 : 0;
                }
                return left;
            }

            private Func<Func<string, double>, double> ParseAnd()
            {
                var left = ParseComparison();
                while (Accept("&&"))
                {
                    var l = left;
                    var r = ParseComparison();
                    left = v => l(v) != 0 && r(v) != 0 ? 1 : 0;
                }
                return left;
            }

            private Func<Func<string, double>, double> ParseComparison()
            {
                var left = ParseAdditive();
                while (true)
                {
                    string op = new[] { "<=", ">=", "==", "!=", "<>", "<", ">", "=" }.FirstOrDefault(Accept);
                    if (op == null)
                    {
                        return left;
                    }
                    var l = left;
                    var r = ParseAdditive();
                    left = op switch
                    {
                        "<=" => v => l(v) <= r(v) ? 1 : 0,
                        ">=" => v => l(v) >= r(v) ? 1 : 0,
                        "<" => v => l(v) < r(v) ? 1 : 0,
                        ">" => v => l(v) > r(v) ? 1 : 0,
                        "!=" or "<>" => v => l(v) != r(v) ? 1 : 0,
                        _ => v => l(v) == r(v) ? 1 : 0,
                    };
                }
            }

            private Func<Func<string, double>, double> ParseAdditive()
            {
                var left = ParseMultiplicative();
                while (true)
                {
                    var l = left;
                    if (Accept("+"))
                    {
                        var r = ParseMultiplicative();
                        left = v => l(v) + r(v);
                    }
                    else if (Accept("-"))
                    {
                        var r = ParseMultiplicative();
                        left = v => l(v) - r(v);
                    }
                    else
                    {
                        return left;
                    }
                }
            }

            private Func<Func<string, double>, double> ParseMultiplicative()
            {
                var left = ParseUnary();
                while (true)
                {
                    var l = left;
                    if (Accept("*"))
                    {
                        var r = ParseUnary();
                        left = v => l(v) * r(v);
                    }
                    else if (Accept("/"))
                    {
                        var r = ParseUnary();
                        left = v => l(v) / r(v);
                    }
                    else if (Accept("%"))
                    {
                        var r = ParseUnary();
                        left = v => l(v) % r(v);
                    }
                    else
                    {
                        return left;
                    }
                }
            }

            private Func<Func<string, double>, double> ParseUnary()
            {
                if (Accept("-"))
                {
                    var operand = ParseUnary();
                    return v => -operand(v);
                }
                if (Accept("+"))
                {
                    return ParseUnary();
                }
                if (Accept("!"))
                {
                    var operand = ParseUnary();
                    return v => operand(v) == 0 ? 1 : 0;
                }
                return ParsePower();
            }

            private Func<Func<string, double>, double> ParsePower()
            {
                var left = ParsePrimary();
                if (Accept("^"))
                {
                    var right = ParseUnary();
                    var l = left;
                    return v => Math.Pow(l(v), right(v));
                }
                return left;
            }

            private Func<Func<string, double>, double> ParsePrimary()
            {
                SkipSpaces();
                if (position >= text.Length)
                {
                    throw new MathematicalExpressionException("Unexpected end of the formula", position);
                }
                char c = text[position];
                if (Accept("("))
                {
                    var inner = ParseOr();
                    Expect(")");
                    return inner;
                }
                if (char.IsDigit(c) || c == '.')
                {
                    int start = position;
                    while (position < text.Length && (char.IsDigit(text[position]) || text[position] == '.'))
                    {
                        position++;
                    }
                    if (position < text.Length && (text[position] == 'e' || text[position] == 'E'))
                    {
                        position++;
                        if (position < text.Length && (text[position] == '+' || text[position] == '-'))
                        {
                            position++;
                        }
                        while (position < text.Length && char.IsDigit(text[position]))
                        {
                            position++;
                        }
                    }
                    double number = double.Parse(text.Substring(start, position - start), NumberStyles.Float, CultureInfo.InvariantCulture);
                    return _ => number;
                }
                if (char.IsLetter(c) || c == '_' || c == '[')
                {
                    string name = ReadName();
                    if (Accept("("))
                    {
                        var arguments = new List<Func<Func<string, double>, double>>();
                        if (!Accept(")"))
                        {
                            do
                            {
                                arguments.Add(ParseOr());
                            }
                            while (Accept(","));
                            Expect(")");
                        }
                        return Function(name, arguments);
                    }
                    if (string.Equals(name, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        return _ => 1;
                    }
                    if (string.Equals(name, "false", StringComparison.OrdinalIgnoreCase))
                    {
                        return _ => 0;
                    }
                    if (string.Equals(name, "pi", StringComparison.OrdinalIgnoreCase))
                    {
                        return _ => Math.PI;
                    }
                    Variables.Add(name);
                    return v => v(name);
                }
                throw new MathematicalExpressionException($"Unexpected '{c}'", position);
            }

            private Func<Func<string, double>, double> Function(string name, List<Func<Func<string, double>, double>> a)
            {
                int p = position;
                void Count(int min, int max = -1)
                {
                    if (a.Count < min || (max >= 0 && a.Count > max))
                    {
                        throw new MathematicalExpressionException($"Wrong number of arguments for {name}", p);
                    }
                }
                switch (name.ToUpperInvariant())
                {
                    case "IF":
                        Count(3, 3);
                        return v => a[0](v) != 0 ? a[1](v) : a[2](v);
                    case "AND":
                        Count(1);
                        return v => a.All(x => x(v) != 0) ? 1 : 0;
                    case "OR":
                        Count(1);
                        return v => a.Any(x => x(v) != 0) ? 1 : 0;
                    case "NOT":
                        Count(1, 1);
                        return v => a[0](v) == 0 ? 1 : 0;
                    case "ABS":
                        Count(1, 1);
                        return v => Math.Abs(a[0](v));
                    case "MIN":
                        Count(1);
                        return v => a.Min(x => x(v));
                    case "MAX":
                        Count(1);
                        return v => a.Max(x => x(v));
                    case "SQRT":
                        Count(1, 1);
                        return v => Math.Sqrt(a[0](v));
                    case "POW":
                        Count(2, 2);
                        return v => Math.Pow(a[0](v), a[1](v));
                    case "EXP":
                        Count(1, 1);
                        return v => Math.Exp(a[0](v));
                    case "LN":
                        Count(1, 1);
                        return v => Math.Log(a[0](v));
                    case "LOG":
                        Count(1, 2);
                        return v => a.Count == 2 ? Math.Log(a[0](v), a[1](v)) : Math.Log10(a[0](v));
                    case "LOG10":
                        Count(1, 1);
                        return v => Math.Log10(a[0](v));
                    case "ROUND":
                        Count(1, 2);
                        return v => a.Count == 2 ? Math.Round(a[0](v), (int)a[1](v), MidpointRounding.AwayFromZero) : Math.Round(a[0](v), MidpointRounding.AwayFromZero);
                    case "FLOOR":
                        Count(1, 1);
                        return v => Math.Floor(a[0](v));
                    case "CEILING":
                        Count(1, 1);
                        return v => Math.Ceiling(a[0](v));
                    case "SIGN":
                        Count(1, 1);
                        return v => Math.Sign(a[0](v));
                    case "SIN":
                        Count(1, 1);
                        return v => Math.Sin(a[0](v));
                    case "COS":
                        Count(1, 1);
                        return v => Math.Cos(a[0](v));
                    case "TAN":
                        Count(1, 1);
                        return v => Math.Tan(a[0](v));
                    default:
                        throw new MathematicalExpressionException($"Unknown function '{name}'", p);
                }
            }

            private string ReadName()
            {
                if (text[position] == '[')
                {
                    int close = text.IndexOf(']', position + 1);
                    if (close < 0)
                    {
                        throw new MathematicalExpressionException("Missing ']'", position);
                    }
                    string bracketed = text.Substring(position + 1, close - position - 1);
                    position = close + 1;
                    return bracketed;
                }
                int start = position;
                while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '_' || text[position] == '.'))
                {
                    position++;
                }
                return text.Substring(start, position - start);
            }

            private bool Accept(string token)
            {
                SkipSpaces();
                if (string.CompareOrdinal(text, position, token, 0, token.Length) == 0)
                {
                    position += token.Length;
                    return true;
                }
                return false;
            }

            private void Expect(string token)
            {
                if (!Accept(token))
                {
                    throw new MathematicalExpressionException($"'{token}' expected", position);
                }
            }

            private void SkipSpaces()
            {
                while (position < text.Length && char.IsWhiteSpace(text[position]))
                {
                    position++;
                }
            }
        }
    }
}
