/*
 * Holds the outcome of an SQL validation as four independently settable properties; nothing here
 * keeps IsValid, ErrorMessage and InternalException consistent.
 */
using System;

namespace VelbeRo.OL.SData.CyneVo.Helper.Validator
{
    public class SQLValidatorResult
    {
        //---------------------------------------------------------------------

        #region Public Properties

        public string SqlResult { get; set; }

        public bool IsValid { get; set; }

        public string ErrorMessage { get; set; }

        public Exception InternalException { get; set; }

        #endregion
    }
}
