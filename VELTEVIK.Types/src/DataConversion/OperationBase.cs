using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Data;

namespace VELTEVIK.Types.DataConversion
{
    /// <summary>
    /// Class for defining operations on single packets of data
    /// </summary>
    [Serializable]
    public class OperationBase
    {

        #region Public properties

        /// <summary>
        /// Gets or sets the name for this operation.
        /// </summary>
        /// <value>The name for this operation.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the order/sequence of the operation.
        /// </summary>
        /// <value>The order/sequence of the operation.</value>
        public Int32 Order { get; set; }
        
        /// <summary>
        /// Gets or sets the operationtype, defining the concrete use.
        /// </summary>
        /// <value>The operationtupe.</value>
        public OperationTypes OperationType { get; set; }
        
        /// <summary>
        /// Gets or sets the log method.
        /// </summary>
        /// <value>The log method.</value>
        [XmlIgnore]
        public Delegates.VoidDelegate<Const.MessageLevels, string, VeltevikObject> LogMethod;

        /// <summary>
        /// Gets or sets the data to work with.
        /// </summary>
        /// <value>The data to work with.</value>
        [XmlIgnore]
        public DataTable Data { get; set; }

        /// <summary>
        /// Gets or sets the target columns for this operation.
        /// </summary>
        /// <value>The target columns for this operation.</value>
        public List<VeltevikSchemaColumn> TargetColumns { get; set; }

        /// <summary>
        /// Gets or sets the resulting columns of this operation.
        /// </summary>
        /// <value>The result columns of this operation.</value>
        public List<VeltevikSchemaColumn> NewOutputColumns { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>The source.</value>
        [XmlIgnore]
        public ConnectionBase Source { get; set; }

        /// <summary>
        /// Gets or sets the target.
        /// </summary>
        /// <value>The target.</value>
        [XmlIgnore]
        public ConnectionBase Target { get; set; }
        #endregion

        #region Virtual routines

        /// <summary>
        /// Gets the configuration control.
        /// </summary>
        /// <returns>The control for configuring the operation</returns>
        public virtual OperationControl GetConfigControl()
        {
            // Subclasses that provide a configuration control must override this.
            throw new NotImplementedException();
        }

        
        /// <summary>
        /// Executes this instance.
        /// </summary>
        public virtual void Execute()
        {
            // Each concrete operation must override this; the base operation has no behaviour.
            throw new NotImplementedException();
        }
        #endregion

        #region Method OnMessage
        /// <summary>
        /// send a message to the event log
        /// </summary>
        /// <param name="level">the type of this message.</param>
        /// <param name="message">the message.</param>
        public void OnMessage(Const.MessageLevels level, string message)
        {
            // Without a log method, messages are silently dropped. The sender argument is always
            // null.
            if (LogMethod != null)
                LogMethod(level, message, null );
        }
        #endregion

        #region Method: OnExecuteError
        /// <summary>
        /// Handles the exception thrown in an operation.
        /// </summary>
        /// <param name="Exp">The exp.</param>
        /// <param name="Row">The row.</param>
        public void OnExecuteError(Exception Exp, DataRow Row)
        {
            // The row values are joined with commas, so a row of 1, "abc" and null reads "1, abc,
            // ".
            string rowDetail = string.Join(", ", Row.ItemArray);
            StringBuilder sb = new StringBuilder();
            // The German heading reads "error in" followed by the operation name, and "Daten"
            // labels the row data.
            sb.AppendLine("Fehler in '" + Name + "':");
            sb.AppendLine(VeltevikUtils.FormatException(Exp));
            sb.AppendLine("Daten:");
            sb.Append(rowDetail);
            // Always throws. The new exception carries only formatted text, and the original is
            // not kept as the inner exception.
            Exception e = new Exception(sb.ToString());
            throw e;
        }
        #endregion
    }
}
