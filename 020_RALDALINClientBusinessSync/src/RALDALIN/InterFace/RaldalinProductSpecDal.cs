/*
 * Reads and writes spec names in RALDALINProductSpec and their values in RALDALINProductSpecValue,
 * where each value row points to its name through SpecId = ID. Paged lists go through the
 * IDataBase paging members: PageSize, then AddSelect on a derived table, then GetResultToTable. A
 * separate join folds all values of each name into one comma-joined string. Inserts skip names or
 * values already stored, either with a NOT EXISTS guard inside the SQL or by querying existing
 * names first. AddProductSpecValue finds SpecId by name, so the name should be added before its
 * values.
 */
using System;
using System.Text;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public abstract class RaldalinProductSpecDal
    {
        /// <summary>
        /// 获取规格名称列表
        /// </summary>
        public QueryListResult<RALDALINProductSpec> GetProductSpecList(IDataBase db, int shopId, int pageIndex, int pageSize)
        {
            String sql = String.Format(@"select * from RALDALINProductSpec ");
            int count = 0;
            int pagecount = 0;
            db.PageSize = pageSize;
            // The query is wrapped as derived table y and passed with the ID column to AddSelect;
            // GetResultToTable then returns page pageIndex and fills the total row count and page
            // count.
            db.AddSelect("(" + sql + ")y", "ID");
            DataTable dt = db.GetResultToTable(pageIndex, out count, out pagecount);
            return new QueryListResult<RALDALINProductSpec>()
            {
                list = dt.ToEntitiyList<RALDALINProductSpec>(),
                count = count,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        public QueryListResult<RALDALINProductSpecValue> GetProductSpecValueList(IDataBase db, int shopId, string SpecName, string SpecValue, int pageIndex, int pageSize)
        {
            // SpecValue matches as a substring through LIKE, so a null or empty SpecValue becomes
            // '%%' and matches every value of the named spec; a null SpecName becomes an empty
            // string.
            String sql = @"select * from RALDALINProductSpecValue where SpecId in (select ID from RALDALINProductSpec where SpecName = @SpecName) and SpecValue like '%' + @SpecValue + '%'";
            db.AddInParam("SpecName", SpecName ?? "");
            db.AddInParam("SpecValue", SpecValue ?? "");
            int count = 0;
            int pagecount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "ID");
            DataTable dt = db.GetResultToTable(pageIndex, out count, out pagecount);
            return new QueryListResult<RALDALINProductSpecValue>()
            {
                list = dt.ToEntitiyList<RALDALINProductSpecValue>(),
                count = count,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        // 查询规格名称及其规格值列表
        public QueryListResult<RALDALINProductSpec> GetProductSpecValueList(IDataBase db, int shopId, string[] specName)
        {
            var queryResult = new QueryListResult<RALDALINProductSpec>();
            string sql = @"select 
                                a.SpecName,b.SpecValue 
                            from RALDALINProductSpec a
                            inner join RALDALINProductSpecValue b on a.ID=b.SpecId where 1=1 ";

            // Blank names are dropped; if none remain, no filter is added and every name/value
            // pair is returned. Example: {"Color", " ", "Size"} binds spec_0 and spec_1 and
            // appends "and a.SpecName in (@spec_0,@spec_1)".
            if (specName != null && specName.Length > 0)
            {
                List<String> list = specName.ToList();
                list.RemoveAll(i => string.IsNullOrWhiteSpace(i));
                if (list != null && list.Any())
                {   
                    var specNameParams = new List<string>();
                    for (int i = 0; i < list.Count; i++)
                    {
                        var aSpecName = list[i];
                        db.AddInParam(string.Format("spec_{0}", i), aSpecName);
                        specNameParams.Add(string.Format("@spec_{0}", i));
                    }

                    sql += " and a.SpecName in (" + specNameParams.ToJoinString(',') + ")";
                }
            }

            List<RALDALINProductSpec> nameList = db.GetDataTable(sql).ToEntitiyList<RALDALINProductSpec>();

            if (nameList == null || !nameList.Any())
                return queryResult;

            // Rows are grouped by SpecName and each group becomes one object whose SpecValue joins
            // the group's values with commas, e.g. rows Color/Red and Color/Blue give SpecValue
            // "Red,Blue".
            List<IGrouping<string, RALDALINProductSpec>> result = nameList.GroupBy(i => i.SpecName).ToList();

            var resultList = new List<RALDALINProductSpec>();
            foreach (IGrouping<string, RALDALINProductSpec> grouping in result)
            {
                if (string.IsNullOrWhiteSpace(grouping.Key) || grouping == null || !grouping.Any())
                    continue;

                var obj = new RALDALINProductSpec
                {
                    SpecName = grouping.Key,
                    SpecValue = string.Join(",", grouping.Select(i => i.SpecValue))
                };

                resultList.Add(obj);
            }

            // Only list is filled; the count and paging fields keep their default values.
            queryResult.list = resultList;
            return queryResult;
        }

        /// <summary>
        /// 添加规格名称
        /// </summary>
        public bool AddProductSpec(IDataBase db, string specName)
        {
            // The name is selected for insert only when no row already has it, so repeated calls
            // with the same name leave one row.
            string sql = @"insert into RALDALINProductSpec (SpecName)  select top 1 @specName where not exists(select ID from RALDALINProductSpec where SpecName = @specName) ";
            db.AddInParam("specName", specName);

            return db.ExecSQL(sql);
        }

        public bool AddProductSpecList(IDataBase db, List<string> specNameList)
        {
            if (specNameList == null || specNameList.Count == 0)
            {
                return false;
            }

            // Blank names are removed and duplicates collapsed before any parameter is bound.
            specNameList = specNameList.Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().ToList();

            var specNameParams = new List<string>();
            for(int i = 0; i < specNameList.Count; i++)
            {
                specNameParams.Add(string.Format("@SpecName_{0}", i));
                db.AddInParam(string.Format("SpecName_{0}", i), specNameList[i]);
            }

            var query = "select SpecName from RALDALINProductSpec where SpecName in (" + specNameParams.ToJoinString(',') + ")";
            List<string> sqlSpecNameList = db.GetDataTable(query).ToStringList("SpecName");

            // Except drops names already in the table using ordinal string equality; e.g. input
            // {"Color","Size"} with "Color" stored leaves {"Size"}.
            var insertSpecNameList = specNameList.Except(sqlSpecNameList)?.ToList();

            // Nothing new to insert returns false, the same result as an empty input.
            if (insertSpecNameList == null || insertSpecNameList.Count == 0)
            {
                return false;
            }

            specNameParams.Clear();
            // The SpecName_i parameter names from the lookup are bound again here, now for the
            // names still to insert.
            for (int i = 0; i < insertSpecNameList.Count; i++)
            {
                specNameParams.Add(string.Format("@SpecName_{0}", i));
                db.AddInParam(string.Format("SpecName_{0}", i), insertSpecNameList[i]);
            }

            // Builds a multi-row VALUES list, e.g. two names give "values
            // (@SpecName_0),(@SpecName_1)".
            string sql = "insert into RALDALINProductSpec (SpecName) values " + specNameParams.Select(i => "(" + i + ")").ToJoinString(',') + " ";

            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 添加规格值
        /// </summary>
        public bool AddProductSpecValue(IDataBase db, string specName, string values)
        {
            if (string.IsNullOrWhiteSpace(specName))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(values))
            {
                return false;
            }

            // The two bytes are decoded as UTF-8, and each occurrence of the resulting text in a
            // value is replaced by a plain space before it is stored and compared.
            var byteArray = new byte[2] { 0xC2, 0xA0 };
            string charUTF_8 = Encoding.GetEncoding("UTF-8").GetString(byteArray);
            string sql = "";
            // Values are split on commas; empty pieces are skipped but the index still advances,
            // so "a,,b" binds SpecValue_0 and SpecValue_2, and whitespace-only pieces are kept.
            string[] value = values.Split(new char[] { ',' });
            for (int i = 0; i < value.Length; i++)
            {
                if (!string.IsNullOrEmpty(value[i]))
                {
                    var replaceValue = value[i].Replace(charUTF_8, " ");
                    db.AddInParam(string.Format("SpecValue_{0}", i), replaceValue);
                    // Each value adds one INSERT to a single batch; SpecId is looked up by name,
                    // and the NOT EXISTS check skips a value already stored under that spec.
                    sql += string.Format(@"insert into RALDALINProductSpecValue (SpecId,SpecValue) 
                                select top 1 
                                    (select ID from RALDALINProductSpec where SpecName = @specName),
                                    @SpecValue_{0}   
                                where not exists(
                                    select ID from RALDALINProductSpecValue 
                                    where SpecValue=@SpecValue_{1} 
                                    and SpecId=(select ID from RALDALINProductSpec where SpecName = @specName)
                                );", i, i);
                }
            }

            // If every piece was empty, no SQL was built and false is returned without touching
            // the database.
            if (string.IsNullOrWhiteSpace(sql))
                return false;

            // The name is passed as given, matching how AddProductSpec stores it.
            db.AddInParam("specName", specName);

            return db.ExecSQL(sql);
        }
    }
}
