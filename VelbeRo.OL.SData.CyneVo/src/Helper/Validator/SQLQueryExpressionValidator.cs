/*
 * Turns a query expression tree into SQL text for a given SqlDialect by walking it with an
 * ExpressionVisitor and appending each node's SQL to one StringBuilder. The static GetSqlString
 * and ValidateAndGetSqlString build a fresh builder and visitor per call; the latter also catches
 * any exception and keeps the SQL written so far along with the error. Visit sends each node to
 * its Visit* override, which appends its own text and recurses into child nodes in output order,
 * so the order of Append and Visit calls is the order of the SQL. Identifiers, string, date and
 * time literals, LIKE patterns and functions are formatted by the dialect, while parameter names
 * go through a replaceable formatter.
 */
using System;
using System.Globalization;
using Sagede.Shared.Data.Provider;
using System.Linq;

namespace VelbeRo.OL.SData.CyneVo.Helper.Validator
{
    using Sagede.Core.Expressions;
    using System.Text;

    /// <summary>
    /// Nested Visit calls ignore return values; every override shown returns true or throws, so the
    /// result matters only at the top-level call.
    /// </summary>
    public class SqlQueryExpressionValidator : ExpressionVisitor
    {
        /// <summary>
        /// Used when the constructor receives null for the formatter; it writes a parameter as a
        /// question mark followed by its name.
        /// </summary>
        private readonly Func<string, string> _formatParameterInSql = DefaultFormatParameterName;
        private readonly SqlDialect _dialect;
        /// <summary>
        /// Shared target of all Visit* methods. It is owned by the caller, which reads it after
        /// Visit returns. Nothing clears it, so reusing one instance keeps appending to the same
        /// text.
        /// </summary>
        private readonly StringBuilder _stringBuilder;
        
        public SqlQueryExpressionValidator(StringBuilder stringBuilder, SqlDialect dialect, Func<string, string> formatParameterInSql)
        {
            _stringBuilder = stringBuilder;
            _dialect = dialect;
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
        /// Renders a subtree into a new builder through a new visitor with the same dialect and
        /// formatter, leaving _stringBuilder untouched. VisitFunction uses this to get each
        /// argument as a separate string.
        /// </summary>
        public string GetSqlString(IExpression expression)
        {
            return GetSqlString(expression, _dialect, _formatParameterInSql);
        }

        /// <summary>
        /// Will generate the SQL string from the expression using the provided dialect.
        /// </summary>
        /// <param name="expression">The expression to get an SQL string for.</param>
        /// <param name="dialect">The dialect to format the expression in.</param>
        /// <param name="formatParameterInSql">If the SQL contains parameters, this is used to format the named parameter to the proper sql.</param>
        /// <returns>Returns an SQL string.</returns>
        public static string GetSqlString(IExpression expression, SqlDialect dialect, Func<string, string> formatParameterInSql)
        {
            StringBuilder queryBuilder = new StringBuilder();
            new SqlQueryExpressionValidator(queryBuilder, dialect, formatParameterInSql).Visit(expression);
            return queryBuilder.ToString();
        }
        /// <summary>
        /// Will generate the SQL string from the expression using the provided dialect.
        /// </summary>
        /// <param name="expression">The expression to get an SQL string for.</param>
        /// <param name="dialect">The dialect to format the expression in.</param>
        /// <param name="formatParameterInSql">If the SQL contains parameters, this is used to format the named parameter to the proper sql.</param>
        /// <returns>Returns the validation result holding the SQL string.</returns>
        public static SQLValidatorResult ValidateAndGetSqlString(IExpression expression, SqlDialect dialect, Func<string, string> formatParameterInSql)
        {
            
            StringBuilder queryBuilder = new StringBuilder();
            var sqlValidatorResult = new SQLValidatorResult();
            // Exceptions from any depth, such as the ArgumentNullException thrown for null nodes,
            // end up here instead of reaching the caller.
            try
            {
                // IsValid takes the result of the top-level Visit, which the overrides here set to
                // true on success.
                sqlValidatorResult.IsValid = new SqlQueryExpressionValidator(queryBuilder, dialect, formatParameterInSql).Visit(expression);
                sqlValidatorResult.SqlResult = queryBuilder.ToString();
            }
            catch (Exception e)
            {
                // The builder keeps whatever was appended before the throw, so SqlResult shows the
                // SQL up to the failing node; IsValid is not assigned on this path.
                sqlValidatorResult.SqlResult = queryBuilder.ToString();
                sqlValidatorResult.ErrorMessage = e.Message;
                sqlValidatorResult.InternalException = e;
            }
            return sqlValidatorResult;
        }
        #region Visitors

        public override bool Visit(IExpression expression)
        {
            // Any null child reached through the recursion lands here, so this check covers null
            // operands of every node type that calls Visit.
            if (expression == null)
            {
                throw new ArgumentNullException("expression",
                    "Visit: An expression is null. The received uri query request is not valid.");
            }
            // Binary and logical nodes are routed straight to their overrides; every other node
            // type is dispatched by the base visitor.
            if (expression is BinaryOperatorExpression)
            {
                return VisitBinaryOperator((BinaryOperatorExpression)expression);
            }
            if (expression is LogicalOperatorExpression)
            {
                try
                {
                    return VisitLogical((LogicalOperatorExpression)expression);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            return base.Visit(expression);
        }

        /// <summary>
        /// Writes Test BETWEEN low AND high without enclosing parentheses, unlike the other
        /// predicate visitors.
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
            try
            {
                // Example: Left field Price, operator >, Right literal 5 gives (Price > 5), with
                // the field name quoted by the dialect.
                _stringBuilder.Append("(");
                Visit(expression.Left);
                _stringBuilder.Append(" ").Append(expression.Operator).Append(" ");
                Visit(expression.Right);
                _stringBuilder.Append(")");
            }
            catch (Exception)
            {
                // The catch turns a failure into a more specific error: a null Right is reported
                // before a null Left, and any other exception is rethrown unchanged. The opening
                // parenthesis and any text written before the failure stay in the builder.
                if (expression == null)
                {
                    throw new ArgumentNullException("expression",
                        "VisitBinaryOperator: An expression is null. The received uri query request is not valid.");
                }
                if (expression.Right == null)
                {
                    throw new ArgumentNullException("expression.Right",
                        "VisitBinaryOperator: An expression is null. The received uri query request is not valid.");
                }
                if (expression.Left == null)
                {
                    throw new ArgumentNullException("expression.Left",
        "VisitBinaryOperator: An expression is null. The received uri query request is not valid.");
                }
                throw;
            }
            return true;
        }

        public override bool VisitCase(CaseExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression",
                    "VisitCase An expression is null. The received uri query request is not valid.");
            }
            // The test part is optional. Without it each WHEN holds its own condition. The closing
            // END carries a space on both sides.
            _stringBuilder.Append("CASE");
            if (expression.TestPart != null)
            {
                _stringBuilder.Append(" ");
                Visit(expression.TestPart);
            }
            foreach (var casePart in expression.SwitchParts)
            {
                _stringBuilder.Append(" WHEN ");
                Visit(casePart.WhenPart);
                _stringBuilder.Append(" THEN ");
                Visit(casePart.ThenPart);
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
            if (expression == null)
            {
                throw new ArgumentNullException("expression",
                    "VisitField: An expression is null. The received uri query request is not valid.");
            }

            // A non-empty Resource is written as a quoted prefix and a dot before the column.
            if (!string.IsNullOrEmpty(expression.Resource))
            {
                _stringBuilder.Append(_dialect.QuoteIdentifier(expression.Resource));
                _stringBuilder.Append(".");
            }
            // An asterisk is written unquoted and returns early, so any alias on it is dropped.
            if (expression.Name == "*")
            {
                _stringBuilder.Append("*");
                return true;
            }
            // When a literal is attached to the field, its value is written in place of the column
            // name, and the alias still applies after it.
            if (expression.LiteralExpression == null)
            {
                _stringBuilder.Append(_dialect.QuoteIdentifier(expression.Name));
            }
            else
            {
                this.VisitLiteral(expression.LiteralExpression);
            }

            if (!string.IsNullOrEmpty(expression.Alias))
            {
                _stringBuilder.Append(" AS ").Append(_dialect.QuoteIdentifier(expression.Alias));
            }
            return true;
        }

        public override bool VisitFunction(FunctionExpression expression)
        {
            IRenderableFunctionTemplate template = _dialect.GetFunctionTemplate(expression.Name);
            // Each argument is rendered on its own through the instance GetSqlString, and the
            // template receives the list of strings to place in its own syntax.
            var args = expression.Arguments.Select(argument => GetSqlString(argument)).ToList();
            if (string.IsNullOrEmpty(expression.Alias))
            {
                template.RenderTo(_stringBuilder, args);
            }
            else
            {
                // With an alias, the rendered function is wrapped in parentheses before AS and the
                // quoted alias.
                _stringBuilder.Append("(");
                template.RenderTo(_stringBuilder, args);
                _stringBuilder.Append(") AS ").Append(_dialect.QuoteIdentifier(expression.Alias));
            }
            return true;
        }

        public override bool VisitIn(InExpression expression)
        {
            // The flag puts a comma before every argument but the first: arguments 1, 2 and 3 on
            // field Id give (Id IN (1, 2, 3)), with Id quoted. An empty list yields IN ().
            bool separatorNeeded = false;
            _stringBuilder.Append("(");
            Visit(expression.Test);
            _stringBuilder.Append(" IN (");
            foreach (var expressionArgument in expression.Arguments)
            {
                if (separatorNeeded)
                {
                    _stringBuilder.Append(", ");
                }
                else
                {
                    separatorNeeded = true;
                }
                this.Visit(expressionArgument);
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
            // The dialect formats the bare pattern first, and the % wildcards are added
            // afterwards, so they don't pass through FormatLikePattern. A Matchmode not named
            // below leaves the pattern unchanged.
            string pattern = _dialect.FormatLikePattern(expression.Pattern);
            switch (expression.Matchmode)
            {
                case LikeMatchmode.Start:
                    pattern += "%";
                    break;

                case LikeMatchmode.End:
                    pattern = "%" + pattern;
                    break;

                case LikeMatchmode.Anywhere:
                    // Example: pattern abc with Anywhere becomes %abc% before it is turned into a
                    // string literal.
                    pattern = "%" + pattern + "%";
                    break;
            }
            // The finished pattern is written as a string literal with allowEmpty false.
            pattern = this._dialect.FormatStringLiteral(pattern, false);
            _stringBuilder.Append(pattern);
           _stringBuilder.Append(")");
            return true;
        }

        public override bool VisitLiteral(LiteralExpression expression)
        {
            // A null value is written as the SQL keyword NULL, whatever its ValueType.
            if (expression.Value == null)
            {
                _stringBuilder.Append("NULL");
                return true;
            }
            // The branch is picked by the declared ValueType, and the value is converted to match
            // it.
            Type valueType = expression.ValueType;
            if (valueType == typeof(string))
            {
                // AllowEmpty from the expression is passed on to the dialect's string formatting.
                _stringBuilder.Append(
                    _dialect.FormatStringLiteral(Convert.ToString(expression.Value), expression.AllowEmpty));
                return true;
            }
            else if (((valueType == typeof(int) || valueType == typeof(uint))
                    || ((valueType == typeof(short) || valueType == typeof(ushort))
                        || (valueType == typeof(long) || valueType == typeof(ulong)))))
            {
                // Every integer type, including long and ulong, is converted to decimal, which holds
                // the full range of each, and written with the invariant culture.
                _stringBuilder.Append(Convert.ToDecimal(expression.Value).ToString(CultureInfo.InvariantCulture));
                return true;
            }
            else if (valueType == typeof(double) || valueType == typeof(float))
            {
                // Float is widened to double and written with the invariant culture, so 1.5 stays
                // 1.5 with a point under any thread culture.
                _stringBuilder.Append(Convert.ToDouble(expression.Value).ToString(CultureInfo.InvariantCulture));
                return true;
            }
            else if (valueType == typeof(decimal))
            {
                _stringBuilder.Append(Convert.ToDecimal(expression.Value).ToString(CultureInfo.InvariantCulture));
                return true;
            }
            else if (valueType == typeof(bool))
            {
                // Written as -1 or 0, as KHKBoolean columns store it, not as the text True or False.
                _stringBuilder.Append(Convert.ToBoolean(expression.Value) ? "-1" : "0");
                return true;
            }
            else if (valueType == typeof(DateTime))
            {
                // Dates and times use the dialect's own literal formats.
                _stringBuilder.Append(_dialect.FormatDateLiteral((DateTime)expression.Value));
                return true;
            }
            else if (valueType != typeof(TimeSpan))
            {
                // Any ValueType not matched so far and not TimeSpan, such as byte, char or Guid,
                // ends here; TimeSpan falls through to the time literal below.
                throw new NotImplementedException();
            }
            _stringBuilder.Append(_dialect.FormatTimeLiteral((TimeSpan)expression.Value));
            return true;
        }

        public override bool VisitLogical(LogicalOperatorExpression expression)
        {
            bool atLeastOne = false;
            // The opening parenthesis is appended before the null check, so a null node leaves it
            // in the builder that ValidateAndGetSqlString reports.
            _stringBuilder.Append("(");
            if (expression == null)
            {
                throw new ArgumentNullException("expression",
                    "VisitLogical: An expression is null. The received uri query request is not valid.");
            }
            foreach (IExpression expression2 in expression.Children)
            {
                // A null child throws here rather than through Visit, naming expression2 as the
                // parameter.
                if (expression2 == null)
                {
                    throw new ArgumentNullException("expression2",
                        "An expression is null. The received uri query request is not valid.");
                }
                // The operator goes only between children: children a, b and c with AND give (a
                // AND b AND c), one child gives (a), and none gives ().
                if (atLeastOne)
                {
                    _stringBuilder.Append(" ").Append(expression.Operator).Append(" ");
                }
                else
                {
                    atLeastOne = true;
                }
                this.Visit(expression2);
            }
            _stringBuilder.Append(")");
            return true;
        }

        public override bool VisitNot(NotExpression expression)
        {
            // Both the NOT and its operand are parenthesized, so a binary operand gives ( NOT
            // ((Price > 5))).
            _stringBuilder.Append("( NOT (");
            Visit(expression.Operant);
            _stringBuilder.Append("))");
            return true;
        }

        public override bool VisitOrder(OrderExpression expression)
        {
            this.Visit(expression.Field);
            // The direction is written in lower case after the field.
            _stringBuilder.Append(expression.Descending ? " desc" : " asc");
            return true;
        }

        public override bool VisitParameter(ParameterExpression expression)
        {
            // With the default formatter a parameter named id becomes ?id; a formatter passed to
            // the constructor replaces this.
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

        #endregion
    }
}
