/*
 * Builds the table name, key column and WHERE text that the paging methods later turn into a count
 * query and a page query. Each condition is appended to the shared _where buffer as ' and (...)',
 * which is why the paging code prefixes it with 'where 1=1'. Value-based helpers pass from
 * AddWhere to AddWhereByTextBox and then to the seven-argument AddWhere overload, except In
 * queries, which go through AddInWhere and register one input parameter per value in _sqlParams.
 * The AddFilter helpers append a condition the caller wrote, gated by an empty check, an ignore
 * value or a checkbox flag. AddSelect has to come first, because the paging methods return empty
 * results when no table name is set.
 */
using System;
using System.Linq;
using System.Data.Common;
using RALDALIN.Client.Infrastructure.DataBase.Param;

namespace RALDALIN.Client.Infrastructure.DataBase
{
    /// <summary>
    /// 功能：分页处理
    /// 创建日期：2012年10月15日
    /// </summary>
    public abstract partial class DbHelper : IDataBase, IQuery
    {
        #region 添加Where条件处理
        /// <summary>
        /// 添加表名
        /// </summary>
        /// <param name="tableNames">多个表名用","分割</param>
        /// <param name="pkColumnName">主键名</param>
        public virtual void AddSelect(String tableNames, string pkColumnName)
        {
            // Held until a paged fetch consumes them; ClearQuery empties both after each
            // successful page, so AddSelect must be called again for every new query.
            _tableNames = tableNames;
            _pkColumnName = pkColumnName;
        }

        /// <summary>
        /// 添加where条件
        /// <remarks>在使用该方法前,最好使用TryParse后调用该方法,否则(可能)引发Sql注入攻击</remarks>
        /// </summary>
        public virtual void AddWhere(String columnName, Object value)
        {
            // Same as AddWhereByTextBox with Equal and, one level further down, the '%{0}%'
            // pattern.
            this.AddWhereByTextBox(columnName, value);
        }

        /// <summary>
        /// 添加where条件,带有运算符
        /// <remarks>在使用该方法前,最好使用TryParse后调用该方法,否则(可能)引发Sql注入攻击</remarks>        
        /// </summary>
        public virtual void AddWhere(String columnName, Object value, QueryOperator queryOperator)
        {
            this.AddWhereByTextBox(columnName, value, queryOperator);
        }

        /// <summary>
        /// 添加where条件,过滤无效输入
        /// <remarks>使用该方法则不需要使用"AddFilterString"来过滤无效输入,此方法已经做了过滤处理</remarks>        
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="value">参数化查询值</param>
        /// <param name="queryOperator">运算符</param>
        /// <param name="pattern">模糊查询表达式</param>
        public virtual void AddWhere(String columnName, Object value, QueryOperator queryOperator, String pattern)
        {
            this.AddWhereByTextBox(columnName, value, queryOperator, pattern);
        }

        /// <summary>
        /// 添加where条件,过滤无效输入
        /// <remarks>使用该方法则不需要使用"AddFilterString"来过滤无效输入,此方法已经做了过滤处理</remarks>
        /// </summary>
        internal virtual void AddWhere(String columnName, Object value, QueryOperator queryOperator, String pattern,
            String ignoreValue, bool selected, ControlType controlType)
        {
            throw new Exception("该方法未实现!");
        }

        /// <summary>
        /// 添加where条件,过滤无效输入,依赖于"TextBox"
        /// <remarks>使用该方法则不需要使用"AddFilterString"来过滤无效输入,此方法已经做了过滤处理</remarks>
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="value">参数化查询值</param>
        public virtual void AddWhereByTextBox(String columnName, Object value)
        {
            // Defaults to Equal; the next overload then adds the '%{0}%' pattern, so a pattern
            // reaches the final overload even when the operator is not Like.
            this.AddWhereByTextBox(columnName, value, QueryOperator.Equal);
        }

        /// <summary>
        /// 添加where条件,过滤无效输入,依赖于"TextBox",带有运算符
        /// <remarks>使用该方法则不需要使用"AddFilterString"来过滤无效输入,此方法已经做了过滤处理</remarks>
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="value">参数化查询值</param>
        /// <param name="queryOperator">运算符</param>
        public virtual void AddWhereByTextBox(String columnName, Object value, QueryOperator queryOperator)
        {
            this.AddWhereByTextBox(columnName, value, queryOperator, "%{0}%");
        }

        /// <summary>
        /// 添加where条件,过滤无效输入,依赖于"TextBox",带有运算符
        /// <remarks>使用该方法则不需要使用"AddFilterString"来过滤无效输入,此方法已经做了过滤处理</remarks>
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="value">参数化查询值</param>
        /// <param name="queryOperator">运算符</param>
        /// <param name="pattern">模糊查询表达式</param>
        public virtual void AddWhereByTextBox(String columnName, Object value, QueryOperator queryOperator, String pattern)
        {
            // In queries leave the operator and pattern path: the value is turned into a string
            // and split on commas by AddInWhere, so '1,2,3' becomes three parameters.
            if (queryOperator == QueryOperator.In)
            {
                this.AddInWhere(columnName, Convert.ToString(value));
                return;
            }
            // Passes an empty ignore value and selected = true; the DDL and checkbox wrappers
            // below pass a real ignore value or the caller's flag in those two places instead.
            this.AddWhere(columnName, value, queryOperator, pattern, string.Empty, true, ControlType.TextBox);
        }

        /// <summary>
        /// 添加where条件,过滤无效输入,依赖于"DropDownList",带有运算符
        /// <remarks>使用该方法则不需要使用"AddFilterString"来过滤无效输入,此方法已经做了过滤处理</remarks>
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="value">参数化查询值</param>
        /// <param name="ignoreValue">忽略DDL值</param> 
        public virtual void AddWhereByDDL(String columnName, Object value, string ignoreValue)
        {
            // Always Equal with no pattern; ignoreValue names the list entry that stands for 'no
            // choice', so that entry adds no condition.
            this.AddWhere(columnName, value, QueryOperator.Equal, string.Empty, ignoreValue,
                true, ControlType.DropDownList);
        }

        /// <summary>
        /// 添加where条件,过滤无效输入,依赖于"CheckBox",带有运算符
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="value">参数化查询值</param>
        public virtual void AddWhereByCheckBox(String columnName, Object value, bool selected)
        {
            // The operator is fixed to Equal and the checkbox state is passed through, so the
            // condition can depend on it.
            this.AddWhere(columnName, value, QueryOperator.Equal, string.Empty, string.Empty,
                selected, ControlType.CheckBox);
        }

        /// <summary>
        /// 添加查询条件
        /// </summary>
        public virtual void AddFilter(String condition)
        {
            // A null or empty condition adds nothing, so callers can pass optional fragments
            // without checking them first.
            if (ValidationHelper.IsNullOrEmpty(condition))
            {
                return;
            }

            // The parentheses keep an OR inside the condition bound to it: 'a=1 or b=2' becomes '
            // and (a=1 or b=2)'.
            _where.Append(" and ({0})", condition);
        }

        /// <summary>
        /// 添加查询条件,过滤无效输入,依赖于"TextBox"
        /// </summary>
        public virtual void AddFilterByTextBox(String condition, String value)
        {
            // Either one empty stops it; the value only works as a gate here and is never written
            // into the SQL.
            if (ValidationHelper.IsNullOrEmpty(condition) || ValidationHelper.IsNullOrEmpty(value))
            {
                return;
            }

            // Only the true/false result of IsValidInput is used; the condition text is appended
            // unchanged.
            if (ValidationHelper.IsValidInput(ref value))
            {
                _where.Append(" and (");
                _where.Append(condition);
                _where.Append(")");
            }
        }

        /// <summary>
        /// 添加查询条件,过滤无效输入,依赖于"DropDownList"
        /// </summary>
        public virtual void AddFilterByDDL(String condition, String value, string ignoreValue)
        {
            if (ValidationHelper.IsNullOrEmpty(condition))
            {
                return;
            }

            // Case and surrounding spaces are ignored, so ' All ' equals 'all' and the condition
            // is dropped; a null value or ignoreValue throws at Trim.
            if (value.Trim().ToLower() == ignoreValue.Trim().ToLower())
            {
                return;
            }

            _where.Append(" and (");
            _where.Append(condition);
            _where.Append(")");
        }

        /// <summary>
        /// 添加查询条件,过滤无效输入,依赖于"CheckBox"
        /// </summary>
        public virtual void AddFilterByCheckBox(String condition, bool selected)
        {
            if (ValidationHelper.IsNullOrEmpty(condition))
            {
                return;
            }

            // An unticked checkbox contributes nothing.
            if (selected)
            {
                _where.Append(" and (");
                _where.Append(condition);
                _where.Append(")");
            }
        }

        /// <summary>
        /// In查询where条件,value如:1,2,3,4,5
        /// <remarks>使用该方法则不需要使用"AddFilterString"来过滤,此方法已经做了过滤处理</remarks>
        /// </summary>
        public virtual void AddInWhere(String columnName, String value)
        {
            // A lone ',' is turned away here because splitting it would leave only empty strings.
            if (ValidationHelper.IsNullOrEmpty(columnName) || ValidationHelper.IsNullOrEmpty(value)
                || value.Equals(","))
            {
                return;
            }

            String[] queryValues;

            // No comma means a one-element array, which the array overload sends to a plain
            // AddWhere instead of an IN list.
            if (value.IndexOf(',') == -1)
            {
                queryValues = new string[] { value };
            }
            else
            {
                // Split keeps empty entries, e.g. '1,,2' gives '1', '' and '2'; AddInWhere_More
                // skips the empty one when it makes parameters.
                queryValues = value.Split(',');
            }

            this.AddInWhere(columnName, queryValues);
        }

        /// <summary>
        /// In查询where条件,状态中(checkbox,ddl)使用,不需要调用AddFilterQueryStatus方法
        /// <remarks>使用该方法则不需要使用"AddFilterQueryStatus"来过滤无效输入,此方法已经做了过滤处理</remarks>
        /// </summary>
        public virtual void AddInWhere(String columnName, String[] value)
        {
            if (ValidationHelper.IsNullOrEmpty(columnName) || ValidationHelper.IsNullOrEmpty(value)
                || value.Length == 0)
            {
                return;
            }

            // A single value becomes an ordinary AddWhere call (the TextBox path with Equal)
            // instead of an IN list of one.
            if (value.Length == 1)
            {
                this.AddWhere(columnName, value[0]);
                return;
            }

            this.AddInWhere_More(columnName, value);
        }

        /// <summary>
        /// 多个值In查询
        /// </summary>
        private void AddInWhere_More(String columnName, String[] value)
        {
            // Produces ' and ( [col] in (p,p1,...))', registering each non-empty value as its own
            // input parameter through AddInParam.
            String prefix = GetParameterPrefix();
            //columnName向量中存在"."则代表是一个引用,中括号中的值将不回起作用,如,self.city_code.不需要加中括号
            if (columnName.IndexOf('.') >= 0)
            {
                // A name holding '.' (e.g. t.city_code) is written bare; any other name is
                // bracketed, so 'code' becomes [code].
                _where.Append(" and ( {0} in (", columnName);
            }
            else
            {
                _where.Append(" and ( [{0}] in (", columnName);
            }

            int index = 0;
            foreach (String queryValue in value)
            {
                if (!ValidationHelper.IsNullOrEmpty(queryValue))
                {
                    // GetParamName turns '.' into '_' and adds a numeric suffix while the key is
                    // taken, so values 5, 6, 7 for t.code get keys t_code, t_code1 and t_code2
                    // when none existed before; index only advances for non-empty values.
                    String paramName = GetParamName(columnName, index++);

                    // Each placeholder is prefix plus name followed by a comma; the comma after
                    // the last one is stripped after the loop.
                    _where.Append("{0}{1},", prefix, paramName);
                    AddInParam(paramName, queryValue);
                }
            }
            _where.RemoveLastComma();

            // Closes both the IN list and the parentheses opened before ' and ('.
            _where.Append("))");
        }

        /// <summary>
        /// 日期条件
        /// <remarks>如:LASTMONTH,即是上次某月</remarks>
        /// <remarks>使用该方法则不需要使用"AddFilterQueryStatus"来过滤无效输入,此方法已经做了过滤处理</remarks>
        /// </summary>
        public virtual void AddDate(String columnName, String beginDate, String endDate)
        {
            throw new Exception("该方法未实现!");
        }

        /// <summary>
        /// 时间范围(时间段)查询,ps:一次预约不允跨天，一个列beginDate控制另外一个列endDate,一定会输入
        /// </summary>
        public virtual void AddDateSegment(String beginDateColumnName, String endDateColumnName,
            String beginDate, String endDate)
        {
            throw new Exception("该方法未实现!");
        }

        /// <summary>
        /// 数值范围(金额)查询
        /// <param name="columnName">字段名称</param>
        /// <remarks>min*/max非法则跳过</remarks>
        /// </summary>
        public virtual void AddNumberSegment(String columnName, String min, String max)
        {
            throw new Exception("该方法未实现!");
        }

        /// <summary>
        /// 查询全文时(Contains),不能存在其他符号,否则会抛出异常
        /// </summary>
        public virtual void AddFullTextByContains(string columnName, string value)
        {
            throw new Exception("该方法未实现!");
        }
        #endregion
    }
}
