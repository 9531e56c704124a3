/*
 * Writes string tables to binary .xls workbooks through NPOI's HSSF classes and reads .xls sheets
 * back into typed lists. ExportData builds a new workbook in memory and overwrites the target
 * file. AppendData checks the path, then either delegates to ExportData when the file is absent or
 * to _appendData, which loads the workbook, adds rows below the last one and writes it back. Write
 * failures come back as an ExcelDataResult instead of an exception. The GetExcelData overloads
 * read sheets 0, 1, 2, 3 in order and hand each to GetSheetData, which maps cells to properties by
 * the column index in ImportExcelAttribute.
 */
using NPOI.HSSF.UserModel;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RALDALIN.Client.Infrastructure.Excel
{
    public class ExcelHelper
    {
        public const string FILESUFFIX2003 = "xls";
        public const string FILESUFFIX2007 = "xlsx";
        /// <summary>
        /// Created on the first read of Instance and returned on every later read; the class keeps
        /// no other state.
        /// </summary>
        private static ExcelHelper _instance;
        public static ExcelHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ExcelHelper();
                }
                return _instance;
            }
        }

        /// <summary>
        /// 初始创建文件，不存在则创建
        /// </summary>
        /// <param name="data"></param>        
        /// <returns></returns>
        public ExcelDataResult ExportData(ExcelData data)
        {
            ExcelDataResult result = new ExcelDataResult()
            {
                isSuccess = false,
                msg = string.Empty
            };
            // A null RowHead is rejected, but a null RowData is allowed and yields a file holding
            // only the header row.
            if (data == null || data.RowHead == null)
            {
                result.msg = "数据为空";
                return result;
            }
            // filePath is not checked here; when it is null or empty the FileStream constructor
            // below throws and the catch reports its message.
            if (string.IsNullOrEmpty(data.sheetName))
            {
                result.msg = "未输入表格参数";
                return result;
            }

            //初始化excel            
            HSSFWorkbook workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet(data.sheetName);
            //创建第一个表格行说明表格列表字段

            var row = sheet.CreateRow(sheet.LastRowNum);
            //插入表头
            for (int index = 0, l = data.RowHead.Count; index < l; index++)
            {
                //输入（单元格，值）
                row.CreateCell(index).SetCellValue(data.RowHead[index]);
            }

            //插入数据
            if (data.RowData != null)
            foreach (var item in data.RowData)
            {
                // Each row goes one below the current last row: after the header on row 0 the
                // first item becomes row 1, the next row 2, and so on; an empty item still creates
                // a row with no cells.
                var itemRow = sheet.CreateRow(sheet.LastRowNum + 1);
                for (int index = 0, l = item.Count; index < l; index++)
                {
                    itemRow.CreateCell(index).SetCellValue(item[index]);
                }
            }

            //保存excel数据
            try
            {
                // The whole workbook is built before this point, so rejected input never touches
                // the file; FileMode.Create replaces any existing file of that name.
                using (FileStream fs = new FileStream(data.filePath, FileMode.Create))
                {
                    workbook.Write(fs);
                }
                result.isSuccess = true;
            }
            catch (Exception e)
            {
                result.isSuccess = false;
                result.msg = e.Message;
            }
            return result;
        }

        /// <summary>
        /// 向excel插入数据
        /// </summary>
        /// <param name="data">ExcelData类型数据</param>
        /// <returns></returns>
        public ExcelDataResult AppendData(ExcelData data)
        {
            ExcelDataResult result = new ExcelDataResult()
            {
                isSuccess = false,
                msg = string.Empty
            };

            if (data == null || data.RowHead == null)
            {
                result.msg = "数据为空";
                return result;
            }
            if (string.IsNullOrEmpty(data.sheetName))
            {
                result.msg = "未输入表格参数";
                return result;
            }
            // Unlike ExportData, this path requires a non-blank filePath because the existence
            // check below depends on it.
            if (string.IsNullOrWhiteSpace(data.filePath))
            {
                result.msg = "文件路径不能为空";
                return result;
            }
            //文件不存在，则创建Excel
            if (!File.Exists(data.filePath))
            {
                // With no file yet, the append becomes a full export: header row plus all RowData.
                result = ExportData(data);
            }
            else
            {
                //文件存在，则直接插入数据
                result = _appendData(data);
            }
            return result;
        }

        /// <summary>
        /// Loads the existing .xls fully into memory, adds the header if needed and the new rows,
        /// then writes the whole workbook back to the same path.
        /// </summary>
        private ExcelDataResult _appendData(ExcelData data)
        {
            ExcelDataResult result = new ExcelDataResult()
            {
                isSuccess = false,
                msg = string.Empty
            };
            // Everything below runs inside this try, so a missing file, a file that is not .xls, a
            // sheet name not in the workbook (GetSheet then returns null) or a null RowData all
            // come back as isSuccess false with the exception message.
            try
            {
                //创建文件对象，打开文件
                using (FileStream fs = new FileStream(data.filePath, FileMode.Open, FileAccess.Read))
                {
                    var workbook = new HSSFWorkbook(fs);
                    var sheet = workbook.GetSheet(data.sheetName);
                    //如果是空表则添加标题
                    if (sheet.LastRowNum == 0)
                    {
                        //创建第一个表格行说明表格列表字段
                        var rows = sheet.CreateRow(0);
                        //插入表头
                        for (int index = 0, l = data.RowHead.Count; index < l; index++)
                        {
                            //输入（单元格，值）
                            rows.CreateCell(index).SetCellValue(data.RowHead[index]);
                        }
                    }

                    //继续添加数据
                    foreach (var item in data.RowData)
                    {
                        // New rows continue below the existing last row, as in ExportData.
                        var itemRow = sheet.CreateRow(sheet.LastRowNum + 1);
                        for (int index = 0, l = item.Count; index < l; index++)
                        {
                            itemRow.CreateCell(index).SetCellValue(item[index]);
                        }
                    }

                    //数据插入完成，保存文件
                    using (FileStream writeStream = new FileStream(data.filePath, FileMode.Open, FileAccess.Write))
                    {
                        workbook.Write(writeStream);
                    }
                    // Success is set only once the write has completed without throwing.
                    result.isSuccess = true;
                }
            }
            catch (Exception e)
            {
                result.isSuccess = false;
                result.msg = e.Message;
            }
            return result;
        }

        /// <summary>
        /// 获取Excel数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="stream"></param>
        /// <returns></returns>
        public List<T> GetExcelData<T>(Stream stream) where T : class, new()
        {
            // The caller's stream is disposed when reading ends, so it cannot be reused
            // afterwards.
            using (stream)
            {
                //获取第一个工作表
                var sheet = new HSSFWorkbook(stream).GetSheetAt(0);
                return GetSheetData<T>(sheet);
            }
        }


        /// <summary>
        /// Reads the first two sheets into two lists; a workbook with fewer sheets makes GetSheetAt
        /// throw, and a validation exception from the first sheet stops the second from being read.
        /// </summary>
        public Tuple<List<T1>, List<T2>> GetExcelData<T1, T2>(Stream stream)
         where T1 : class, new()
        where T2 : class, new()
        {
            using (stream)
            {
                //创建文件对象
                //获取工作簿
                var workbook = new HSSFWorkbook(stream);
                //获取table   
                var sheet = workbook.GetSheetAt(0);//获取第一个工作表 
                var list1 = GetSheetData<T1>(sheet);
                sheet = workbook.GetSheetAt(1);//获取第二个工作表 
                var list2 = GetSheetData<T2>(sheet);
                return new Tuple<List<T1>, List<T2>>(list1, list2);
            }
        }

        /// <summary>
        /// Same as the two-sheet overload, extended to sheets 0 to 2.
        /// </summary>
        public Tuple<List<T1>, List<T2>, List<T3>> GetExcelData<T1, T2, T3>(Stream stream)
        where T1 : class, new()
        where T2 : class, new()
        where T3 : class, new()
        {
            using (stream)
            {
                //创建文件对象
                //获取工作簿
                var workbook = new HSSFWorkbook(stream);
                //获取table   
                var sheet = workbook.GetSheetAt(0);//获取第一个工作表 
                var list1 = GetSheetData<T1>(sheet);
                sheet = workbook.GetSheetAt(1);//获取第二个工作表 
                var list2 = GetSheetData<T2>(sheet);
                sheet = workbook.GetSheetAt(2);//获取第三个工作表 
                var list3 = GetSheetData<T3>(sheet);
                return new Tuple<List<T1>, List<T2>, List<T3>>(list1, list2, list3);
            }
        }

        /// <summary>
        /// Same pattern for sheets 0 to 3.
        /// </summary>
        public Tuple<List<T1>, List<T2>, List<T3>, List<T4>> GetExcelData<T1, T2, T3, T4>(Stream stream)
       where T1 : class, new()
       where T2 : class, new()
       where T3 : class, new()
       where T4 : class, new()
        {
            using (stream)
            {
                //创建文件对象
                //获取工作簿
                var workbook = new HSSFWorkbook(stream);
                //获取table   
                var sheet = workbook.GetSheetAt(0);//获取第一个工作表 
                var list1 = GetSheetData<T1>(sheet);
                sheet = workbook.GetSheetAt(1);//获取第二个工作表 
                var list2 = GetSheetData<T2>(sheet);
                sheet = workbook.GetSheetAt(2);//获取第三个工作表 
                var list3 = GetSheetData<T3>(sheet);
                sheet = workbook.GetSheetAt(3);//获取第四个工作表 
                var list4 = GetSheetData<T4>(sheet);
                return new Tuple<List<T1>, List<T2>, List<T3>, List<T4>>(list1, list2, list3, list4);
            }
        }

        /// <summary>
        /// Builds one T per sheet row after the header row, filling only properties marked with
        /// ImportExcelAttribute from the cell at that attribute's column index, and throws one
        /// exception listing every cell that failed.
        /// </summary>
        private List<T> GetSheetData<T>(NPOI.SS.UserModel.ISheet sheet) where T : class, new()
        {
            List<T> list = new List<T>();
            //取需要导入的列
            var type = typeof(T);
            List<ImportExcelDto> dt = new List<ImportExcelDto>();
            // Public instance properties without the attribute are left at their defaults; two
            // properties may name the same index and both receive that cell.
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var att = Attribute.GetCustomAttribute(property, typeof(ImportExcelAttribute)) as ImportExcelAttribute;
                if (att != null)
                {
                    dt.Add(new ImportExcelDto
                    {
                        Index = att.Index,
                        ValueName = property.Name,
                    });
                }
            }


            //取数据
            var errMsgList = new List<string>();
            // Row 0 is treated as the header and skipped; LastRowNum is inclusive, so a sheet with
            // rows 0 to 3 yields three entities.
            for (int i = 1; i <= sheet.LastRowNum; i++)
            {
                T entity = new T();
                foreach (var item in dt)
                {
                    try
                    {
                        // A row absent from the sheet makes GetRow return null, so every mapped
                        // property of that row fails and is reported.
                        entity.SetFiledValue(item.ValueName, sheet.GetRow(i).GetCell(item.Index).ToStringIfNull(), false);
                    }
                    catch (Exception ex)
                    {
                        // The row number is shown one-based as Excel displays it, so sheet index 4
                        // is reported as 行号5, and the column name is read from the header row; the
                        // loop continues so all failures are collected.
                        errMsgList.Add($"数据校验失败：行号{i + 1}，列名：{sheet.GetRow(0).GetCell(item.Index)}");
                    }
                }
                // Entities are added even when some of their properties failed; the list is
                // discarded only if the exception below is thrown.
                list.Add(entity);
            }
            //如果检验出错，抛出错误信息
            if (errMsgList.Any())
            {
                // All failures from the whole sheet are joined with newlines into a single
                // exception, so callers get either the full list or none.
                throw new Exception(string.Join("\n", errMsgList));
            }
            return list;
        }

        /// <summary>
        /// Pairs a mapped column index with the property name that receives its value.
        /// </summary>
        private class ImportExcelDto
        {
            /// <summary>
            /// 列索引
            /// </summary>
            public int Index { get; set; }
            /// <summary>
            /// 列显示名称
            /// </summary>
            public string DisplayName { get; set; }
            /// <summary>
            /// 映射到的属性名字
            /// </summary>
            public string ValueName { get; set; }
        }
    }

    /// <summary>
    /// Marks a property to be filled from the zero-based column Index when GetSheetData reads a
    /// sheet; at most one per property.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class ImportExcelAttribute : Attribute
    {
        public ImportExcelAttribute(int index)
        {
            Index = index;
        }
        /// <summary>
        /// 列索引
        /// </summary>
        public int Index { get; set; }
    }
}
