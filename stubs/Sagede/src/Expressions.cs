// Stand-in for the ERP SDK's expression trees (Sagede.Core.Expressions): the nodes that the
// where-clause parser builds, and the visitor that the plug-ins derive from.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sagede.Core.Expressions
{
    public interface IExpression
    {
    }

    public interface IRestrictionExpression : IExpression
    {
    }

    public abstract class ExpressionBase : IRestrictionExpression
    {
        public IRestrictionExpression Eq(IExpression right) => new BinaryOperatorExpression(this, right, "=");
    }

    public class BinaryOperatorExpression : ExpressionBase
    {
        public BinaryOperatorExpression(IExpression left, IExpression right, string op)
        {
            Left = left;
            Right = right;
            Operator = op;
        }

        public IExpression Left { get; }
        public IExpression Right { get; }
        public string Operator { get; }
    }

    public class GreaterThanOrEqualExpression : BinaryOperatorExpression
    {
        public GreaterThanOrEqualExpression(IExpression left, IExpression right) : base(left, right, ">=")
        {
        }
    }

    public class LogicalOperatorExpression : ExpressionBase
    {
        public LogicalOperatorExpression(string op, IEnumerable<IExpression> children)
        {
            Operator = op;
            Children = children.ToList();
        }

        public string Operator { get; }
        public List<IExpression> Children { get; }
    }

    public class LogicalAndExpression : LogicalOperatorExpression
    {
        public LogicalAndExpression(params IExpression[] children) : base("AND", children)
        {
        }
    }

    public class LogicalOrExpression : LogicalOperatorExpression
    {
        public LogicalOrExpression(params IExpression[] children) : base("OR", children)
        {
        }
    }

    public class FieldExpression : ExpressionBase
    {
        public FieldExpression(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public string Resource { get; set; }
        public string Alias { get; set; }
        public LiteralExpression LiteralExpression { get; set; }
    }

    public class LiteralExpression : ExpressionBase
    {
        public LiteralExpression(object value)
        {
            Value = value;
        }

        public object Value { get; }
        public Type ValueType => Value?.GetType();
        public bool AllowEmpty { get; set; } = true;
    }

    public class ParameterExpression : ExpressionBase
    {
        public ParameterExpression(string name) => Name = name;
        public string Name { get; }
    }

    public abstract class UnaryExpression : ExpressionBase
    {
        protected UnaryExpression(IExpression operant) => Operant = operant;
        public IExpression Operant { get; }
    }

    public class NotExpression : UnaryExpression
    {
        public NotExpression(IExpression operant) : base(operant) { }
    }

    public class ParanthesesExpression : UnaryExpression
    {
        public ParanthesesExpression(IExpression operant) : base(operant) { }
    }

    public class IsNullExpression : UnaryExpression
    {
        public IsNullExpression(IExpression operant) : base(operant) { }
    }

    public class IsNotNullExpression : UnaryExpression
    {
        public IsNotNullExpression(IExpression operant) : base(operant) { }
    }

    /// <summary>Where the wildcards go around the pattern: Left = starts with, Right = ends with, Both = contains.</summary>
    /// <summary>The plug-ins name the modes two ways (005: Left/Right/Both, 003: Default or Start/End/Anywhere); both sets are served.</summary>
    public enum LikeMatchmode { Exact, Left, Right, Both, Default = Left, Start = Left, End = Right, Anywhere = Both }

    public class LikeExpression : ExpressionBase
    {
        public LikeExpression(IExpression test, string pattern, LikeMatchmode matchmode)
        {
            Test = test;
            Pattern = pattern;
            Matchmode = matchmode;
        }

        public IExpression Test { get; }
        public string Pattern { get; }
        public LikeMatchmode Matchmode { get; }
    }

    public class InExpression : ExpressionBase
    {
        public InExpression(IExpression test, IEnumerable<IExpression> arguments)
        {
            Test = test;
            Arguments = arguments.ToList();
        }

        public IExpression Test { get; }
        public List<IExpression> Arguments { get; }
    }

    public class BetweenExpression : ExpressionBase
    {
        public BetweenExpression(IExpression test, IExpression lowerBound, IExpression upperBound)
        {
            Test = test;
            LowerBound = lowerBound;
            UpperBound = upperBound;
        }

        public IExpression Test { get; }
        public IExpression LowerBound { get; }
        public IExpression UpperBound { get; }
    }

    public class CaseSwitchPart
    {
        public IExpression WhenPart { get; set; }
        public IExpression ThenPart { get; set; }
    }

    public class CaseExpression : ExpressionBase
    {
        public IExpression TestPart { get; set; }
        public List<CaseSwitchPart> SwitchParts { get; } = new List<CaseSwitchPart>();
        public IExpression ElsePart { get; set; }
    }

    public class FunctionExpression : ExpressionBase
    {
        public FunctionExpression(string name, IEnumerable<IExpression> arguments)
        {
            Name = name;
            Arguments = arguments.ToList();
        }

        public string Name { get; }
        public List<IExpression> Arguments { get; }
        public string Alias { get; set; }
    }

    public class OrderExpression : ExpressionBase
    {
        public OrderExpression(FieldExpression field, bool descending)
        {
            Field = field;
            Descending = descending;
        }

        public FieldExpression Field { get; }
        public bool Descending { get; }
    }

    /// <summary>Dispatches a node to its Visit method; a derived visitor does the work.</summary>
    public abstract class ExpressionVisitor
    {
        public virtual bool Visit(IExpression expression)
        {
            switch (expression)
            {
                case BinaryOperatorExpression e: return VisitBinaryOperator(e);
                case LogicalOperatorExpression e: return VisitLogical(e);
                case FieldExpression e: return VisitField(e);
                case LiteralExpression e: return VisitLiteral(e);
                case ParameterExpression e: return VisitParameter(e);
                case NotExpression e: return VisitNot(e);
                case ParanthesesExpression e: return VisitParantheses(e);
                case IsNullExpression e: return VisitIsNull(e);
                case IsNotNullExpression e: return VisitIsNotNull(e);
                case LikeExpression e: return VisitLike(e);
                case InExpression e: return VisitIn(e);
                case BetweenExpression e: return VisitBetween(e);
                case CaseExpression e: return VisitCase(e);
                case FunctionExpression e: return VisitFunction(e);
                case OrderExpression e: return VisitOrder(e);
                default: throw new NotSupportedException("Unknown expression " + expression);
            }
        }

        /// <summary>Not abstract: a visitor may handle binary operators in its own Visit (003's tracking validator).</summary>
        public virtual bool VisitBinaryOperator(BinaryOperatorExpression expression) => throw new NotSupportedException("Binary operator " + expression);
        public abstract bool VisitLogical(LogicalOperatorExpression expression);
        public abstract bool VisitField(FieldExpression expression);
        public abstract bool VisitLiteral(LiteralExpression expression);
        public abstract bool VisitParameter(ParameterExpression expression);
        public abstract bool VisitNot(NotExpression expression);
        public abstract bool VisitParantheses(ParanthesesExpression expression);
        public abstract bool VisitIsNull(IsNullExpression expression);
        public abstract bool VisitIsNotNull(IsNotNullExpression expression);
        public abstract bool VisitLike(LikeExpression expression);
        public abstract bool VisitIn(InExpression expression);
        public abstract bool VisitBetween(BetweenExpression expression);
        public abstract bool VisitCase(CaseExpression expression);
        public abstract bool VisitFunction(FunctionExpression expression);
        public abstract bool VisitOrder(OrderExpression expression);
    }

    /// <summary>
    /// Parses an SData where-clause into an expression tree, for example
    /// "Name like 'Mü%' and (Nr ge 10 or Ort eq null)". Anything it cannot read is refused with a FormatException.
    /// </summary>
    public class ExpressionTreeBuilder
    {
        public IExpression Build(string text) => new Parser.WhereParser(text).Parse();
    }
}

namespace Sagede.Core.Expressions.Parser
{
    using System.Globalization;
    using System.Text.RegularExpressions;

    /// <summary>Recursive descent over the tokens: or → and → not → comparison → additive → term → primary.</summary>
    public class WhereParser
    {
        private static readonly Regex Token = new Regex(@"\s*(?:(?<s>'(?:[^']|'')*')|(?<d>@[^@]*@)|(?<n>\d+(?:\.\d+)?)|(?<p>@[A-Za-z_]\w*)|(?<i>[A-Za-z_$][\w.$]*)|(?<o><>|!=|<=|>=|[=<>(),+\-*/]))", RegexOptions.Compiled);
        private static readonly Dictionary<string, string> Comparisons = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "eq", "=" }, { "ne", "<>" }, { "lt", "<" }, { "le", "<=" }, { "gt", ">" }, { "ge", ">=" },
            { "=", "=" }, { "<>", "<>" }, { "!=", "<>" }, { "<", "<" }, { "<=", "<=" }, { ">", ">" }, { ">=", ">=" }
        };

        private readonly List<KeyValuePair<char, string>> _tokens = new List<KeyValuePair<char, string>>();
        private int _pos;

        public WhereParser(string text)
        {
            var at = 0;
            text = text ?? string.Empty;
            while (at < text.Length && text.Substring(at).Trim().Length > 0)
            {
                var m = Token.Match(text, at);
                if (!m.Success || m.Index != at) throw Error("unexpected text at '" + text.Substring(at).Trim() + "'");
                var kind = new[] { "s", "d", "n", "p", "i", "o" }.First(g => m.Groups[g].Success);
                _tokens.Add(new KeyValuePair<char, string>(kind[0], m.Groups[kind].Value));
                at = m.Index + m.Length;
            }
        }

        private static FormatException Error(string message) => new FormatException("Invalid where clause: " + message);

        private string Peek => _pos < _tokens.Count ? _tokens[_pos].Value : null;

        private bool Accept(string word)
        {
            if (Peek == null || !string.Equals(Peek, word, StringComparison.OrdinalIgnoreCase) || _tokens[_pos].Key == 's') return false;
            _pos++;
            return true;
        }

        private void Expect(string word)
        {
            if (!Accept(word)) throw Error("'" + word + "' expected" + (Peek == null ? " at the end" : " before '" + Peek + "'"));
        }

        public IExpression Parse()
        {
            if (_tokens.Count == 0) throw Error("empty");
            var result = ParseOr();
            if (_pos < _tokens.Count) throw Error("unexpected '" + Peek + "'");
            return result;
        }

        private IExpression ParseOr()
        {
            var items = new List<IExpression> { ParseAnd() };
            while (Accept("or")) items.Add(ParseAnd());
            return items.Count == 1 ? items[0] : new LogicalOrExpression(items.ToArray());
        }

        private IExpression ParseAnd()
        {
            var items = new List<IExpression> { ParseNot() };
            while (Accept("and")) items.Add(ParseNot());
            return items.Count == 1 ? items[0] : new LogicalAndExpression(items.ToArray());
        }

        private IExpression ParseNot() => Accept("not") ? new NotExpression(ParseNot()) : ParseComparison();

        private IExpression ParseComparison()
        {
            var left = ParseAdditive();
            if (Peek != null && _tokens[_pos].Key != 's' && Comparisons.TryGetValue(Peek, out var op))
            {
                _pos++;
                return new BinaryOperatorExpression(left, ParseAdditive(), op);
            }

            var negate = Accept("not");
            IExpression result;
            if (Accept("like"))
            {
                if (!(ParsePrimary() is LiteralExpression literal) || !(literal.Value is string pattern)) throw Error("like needs a string");
                var mode = pattern.Length > 1 && pattern.StartsWith("%") && pattern.EndsWith("%") ? LikeMatchmode.Both
                    : pattern.EndsWith("%") ? LikeMatchmode.Left : pattern.StartsWith("%") ? LikeMatchmode.Right : LikeMatchmode.Exact;
                result = new LikeExpression(left, pattern.Trim('%'), mode);
            }
            else if (Accept("in"))
            {
                Expect("(");
                var arguments = new List<IExpression> { ParseAdditive() };
                while (Accept(",")) arguments.Add(ParseAdditive());
                Expect(")");
                result = new InExpression(left, arguments);
            }
            else if (Accept("between"))
            {
                var lower = ParseAdditive();
                Expect("and");
                result = new BetweenExpression(left, lower, ParseAdditive());
            }
            else if (!negate && Accept("is"))
            {
                var not = Accept("not");
                Expect("null");
                return not ? (IExpression)new IsNotNullExpression(left) : new IsNullExpression(left);
            }
            else
            {
                if (negate) throw Error("like, in or between expected after not");
                return left;
            }

            return negate ? new NotExpression(result) : result;
        }

        private IExpression ParseAdditive()
        {
            var left = ParseTerm();
            while (Peek == "+" || Peek == "-") left = new BinaryOperatorExpression(left, Next(ParseTerm, out var op), op);
            return left;
        }

        private IExpression ParseTerm()
        {
            var left = ParsePrimary();
            while (Peek == "*" || Peek == "/") left = new BinaryOperatorExpression(left, Next(ParsePrimary, out var op), op);
            return left;
        }

        private IExpression Next(Func<IExpression> parse, out string op)
        {
            op = _tokens[_pos++].Value;
            return parse();
        }

        private IExpression ParsePrimary()
        {
            if (_pos >= _tokens.Count) throw Error("value expected at the end");
            var token = _tokens[_pos++];
            switch (token.Key)
            {
                case 's':
                    return new LiteralExpression(token.Value.Substring(1, token.Value.Length - 2).Replace("''", "'"));
                case 'd':
                    if (!DateTime.TryParse(token.Value.Trim('@'), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) throw Error("bad date " + token.Value);
                    return new LiteralExpression(date);
                case 'n':
                    if (token.Value.Contains(".")) return new LiteralExpression(decimal.Parse(token.Value, CultureInfo.InvariantCulture));
                    return long.TryParse(token.Value, out var number) && number <= int.MaxValue ? new LiteralExpression((int)number) : new LiteralExpression(number);
                case 'p':
                    return new ParameterExpression(token.Value.Substring(1));
                case 'i':
                    switch (token.Value.ToLowerInvariant())
                    {
                        case "null": return new LiteralExpression(null);
                        case "true": return new LiteralExpression(true);
                        case "false": return new LiteralExpression(false);
                        case "and": case "or": case "not": case "like": case "in": case "between": case "is": throw Error("value expected before '" + token.Value + "'");
                    }

                    if (Accept("("))
                    {
                        var arguments = new List<IExpression>();
                        if (!Accept(")"))
                        {
                            do arguments.Add(ParseAdditive()); while (Accept(","));
                            Expect(")");
                        }

                        return new FunctionExpression(token.Value, arguments);
                    }

                    var dot = token.Value.LastIndexOf('.');
                    return dot < 0 ? new FieldExpression(token.Value) : new FieldExpression(token.Value.Substring(dot + 1)) { Resource = token.Value.Substring(0, dot) };
                default:
                    if (token.Value == "(")
                    {
                        var inner = ParseOr();
                        Expect(")");
                        return new ParanthesesExpression(inner);
                    }

                    if (token.Value == "-" && _pos < _tokens.Count && _tokens[_pos].Key == 'n')
                    {
                        var literal = (LiteralExpression)ParsePrimary();
                        return new LiteralExpression(literal.Value is decimal d ? (object)(-d) : literal.Value is int i ? (object)(-i) : -(long)literal.Value);
                    }

                    throw Error("unexpected '" + token.Value + "'");
            }
        }
    }
}
