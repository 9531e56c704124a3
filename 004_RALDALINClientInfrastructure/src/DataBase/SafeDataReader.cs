/*
 * Wraps an IDataReader so that reading a column never throws and never returns a database null.
 * Each typed getter first asks IsValid, which checks the reader, the name, whether a column of
 * that name exists (ignoring case) and whether the value is empty. If any check fails it returns a
 * fixed default; otherwise it converts the value through ConvertHelper. Read and Dispose pass
 * through to the wrapped reader when one exists.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    /// <summary>
    /// 安全的数据表读取器
    /// 避免判断数据库字段是否为null值
    /// </summary>
    public class SafeDataReader : IDisposable
    {
        /// <summary>
        /// Null when the parameterless constructor is used; then Read returns false and every
        /// getter returns its default.
        /// </summary>
        IDataReader _reader;

        #region 构造函数
        public SafeDataReader()
        {
        }

        public SafeDataReader(IDataReader reader)
        {
            _reader = reader;
        }
        #endregion

        #region 公共方法

        public string GetString(string fieldName)
        {
            // Defaults for an invalid or missing field are string.Empty, false, 0,
            // DateTime.MinValue, new SmartDate(true) or Guid.Empty; the OrNull getters return null
            // instead.
            if (IsValid(fieldName) == false)
                return string.Empty;
            return ConvertHelper.ToString(_reader[fieldName]);
        }

        public bool GetBoolean(string fieldName)
        {
            if (IsValid(fieldName) == false)
                return false;
            return ConvertHelper.ToBoolean(_reader[fieldName]);
        }

        public int GetInt32(string fieldName)
        {
            if (IsValid(fieldName) == false)
                return 0;
            return ConvertHelper.ToInt32(_reader[fieldName]);
        }

        public int? GetIntOrNull(string fieldName)
        {
            if (IsValid(fieldName) == false)
                return null;
            return ConvertHelper.ToIntOrNull(_reader[fieldName]);
        }

        public long GetInt64(string fieldName)
        {
            if (IsValid(fieldName) == false)
                return 0;
            return ConvertHelper.ToInt64(_reader[fieldName]);
        }

        public double GetDouble(string fieldName)
        {
            if (IsValid(fieldName) == false)
                return 0;
            return ConvertHelper.ToDouble(_reader[fieldName]);
        }

        public decimal GetDecimal(string fieldName)
        {
            if (IsValid(fieldName) == false)
                return 0;
            return ConvertHelper.ToDecimal(_reader[fieldName]);
        }

        public DateTime GetDateTime(string fieldName)
        {
            if (IsValid(fieldName) == false)
                return DateTime.MinValue;
            return ConvertHelper.ToDateTime(_reader[fieldName]);
        }

        public DateTime? GetDateTimeOrNull(string fieldName)
        {
            if (IsValid(fieldName) == false)
                return null;
            return ConvertHelper.ToDateTimeOrNull(_reader[fieldName]);
        }

        public SmartDate GetSmartDate(string fieldName)
        {
            if (IsValid(fieldName) == false)
                return new SmartDate(true);
            return ConvertHelper.ToSmartDate(_reader[fieldName]);
        }

        public Guid GetGUID(string fieldName)
        {
            if (IsValid(fieldName) == false)
                return Guid.Empty;
            return ConvertHelper.ToGuid(_reader[fieldName]);
        }

        public Guid? GetGuidOrNull(string fieldName)
        {
            if (IsValid(fieldName) == false)
                return null;
            return ConvertHelper.ToGuidOrNull(_reader[fieldName]);
        }

        public T GetEnum<T>(string fieldName)
        {
            if (IsValid(fieldName) == false)
                return default(T);
            // The value is read with the trimmed name, while IsValid checks the name as given.
            return EnumHelper.GetInstance<T>(_reader[fieldName.Trim()]);
        }

        /// <summary>
        /// 数据表读取器
        /// </summary>
        /// <returns></returns>
        public bool Read()
        {
            if (ValidationHelper.IsNullOrEmpty(_reader))
                return false;
            return _reader.Read();
        }
        #endregion

        #region 公共方法
        public void Dispose()
        {
            // Closing the reader ends the result set; a wrapper without a reader does nothing.
            if (!ValidationHelper.IsNullOrEmpty(_reader)) _reader.Close();
        }
        #endregion

        #region 私有方法
        private bool IsValid(string fieldName)
        {
            // Any exception raised while checking, such as one from the reader's indexer, makes
            // the field count as invalid.
            try
            {
                if (ValidationHelper.IsNullOrEmpty(_reader) || ValidationHelper.IsNullOrEmpty(fieldName))
                    return false;
                if (HasField(fieldName) == false)
                    return false;
                if (ValidationHelper.IsNullOrEmpty(_reader[fieldName]))
                    return false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool HasField(string fieldName)
        {
            // A linear, case-insensitive scan of the column names, so "Name" finds a column named
            // "NAME"; each getter repeats this scan on every call.
            for (int i = 0; i < _reader.FieldCount; i++)
            {
                if (ConvertHelper.ToString(_reader.GetName(i)).ToLower() == fieldName.ToLower())
                    return true;
            }
            return false;
        }
        #endregion
    }
}
