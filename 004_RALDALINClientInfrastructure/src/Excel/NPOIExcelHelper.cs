/*
 * Converts between DataSets and Excel workbooks with NPOI. The export side writes every DataTable
 * to its own .xlsx sheet with an optional merged title row, bold column headers, widths sized from
 * the longest text and cells typed by column DataType, continuing onto extra sheets when a table
 * reaches the row limit. The import side loads a workbook, via GetWorkbook and the stream overload
 * trying .xlsx first and then .xls, and turns each sheet into a DataTable of strings whose column
 * names come from a header row, optionally trimming margin rows and columns and reading one extra
 * cell per sheet.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace RALDALIN.Client.Infrastructure.Excel
{
    public class NPOIExcelHelper
    {
        /// <summary>
        /// Creates the target folder if needed, then writes the bytes produced by the stream
        /// overload to the file, replacing any existing file.
        /// </summary>
        public static void Export(DataSet dtSource, string strHeaderText, string strFileName)
        {
            var fi = new FileInfo(strFileName);
            if (!fi.Directory.Exists)
            {
                fi.Directory.Create();
            }
            using (MemoryStream ms = Export(dtSource, strHeaderText))
            {
                using (FileStream fs = new FileStream(strFileName, FileMode.Create))
                {
                    byte[] data = ms.ToArray();
                    fs.Write(data, 0, data.Length);
                    fs.Flush();
                }
            }

        }

        public static MemoryStream Export(DataSet dataSetSource, string strHeaderText)
        {
            // The output is .xlsx content whatever file name the caller chose.
            IWorkbook workbook = new XSSFWorkbook();
            foreach (DataTable dtSource in dataSetSource.Tables)
            {
                ISheet sheet = null;
                if (!string.IsNullOrEmpty(dtSource.TableName))
                {
                    // A table with a name gets a sheet of that name; otherwise NPOI assigns a
                    // default one.
                    sheet = workbook.CreateSheet(dtSource.TableName);
                }
                else
                {
                    sheet = workbook.CreateSheet();
                }

                ICellStyle dateStyle = workbook.CreateCellStyle();
                IDataFormat format = workbook.CreateDataFormat();
                dateStyle.DataFormat = format.GetFormat("yyyy-MM-dd");


                //取得列宽
                int[] arrColWidth = new int[dtSource.Columns.Count];
                foreach (DataColumn item in dtSource.Columns)
                {
                    // Width is measured in code page 936 bytes, where a Chinese character counts
                    // as two and an ASCII character as one, starting from the column name.
                    arrColWidth[item.Ordinal] = Encoding.GetEncoding(936).GetBytes(item.ColumnName.ToString()).Length;
                }
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    for (int j = 0; j < dtSource.Columns.Count; j++)
                    {
                        // The widest text wins: a 4-byte column name with a 10-byte value leaves a
                        // width of 10 for that column.
                        int intTemp = Encoding.GetEncoding(936).GetBytes(dtSource.Rows[i][j].ToString()).Length;
                        if (intTemp > arrColWidth[j])
                        {
                            arrColWidth[j] = intTemp;
                        }
                    }
                }
                int rowIndex = 0;
                ICellStyle cs = workbook.CreateCellStyle();
                cs.Alignment = HorizontalAlignment.Left;
                foreach (DataRow row in dtSource.Rows)
                {
                    // rowIndex counts the title and header rows too; once it reaches 65535 the
                    // current sheet is full and the block below starts a new one, repeating title
                    // and headers, so each sheet ends at row index 65534.
                    if (rowIndex == 65535 || rowIndex == 0)
                    {
                        if (rowIndex != 0)
                        {
                            // Continuation sheets are created without a name, even when the table
                            // had one.
                            sheet = workbook.CreateSheet();
                        }

                        if (!string.IsNullOrEmpty(strHeaderText))
                        {
                            #region 表头及样式
                            {
                                IRow headerRow = sheet.CreateRow(0);
                                // The title row is 35 points high with a 20-point bold font,
                                // weight 700.
                                headerRow.HeightInPoints = 35;
                                headerRow.CreateCell(0).SetCellValue(strHeaderText);
                                ICellStyle headStyle = workbook.CreateCellStyle();
                                headStyle.Alignment = HorizontalAlignment.Center;
                                IFont font = workbook.CreateFont();
                                font.FontHeightInPoints = 20;
                                font.Boldweight = 700;
                                headStyle.SetFont(font);
                                headerRow.GetCell(0).CellStyle = headStyle;
                                // The title spans columns 0 to Count-1. A one-column table is not
                                // merged.
                                if (dtSource.Columns.Count > 1)
                                    sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(0, 0, 0, dtSource.Columns.Count - 1));

                            }
                            #endregion
                        }

                        #region 列头及样式
                        IRow headerRow1 = null;
                        if (!string.IsNullOrEmpty(strHeaderText))
                        {
                            // Column headers go on row 1 below a title, or on row 0 when there is
                            // no title.
                            headerRow1 = sheet.CreateRow(1);
                        }
                        else
                        {
                            headerRow1 = sheet.CreateRow(0);
                        }

                        ICellStyle headStyle1 = workbook.CreateCellStyle();
                        headStyle1.Alignment = HorizontalAlignment.Center;
                        IFont font1 = workbook.CreateFont();
                        font1.FontHeightInPoints = 10;
                        font1.Boldweight = 700;
                        headStyle1.SetFont(font1);

                        foreach (DataColumn column in dtSource.Columns)
                        {
                            headerRow1.CreateCell(column.Ordinal).SetCellValue(column.ColumnName);
                            headerRow1.GetCell(column.Ordinal).CellStyle = headStyle1;

                            //设置列宽 
                            sheet.SetColumnWidth(column.Ordinal, (arrColWidth[column.Ordinal] + 1) * 256);
                        }
                        #endregion

                        if (!string.IsNullOrEmpty(strHeaderText))
                        {
                            // Data begins after the title and header rows: row 2 with a title, row
                            // 1 without.
                            rowIndex = 2;
                        }
                        else
                        {
                            rowIndex = 1;
                        }
                    }
                    IRow dataRow = sheet.CreateRow(rowIndex); ;
                    #region 填充内容
                    foreach (DataColumn column in dtSource.Columns)
                    {
                        ICell cell = dataRow.CreateCell(column.Ordinal);
                        cell.CellStyle = cs;
                        string drValue = row[column].ToString();
                        // Written as text first, then overwritten by the type switch. Column types
                        // not listed, such as Single or Guid, keep the text.
                        cell.SetCellValue(drValue);

                        // The type's full name picks how the text is converted back; the text
                        // round-trip uses the current culture.
                        switch (column.DataType.ToString())
                        {
                            case "System.String": //字符串类型 
                                cell.SetCellValue(drValue);
                                break;
                            case "System.DateTime": //日期类型 
                                DateTime dateV;
                                // A DBNull value yields empty text, which fails to parse, so the
                                // cell holds default(DateTime) shown with the yyyy-MM-dd style.
                                DateTime.TryParse(drValue, out dateV);
                                cell.SetCellValue(dateV);
                                cell.CellStyle = dateStyle;//格式化显示 
                                break;
                            case "System.Boolean": //布尔型 
                                bool boolV = false;
                                // Text other than "True" or "False" in any letter case leaves the
                                // cell false.
                                bool.TryParse(drValue, out boolV);
                                cell.SetCellValue(boolV);
                                break;
                            case "System.Int16": //整型 
                            case "System.Int32":
                            case "System.Int64":
                            case "System.Byte":
                                long intV = 0;
                                // Values that fail to parse are written as 0.
                                long.TryParse(drValue, out intV);
                                cell.SetCellValue(intV);
                                break;
                            case "System.Decimal": //浮点型 
                            case "System.Double":
                                double doubV = 0;
                                // Decimal values are parsed through double, so they are stored
                                // with double precision.
                                double.TryParse(drValue, out doubV);
                                cell.SetCellValue(doubV);
                                break;
                            case "System.DBNull": //空值处理 
                                cell.SetCellValue("");
                                break;
                            default:
                                break;
                        }
                    }
                    #endregion
                    rowIndex++;
                }
            }
            // The workbook is fully written here; the file overload reads it with ToArray, which
            // does not depend on the stream position.
            MemoryStream ms = new MemoryStream();
            workbook.Write(ms);
            return ms;
        }

        /// <summary>
        /// Copies the whole file into memory first; FileShare.ReadWrite lets it read a file that
        /// another process still has open. The .xlsx reader is tried first and any exception falls
        /// back to the .xls reader, whose exception propagates if both fail.
        /// </summary>
        public static IWorkbook GetWorkbook(string sourcePath)
        {
            using (FileStream fs = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                MemoryStream buffer = new MemoryStream();
                fs.CopyTo(buffer);
                IWorkbook workbook;
                try
                {
                    // Each attempt gets its own MemoryStream over the copied bytes, so the second
                    // reader starts from the beginning whatever the first did to its stream.
                    workbook = new XSSFWorkbook(new MemoryStream(buffer.ToArray()));
                }
                catch (Exception ex)
                {
                    workbook = new HSSFWorkbook(new MemoryStream(buffer.ToArray()));
                }
                return workbook;
            }
        }

        /// <summary>
        /// Lets WorkbookFactory detect the format. An exception whose message mentions
        /// DimensionsRecord is rethrown as a plain Exception carrying only that message; any other
        /// exception passes through unchanged.
        /// </summary>
        public  static IWorkbook GetWorkbookV2(string sourcePath)
        {
          
                try
                {
                using (FileStream fs = new FileStream(sourcePath, FileMode.Open))
                {
                    return WorkbookFactory.Create(fs);
                }
                }
                catch (Exception ex) when (ex.Message.Contains("DimensionsRecord"))
                {
                    throw new Exception(ex.Message);
                }
        }

        /// <summary>
        /// Produces one DataTable per sheet, in sheet order, with no rows or columns skipped.
        /// </summary>
        public static DataSet ReadToDataSet(string sourcePath)
        {
            IWorkbook workbook = GetWorkbook(sourcePath);
            int numberOfSheets = workbook.NumberOfSheets;
            DataSet dataSet = new DataSet();
            for (int i = 0; i < numberOfSheets; i++)
            {
                dataSet.Tables.Add(ReadToDataTable(workbook, i));
            }
            return dataSet;
        }

        /// <summary>
        /// Reads the caller's stream to its end without disposing it and returns only the first
        /// sheet.
        /// </summary>
        public static DataTable ReadToDataTable(System.IO.Stream fileStream)
        {
            IWorkbook workbook;
            MemoryStream buffer = new MemoryStream();
            fileStream.CopyTo(buffer);
            try
            {
                workbook = new XSSFWorkbook(new MemoryStream(buffer.ToArray()));
            }
            catch (Exception ex)
            {
                workbook = new HSSFWorkbook(new MemoryStream(buffer.ToArray()));
            }
            return ReadToDataTable(workbook, 0);
        }
        /// <summary>
        /// Row 0 defines the columns: LastCellNum is one past the last cell index, so a header with
        /// cells 0 to 4 gives five columns.
        /// </summary>
        public static DataTable ReadToDataTable(IWorkbook hssfworkbook, int sheetIndex)
        {
            DataTable dt = new DataTable();
            ISheet sheet = hssfworkbook.GetSheetAt(sheetIndex);
            System.Collections.IEnumerator rows = sheet.GetRowEnumerator();

            IRow headerRow = sheet.GetRow(0);
            int cellCount = headerRow.LastCellNum;

            for (int j = 0; j < cellCount; j++)
            {
                ICell cell = headerRow.GetCell(j);
                // Names are the upper-cased header text; a missing header cell in that range
                // throws, and so does repeated header text, since DataTable column names must be
                // unique.
                dt.Columns.Add(cell.ToString().ToUpper());
            }

            // Reading stops at the first row missing from the sheet, so rows after a blank gap are
            // not returned.
            for (int i = (sheet.FirstRowNum + 1); i <= sheet.LastRowNum; i++)
            {
                IRow row = sheet.GetRow(i);
                DataRow dataRow = dt.NewRow();
                if (row == null)
                    break;
                // Cells before the row's first cell or at or beyond the header width are ignored,
                // and missing cells stay DBNull; every value is stored as the cell's display text.
                for (int j = row.FirstCellNum; j < cellCount; j++)
                {
                    if (row.GetCell(j) != null)
                        dataRow[j] = row.GetCell(j).ToString();
                }
                dt.Rows.Add(dataRow);

            }
            return dt;
        }


        /// <summary>
        /// Treats row skipFirstRows as the header and trims columns and trailing rows: with
        /// LastCellNum 10, skipLeftColumns 1 and skipRightColumns 2 the table gets sheet columns 1
        /// to 7, seven in all.
        /// </summary>
        public static DataTable ReadToDataTable(IWorkbook hssfworkbook, int sheetIndex, int skipFirstRows, int skipLastRows, int skipLeftColumns, int skipRightColumns)
        {
            DataTable dt = new DataTable();
            ISheet sheet = hssfworkbook.GetSheetAt(sheetIndex);

            IRow headerRow = sheet.GetRow(skipFirstRows);

            //取当前列数
            var cellCount = headerRow.LastCellNum - skipRightColumns;


            for (int j = skipLeftColumns; j < cellCount; j++)
            {
                ICell cell = headerRow.GetCell(j);
                dt.Columns.Add(cell.ToString().ToUpper());
            }


            // The bottom skipLastRows rows are dropped: LastRowNum 20 with skipLastRows 3 reads
            // data rows up to index 17 inclusive.
            var lastRowNum = sheet.LastRowNum - skipLastRows;

            for (int i = (skipFirstRows + 1); i <= lastRowNum; i++)
            {
                IRow row = sheet.GetRow(i);
                DataRow dataRow = dt.NewRow();
                // As in the plain overload, a missing row ends the read.
                if (row == null)
                    break;
                // newIdx shifts sheet column j to table column j - skipLeftColumns.
                var newIdx = 0;
                for (int j = skipLeftColumns; j < cellCount; j++)
                {
                    if (row.GetCell(j) != null)
                        dataRow[newIdx] = row.GetCell(j).ToString();
                    newIdx++;
                }
                dt.Rows.Add(dataRow);

            }
            return dt;
        }

        /// <summary>
        /// Same table as the margin overload, plus the text of one cell at cellLocation on the same
        /// sheet; with no location, or when that cell is missing, the value is an empty string,
        /// while a missing row throws.
        /// </summary>
        public static DataTable ReadToDataTable(IWorkbook hssfworkbook, int sheetIndex, int skipFirstRows, int skipLastRows, int skipLeftColumns, int skipRightColumns, out string cellValue, CellLocation cellLocation = null)
        {
            cellValue = "";
            var dataTable = ReadToDataTable(hssfworkbook, sheetIndex, skipFirstRows, skipLastRows, skipLeftColumns, skipRightColumns);
            ISheet sheet = hssfworkbook.GetSheetAt(sheetIndex);
            if (null != cellLocation)
            {
                cellValue = sheet.GetRow(cellLocation.rowIndex).GetCell(cellLocation.columnIndex)?.ToString() ?? "";
            }
            return dataTable;
        }


        /// <summary>
        /// Uses GetWorkbookV2 for format detection and applies the same margins to every sheet.
        /// </summary>
        public static DataSet ReadToDataSet(string sourcePath, int skipFirstRows, int skipLastRows, int skipLeftColumns, int skipRightColumns)
        {
            IWorkbook workbook = GetWorkbookV2(sourcePath);
            int numberOfSheets = workbook.NumberOfSheets;
            DataSet dataSet = new DataSet();
            for (int i = 0; i < numberOfSheets; i++)
            {
                dataSet.Tables.Add(ReadToDataTable(workbook, i, skipFirstRows, skipLastRows, skipLeftColumns, skipRightColumns));
            }
            return dataSet;
        }

        public static DataSet ReadToDataSet(string sourcePath, int skipFirstRows, int skipLastRows, int skipLeftColumns, int skipRightColumns, out List<string> cellValues, List<CellLocation> cellLocations = null)
        {
            cellValues = new List<string>();
            IWorkbook workbook = GetWorkbookV2(sourcePath);
            int numberOfSheets = workbook.NumberOfSheets;
            DataSet dataSet = new DataSet();
            // Locations are used only when there is exactly one per sheet, matched by index;
            // otherwise no cells are read and every entry is an empty string.
            var cl = cellLocations != null && numberOfSheets == cellLocations.Count;
            for (int i = 0; i < numberOfSheets; i++)
            {
                dataSet.Tables.Add(ReadToDataTable(workbook, i, skipFirstRows, skipLastRows, skipLeftColumns, skipRightColumns, out var strV1, cl ? cellLocations[i] : null));
                // cellValues ends with one entry per sheet, in sheet order.
                cellValues.Add(strV1);
            }
            return dataSet;
        }

        /// <summary>
        /// Zero-based row and column indexes of a single cell to read alongside a sheet.
        /// </summary>
        public class CellLocation
        {
            public int rowIndex;

            public int columnIndex;
        }
    }
}
