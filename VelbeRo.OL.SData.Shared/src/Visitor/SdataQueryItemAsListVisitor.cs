/*
 * Walks a parsed expression tree in one pass and does two things. It writes SQL text into a shared
 * StringBuilder, quoting identifiers and formatting literals through the SqlDialect. It also
 * records comparisons as SdataQueryItem entries in a shared list. VisitBinaryOperator starts a
 * fresh current item, VisitField fills its Name, and VisitLiteral and the null checks fill its
 * Value and Valuetype. The item is added once the right operand is done. VisitLogical adds
 * operator-only items between children, so the list follows the order of the SQL.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Sagede.Core.Expressions;
using Sagede.Core.Expressions.Parser;
using Sagede.Shared.Data.Provider;

namespace VelbeRo.OL.SData.Shared.Visitor
{
    public class SdataQueryItemAsListVisitor : ExpressionVisitor
    {
        private readonly SqlDialect _dialect;
        private readonly StringBuilder _stringBuilder;

        /// <summary>
        /// The default turns a parameter name into "?" plus the name: "pLastName" becomes
        /// "?pLastName". A non-null formatter passed to the constructor replaces it.
        /// </summary>
        private readonly Func<string, string> _formatParameterInSql = DefaultFormatParameterName;
        private readonly SdataQueryItemsList _queryList;
        /// <summary>
        /// Shared between visits: binary operators replace it, while field and literal visits write
        /// into it. The initial instance absorbs writes from visits outside any binary operator and
        /// is never added to the list.
        /// </summary>
        private SdataQueryItem _currentQueryItem = new SdataQueryItem();

        public SdataQueryItemAsListVisitor(StringBuilder stringBuilder, SqlDialect dialect, Func<string, string> formatParameterInSql, SdataQueryItemsList queryList)
        {
            _queryList = queryList;
            _stringBuilder = stringBuilder;
            _dialect = dialect;

            if (formatParameterInSql != null)
            {
                _formatParameterInSql = formatParameterInSql;
            }
        }

        #region helpers

        private static string DefaultFormatParameterName(string name)
        {
            return "?" + name;
        }

        /// <summary>
        /// Builds the SQL through a new visitor with this one's dialect and formatter, so this
        /// instance's builder and list are left untouched.
        /// </summary>
        public string GetSqlString(IExpression expression)
        {
            return GetSqlString(expression, _dialect, _formatParameterInSql);
        }

        /// <summary>
        /// Uses a fresh builder and list on each call; the collected items are discarded and only
        /// the SQL text is returned.
        /// </summary>
        public static string GetSqlString(IExpression expression, SqlDialect dialect, Func<string, string> formatParameterInSql)
        {
            var stringBuilder = new StringBuilder();
            var queryList = new SdataQueryItemsList();
            new SdataQueryItemAsListVisitor(stringBuilder, dialect, formatParameterInSql, queryList).Visit(expression);
            return stringBuilder.ToString();
        }

        public SdataQueryItemsList GetQueryList(IExpression expression)
        {
            return GetQueryList(expression, _dialect, _formatParameterInSql);
        }

        /// <summary>
        /// Runs the same single pass as GetSqlString but returns the collected items and drops the
        /// SQL text.
        /// </summary>
        public static SdataQueryItemsList GetQueryList(IExpression expression, SqlDialect dialect, Func<string, string> formatParameterInSql)
        {
            var stringBuilder = new StringBuilder();
            var queryList = new SdataQueryItemsList();
            new SdataQueryItemAsListVisitor(stringBuilder, dialect, formatParameterInSql, queryList).Visit(expression);
            return queryList;
        }

        #endregion

        /// <summary>
        /// Binary and logical expressions are matched here and sent to their overrides; any other
        /// kind is left to base.Visit.
        /// </summary>
        public override bool Visit(IExpression expression)
        {
            var binaryOperatorExpression = expression as BinaryOperatorExpression;
            if (binaryOperatorExpression != null)
            {
                return VisitBinaryOperator(binaryOperatorExpression);
            }

            var logicalOperatorExpression = expression as LogicalOperatorExpression;
            if (logicalOperatorExpression != null)
            {
                return VisitLogical(logicalOperatorExpression);
            }

            return base.Visit(expression);
        }

        /// <summary>
        /// Writes no parentheses and adds no query item. Literal bounds still overwrite the current
        /// item's Value, with the upper bound written last.
        /// </summary>
        public override bool VisitBetween(BetweenExpression expression)
        {
            Visit(expression.Test);
            _stringBuilder.Append(" BETWEEN ");
            Visit(expression.LowerBound);
            _stringBuilder.Append(" AND ");
            Visit(expression.UpperBound);
            return true;
        }

        public override bool VisitBinaryOperator(BinaryOperatorExpression expression)
        {
            // A new item is created before the left operand so the field visit names it. For field
            // lastname compared with the string Manuel, the item gets Name lastname, the
            // expression's Operator, the dialect-formatted string as Value and Valuetype string.
            _currentQueryItem = new SdataQueryItem();
            _stringBuilder.Append("(");
            Visit(expression.Left);
            _currentQueryItem.Operator = expression.Operator;
            _stringBuilder.Append(" ").Append(expression.Operator).Append(" ");
            Visit(expression.Right);
            // Added only after the right operand has written Value and Valuetype.
            _queryList.Add(_currentQueryItem);
            _stringBuilder.Append(")");
            return true;
        }

        public override bool VisitCase(CaseExpression expression)
        {
            _stringBuilder.Append("CASE");

            // Without a test part this is a searched CASE; with one, each WHEN is compared against
            // it.
            if (expression.TestPart != null)
            {
                _stringBuilder.Append(" ");
                Visit(expression.TestPart);
            }

            foreach (var v in ((CaseExpression)expression).SwitchParts)
            {
                _stringBuilder.Append(" WHEN ");
                Visit(v.WhenPart);
                _stringBuilder.Append(" THEN ");
                Visit(v.ThenPart);
            }

            if (expression.ElsePart != null)
            {
                _stringBuilder.Append(" ELSE ");
                Visit(expression.ElsePart);
            }

            _stringBuilder.Append(" END ");
            return true;
        }

        public override bool VisitField(FieldExpression expression)
        {
            // Collects the unquoted name for the query item while the quoted form goes into the
            // SQL. For example, Resource art, Name nr and Alias n give the item Name "art.nr AS
            // n".
            var columnName = new StringBuilder();
            if (!string.IsNullOrEmpty(expression.Resource))
            {
                _stringBuilder.Append(_dialect.QuoteIdentifier(expression.Resource));
                _stringBuilder.Append(".");
                columnName.Append(string.Format("{0}.", expression.Resource));
            }

            // Returns before the alias and before setting the item Name, so for a star the current
            // item keeps whatever Name it had.
            if (expression.Name == "*")
            {
                _stringBuilder.Append("*");
                return true;
            }

            if (expression.LiteralExpression == null)
            {
                _stringBuilder.Append(_dialect.QuoteIdentifier(expression.Name));
                columnName.Append(expression.Name);
            }
            else
            {
                // A literal in place of a name leaves only the resource prefix and alias in the
                // item Name, and the literal visit overwrites the item's Value.
                VisitLiteral(expression.LiteralExpression);
            }

            if (!string.IsNullOrEmpty(expression.Alias))
            {
                _stringBuilder.Append(" AS ").Append(_dialect.QuoteIdentifier(expression.Alias));
                columnName.Append(string.Format(" AS {0}", expression.Alias));
            }

            _currentQueryItem.Name = columnName.ToString();

            return true;
        }

        public override bool VisitFunction(FunctionExpression expression)
        {
            // The dialect supplies a template for each function name and renders the already
            // formatted argument strings into it.
            var template = _dialect.GetFunctionTemplate(expression.Name);

            // Each argument goes through the static GetSqlString with a fresh visitor, so nothing
            // inside a function call reaches this visitor's query list or current item.
            var arguments = expression.Arguments.Select(argument => (GetSqlString(argument))).ToList();

            if (String.IsNullOrEmpty(expression.Alias))
            {
                template.RenderTo(_stringBuilder, arguments);
            }
            else
            {
                // With an alias, the call is wrapped in parentheses and the alias is appended as
                // given, not passed through QuoteIdentifier as field aliases are.
                _stringBuilder.Append("(");
                template.RenderTo(_stringBuilder, arguments);
                _stringBuilder.Append(") AS ").Append(expression.Alias);
            }

            return true;
        }

        public override bool VisitIn(InExpression expression)
        {
            // Despite its name, this flag means an argument was already written, which puts a
            // comma before each argument but the first: (x IN (1, 2, 3)).
            var first = false;
            _stringBuilder.Append("(");
            Visit(expression.Test);
            _stringBuilder.Append(" IN (");
            foreach (var v in expression.Arguments)
            {
                if (first)
                    _stringBuilder.Append(", ");
                else
                    first = true;
                Visit(v);
            }
            _stringBuilder.Append("))");
            return true;
        }

        public override bool VisitIsNotNull(IsNotNullExpression expression)
        {
            _stringBuilder.Append("(");
            Visit(expression.Operant);
            _stringBuilder.Append(" IS NOT NULL)");
            // The item's Value is the marker text "IS NOT NULL" with type string, not a real
            // value.
            _currentQueryItem.Value = "IS NOT NULL";
            _currentQueryItem.Valuetype = typeof(string);
            return true;
        }

        public override bool VisitIsNull(IsNullExpression expression)
        {
            _stringBuilder.Append("(");
            Visit(expression.Operant);
            _stringBuilder.Append(" IS NULL)");
            _currentQueryItem.Value = "IS NULL";
            _currentQueryItem.Valuetype = typeof(string);
            return true;
        }

        public override bool VisitLike(LikeExpression expression)
        {
            _stringBuilder.Append("(");
            Visit(expression.Test);
            _stringBuilder.Append(" LIKE ");

            // The pattern is formatted by the dialect before wildcards are added. "Man" becomes
            // "Man%" for Left, "%Man" for Right and "%Man%" for Both, and stays "Man" for any
            // other mode.
            var sb = _dialect.FormatLikePattern(expression.Pattern);

            switch (expression.Matchmode)
            {
                case LikeMatchmode.Left:
                    sb += "%";
                    break;
                case LikeMatchmode.Right:
                    sb = "%" + sb;
                    break;
                case LikeMatchmode.Both:
                    sb = "%" + sb + "%";
                    break;
            }

            // Quoted as a string literal only after the wildcards are in, with empty strings not
            // allowed. LIKE sets nothing on the current item.
            sb = _dialect.FormatStringLiteral(sb, false);
            _stringBuilder.Append(sb);
            _stringBuilder.Append(")");
            return true;
        }

        public override bool VisitLiteral(LiteralExpression expression)
        {
            // A null value becomes SQL NULL, and the item Value is the text "NULL" typed as
            // string. This is checked before ValueType is read.
            if (expression.Value == null)
            {
                _stringBuilder.Append("NULL");
                _currentQueryItem.Value = "NULL";
                _currentQueryItem.Valuetype = typeof(string);
                return true;
            }

            var valueType = expression.ValueType;

            if (valueType == typeof(string))
            {
                _stringBuilder.Append(_dialect.FormatStringLiteral(Convert.ToString(expression.Value), expression.AllowEmpty));
                // The item holds the same dialect-formatted text that went into the SQL, not the
                // raw value.
                _currentQueryItem.Value = _dialect.FormatStringLiteral(Convert.ToString(expression.Value), expression.AllowEmpty);
                _currentQueryItem.Valuetype = typeof(string);
                return true;
            }

            if (valueType == typeof(int) || valueType == typeof(uint) || valueType == typeof(short) || valueType == typeof(ushort) || valueType == typeof(long) || valueType == typeof(ulong))
            {
                // All integer types are written in full with the invariant culture, so a long or
                // ulong outside the Int32 range keeps its value.
                _stringBuilder.Append(Convert.ToString(expression.Value, CultureInfo.InvariantCulture));
                _currentQueryItem.Value = Convert.ToString(expression.Value, CultureInfo.InvariantCulture);
                // Every integer type is recorded as Int32 even when the text holds a larger value.
                // For example, a long 5000000000 gives Value "5000000000" with Valuetype Int32.
                _currentQueryItem.Valuetype = typeof(Int32);
                return true;
            }

            if (valueType == typeof(double) || valueType == typeof(float))
            {
                // A float is widened to double and written with the invariant culture, so 1.5f
                // gives "1.5" whatever the thread's culture.
                _stringBuilder.Append(Convert.ToDouble(expression.Value).ToString(CultureInfo.InvariantCulture));
                _currentQueryItem.Value = Convert.ToDouble(expression.Value).ToString(CultureInfo.InvariantCulture);
                _currentQueryItem.Valuetype = typeof(Double);
                return true;
            }

            if (valueType == typeof(decimal))
            {
                _stringBuilder.Append(Convert.ToDecimal(expression.Value).ToString(CultureInfo.InvariantCulture));
                _currentQueryItem.Value = Convert.ToDecimal(expression.Value).ToString(CultureInfo.InvariantCulture);
                _currentQueryItem.Valuetype = typeof(Decimal);
                return true;
            }

            if (valueType == typeof(bool))
            {
                _stringBuilder.Append(Convert.ToBoolean(expression.Value).ToString());
                _currentQueryItem.Value = Convert.ToBoolean(expression.Value).ToString();
                _currentQueryItem.Valuetype = typeof(Boolean);
                return true;
            }

            if (valueType == typeof(DateTime))
            {
                // Dates and times use the dialect's own literal formats, and the item stores that
                // formatted text.
                _stringBuilder.Append(_dialect.FormatDateLiteral((DateTime)expression.Value));
                _currentQueryItem.Value = _dialect.FormatDateLiteral((DateTime)expression.Value);
                _currentQueryItem.Valuetype = typeof(DateTime);
                return true;
            }

            if (valueType == typeof(TimeSpan))
            {
                _stringBuilder.Append(_dialect.FormatTimeLiteral((TimeSpan)expression.Value));
                _currentQueryItem.Value = _dialect.FormatTimeLiteral((TimeSpan)expression.Value);
                _currentQueryItem.Valuetype = typeof(TimeSpan);
                return true;
            }

            // Any other value type, such as byte, char or Guid, is not handled and throws.
            throw new NotImplementedException();
        }

        public override bool VisitLogical(LogicalOperatorExpression expression)
        {
            // Between children, an item holding only the operator is added before the next child
            // is visited. With comparison children a, b and c, the list reads a, operator, b,
            // operator, c.
            var first = false;
            _stringBuilder.Append("(");
            foreach (var v in expression.Children)
            {
                if (first)
                {
                    _queryList.Add(new SdataQueryItem() { Operator = expression.Operator });
                    _stringBuilder.Append(" ").Append(expression.Operator).Append(" ");
                }
                else
                {
                    first = true;
                }
                Visit(v);
            }
            _stringBuilder.Append(")");
            return true;
        }

        public override bool VisitNot(NotExpression expression)
        {
            _stringBuilder.Append("( NOT (");
            Visit(expression.Operant);
            _stringBuilder.Append("))");
            return true;
        }

        public override bool VisitOrder(OrderExpression expression)
        {
            Visit(expression.Field);
            _stringBuilder.Append(expression.Descending ? " desc" : " asc");
            return true;
        }

        public override bool VisitParameter(ParameterExpression expression)
        {
            // The formatter decides the placeholder syntax; no Value is recorded on the current
            // item for a parameter.
            _stringBuilder.Append(_formatParameterInSql(expression.Name));
            return true;
        }

        public override bool VisitParantheses(ParanthesesExpression expression)
        {
            _stringBuilder.Append("(");
            Visit(expression.Operant);
            _stringBuilder.Append(")");
            return true;
        }

    }
}
