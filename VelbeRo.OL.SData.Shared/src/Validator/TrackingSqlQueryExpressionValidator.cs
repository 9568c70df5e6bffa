using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Sagede.Shared.Data.Provider;
using Sagede.Core.Expressions;
using Sagede.Shared.Data;
using System.Collections.Generic;

namespace VelbeRo.OL.SData.Shared.Validator
{
    /// <summary>
    /// 	<para>
    /// 		Class that evalutes expressions an convert request into a valid SQL
    /// 		Representation.
    /// 	</para>
    /// </summary>
    /// <example>
    /// 	<para>
    /// 		Visitor-Supported Expression Types.
    /// 	</para>
    /// 	<list type="bullet">
    /// 		<item>
    /// 			<description>Comparison including LIKE</description>
    /// 		</item>
    /// 		<item>
    /// 			<description>[NOT] BETWEEN</description>
    /// 		</item>
    /// 		<item>
    /// 			<description>[NOT] IN</description>
    /// 		</item>
    /// 		<item>
    /// 			<description>[NOT] IS NULL</description>
    /// 		</item>
    /// 		<item>
    /// 			<description>AND</description>
    /// 		</item>
    /// 		<item>
    /// 			<description>OR</description>
    /// 		</item>
    /// 		<item>
    /// 			<description>Unary</description>
    /// 		</item>
    /// 		<item>
    /// 			<description>CASE .. WHEN .. THEN [.. ELSE ..] END</description>
    /// 		</item>
    /// 		<item>
    /// 			<description>Order By</description>
    /// 		</item>
    /// 		<item>
    /// 			<description>Parameter</description>
    /// 		</item>
    /// 		<item>
    /// 			<description>Field</description>
    /// 		</item>
    /// 		<item>
    /// 			<description>Function</description>
    /// 		</item>
    /// 		<item>
    /// 			<description>Literal</description>
    /// 		</item>
    /// 	</list>
    /// </example>
    public class TrackingSqlQueryExpressionValidator : ExpressionVisitor
    {
        /// <summary>
        /// Each instance writes into one builder, and the tracking flags below carry state across
        /// the whole visit, so an instance serves one expression tree only.
        /// </summary>
        private readonly SqlDialect _dialect;
        private readonly StringBuilder _stringBuilder;
        /// <summary>
        /// Set once a field named LAST_SYNCHRONIZATION_VERSION has been written; stays set for the
        /// rest of the visit.
        /// </summary>
        private bool _hasLastSynchronizationVersion;
        /// <summary>
        /// Set after the first binary operator that follows the tracking field is completed, so
        /// only that one comparison is rewritten and only its integer literal is captured.
        /// </summary>
        private bool _hasVisitedLastSynchronizationVersion;
        /// <summary>
        /// Stays -1 when the filter contains no tracking version or its value is not an integer
        /// literal.
        /// </summary>
        private int _lastSynchronizationVersion;

        public bool HasLastSynchronizationVersion()
        {
            return _hasLastSynchronizationVersion;
        }

        public int LastSynchronizationVersion()
        {
            return _lastSynchronizationVersion;
        }

        /// <summary>
        /// Falls back to the '?' prefix when the constructor receives a null formatter.
        /// </summary>
        private readonly Func<string, string> _formatParameterInSql = DefaultFormatParameterName;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackingSqlQueryExpressionValidator" /> class.
        /// </summary>
        /// <param name="stringBuilder">The string builder where to write the SQL to.</param>
        /// <param name="dialect">The SQL dialect to use.</param>
        /// <param name="formatParameterInSql">Delegate to handle parameter substitution in SQL.</param>
        public TrackingSqlQueryExpressionValidator(StringBuilder stringBuilder, SqlDialect dialect,
            Func<string, string> formatParameterInSql)
        {
            _stringBuilder = stringBuilder;
            _dialect = dialect;
            _hasLastSynchronizationVersion = false;
            _lastSynchronizationVersion = -1;
            if (formatParameterInSql != null)
            {
                _formatParameterInSql = formatParameterInSql;
            }
        }

        /// <summary>
        /// Default formatting of a parameter name in SQL.
        /// </summary>
        /// <param name="name">The parameter name.</param>
        /// <returns>The parameter name prefixed with '?'.</returns>
        private static string DefaultFormatParameterName(string name)
        {
            return "?" + name;
        }

        /// <summary>
        /// Gets the SQL query string from the specified visitors expression tree.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <returns>The syntactically correct SQL query string.</returns>
        public string GetSqlString(IExpression expression)
        {
            // Builds a fresh instance with a new builder, so nested output such as function
            // arguments never reaches this instance's builder or its tracking flags.
            return GetSqlString(expression, _dialect, _formatParameterInSql);
        }

        /// <summary>
        /// Gets the SQL string from the specified visitors expression tree.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <param name="dialect">The SQL dialect to use.</param>
        /// <param name="formatParameterInSql">Delegate to handle parameter substitution in SQL.</param>
        /// <returns>The syntactically correct SQL query string.</returns>
        public static string GetSqlString(IExpression expression, SqlDialect dialect,
            Func<string, string> formatParameterInSql)
        {
            StringBuilder queryStringBuilder = new StringBuilder();
            // The tracking flags of this temporary instance are discarded; use
            // ValidateAndGetSqlString to read them.
            new TrackingSqlQueryExpressionValidator(queryStringBuilder, dialect, formatParameterInSql).Visit(expression);
            return queryStringBuilder.ToString();
        }

        /// <summary>
        /// Gets the SQL string from the specified visitors expression tree.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <param name="dialect">The SQL dialect to use.</param>
        /// <param name="formatParameterInSql">Delegate to handle parameter substitution in SQL.</param>
        /// <returns>The syntactically correct SQL query string.</returns>
        public static TrackingSqlValidatorResult ValidateAndGetSqlString(IExpression expression, SqlDialect dialect,
            Func<string, string> formatParameterInSql = null)
        {
            var queryStringBuilder = new StringBuilder();
            var result = new TrackingSqlValidatorResult();
            try
            {
                var val = new TrackingSqlQueryExpressionValidator(queryStringBuilder, dialect, formatParameterInSql);
                // The partial SQL is kept on failure as well, so a caller can see how far the
                // translation got before the exception.
                result.IsValid = val.VisitReferenced(ref expression);
                result.SqlResult = queryStringBuilder.ToString();
                result.HasTrackingLastSynchronizationVersion = val.HasLastSynchronizationVersion();
                // Reads -1 unless an integer literal followed the tracking field in the same
                // comparison.
                result.LastSynchronizationVersion = val.LastSynchronizationVersion();
            }
            catch (Exception exc)
            {
                result.SqlResult = queryStringBuilder.ToString();
                result.ErrorMessage = exc.Message;
                result.InternalException = exc;
            }

            return result;
        }

        /// <summary>
        /// Handle the visiting of any generic expression.
        /// </summary>
        /// <param name="expression">The expression to visit.</param>
        /// <returns>Allways true.</returns>
        /// <remarks>
        /// </remarks>
        /// <seealso cref="VisitParameter" />
        /// <seealso cref="VisitField" />
        public override bool Visit(IExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression",
                    "Visit: An expression is null. The received uri query request is not valid.");
            }

            var binOp = expression as BinaryOperatorExpression;
            LogicalOperatorExpression logOp;

            if (binOp != null)
            {
                // The operator text is already written inside VisitBinaryOperator; replacing the
                // local expression here changes neither the caller's tree nor the SQL.
                var returnVal = VisitBinaryOperator(binOp, out var isLastSynchronizationVersionExpression);
                if (isLastSynchronizationVersionExpression == true)
                {
                    expression = new GreaterThanOrEqualExpression(binOp.Left, binOp.Right);
                }

                return returnVal;
            }
            else if ((logOp = expression as LogicalOperatorExpression) != null)
            {
                try
                {
                    bool returnVal = VisitLogical(logOp);
                    return returnVal;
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
        /// Same dispatch as Visit, but the tracking comparison replaces the caller's reference with
        /// a GreaterThanOrEqualExpression so VisitLogical can store it back into the tree.
        /// </summary>
        public bool VisitReferenced(ref IExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression",
                    "Visit: An expression is null. The received uri query request is not valid.");
            }

            var binOp = expression as BinaryOperatorExpression;
            LogicalOperatorExpression logOp;

            if (binOp != null)
            {
                var returnVal = VisitBinaryOperator(binOp, out var isLastSynchronizationVersionExpression);
                if (isLastSynchronizationVersionExpression == true)
                {
                    // Keeps the original operands; only the operator becomes >=, matching the ">="
                    // already written into the SQL.
                    expression = new GreaterThanOrEqualExpression(binOp.Left, binOp.Right);
                }

                return returnVal;
            }
            else if ((logOp = expression as LogicalOperatorExpression) != null)
            {
                try
                {
                    bool returnVal = VisitLogical(logOp);
                    return returnVal;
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
        /// Visits a BETWEEN expression.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <returns>Allways true.</returns>
        /// <example>
        /// Visiting between Expression of the form
        /// <c>... x BETWEEN y AND z ...</c>.
        /// </example>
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
        /// Visits a binary operator expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>Allways true.</returns>
        public bool VisitBinaryOperator(BinaryOperatorExpression expression,
            out bool isLastSynchronizationVersionExpression)
        {
            isLastSynchronizationVersionExpression = false;
            try
            {
                _stringBuilder.Append("(");
                // The left side has to be visited first: the tracking flag is set while the field
                // is written, and the operator choice below depends on it.
                Visit(expression.Left);
                // Any operator is written unchanged unless the tracking field was just seen and
                // its comparison has not been completed yet.
                if (_hasLastSynchronizationVersion && _hasVisitedLastSynchronizationVersion ||
                    !_hasLastSynchronizationVersion)
                {
                    _stringBuilder.Append(" ").Append(expression.Operator).Append(" ");
                }
                else
                {
                    // For the tracking comparison any operator is written as >=, so "version = 5"
                    // or "version > 5" both select changes from version 5 onward.
                    if (!(expression is GreaterThanOrEqualExpression))
                    {
                        expression = new GreaterThanOrEqualExpression(expression.Left, expression.Right);
                        _stringBuilder.Append(" ").Append(">=").Append(" ");
                    }
                    else
                    {
                        _stringBuilder.Append(" ").Append(expression.Operator).Append(" ");
                    }
                }

                // The right side is visited while the visited flag is still false, which is what
                // lets VisitLiteral capture the version number.
                Visit(expression.Right);
                _stringBuilder.Append(")");
                // Marks only the first comparison after the tracking field; later comparisons keep
                // their own operators.
                if (_hasLastSynchronizationVersion && !_hasVisitedLastSynchronizationVersion)
                {
                    _hasVisitedLastSynchronizationVersion = true;
                    isLastSynchronizationVersionExpression = true;
                }
            }
            catch (Exception)
            {
                // Rethrows the failure as a null-argument error naming the missing operand when
                // one is null; otherwise the original exception passes through unchanged.
                if (expression is null)
                {
                    throw new ArgumentNullException("expression",
                        "VisitBinaryOperator: An expression is null. The received uri query request is not valid.");
                }

                if (expression.Right is null)
                {
                    throw new ArgumentNullException("expression.Right",
                        "VisitBinaryOperator: An expression is null. The received uri query request is not valid.");
                }

                if (expression.Left is null)
                {
                    throw new ArgumentNullException("expression.Left",
                        "VisitBinaryOperator: An expression is null. The received uri query request is not valid.");
                }

                throw;
            }

            return true;
        }

        /// <summary>
        /// Visits a CASE expression.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <returns>Allways true.</returns>
        /// <example>
        /// Visiting Case Expression of the form
        /// <c>CASE x WHEN y THEN z.. [ELSE ..] END</c>.
        /// </example>
        public override bool VisitCase(CaseExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression",
                    "VisitCase An expression is null. The received uri query request is not valid.");
            }

            _stringBuilder.Append("CASE");
            // A null test part yields the searched form "CASE WHEN cond THEN ..."; a set one
            // yields the simple form "CASE x WHEN value THEN ...".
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

            _stringBuilder.Append(" END ");
            return true;
        }

        /// <summary>
        /// Visits a field expression.
        /// </summary>
        /// <param name="expression">The field expression.</param>
        /// <returns>Allways true.</returns>
        /// <example>
        /// Visiting Field Expression of the form
        /// <c>RES.FIELD [AS ALIAS]</c>. A '*' field
        /// selects all columns.
        /// </example>
        public override bool VisitField(FieldExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression",
                    "VisitField: An expression is null. The received uri query request is not valid.");
            }

            // Writes the resource as a quoted "RES." prefix so the column is qualified by its
            // table or alias.
            if (!String.IsNullOrEmpty(expression.Resource))
            {
                _stringBuilder.Append(_dialect.QuoteIdentifier(expression.Resource));
                _stringBuilder.Append(".");
            }

            // '*' is written unquoted and ends here, so it never receives an alias.
            if (expression.Name == "*")
            {
                _stringBuilder.Append("*");
                return true;
            }

            if (expression.LiteralExpression == null)
            {
                // The match ignores case. The field name is changed on the expression object
                // itself, so the tree keeps SYS_CHANGE_VERSION after the visit.
                if (expression.Name.ToUpper().Equals("LAST_SYNCHRONIZATION_VERSION"))
                {
                    _hasLastSynchronizationVersion = true;
                    expression.Name = "SYS_CHANGE_VERSION";
                }

                _stringBuilder.Append(_dialect.QuoteIdentifier(expression.Name));
            }
            else
            {
                // A field that carries a literal is written as that literal, not as a column name;
                // the alias is still appended.
                VisitLiteral(expression.LiteralExpression);
            }

            if (!String.IsNullOrEmpty(expression.Alias))
            {
                _stringBuilder.Append(" AS ").Append(_dialect.QuoteIdentifier(expression.Alias));
            }

            return true;
        }

        /// <summary>
        /// Visits a function expression.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <returns>Allways true.</returns>
        /// <example>
        /// Visiting Function Expression of the form
        /// <c>FUNCTION(Terms), [alias],</c>.
        /// </example>
        public override bool VisitFunction(FunctionExpression expression)
        {
            IRenderableFunctionTemplate template = _dialect.GetFunctionTemplate(expression.Name);
            // Every argument is rendered through a separate instance, so a tracking field inside a
            // function call is not detected.
            List<string> arguments = expression.Arguments.Select(argument => GetSqlString(argument)).ToList();
            if (string.IsNullOrEmpty(expression.Alias))
            {
                template.RenderTo(_stringBuilder, arguments);
            }
            else
            {
                // The rendered call is wrapped in parentheses before "AS alias" so the alias
                // applies to the whole call.
                _stringBuilder.Append("(");
                template.RenderTo(_stringBuilder, arguments);
                _stringBuilder.Append(") AS ").Append(_dialect.QuoteIdentifier(expression.Alias));
            }

            return true;
        }

        /// <summary>
        /// Visits an IN expression.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <returns>Allways true.</returns>
        /// <example>
        /// Visiting IN Expression.
        /// </example>
        public override bool VisitIn(InExpression expression)
        {
            // Despite its name, this flag is false only before the first argument; from then on
            // each argument is preceded by ", ".
            var first = false;

            _stringBuilder.Append("(");
            Visit(expression.Test);
            _stringBuilder.Append(" IN (");

            foreach (var arg in expression.Arguments)
            {
                if (first)
                {
                    _stringBuilder.Append(", ");
                }
                else
                {
                    first = true;
                }

                Visit(arg);
            }

            _stringBuilder.Append("))");

            return true;
        }

        /// <summary>
        /// Visits a IS NOT NULL expression.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <returns>Allways true.</returns>
        /// <example>
        /// Visiting IS NOT NULL Expression.
        /// </example>
        public override bool VisitIsNotNull(IsNotNullExpression expression)
        {
            _stringBuilder.Append("(");
            Visit(expression.Operant);
            _stringBuilder.Append(" IS NOT NULL)");
            return true;
        }

        /// <summary>
        /// Visits a IS NULL expression.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <returns>Allways true.</returns>
        /// <example>
        /// Visiting IS NULL Expression.
        /// </example>
        public override bool VisitIsNull(IsNullExpression expression)
        {
            _stringBuilder.Append("(");
            Visit(expression.Operant);
            _stringBuilder.Append(" IS NULL)");
            return true;
        }

        /// <summary>
        /// Visits a LIKE expression.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <returns>Allways true.</returns>
        /// <example>
        /// Visiting LIKE Expression of the form
        /// <c>x:y</c>,
        /// where x could be a field expression, y a literal expression.
        /// </example>
        public override bool VisitLike(LikeExpression expression)
        {
            _stringBuilder.Append("(");
            Visit(expression.Test);
            _stringBuilder.Append(" LIKE ");

            // The dialect escapes the user's pattern before the wildcards are added, so the '%'
            // signs added below keep their wildcard meaning.
            var pattern = _dialect.FormatLikePattern(expression.Pattern);

            switch (expression.Matchmode)
            {
                // Default matches a prefix: pattern "ab" becomes 'ab%'.
                case LikeMatchmode.Default:
                    pattern += "%";
                    break;
                case LikeMatchmode.Exact:
                    break;
                case LikeMatchmode.End:
                    pattern = "%" + pattern;
                    break;
                case LikeMatchmode.Anywhere:
                    pattern = "%" + pattern + "%";
                    break;
            }

            // The escaped pattern with its wildcards is written as a string literal, so the user's
            // text is never inserted directly into the SQL.
            pattern = _dialect.FormatStringLiteral(pattern, false);
            _stringBuilder.Append(pattern);
            _stringBuilder.Append(")");

            return true;
        }

        /// <summary>
        /// Visits a literal expression.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <returns>Allways true.</returns>
        /// <remarks>
        /// ValueTypes supported are long, int, short, double, float, decimal,
        /// bool, string, datetime and timespan.
        /// </remarks>
        public override bool VisitLiteral(LiteralExpression expression)
        {
            // A null value is written as the SQL keyword NULL, whatever its declared type.
            if (expression.Value == null)
            {
                _stringBuilder.Append("NULL");
                return true;
            }

            var type = expression.ValueType;

            if (type == typeof(string))
            {
                _stringBuilder.Append(_dialect.FormatStringLiteral(Convert.ToString(expression.Value),
                    expression.AllowEmpty));
                return true;
            }

            if (type == typeof(int) ||
                type == typeof(uint) ||
                type == typeof(short) ||
                type == typeof(ushort) ||
                type == typeof(long) ||
                type == typeof(ulong))
            {
                // Only the first integer literal in the tracking comparison is stored;
                // Convert.ToInt32 throws OverflowException for values outside the int range, and
                // ValidateAndGetSqlString reports that as an error.
                if (_hasLastSynchronizationVersion && !_hasVisitedLastSynchronizationVersion)
                {
                    _lastSynchronizationVersion = Convert.ToInt32(expression.Value);
                }

                // The invariant culture keeps the number free of group separators from the local
                // culture.
                _stringBuilder.Append(Convert.ToString(expression.Value, CultureInfo.InvariantCulture));
                return true;
            }

            if (type == typeof(double) || type == typeof(float))
            {
                // Floats are widened to double and written with the invariant culture, so the
                // decimal separator is always '.'.
                _stringBuilder.Append(Convert.ToDouble(expression.Value).ToString(CultureInfo.InvariantCulture));
                return true;
            }

            if (type == typeof(decimal))
            {
                _stringBuilder.Append(Convert.ToDecimal(expression.Value).ToString(CultureInfo.InvariantCulture));
                return true;
            }

            if (type == typeof(bool))
            {
                // Written as -1 or 0, as KHKBoolean columns store it, not as "True" or "False".
                _stringBuilder.Append(Convert.ToBoolean(expression.Value) ? "-1" : "0");
                return true;
            }

            if (type == typeof(DateTime))
            {
                _stringBuilder.Append(_dialect.FormatDateLiteral((DateTime) expression.Value));
                return true;
            }

            if (type == typeof(TimeSpan))
            {
                _stringBuilder.Append(_dialect.FormatTimeLiteral((TimeSpan) expression.Value));
                return true;
            }

            // Any other value type aborts the translation with an exception.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Visits a logical expression.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <returns>Allways true.</returns>
        /// <example>
        /// Visiting Logical Expression of the form
        /// <c>(x AND y ...)</c>.
        /// </example>
        public override bool VisitLogical(LogicalOperatorExpression expression)
        {
            var first = false;

            _stringBuilder.Append("(");
            // This check runs after "(" has been appended, so the builder already holds an opening
            // parenthesis when it throws.
            if (expression == null)
            {
                throw new ArgumentNullException("expression",
                    "VisitLogical: An expression is null. The received uri query request is not valid.");
            }

            for (int i = 0; i < expression.Children.Count; i++)
            {
                // The cast assumes Children is a List<IExpression>; any other collection type
                // yields null here and throws NullReferenceException.
                IExpression expression2 = (expression.Children as List<IExpression>)[i];
                if (expression2 == null)
                {
                    throw new ArgumentNullException("expression2",
                        "An expression is null. The received uri query request is not valid.");
                }
                if (first)
                {
                    _stringBuilder.Append(" ").Append(expression.Operator).Append(" ");
                }
                else
                {
                    first = true;
                }

                // A child that was rewritten into a >= comparison is written back into the list,
                // which changes the caller's tree.
                this.VisitReferenced(ref expression2);
                (expression.Children as List<IExpression>)[i] = expression2;
            }

            _stringBuilder.Append(")");

            return true;
        }

        /// <summary>
        /// Visits a NOT expression.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <returns>Allways true.</returns>
        public override bool VisitNot(NotExpression expression)
        {
            // Both the whole expression and its operand are wrapped, so NOT never binds to only
            // part of the operand.
            _stringBuilder.Append("( NOT (");
            Visit(expression.Operant);
            _stringBuilder.Append("))");
            return true;
        }

        /// <summary>
        /// Visits an order expression.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <returns>Allways true.</returns>
        public override bool VisitOrder(OrderExpression expression)
        {
            Visit(expression.Field);
            _stringBuilder.Append(expression.Descending
                ? " desc"
                : " asc");
            return true;
        }

        /// <summary>
        /// Visits a Parameter expression.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <returns>Allways true.</returns>
        /// <example>
        /// Visiting Parameter Expression of the form
        /// <c>?PARAM</c>.
        /// </example>
        public override bool VisitParameter(ParameterExpression expression)
        {
            // The name goes through the formatting delegate, "?" + name unless the constructor
            // received another one, so parameter syntax can match the provider.
            _stringBuilder.Append(_formatParameterInSql(expression.Name));
            return true;
        }

        /// <summary>
        /// Visits a parantheses expression.
        /// </summary>
        /// <param name="expression">The visitors expression tree.</param>
        /// <returns>Allways true.</returns>
        /// <example>
        /// Visiting Parentheses Expressions of the form
        /// <c>(x ...)</c>.
        /// </example>
        public override bool VisitParantheses(ParanthesesExpression expression)
        {
            _stringBuilder.Append("(");
            Visit(expression.Operant);
            _stringBuilder.Append(")");
            return true;
        }
    }
}
