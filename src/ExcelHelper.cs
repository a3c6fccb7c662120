/*
 * Loads .xlsx workbooks with NPOI to return the first sheet as a DataTable, a sheet by name, or
 * all sheet names. Each method builds the workbook inside a using block, so the file is closed
 * before any sheet is read.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace excel2lua
{
  class ExcelHelper
  {
    public static DataTable ReadExcelX(string path)
    {
      DataTable dt = new DataTable();

      NPOI.XSSF.UserModel.XSSFWorkbook wk;
      using (var x = new FileStream(path, FileMode.Open, FileAccess.Read))
      {
        wk = new NPOI.XSSF.UserModel.XSSFWorkbook(x);
      }

      NPOI.SS.UserModel.ISheet sheet = wk.GetSheetAt(0);
      int cNum;
      #region 列
      sheet.GetRowEnumerator();

      // Row 0 supplies the column names; LastCellNum is one past the last cell index, so cells
      // 0..2 give cNum 3 and three columns.
      NPOI.SS.UserModel.IRow row = sheet.GetRow(0);
      cNum = row.LastCellNum;//单行总列数
      for (int j = 0; j < cNum; j++)
      {
        NPOI.SS.UserModel.ICell cell = row.GetCell(j);
        dt.Columns.Add(cell == null ? "" : cell.ToString());
      }
      #endregion

      #region 行  
      // The header row is read again here, so it also becomes the table's first data row.
      for (int i = sheet.FirstRowNum; i <= sheet.LastRowNum; i++)
      {
        NPOI.SS.UserModel.IRow rows = sheet.GetRow(i);

        DataRow dataRow = dt.NewRow();
        // FirstCellNum is -1 for a row without cells, leaving its DataRow empty; cells at or past
        // cNum are dropped.
        if (rows != null && rows.FirstCellNum >= 0)
        {
          for (int j = rows.FirstCellNum; j < cNum; ++j)
          {
            if (rows.GetCell(j) != null)
            {
              dataRow[j] = rows.GetCell(j).ToString();
            }
          }
        }
        dt.Rows.Add(dataRow);
      }
      #endregion

      return dt;
    }

    public static NPOI.SS.UserModel.ISheet ReadExcelX(string path, string sheetName)
    {
      NPOI.XSSF.UserModel.XSSFWorkbook wk;
      using (var x = new FileStream(path, FileMode.Open, FileAccess.Read))
      {
        wk = new NPOI.XSSF.UserModel.XSSFWorkbook(x);
      }

      NPOI.SS.UserModel.ISheet sheet = wk.GetSheet(sheetName);
      return sheet;
    }

    public static List<string> GetSheetNames(string path)
    {
      List<string> ret = new List<string>();

      NPOI.XSSF.UserModel.XSSFWorkbook wk;
      using (var x = new FileStream(path, FileMode.Open, FileAccess.Read))
      {
        wk = new NPOI.XSSF.UserModel.XSSFWorkbook(x);
      }

      for (int i = 0; i < wk.NumberOfSheets; i++)
      {
        ret.Add(wk.GetSheetName(i));
      }
      return ret;
    }
  }
}
