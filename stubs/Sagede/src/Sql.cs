// Stand-in for the ERP SDK's SQL layer (Sagede.Shared.Data.*): the MS SQL dialect, the select
// statement with where/order/paging, and its rendering to T-SQL (paging with ROW_NUMBER()).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Sagede.Core.Expressions;
using Sagede.Shared.Data.Provider;

namespace Sagede.Shared.Data
{
    public interface IRenderableFunctionTemplate
    {
        void RenderTo(StringBuilder builder, IList<string> arguments);
    }
}

namespace Sagede.Shared.Data.Provider
{
    using Sagede.Shared.Data;

    public abstract class SqlDialect
    {
        /// <summary>The helper column that paged statements add; row sets leave it out.</summary>
        public const string RowNumberColumn = "__RowNumber";

        public virtual string QuoteIdentifier(string name) => "[" + name.Replace("]", "]]") + "]";

        public virtual string FormatStringLiteral(string value, bool allowEmpty) => "N'" + value.Replace("'", "''") + "'";

        /// <summary>Escapes the LIKE wildcards of a pattern, so they match themselves.</summary>
        public virtual string FormatLikePattern(string pattern) => pattern.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");

        public virtual string FormatDateLiteral(DateTime value) => "'" + value.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + "'";

        public virtual string FormatTimeLiteral(TimeSpan value) => "'" + value.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture) + "'";

        public virtual IRenderableFunctionTemplate GetFunctionTemplate(string name) => new FunctionTemplate(name.ToUpperInvariant());

        private class FunctionTemplate : IRenderableFunctionTemplate
        {
            private readonly string _name;

            public FunctionTemplate(string name) => _name = name;

            public void RenderTo(StringBuilder builder, IList<string> arguments) => builder.Append(_name).Append("(").Append(string.Join(", ", arguments)).Append(")");
        }
    }
}

namespace Sagede.Shared.Data.Provider.MsSql
{
    public class MsSql2005Dialect : SqlDialect
    {
    }

    public class MsSql2008Dialect : MsSql2005Dialect
    {
    }
}

namespace Sagede.Shared.Data.Expressions
{
    public abstract class FromFragment
    {
        public abstract string ToSql();

        public static FromFragment Table(string name) => new Fragment(name);

        public static FromFragment SubSelectQuery(string query, string alias) => new Fragment("(" + query + ") AS " + alias);

        private class Fragment : FromFragment
        {
            private readonly string _sql;

            public Fragment(string sql) => _sql = sql;

            public override string ToSql() => _sql;
        }
    }

    /// <summary>Restrictions joined with AND (or OR); Expression is the one node over all of them.</summary>
    public class RestrictionCriteria
    {
        public RestrictionCriteria(bool conjunction)
        {
            Expression = conjunction ? (LogicalOperatorExpression)new LogicalAndExpression() : new LogicalOrExpression();
        }

        public LogicalOperatorExpression Expression { get; }

        public bool IsEmpty => Expression.Children.Count == 0;

        public void Add(IExpression expression) => Expression.Children.Add(expression);
    }

    public class SqlSelectStatement
    {
        public List<string> Fields { get; } = new List<string>();
        public FromFragment FromFragment { get; set; }
        public RestrictionCriteria WhereFragment { get; set; }
        public SortCriteria Sort { get; private set; }
        public int? StartIndex { get; private set; }
        public int? Count { get; private set; }

        public void Select(params string[] fields) => Fields.AddRange(fields);

        public void SelectAll() => Fields.Clear();

        public void OrderBy(SortCriteria sort) => Sort = sort;

        /// <summary>Pages the result: count rows from the 1-based startIndex on.</summary>
        public void Limit(int startIndex, int count)
        {
            StartIndex = Math.Max(startIndex, 1);
            Count = count;
        }
    }

    public class SqlStatementSqlStringBuilder
    {
        private readonly SqlDialect _dialect;

        public SqlStatementSqlStringBuilder(SqlDialect dialect) => _dialect = dialect;

        /// <summary>003 passes a parameter formatter as well (null: the default).</summary>
        public SqlStatementSqlStringBuilder(SqlDialect dialect, Func<string, string> formatParameter) => _dialect = dialect;

        public string GetSqlString(SqlSelectStatement statement)
        {
            var fields = statement.Fields.Count == 0 ? "*" : string.Join(", ", statement.Fields.Select(f => f.Trim() == "*" ? "*" : _dialect.QuoteIdentifier(f.Trim())));
            var from = " FROM " + statement.FromFragment.ToSql();
            if (statement.WhereFragment != null && !statement.WhereFragment.IsEmpty)
            {
                from += " WHERE " + Render(statement.WhereFragment.Expression);
            }

            var order = statement.Sort == null || statement.Sort.Items.Count == 0 ? null : string.Join(", ", statement.Sort.Items.Select(Render));
            if (statement.Count == null)
            {
                return "SELECT " + fields + from + (order == null ? string.Empty : " ORDER BY " + order);
            }

            // MS SQL paging: number the rows in the requested order, then keep one window of them.
            var first = statement.StartIndex.Value;
            return $"SELECT * FROM (SELECT {fields}, ROW_NUMBER() OVER (ORDER BY {order ?? "(SELECT 0)"}) AS {SqlDialect.RowNumberColumn}{from}) AS __Paged"
                   + $" WHERE {SqlDialect.RowNumberColumn} BETWEEN {first} AND {first + statement.Count.Value - 1} ORDER BY {SqlDialect.RowNumberColumn}";
        }

        private string Render(IExpression expression)
        {
            var writer = new SqlWriter(_dialect);
            writer.Visit(expression);
            return writer.Sql.ToString();
        }

        /// <summary>Writes an expression tree as T-SQL.</summary>
        private class SqlWriter : ExpressionVisitor
        {
            private readonly SqlDialect _dialect;

            public SqlWriter(SqlDialect dialect) => _dialect = dialect;

            public StringBuilder Sql { get; } = new StringBuilder();

            private bool Write(params object[] parts)
            {
                foreach (var part in parts)
                {
                    if (part is IExpression expression) Visit(expression);
                    else Sql.Append(part);
                }

                return true;
            }

            private bool WriteList(IEnumerable<IExpression> items, string separator)
            {
                var first = true;
                foreach (var item in items)
                {
                    if (!first) Sql.Append(separator);
                    first = false;
                    Visit(item);
                }

                return true;
            }

            public override bool VisitBinaryOperator(BinaryOperatorExpression e) => Write("(", e.Left, " " + e.Operator + " ", e.Right, ")");
            public override bool VisitLogical(LogicalOperatorExpression e) => Write("(") && WriteList(e.Children, " " + e.Operator + " ") && Write(")");
            public override bool VisitNot(NotExpression e) => Write("(NOT ", e.Operant, ")");
            public override bool VisitParantheses(ParanthesesExpression e) => Write("(", e.Operant, ")");
            public override bool VisitIsNull(IsNullExpression e) => Write("(", e.Operant, " IS NULL)");
            public override bool VisitIsNotNull(IsNotNullExpression e) => Write("(", e.Operant, " IS NOT NULL)");
            public override bool VisitIn(InExpression e) => Write("(", e.Test, " IN (") && WriteList(e.Arguments, ", ") && Write("))");
            public override bool VisitBetween(BetweenExpression e) => Write("(", e.Test, " BETWEEN ", e.LowerBound, " AND ", e.UpperBound, ")");
            public override bool VisitOrder(OrderExpression e) => Write(e.Field, e.Descending ? " DESC" : " ASC");
            public override bool VisitParameter(ParameterExpression e) => Write("@" + e.Name);
            public override bool VisitCase(CaseExpression e) => throw new NotSupportedException("CASE");

            public override bool VisitFunction(FunctionExpression e)
            {
                _dialect.GetFunctionTemplate(e.Name).RenderTo(Sql, e.Arguments.Select(Render).ToList());
                return true;
            }

            private string Render(IExpression expression)
            {
                var writer = new SqlWriter(_dialect);
                writer.Visit(expression);
                return writer.Sql.ToString();
            }

            public override bool VisitField(FieldExpression e)
            {
                if (!string.IsNullOrEmpty(e.Resource)) Sql.Append(_dialect.QuoteIdentifier(e.Resource)).Append(".");
                return Write(e.Name == "*" ? "*" : _dialect.QuoteIdentifier(e.Name));
            }

            public override bool VisitLike(LikeExpression e)
            {
                var pattern = _dialect.FormatLikePattern(e.Pattern);
                if (e.Matchmode == LikeMatchmode.Left || e.Matchmode == LikeMatchmode.Both) pattern += "%";
                if (e.Matchmode == LikeMatchmode.Right || e.Matchmode == LikeMatchmode.Both) pattern = "%" + pattern;
                return Write("(", e.Test, " LIKE " + _dialect.FormatStringLiteral(pattern, false) + ")");
            }

            public override bool VisitLiteral(LiteralExpression e)
            {
                switch (e.Value)
                {
                    case null: return Write("NULL");
                    case string s: return Write(_dialect.FormatStringLiteral(s, e.AllowEmpty));
                    case bool b: return Write(b ? "1" : "0");
                    case DateTime d: return Write(_dialect.FormatDateLiteral(d));
                    case TimeSpan t: return Write(_dialect.FormatTimeLiteral(t));
                    case IFormattable f: return Write(f.ToString(null, CultureInfo.InvariantCulture));
                    default: throw new NotSupportedException("Literal of type " + e.ValueType);
                }
            }
        }
    }
}
