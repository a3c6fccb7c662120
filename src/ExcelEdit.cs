/*
 * Wraps one EPPlus package per instance: Create or Open sets the package and the public wb, each
 * cell method then goes through wb, and Save followed by Close ends the edit. Sheets are looked up
 * by name, and cells by a row and column counted from 1. Excel2DataTable instead reads through the
 * NPOI sheet that ExcelHelper.ReadExcelX returns, into a DataTable counted from 0, and
 * DataTable2Excel writes such a table back through SetCellStr, shifting each index by one.
 */
using System.Data;
using System.IO;
using OfficeOpenXml;

namespace excel2lua
{
    /// <summary>
    /// The workbook that e2l and l2e edit, with Excel's object model (sheets, rows and columns
    /// from 1). It reads and writes .xlsx files through EPPlus, so no Excel has to run.
    /// </summary>
    class ExcelEdit
    {
        /// <summary>
        /// Kept so that Save and Close act on the package that Create or Open made; until one of
        /// those runs it is null.
        /// </summary>
        private ExcelPackage package;
        public ExcelWorkbook wb;

        public void Create()
        {
            package = new ExcelPackage();
            wb = package.Workbook;
        }

        public void Open(string path)
        {
            package = new ExcelPackage(new FileInfo(path));
            wb = package.Workbook;
        }

        /// <summary>
        /// Uses its own package and disposes it, leaving package and wb untouched, so the new file
        /// must still be opened with Open before it is edited.
        /// </summary>
        public void CreateExcelFile(string path)
        {
            using (ExcelPackage p = new ExcelPackage())
            {
                p.Workbook.Worksheets.Add("Sheet1");
                p.SaveAs(new FileInfo(path));
            }
        }

        public void AddSheet(string name)
        {
            wb.Worksheets.Add(name);
        }

        /// <summary>
        /// Writing a null text clears the cell, which is what DataTable2Excel passes for values
        /// that are not strings.
        /// </summary>
        public void SetCellStr(string sheet, int row, int col, string text)
        {
            wb.Worksheets[sheet].Cells[row, col].Value = text;
        }

        /// <summary>
        /// Text is the cell's formatted display text rather than its raw Value.
        /// </summary>
        public string GetCellStr(string sheet, int row, int col)
        {
            return wb.Worksheets[sheet].Cells[row, col].Text;
        }

        /// <summary>
        /// Dimension is null on a sheet with no cells, so that case gives 0; otherwise blank rows
        /// above the last used one still count, and cells in rows 1 and 6 only give 6.
        /// </summary>
        public int rowcount(string sheet)
        {
            ExcelAddressBase used = wb.Worksheets[sheet].Dimension;
            return used == null ? 0 : used.End.Row;
        }

        public void Save()
        {
            package.Save();
        }

        /// <summary>
        /// Dispose does not save, so changes made since the last Save are lost, and every cell
        /// method fails until Create or Open runs again.
        /// </summary>
        public void Close()
        {
            package.Dispose();
            wb = null;
        }

        // DataTable row r and column c are sheet row r+1 and column c+1.
        public void Excel2DataTable(string path, string sheetName, DataTable dt)
        {
            NPOI.SS.UserModel.ISheet sheet = ExcelHelper.ReadExcelX(path, sheetName);
            // At least three columns exist even when the sheet is empty or every row is shorter.
            while (dt.Columns.Count < 3)
            {
                dt.Columns.Add();
            }
            // LastRowNum is the index of the last row, so the loop runs up to and including it; a
            // row with no record (GetRow gives null) still adds an empty DataRow, which keeps
            // DataTable row r on sheet row r+1.
            for (int r = 0; r <= sheet.LastRowNum; r++)
            {
                NPOI.SS.UserModel.IRow row = sheet.GetRow(r);
                // LastCellNum is one past the last cell's index, so a row with cells in A and E
                // has 5 and widens the table to five columns.
                while (row != null && dt.Columns.Count < row.LastCellNum)
                {
                    dt.Columns.Add();
                }
                DataRow dataRow = dt.NewRow();
                for (int c = 0; row != null && c < row.LastCellNum; c++)
                {
                    // A missing cell leaves DBNull in its column.
                    if (row.GetCell(c) != null)
                    {
                        dataRow[c] = row.GetCell(c).ToString();
                    }
                }
                dt.Rows.Add(dataRow);
            }
        }

        public void DataTable2Excel(string path, string sheetName, DataTable dt)
        {
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                for (int c = 0; c < dt.Columns.Count; c++)
                {
                    // The as cast turns DBNull and any value that is not a string into null, which
                    // clears the cell; nothing is saved here, so Save must follow.
                    SetCellStr(sheetName, r + 1, c + 1, dt.Rows[r][c] as string);
                }
            }
        }
    }
}
