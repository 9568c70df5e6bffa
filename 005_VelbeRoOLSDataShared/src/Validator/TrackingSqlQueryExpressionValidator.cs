using System;
using System.Text;
using Sagede.Core.Expressions;
using Sagede.Shared.Data.Provider;

namespace VelbeRo.OL.SData.Shared.Validator
{
    /// <summary>
    /// Carries the same fields as a validation result, plus the tracking synchronization version.
    /// </summary>
    public class TrackingSqlValidatorResult : SqlValidatorResult
    {
        public bool HasTrackingLastSynchronizationVersion { get; set; }

        public int LastSynchronizationVersion { get; set; }
    }

    /// <summary>
    /// The validator for tracking resources. The first comparison on LAST_SYNCHRONIZATION_VERSION is
    /// rewritten in the tree itself to "SYS_CHANGE_VERSION &gt;= value" (the column of CHANGETABLE),
    /// and its integer value is kept as the version that fills the data source's
    /// $[LAST_SYNCHRONIZATION_VERSION] placeholder.
    /// </summary>
    public class TrackingSqlQueryExpressionValidator : SqlQueryExpressionValidator
    {
        private bool _hasLastSynchronizationVersion;
        private bool _hasVisitedLastSynchronizationVersion;
        private int _lastSynchronizationVersion = -1;

        public TrackingSqlQueryExpressionValidator(StringBuilder stringBuilder, SqlDialect dialect, Func<string, string> formatParameterInSql)
            : base(stringBuilder, dialect, formatParameterInSql)
        {
        }

        public static new TrackingSqlValidatorResult ValidateAndGetSqlString(IExpression expression, SqlDialect dialect, Func<string, string> formatParameterInSql = null)
        {
            var stringBuilder = new StringBuilder();
            var result = new TrackingSqlValidatorResult();
            try
            {
                var validator = new TrackingSqlQueryExpressionValidator(stringBuilder, dialect, formatParameterInSql);
                result.IsValid = validator.VisitReferenced(ref expression);
                result.SqlResult = stringBuilder.ToString();
                result.HasTrackingLastSynchronizationVersion = validator._hasLastSynchronizationVersion;
                result.LastSynchronizationVersion = validator._lastSynchronizationVersion;
            }
            catch (Exception exc)
            {
                result.SqlResult = stringBuilder.ToString();
                result.ErrorMessage = exc.Message;
                result.InternalException = exc;
            }

            return result;
        }

        public override string GetSqlString(IExpression expression)
        {
            var stringBuilder = new StringBuilder();
            new TrackingSqlQueryExpressionValidator(stringBuilder, _dialect, _formatParameterInSql).Visit(expression);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Visits the expression and, when it is the version comparison, replaces it by its "&gt;=" form.
        /// </summary>
        public bool VisitReferenced(ref IExpression expression)
        {
            if (expression is BinaryOperatorExpression binaryOperatorExpression)
            {
                var before = _hasVisitedLastSynchronizationVersion;
                VisitBinaryOperator(binaryOperatorExpression);
                if (!before && _hasVisitedLastSynchronizationVersion)
                {
                    expression = new GreaterThanOrEqualExpression(binaryOperatorExpression.Left, binaryOperatorExpression.Right);
                }

                return true;
            }

            return Visit(expression);
        }

        public override bool VisitBinaryOperator(BinaryOperatorExpression expression)
        {
            _stringBuilder.Append("(");
            Visit(expression.Left);
            var isVersion = _hasLastSynchronizationVersion && !_hasVisitedLastSynchronizationVersion;
            _stringBuilder.Append(" ").Append(isVersion ? ">=" : expression.Operator).Append(" ");
            Visit(expression.Right);
            _stringBuilder.Append(")");
            if (isVersion)
            {
                _hasVisitedLastSynchronizationVersion = true;
            }

            return true;
        }

        public override bool VisitField(FieldExpression expression)
        {
            if (expression.LiteralExpression == null && expression.Name.ToUpper().Equals("LAST_SYNCHRONIZATION_VERSION"))
            {
                _hasLastSynchronizationVersion = true;
                expression.Name = "SYS_CHANGE_VERSION";
            }

            return base.VisitField(expression);
        }

        public override bool VisitLiteral(LiteralExpression expression)
        {
            if (_hasLastSynchronizationVersion && !_hasVisitedLastSynchronizationVersion && expression.Value != null
                && (expression.ValueType == typeof(int) || expression.ValueType == typeof(long)))
            {
                _lastSynchronizationVersion = Convert.ToInt32(expression.Value);
            }

            return base.VisitLiteral(expression);
        }

        protected override void VisitChild(LogicalOperatorExpression expression, int index)
        {
            var child = expression.Children[index];
            VisitReferenced(ref child);
            expression.Children[index] = child;
        }
    }
}
