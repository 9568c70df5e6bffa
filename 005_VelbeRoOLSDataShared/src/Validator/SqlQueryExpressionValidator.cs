using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Sagede.Core.Expressions;
using Sagede.Shared.Data.Provider;

namespace VelbeRo.OL.SData.Shared.Validator
{
    /// <summary>
    /// Holds the generated SQL, a validity flag and the error details of one translation.
    /// </summary>
    public class SqlValidatorResult
    {
        public string SqlResult { get; set; }
        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
        public Exception InternalException { get; set; }
    }

    /// <summary>
    /// Turns a query expression tree into SQL text. Each Visit returns true on success and reports
    /// problems (null parts, literal types it cannot write) by throwing, which ValidateAndGetSqlString
    /// turns into an invalid result.
    /// </summary>
    public class SqlQueryExpressionValidator : ExpressionVisitor
    {
        protected readonly SqlDialect _dialect;
        protected readonly StringBuilder _stringBuilder;
        protected readonly Func<string, string> _formatParameterInSql = name => "?" + name;

        public SqlQueryExpressionValidator(StringBuilder stringBuilder, SqlDialect dialect, Func<string, string> formatParameterInSql)
        {
            _stringBuilder = stringBuilder;
            _dialect = dialect;
            if (formatParameterInSql != null)
            {
                _formatParameterInSql = formatParameterInSql;
            }
        }

        public virtual string GetSqlString(IExpression expression)
        {
            var stringBuilder = new StringBuilder();
            new SqlQueryExpressionValidator(stringBuilder, _dialect, _formatParameterInSql).Visit(expression);
            return stringBuilder.ToString();
        }

        public static SqlValidatorResult ValidateAndGetSqlString(IExpression expression, SqlDialect dialect, Func<string, string> formatParameterInSql = null)
        {
            var stringBuilder = new StringBuilder();
            var result = new SqlValidatorResult();
            try
            {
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

        protected static Exception NullExpression(string name, string where)
        {
            return new ArgumentNullException(name, $"{where}: An expression is null. The received uri query request is not valid.");
        }

        public override bool Visit(IExpression expression)
        {
            if (expression == null)
            {
                throw NullExpression("expression", nameof(Visit));
            }

            if (expression is BinaryOperatorExpression binaryOperatorExpression)
            {
                return VisitBinaryOperator(binaryOperatorExpression);
            }

            if (expression is LogicalOperatorExpression logicalOperatorExpression)
            {
                return VisitLogical(logicalOperatorExpression);
            }

            return base.Visit(expression);
        }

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
            WriteBinary(expression, expression.Operator);
            return true;
        }

        /// <summary>
        /// Every binary operation is parenthesised, for example (a = 1). After a failure, null operands
        /// are reported by name, right checked before left.
        /// </summary>
        protected void WriteBinary(BinaryOperatorExpression expression, string op)
        {
            try
            {
                _stringBuilder.Append("(");
                Visit(expression.Left);
                _stringBuilder.Append(" ").Append(op).Append(" ");
                Visit(expression.Right);
                _stringBuilder.Append(")");
            }
            catch (Exception)
            {
                if (expression.Right == null)
                {
                    throw NullExpression("expression.Right", nameof(VisitBinaryOperator));
                }

                if (expression.Left == null)
                {
                    throw NullExpression("expression.Left", nameof(VisitBinaryOperator));
                }

                throw;
            }
        }

        public override bool VisitCase(CaseExpression expression)
        {
            _stringBuilder.Append("CASE");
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

        public override bool VisitField(FieldExpression expression)
        {
            if (!string.IsNullOrEmpty(expression.Resource))
            {
                _stringBuilder.Append(_dialect.QuoteIdentifier(expression.Resource)).Append(".");
            }

            // A star is emitted unquoted and returns early, so any alias is ignored.
            if (expression.Name == "*")
            {
                _stringBuilder.Append("*");
                return true;
            }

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
            var functionTemplate = _dialect.GetFunctionTemplate(expression.Name);
            var arguments = expression.Arguments.Select(GetSqlString).ToList();
            if (string.IsNullOrEmpty(expression.Alias))
            {
                functionTemplate.RenderTo(_stringBuilder, arguments);
            }
            else
            {
                _stringBuilder.Append("(");
                functionTemplate.RenderTo(_stringBuilder, arguments);
                _stringBuilder.Append(") AS ").Append(_dialect.QuoteIdentifier(expression.Alias));
            }

            return true;
        }

        public override bool VisitIn(InExpression expression)
        {
            _stringBuilder.Append("(");
            Visit(expression.Test);
            _stringBuilder.Append(" IN (");
            var first = true;
            foreach (var argument in expression.Arguments)
            {
                if (!first)
                {
                    _stringBuilder.Append(", ");
                }

                first = false;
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
            // The raw pattern is escaped first, then the wildcards are added, then it is quoted.
            var pattern = _dialect.FormatLikePattern(expression.Pattern);
            switch (expression.Matchmode)
            {
                case LikeMatchmode.Left:
                    pattern = pattern + "%";
                    break;
                case LikeMatchmode.Right:
                    pattern = "%" + pattern;
                    break;
                case LikeMatchmode.Both:
                    pattern = "%" + pattern + "%";
                    break;
            }

            _stringBuilder.Append(_dialect.FormatStringLiteral(pattern, false)).Append(")");
            return true;
        }

        public override bool VisitLiteral(LiteralExpression expression)
        {
            var value = expression.Value;
            var valueType = expression.ValueType;
            if (value == null)
            {
                _stringBuilder.Append("NULL");
            }
            else if (valueType == typeof(string))
            {
                _stringBuilder.Append(_dialect.FormatStringLiteral(Convert.ToString(value), expression.AllowEmpty));
            }
            else if (valueType == typeof(int) || valueType == typeof(uint) || valueType == typeof(short) || valueType == typeof(ushort) || valueType == typeof(long) || valueType == typeof(ulong))
            {
                _stringBuilder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (valueType == typeof(double) || valueType == typeof(float))
            {
                _stringBuilder.Append(Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture));
            }
            else if (valueType == typeof(decimal))
            {
                _stringBuilder.Append(Convert.ToDecimal(value).ToString(CultureInfo.InvariantCulture));
            }
            else if (valueType == typeof(bool))
            {
                _stringBuilder.Append(Convert.ToBoolean(value).ToString());
            }
            else if (valueType == typeof(DateTime))
            {
                _stringBuilder.Append(_dialect.FormatDateLiteral((DateTime)value));
            }
            else if (valueType == typeof(TimeSpan))
            {
                _stringBuilder.Append(_dialect.FormatTimeLiteral((TimeSpan)value));
            }
            else
            {
                // Any other value type, such as Guid, is refused.
                throw new NotImplementedException();
            }

            return true;
        }

        public override bool VisitLogical(LogicalOperatorExpression expression)
        {
            // The operator goes only between children: (a AND b); no children give ().
            _stringBuilder.Append("(");
            for (var i = 0; i < expression.Children.Count; i++)
            {
                if (expression.Children[i] == null)
                {
                    throw NullExpression("expression", nameof(VisitLogical));
                }

                if (i > 0)
                {
                    _stringBuilder.Append(" ").Append(expression.Operator).Append(" ");
                }

                VisitChild(expression, i);
            }

            _stringBuilder.Append(")");
            return true;
        }

        protected virtual void VisitChild(LogicalOperatorExpression expression, int index)
        {
            Visit(expression.Children[index]);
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
