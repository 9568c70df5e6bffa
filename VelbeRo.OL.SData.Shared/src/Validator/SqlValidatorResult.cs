/*
 * Carries the outcome of a SQL validation: the generated SQL text, a validity flag and any error
 * details.
 */
using System;

namespace VelbeRo.OL.SData.Shared.Validator
{
    public class SqlValidatorResult
    {
        public string SqlResult { get; set; }
        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
        public Exception InternalException { get; set; }
    }
}
