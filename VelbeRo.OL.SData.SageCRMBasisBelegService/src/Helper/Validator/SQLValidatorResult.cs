/*
 * Holds the outcome of an SQL validation: the resulting SQL, a validity flag, an error message and
 * any caught exception.
 */
using System;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.Validator
{
    public class SQLValidatorResult
    {

        public string SqlResult { get; set; }

        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
        public Exception InternalException { get; set; }

    }
}
