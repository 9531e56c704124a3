/*
 * Overrides V992 ERP configuration queries for V993. GetCustomerCanNot lists unmatched customers,
 * either as one unsorted batch for sync tasks or paged through the database builder. Two methods
 * read custom field definitions, one for bill headers from a stored procedure and one for quantity
 * columns from the custom column tables. GetSupplierCanNot builds a UNION ALL query from up to
 * five reason sections and then filters and pages it. GetErpRemarkAndExplain returns a fixed pair
 * of fields. The paged methods set up the builder in this order: PageSize, then AddSelect, then
 * filters or sorting, and finally GetResultToTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;

using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;

using RALDALIN.Client.Business.Sync.ERP.Version.A8.V992;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
   public class Config : V992.Config
    {
       #region 查询类

       /// <summary>
       /// The SQL comes from IxsaVanCustomerHelper with false as its last argument; Customer2 makes
       /// the same call with true. An empty SQL string returns an empty result that carries only
       /// the requested page index and size.
       /// </summary>
       public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, GetCustomerCanNotQuery query)
       {
           QueryListResult<RaldalinCustomerRelations> result = new QueryListResult<RaldalinCustomerRelations>();
           result.pageindex = query.pageIndex;
           result.pagesize =query.pageSize;

           string datasql = IxsaVanCustomerHelper.GetCustomerCanNotSql(db, query, false);
           if (string.IsNullOrWhiteSpace(datasql)) { return result; }

           // Sync tasks take the first pageSize rows without sorting. count is set to pageSize
           // rather than the real total, and the result always reports page 1 of 1.
           if (query.isSyncTask)
           {
               string sql = string.Format(@"select top {0} * from ({1}) y", query.pageSize, datasql);
               var resultList = db.GetDataTable(sql).ToEntitiyList<RaldalinCustomerRelations>();
               result.list = resultList;
               result.count = query.pageSize;
               result.pagecount = 1;
               result.pageindex = 1;

           }
           else {
               #region 查询部分
               // The builder wraps the SQL as derived table y and keys on y.ErpBtypeID. Rows are
               // ordered by Reason, so all rows of one reason appear together.
               db.PageSize = query.pageSize;
               db.AddSelect("(" + datasql + ") y", "y.ErpBtypeID");
               db.SortColumnNames = "y.Reason asc";
               int pageCount, rowCount;
               DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
               result.list = dt.ToEntitiyList<RaldalinCustomerRelations>();
               result.count = rowCount;
               result.pagecount = pageCount;
           }
               #endregion

           return result;
       }
       #endregion

       #region 自定义单据获取
       /// <summary>
       /// 从ERP系统里获取自定义表头字段数据
       /// </summary>
       /// <param name="db"></param>
       /// <param name="billType"></param>
       /// <returns></returns>
       public override List<CustomFieldData> GetCustomFieldData(IDataBase db, string billType)
       {
           List<CustomFieldData> dataList = new List<CustomFieldData>();

           // The procedure receives an empty InOut and ifindex and ifstype set to 1.
           db.AddInParam("billtype", billType);
           db.AddInParam("InOut", "");
           db.AddInParam("ifindex", 1);
           db.AddInParam("ifstype", 1);
           DataSet ds = db.GetDataSetByProc("Gp_GetDiyDateConfig");
           // A missing data set, or one with no tables, gives an empty list.
           if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return dataList; }
           // Only rows with IsVisible=1 become fields.
           DataRow[] drs = ds.Tables[0].Select("IsVisible=1");
           if (drs == null || drs.Length == 0) { return dataList; }

           foreach (DataRow row in drs)
           {
               if (row != null)
               {
                    // The "_head" suffix sets header fields apart. For example, ColumnName UF1
                    // becomes DataField UF1_head.
                    CustomFieldData item = new CustomFieldData()
                    {
                        Label = row["Label"].ToString(),
                        DataField = row["ColumnName"].ToString() + "_head"
                    };
                    dataList.Add(item);
               }
           }
           return dataList;
       }
       /// <summary>
       /// 获取出入库数量字段
       /// </summary>
       /// <param name="db"></param>
       /// <param name="billType"></param>
       /// <param name="inOrOut">1入 2出</param>
       /// <returns></returns>
       public override List<CustomFieldData> GetQtyCustomFieldData(IDataBase db, string billType, int inOrOut)
       {
           List<CustomFieldData> dataList = new List<CustomFieldData>();

           // The bill type is passed as a parameter, and only visible columns with ColumnType 2
           // are read.
           db.AddInParam("billtype", billType);

           DataTable dt = db.GetDataTable("select a.Label,b.ColumnName,a.InOut from Custom_Column_BillDetail a inner join Custom_Column b on b.id=a.CustomColumnId where a.BillType=@billtype   and a.IsVisible=1 and b.ColumnType=2");
           if (dt == null || dt.Rows.Count == 0) { return dataList; }
           CustomFieldData item = null;
           foreach (DataRow row in dt.Select())
           {
               if (row != null)
               {
                   // item is reset on each row, so a row that matches no branch cannot re-add the
                   // previous row's field.
                   item = null;
                   // Only bill types "16" and "160" filter by direction. inOrOut 1 keeps rows with
                   // InOut "I", 2 keeps rows with "O", and any other value keeps none.
                   if (billType == "16" || billType == "160")
                   {
                       if (inOrOut == 1 && row["InOut"].ToString() == "I")//入库数量
                       {
                           item = new CustomFieldData()
                           {
                               Label = row["Label"].ToString(),
                               DataField =row["ColumnName"].ToString()
                           };
                       }
                       if (inOrOut == 2 && row["InOut"].ToString() == "O")//出库数量
                       {
                           item = new CustomFieldData()
                           {
                               Label = row["Label"].ToString(),
                               DataField = row["ColumnName"].ToString()
                           };
                       }
                   }
                   else {
                       // For every other bill type, all rows are returned whatever the value of
                       // inOrOut.
                       item = new CustomFieldData()
                       {
                           Label = row["Label"].ToString(),
                           DataField =row["ColumnName"].ToString()
                       };
                   }

                   if (item != null) { dataList.Add(item); }
               }
           }
           return dataList;
       }
       #endregion
       #region 供应商快捷导入
       public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName,
           string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
       {
           // ReasonType is a comma list of codes 0 to 5. "0", or any empty entry, selects all five
           // sections. An empty ReasonType splits into one empty entry, so it also selects
           // everything.
           string[] reasonArr = ReasonType.Split(',');
           bool flag = reasonArr.Length == 0 || reasonArr.Contains("0") || reasonArr.Contains("");
           StringBuilder sb = new StringBuilder();
           // Reason 1, new suppliers: leaf, non-deleted btype rows under parid prefix '00002' that
           // have neither a relation nor a failure record for this shop. The g1 and g2 joins drop
           // any code or name that occurs more than once, and those rows appear under reason 4
           // instead.
           if (flag || reasonArr.Contains("1"))
           {
               // shopID is an int placed directly into the text by AppendFormat, and it is used in
               // both the relation join and the failure join. Every section must return the same
               // columns in the same order for UNION ALL to work.
               sb.AppendFormat(@" select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
                1 as Reason,0 as EcShopSupplierID,'新增' as message,b.TelAndAddress Address,b.Comment Remark,b.Tel1 ErpBtypeTel,isnull(bp.fullname,'') parName,ar.FullName as Area    
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.parid not in ('root','00000')  and b.parid = bp.typeId 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                left join AreaType ar on ar.typeId=b.AreaTypeID

                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00002'
                 and g1.usercode is null and g2.FullName is null      
               ", shopID);
           }

           // Reason 2, modified suppliers: a relation exists, but the name, code, receivable total
           // or payable total differs from the stored values. Missing totals count as 0 on both
           // sides.
           if (flag || reasonArr.Contains("2"))
           {
               // The " union ALL " separator is added only when a previous section exists, so any
               // subset of sections still forms valid SQL.
               if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
               sb.AppendFormat(@" 
                --修改
                select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message,b.TelAndAddress Address,b.Comment Remark,b.Tel1 ErpBtypeTel,isnull(bp.fullname,'') parName,ar.FullName as Area   
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.parid not in ('root','00000')  and b.parid = bp.typeId 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                left join AreaType ar on ar.typeId=b.AreaTypeID
               
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00002' 
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or 
                isnull((select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YsTotal,0) or 
                isnull((select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YfTotal,0))
                 and g1.usercode is null and g2.FullName is null", shopID);
           }

           // Reason 3, deleted suppliers: relations for this shop with no matching live btype
           // under prefix '00002'. Because of that, their btype-based columns come back null.
           if (flag || reasonArr.Contains("3"))
           {
               if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
               sb.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message,b.TelAndAddress Address,b.Comment Remark,b.Tel1 ErpBtypeTel,'' parName,'' as Area    
                from RaldalinSupplierRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.bid and qc.shopID ={0} and LEFT(b.parid,5)='00002' and b.deleted=0
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.bid is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
           }

           // Reason 4 lists one row per duplicated code and one per duplicated name. The other
           // columns come from an unordered "top 1" row of each group. This section is appended
           // with Append rather than AppendFormat, as it uses no shopID.
           if (flag || reasonArr.Contains("4"))
           {
               if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
               sb.Append(@" 
               --编号重复
                select(select top 1 b1.bid from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message,(select top 1 b1.TelAndAddress from btype b1 where b1.UserCode = b.UserCode) Address,(select top 1 b1.Comment from btype b1 where b1.UserCode = b.UserCode) Remark,(select top 1 b1.Tel1 from btype b1 where b1.UserCode = b.UserCode) ErpBtypeTel ,'' parName,'' as Area  
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00002'  GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.bid from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message,(select top 1 b1.TelAndAddress from btype b1 where b1.FullName = b.FullName) Address,(select top 1 b1.Comment from btype b1 where b1.FullName = b.FullName) Remark,(select top 1 b1.Tel1 from btype b1 where b1.FullName = b.FullName) ErpBtypeTel,'' parName,'' as Area   
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00002'  GROUP BY b.FullName HAVING count(1) > 1");

           }
           
           // Reason 5 lists this shop's failure records. The prefix test on b in WHERE keeps only
           // records whose btype is found under '00002'.
           if (flag || reasonArr.Contains("5"))
           {
               if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
               sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopSupplierID,qpf.message,b.TelAndAddress Address,b.Comment Remark,b.Tel1 ErpBtypeTel,isnull(bp.fullname,'') parName,'' as Area  
                 from RaldalinSupplierFail qpf
                 left join btype b on qpf.ErpBtypeID=b.bid 
                left join btype bp on bp.soncount > 0 and bp.parid not in ('root','00000')  and b.parid = bp.typeId 
                 where  LEFT(b.parid,5)='00002'  and qpf.shopID={0} 
                ",shopID);
           }
           // When ReasonType names only unknown codes, for example "9", no section is built. The
           // method then returns null rather than an empty list, with rowCount 0.
           if (string.IsNullOrEmpty(sb.ToString()))
           {
               rowCount = 0;
               return null;
           }

           #region 查询部分
           db.PageSize = pageSize;
           db.AddSelect(string.Format("({0}) y", sb.ToString()), "y.ErpBtypeID");
           // Without "all", a Reason filter is added. Each numeric entry is normalised through
           // int.Parse, so " 02" becomes 2, and non-numeric entries are dropped.
           if (!flag)
           {
               int reasonValue;
               string reasonIn = string.Join(",", reasonArr
                   .Where(r => int.TryParse(r.Trim(), out reasonValue))
                   .Select(r => int.Parse(r.Trim()).ToString()));
               if (!string.IsNullOrEmpty(reasonIn))
               {
                   db.AddFilter(" y.Reason in (" + reasonIn + ")");
               }
           }
           // Supplier number and name filters are added only when given, and they go through
           // AddWhereByTextBox.
           if (!string.IsNullOrEmpty(ErpSupplierNo))
           {
               db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo);
           }
           if (!string.IsNullOrEmpty(ErpSupplierName))
           {
               db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName);
           }
           // The page count from the builder is received here and then discarded; only rowCount
           // goes back to the caller.
           int pageCurrent2;
           DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCurrent2);
           return dt.ToEntitiyList<RaldalinSupplierRelations>();
           #endregion

       }
       #endregion
       #region 获取erp自定义备注和说明
       /// <summary>
       /// 获取erp自定义备注和说明
       /// </summary>
       /// <param name="db"></param>
       /// <param name="billType"></param>
       /// <returns></returns>
       public override List<CustomFieldData> GetErpRemarkAndExplain(IDataBase db, string billType, RaldalinConfig cfg)
       { 
           // Always returns the same two fields, Explain and Comment, whatever the billType or
           // cfg; no database access takes place.
           List<CustomFieldData> list = new List<CustomFieldData>();
           list.Add(new CustomFieldData() { DataField = "Explain", Label = "说明" });
           list.Add(new CustomFieldData() { DataField = "Comment", Label = "摘要" });
           return list;
       }
       #endregion
    }
}
