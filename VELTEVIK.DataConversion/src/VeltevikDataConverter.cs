/*
 * Runs an ordered list of transformation steps over one shared DataTable and keeps their Order
 * numbers consistent. Run sorts the steps by Order, hands each one the shared Data, Source, Target
 * and LogMethod, and executes them one after another. An exception from a step stops the run.
 * MoveUp, MoveDown and ReOrder edit Order values, and GetNewColumns collects the columns added by
 * steps before a given position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.DataConversion
{
    public class VeltevikDataConverter
    {
        #region Properties

        public List<OperationBase> Steps { get; set; }

        public DataTable Data { get; set; }

        public VoidDelegate<MessageLevels, string, VeltevikObject> LogMethod;

        public List<VeltevikSchemaColumn> InputColumns { get; set; }

        /// <summary>
        /// This is the next free order only while orders run 1..n, as ReOrder leaves them.
        /// </summary>
        public int NextOrder { get { return Steps.Count + 1; } }

        public ConnectionBase Source { get; set; }

        public ConnectionBase Target { get; set; }

        #endregion

        #region Constructors

        public VeltevikDataConverter()
        {
            Steps = new List<OperationBase>();
            InputColumns = new List<VeltevikSchemaColumn>();
        }

        /// <summary>
        /// Keeps the caller's list and sorts it in place, so the caller sees the new order.
        /// </summary>
        public VeltevikDataConverter(List<OperationBase> _Steps)
        {
            Steps = _Steps;
            Steps.Sort(CompareOperationByOrder);
            InputColumns = new List<VeltevikSchemaColumn>();
        }

        public VeltevikDataConverter(List<OperationBase> _Steps, List<VeltevikSchemaColumn> _InputColumns)
        {
            Steps = _Steps;
            InputColumns = _InputColumns;
            Steps.Sort(CompareOperationByOrder);
        }

        #endregion

        #region Hilfsfunktionen

        public void OnMessage(MessageLevels level, string message)
        {
            if (LogMethod != null)
                LogMethod(level, message, null);
        }

        #endregion

        #region Spalten

        public List<VeltevikSchemaColumn> GetNewColumns()
        {
            return GetNewColumns(Steps.Count + 1);
        }

        /// <summary>
        /// Collects columns from steps whose Order is below Index, keeping the first column seen
        /// per name in Steps order; e.g. Index 3 covers steps 1 and 2. The parameterless overload
        /// passes Count+1, which takes every step when orders are 1..n.
        /// </summary>
        public List<VeltevikSchemaColumn> GetNewColumns(int Index)
        {
            List<VeltevikSchemaColumn> newColumns = new List<VeltevikSchemaColumn>();
            foreach (OperationBase operation in Steps)
            {
                if (operation.Order < Index)
                {

                    foreach (VeltevikSchemaColumn OutputColumn in operation.NewOutputColumns)
                    {
                        if (newColumns.Find(c => c.Name == OutputColumn.Name) == null)
                            newColumns.Add(OutputColumn);
                    }
                }
            }

            return newColumns;
        }

        #endregion

        /// <summary>
        /// Ascending by Order; List.Sort is not stable, so steps with equal Order may change
        /// places.
        /// </summary>
        private static int CompareOperationByOrder(OperationBase x, OperationBase y)
        {
            if (x.Order > y.Order)
            {
                return 1;
            }
            if (x.Order < y.Order)
            {
                return -1;
            }

            return 0;
        }

        #region Run

        /// <summary>
        /// Every step gets the same DataTable reference, so later steps see the changes of earlier
        /// ones.
        /// </summary>
        public void Run()
        {
            Steps.Sort(CompareOperationByOrder);

            for (int j = 0; j < Steps.Count; j++)
            {
                OnMessage(MessageLevels.Feedback, string.Format(GlobalLocalizedStrings.Localize("MSG_ProcessTransformationStep"), Steps[j].Name));
                Steps[j].LogMethod = LogMethod;
                Steps[j].Data = Data;
                Steps[j].Source = Source;
                Steps[j].Target = Target;
                Steps[j].Execute();
            }
        }

        #endregion

        #region OperationStep
        /// <summary>
        /// Swaps Order with the step one lower, moving it earlier in Run. Nothing happens unless
        /// both orders exist exactly, e.g. when called for Order 1.
        /// </summary>
        public void MoveDown(int currentOrder)
        {
            int newOrder = currentOrder - 1;
            int currentIndex = Steps.FindIndex(item => item.Order == currentOrder);
            int idx = Steps.FindIndex(item => item.Order == newOrder);

            if ((currentIndex != -1) && (idx != -1))
            {
                Steps[currentIndex].Order = newOrder;
                Steps[idx].Order = currentOrder;
                Steps.Sort(CompareOperationByOrder);
            }

        }

        /// <summary>
        /// Mirrors MoveDown: swaps with Order+1, moving the step later.
        /// </summary>
        public void MoveUp(int currentOrder)
        {
            int newOrder = currentOrder + 1;
            int currentIndex = Steps.FindIndex(item => item.Order == currentOrder);
            int idx = Steps.FindIndex(item => item.Order == newOrder);

            if ((currentIndex != -1) && (idx != -1))
            {
                Steps[currentIndex].Order = newOrder;
                Steps[idx].Order = currentOrder;
                Steps.Sort(CompareOperationByOrder);
            }
        }

        /// <summary>
        /// Renumbers 1..n in the current sort order, closing gaps and separating equal orders.
        /// </summary>
        public void ReOrder()
        {
            Steps.Sort(CompareOperationByOrder);
            for (int j = 0; j < Steps.Count; j++)
                Steps[j].Order = j + 1;
        }
        #endregion


    }
}
