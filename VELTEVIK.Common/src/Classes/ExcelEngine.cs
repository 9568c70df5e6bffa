/*
 * Writes a workbook with ClosedXML through a one-based row and column cursor. AddSheet must be
 * called first, because Add, SetValue, Range and AdjustWidth all act on the most recently added
 * sheet. NextRow, Row, NextColumn and Column move the cursor, and each cell address is built in A1
 * form from the column number. The workbook can then be saved to a file or written to a given
 * stream.
 */
using System;
using VELTEVIK.Types;
using ClosedXML.Excel;
using System.IO;

namespace VELTEVIK.Common.Classes
{
    public class ExcelEngine
    {
        private XLWorkbook tExcel = new XLWorkbook();
        private IXLWorksheet tWorkSheet;

        /// <summary>
        /// Cursor position, both one-based; writes go to the cell at this position.
        /// </summary>
        public int CurrentRow = 1;
        public int CurrentColumns = 1;

        /// <summary>
        /// Set by Range, so callers can then format that block of cells.
        /// </summary>
        public IXLRange CurrentRange;

        /// <summary>
        /// A sheet name holds at most 31 characters and none of / \ ? * : [ ], so a longer
        /// caption is cut and those characters become "_".
        /// </summary>
        public void AddSheet(string Caption)
        {
            if (Caption.Length > 31) Caption = Caption.Substring(0, 31);
            tWorkSheet = tExcel.Worksheets.Add(Caption.Replace(@"/", @"_").Replace(@"\", @"_").Replace(@"?", @"_").Replace(@"*", @"_").Replace(@":", @"_").Replace(@"[", @"_").Replace(@"]", @"_"));
        }

        public void Add(object value)
        {
            string Columns = IntConvertToExcelHeadLine(CurrentColumns);
            tWorkSheet.Cell(Columns + CurrentRow.ToString()).Value = value;
        }

        public void SetValue(object value)
        {
            string Columns = IntConvertToExcelHeadLine(CurrentColumns);
            tWorkSheet.Cell(Columns + CurrentRow.ToString()).SetValue(value);
        }

        /// <summary>
        /// For example, Range(1, 1, 2, 3) selects "A1:C2".
        /// </summary>
        public void Range(int Row1, int Column1, int Row2, int Column2)
        {
            string Column1_String = IntConvertToExcelHeadLine(Column1);
            string Column2_String = IntConvertToExcelHeadLine(Column2);

            CurrentRange = tWorkSheet.Range(Column1_String + Row1.ToString() + ":" + Column2_String + Row2.ToString());
        }

		public bool NextRow()
		{
            // 1048576 is Excel's row limit. At that row the cursor stays put and false is
            // returned. Moving to the next row also resets the column to 1.
            if (CurrentRow < 1048576)
            {
                CurrentRow++;
                CurrentColumns = 1;
                return true;
            }
            else
                return false;
		}

        public bool NextColumn()
        {
            // No upper bound is checked here, so this always returns true.
            CurrentColumns++;
            return true;
        }

        public bool Row(int row)
        {
            // Only row numbers below 1048576 are accepted; any other number returns false and
            // leaves the cursor where it is.
            if (row < 1048576)
            {
                CurrentRow = row;
                return true;
            }
            else
                return false;
        }

        public bool Column(int column)
        {
            CurrentColumns = column;
            return true;
        }

        public void AdjustWidth()
        {
            tWorkSheet.Columns().AdjustToContents();
        }

        public void Save(string FilePath, string FileName)
        {
            // FilePath is joined to the name by plain concatenation, so it needs its trailing
            // separator.
            FileName = FileName.Replace("<", "_").Replace(">", "_").Replace("?", "_").Replace("[", "_").Replace("]", "_").Replace(":", "_").Replace("|", "_").Replace("*", "_");

            FileStream xlsFile = new FileStream(FilePath + FileName, FileMode.Create);

            tExcel.SaveAs(xlsFile);
            xlsFile.Close();
        }

		public void SaveAsStream(Stream _Stream)
		{
			tExcel.SaveAs(_Stream);
		}

        /// <summary>
        /// Converts a column number to Excel's letters in base 26 with no zero digit. A remainder
        /// of 0 stands for "Z" and borrows one from the quotient. For 28, DivRem gives 1 remainder
        /// 2, so "B", then 1 becomes "A", giving "AB". For 52 it gives 2 remainder 0, which becomes
        /// 1 and "Z", giving "AZ". For 702 it gives 26 and "Z", giving "ZZ".
        /// </summary>
        private string IntConvertToExcelHeadLine(int colNumber)
        {
            string HeadLine = "";
            int Remainder = 0;
            while (colNumber > 26)
            {
                colNumber = Math.DivRem(colNumber, 26, out Remainder);
                if (Remainder == 0)
                {
                    colNumber--;
                    Remainder = 26;
                }
                HeadLine = ((char)(Remainder + 64)).ToString() + HeadLine;
            }
            HeadLine = ((char)(colNumber + 64)).ToString() + HeadLine;
            return HeadLine;
        }
    }
}
