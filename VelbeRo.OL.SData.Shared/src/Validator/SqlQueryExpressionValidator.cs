/*
 * Turns a parsed query expression tree into SQL text for one SqlDialect by walking the tree and
 * appending each node's fragment to a single StringBuilder. Visit sends binary and logical nodes
 * to their own methods and all other nodes to the base visitor's dispatch; each VisitX method
 * writes its keywords around recursive Visit calls on its children, so the text comes out in
 * visiting order. Identifiers, function calls, strings, dates and times are formatted by the
 * dialect, and parameters by a naming function that defaults to "?name". ValidateAndGetSqlString
 * wraps a run so that an exception becomes an error message beside the SQL built so far.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Sagede.Core.Expressions;
using Sagede.Shared.Data.Provider;

namespace VelbeRo.OL.SData.Shared.Validator
{
    public class SqlQueryExpressionValidator : ExpressionVisitor
    {
        /// <summary>
        /// Supplies identifier quoting, function templates and the string, date, time and LIKE
        /// formatting.
        /// </summary>
        private readonly SqlDialect _dialect;
        /// <summary>
        /// The one output buffer all visit methods append to; it is never cleared, so a visitor
        /// instance writes into whatever the caller's builder already holds.
        /// </summary>
        private readonly StringBuilder _stringBuilder;
        private readonly Func<string, string> _formatParameterInSql = DefaultFormatParameterName;

        public SqlQueryExpressionValidator(StringBuilder stringBuilder, SqlDialect dialect, Func<string, string> formatParameterInSql)
        {
            _stringBuilder = stringBuilder;
            _dialect = dialect;
            // A null formatter keeps the default, so a parameter named id is written as ?id.
            if (formatParameterInSql != null)
            {
                _formatParameterInSql = formatParameterInSql;
            }
        }

        private static string DefaultFormatParameterName(string name)
        {
            return "?" + name;
        }

        /// <summary>
        /// Renders a subexpression into a fresh builder with this instance's dialect and formatter,
        /// leaving _stringBuilder untouched; VisitFunction uses it to get each argument as its own
        /// string.
        /// </summary>
        public string GetSqlString(IExpression expression)
        {
            return GetSqlString(expression, _dialect, _formatParameterInSql);
        }

        /// <summary>
        /// Exceptions from the walk pass straight to the caller here; only ValidateAndGetSqlString
        /// catches them.
        /// </summary>
        public static string GetSqlString(IExpression expression, SqlDialect dialect, Func<string, string> formatParameterInSql)
        {
            var stringBuilder = new StringBuilder();
            new SqlQueryExpressionValidator(stringBuilder, dialect, formatParameterInSql).Visit(expression);

            return stringBuilder.ToString();
        }

        /// <summary>
        /// On an exception IsValid keeps its default false, and SqlResult holds the partial text
        /// written before the failure, which helps show where the expression broke.
        /// </summary>
        public static SqlValidatorResult ValidateAndGetSqlString(IExpression expression, SqlDialect dialect, Func<string, string> formatParameterInSql = null)
        {
            var stringBuilder = new StringBuilder();
            SqlValidatorResult result = new SqlValidatorResult();

            try
            {
                // IsValid is the root Visit's return value; every override in this class returns
                // true, so a false can only come from the base visitor's handling of other node
                // types.
                result.IsValid = new SqlQueryExpressionValidator(stringBuilder, dialect, formatParameterInSql).Visit(expression);
                result.SqlResult = stringBuilder.ToString();
            }
            catch (Exception exc)
            {
                result.SqlResult = stringBuilder.ToString();
                result.ErrorMessage = exc.Message;
                result.InternalException = exc;
            }


            return result;
        }

        /// <summary>
        /// A null node throws ArgumentNullException; a null child therefore fails the same way when
        /// a parent visits it.
        /// </summary>
        public override bool Visit(IExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression", $"{nameof(Visit)}: An expression is null. The received uri query request is not valid.");
            }

            if (expression is BinaryOperatorExpression)
            {
                return VisitBinaryOperator((BinaryOperatorExpression)expression);
            }

            if (expression is LogicalOperatorExpression logicalOperatorExpression)
            {
                try
                {
                    return VisitLogical(logicalOperatorExpression);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                return base.Visit(expression);
            }
        }

        /// <summary>
        /// Unlike most operators here, BETWEEN is not wrapped in parentheses, e.g. a field Price
        /// with bounds 1 and 5 gives the quoted Price followed by " BETWEEN 1 AND 5".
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

        /// <summary>
        /// Writes "(left op right)"; with Left a field Qty, Operator "&gt;" and Right the literal 5
        /// this yields "(" plus quoted Qty plus " &gt; 5)". The operator's text is appended as it
        /// stands.
        /// </summary>
        public override bool VisitBinaryOperator(BinaryOperatorExpression expression)
        {
            try
            {
                _stringBuilder.Append("(");
                Visit(expression.Left);
                _stringBuilder.Append(" ").Append(expression.Operator).Append(" ");
                Visit(expression.Right);
                _stringBuilder.Append(")");
            }
            catch (Exception)
            {
                // When a visit fails, a null operand is reported by name, Right checked before
                // Left, instead of the generic error; any other failure is rethrown. Text written
                // before the failure stays in the builder.
                if (expression == null)
                {
                    throw new ArgumentNullException("expression", $"{nameof(VisitBinaryOperator)}: An expression is null. The received uri query request is not valid.");
                }
                if (expression.Right== null)
                {
                    throw new ArgumentNullException("expression.Right", $"{nameof(VisitBinaryOperator)}: An expression is null. The received uri query request is not valid.");
                }
                if (expression.Left == null)
                {
                    throw new ArgumentNullException("expression.Left", $"{nameof(VisitBinaryOperator)}: An expression is null. The received uri query request is not valid.");
                }
                throw;
            }

            return true;
        }

        public override bool VisitCase(CaseExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression", $"{nameof(VisitCase)} An expression is null. The received uri query request is not valid.");
            }

            _stringBuilder.Append("CASE");

            // With a TestPart this is the simple form (CASE x WHEN value ...); without one, each
            // WHEN holds its own condition.
            if (expression.TestPart != null)
            {
                _stringBuilder.Append(" ");
                Visit(expression.TestPart);
            }

            foreach (var switchPart in expression.SwitchParts)
            {
                _stringBuilder.Append(" WHEN ");
                Visit(switchPart.WhenPart);
                _stringBuilder.Append(" THEN ");
                Visit(switchPart.ThenPart);
            }

            if (expression.ElsePart != null)
            {
                _stringBuilder.Append(" ELSE ");
                Visit(expression.ElsePart);
            }

            // The trailing space after END is part of the output.
            _stringBuilder.Append(" END ");

            return true;
        }

        public override bool VisitField(FieldExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression", $"{nameof(VisitField)}: An expression is null. The received uri query request is not valid.");
            }

            // A resource prefix is quoted and joined with a dot, e.g. resource t and name Id give
            // quoted t, ".", quoted Id.
            if (!string.IsNullOrEmpty(expression.Resource))
            {
                _stringBuilder.Append(_dialect.QuoteIdentifier(expression.Resource));
                _stringBuilder.Append(".");
            }

            // "*" is written bare and returns at once, so neither quoting nor an alias is applied
            // to it.
            if (expression.Name == "*")
            {
                _stringBuilder.Append("*");
                return true;
            }

            // A field with a LiteralExpression is written as that literal instead of its name,
            // still with any alias after it.
            if (expression.LiteralExpression == null)
            {
                _stringBuilder.Append(_dialect.QuoteIdentifier(expression.Name));
            }
            else
            {
                VisitLiteral(expression.LiteralExpression);
            }

            if (!string.IsNullOrEmpty(expression.Alias))
            {

                _stringBuilder.Append(" AS ").Append(_dialect.QuoteIdentifier(expression.Alias));
            }

            return true;
        }

        public override bool VisitFunction(FunctionExpression expression)
        {
            // The template comes from the dialect by function name, so the same expression can
            // render differently per dialect.
            var functionTemplate = _dialect.GetFunctionTemplate(expression.Name);
            var arguments = expression.Arguments.Select(argument => GetSqlString(argument)).ToList();
            if (string.IsNullOrEmpty(expression.Alias))
            {
                functionTemplate.RenderTo(_stringBuilder, arguments);
            }
            else
            {
                // With an alias the whole call is parenthesised before " AS ", e.g. "(<call>) AS "
                // plus the quoted alias.
                _stringBuilder.Append("(");
                functionTemplate.RenderTo(_stringBuilder, arguments);
                _stringBuilder.Append(") AS ").Append(_dialect.QuoteIdentifier(expression.Alias));
            }
            return true;
        }

        public override bool VisitIn(InExpression expression)
        {
            // The flag puts ", " between arguments but not before the first: test X with arguments
            // 1 and 2 gives "(X IN (1, 2))"; no arguments give "IN ()".
            var active = false;
            _stringBuilder.Append("(");
            Visit(expression.Test);
            _stringBuilder.Append(" IN (");
            foreach (var argument in expression.Arguments)
            {
                if (active)
                    _stringBuilder.Append(", ");
                else active = true;
                Visit(argument);
            }
            _stringBuilder.Append("))");

            return true;
        }

        public override bool VisitIsNotNull(IsNotNullExpression expression)
        {
            _stringBuilder.Append("(");
            Visit(expression.Operant);
            _stringBuilder.Append(" IS NOT NULL)");

            return true;
        }

        public override bool VisitIsNull(IsNullExpression expression)
        {
            _stringBuilder.Append("(");
            Visit(expression.Operant);
            _stringBuilder.Append(" IS NULL)");

            return true;
        }

        public override bool VisitLike(LikeExpression expression)
        {
            _stringBuilder.Append("(");
            Visit(expression.Test);

            _stringBuilder.Append(" LIKE ");
            // The dialect formats the given pattern first and the % wildcards are added
            // afterwards; the result is then made a string literal with empty not allowed.
            var pattern = _dialect.FormatLikePattern(expression.Pattern);
            switch (expression.Matchmode)
            {
                case LikeMatchmode.Start:
                    // Start with pattern abc gives abc% before literal formatting; End gives %abc,
                    // Anywhere %abc%, and any other match mode adds no wildcard.
                    pattern = pattern + "%";
                    break;
                case LikeMatchmode.End:
                    pattern = "%" + pattern;
                    break;
                case LikeMatchmode.Anywhere:
                    pattern = "%" + pattern + "%";
                    break;
            }
            pattern = _dialect.FormatStringLiteral(pattern, false);
            _stringBuilder.Append(pattern);
            _stringBuilder.Append(")");
            return true;
        }

        public override bool VisitLiteral(LiteralExpression expression)
        {
            // A null value becomes the SQL keyword NULL whatever its ValueType.
            if (expression.Value == null)
            {
                _stringBuilder.Append("NULL");
                return true;
            }

            var valueType = expression.ValueType;

            // Types are matched by exact equality with ValueType; a type not listed below, such as
            // byte, char or Guid, ends in NotImplementedException.
            if (valueType == typeof(string))
            {
                _stringBuilder.Append(_dialect.FormatStringLiteral(Convert.ToString(expression.Value), expression.AllowEmpty));
                return true;
            }
            if (valueType == typeof(int) || valueType == typeof(uint) || valueType == typeof(short) || valueType == typeof(ushort) ||
                valueType == typeof(long) || valueType == typeof(ulong))
            {
                // Going through decimal keeps every listed integer type exact, including ulong
                // values above long's range, and the invariant culture keeps digits without group
                // separators.
                _stringBuilder.Append(Convert.ToDecimal(expression.Value).ToString(CultureInfo.InvariantCulture));
                return true;
            }
            if (valueType == typeof(double) || valueType == typeof(float))
            {
                // The invariant culture always writes a dot, so 1.5 stays 1.5 on a machine with a
                // comma decimal separator.
                _stringBuilder.Append(Convert.ToDouble(expression.Value).ToString(CultureInfo.InvariantCulture));
                return true;
            }
            if (valueType == typeof(decimal))
            {
                _stringBuilder.Append(Convert.ToDecimal(expression.Value).ToString(CultureInfo.InvariantCulture));
                return true;
            }
            if (valueType == typeof(bool))
            {
                // A bool renders as -1 or 0, as KHKBoolean columns store it, not as the text True or False.
                _stringBuilder.Append(Convert.ToBoolean(expression.Value) ? "-1" : "0");
                return true;
            }
            if (valueType == typeof(DateTime))
            {
                _stringBuilder.Append(_dialect.FormatDateLiteral((DateTime)expression.Value));
                return true;
            }
            if (valueType == typeof(TimeSpan))
            {
                _stringBuilder.Append(_dialect.FormatTimeLiteral((TimeSpan)expression.Value));
                return true;
            }

            throw new NotImplementedException();
        }

        public override bool VisitLogical(LogicalOperatorExpression expression)
        {
            var active = false;
            _stringBuilder.Append("(");

            if (expression == null)
            {
                throw new ArgumentNullException("expression", $"{nameof(VisitLogical)}: An expression is null. The received uri query request is not valid.");
            }

            // Children are joined by the node's operator: AND with children A, B and C gives "(A
            // AND B AND C)", and a single child gives "(A)".
            foreach (var expression2 in expression.Children)
            {
                if (expression2 == null)
                {
                    // A null child stops the walk; the children before it have already been
                    // written to the builder.
                    throw new ArgumentNullException("expression2", "An expression is null. The received uri query request is not valid.");
                }

                if (active)
                {
                    _stringBuilder.Append(" ").Append(expression.Operator).Append(" ");
                }
                else active = true;
                Visit(expression2);
            }
            _stringBuilder.Append(")");

            return true;
        }

        public override bool VisitNot(NotExpression expression)
        {
            // Double parentheses keep the negation bound to the whole operand, e.g. "( NOT ((X IS
            // NULL)))".
            _stringBuilder.Append("( NOT (");
            Visit(expression.Operant);
            _stringBuilder.Append("))");

            return true;
        }

        public override bool VisitOrder(OrderExpression expression)
        {
            // The field is rendered with VisitField rules, so a field alias would also appear
            // before the direction; the direction is written in lower case.
            Visit(expression.Field);
            _stringBuilder.Append(expression.Descending ? " desc" : " asc");

            return true;
        }

        public override bool VisitParameter(ParameterExpression expression)
        {
            // Parameters are never inlined: only the formatted name goes into the SQL, and the
            // value is bound elsewhere.
            _stringBuilder.Append(_formatParameterInSql.Invoke(expression.Name));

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

    /// <summary>
    /// Carries the same fields as the validator's result plus a tracking version and a flag beside
    /// it; no code here creates or fills it.
    /// </summary>
    public class TrackingSqlValidatorResult
    {
        public string SqlResult { get; set; }
        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
        public Exception InternalException { get; set; }

        public bool HasTrackingLastSynchronizationVersion { get; set; }

        public int LastSynchronizationVersion { get; set; }
    }

}
