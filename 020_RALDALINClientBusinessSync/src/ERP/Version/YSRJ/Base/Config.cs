/*
 * Reads customers, customer classes, departments, employees, warehouses and products from the
 * ERP's SQL Server tables and maps their columns onto the shared BtypeInfo, DtypeInfo, EtypeInfo,
 * KtypeInfo and PtypeInfo models. It also lists and prunes the shop-scoped customer relation and
 * failure records kept in the raldalin_sys_data database. Lookups bind values on the IDataBase
 * passed in with AddInParam before running SQL. Paged listings build up a query on that same
 * object (AddSelect, AddFilter, ColumnNames, AddWhereByTextBox) and then run it with
 * GetResultToTable. GetAccounting opens its own connection to master to find candidate databases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base
{
    /// <summary>
    /// Configuration for this ERP version. Queries run against the ERP's own tables, while mapping
    /// and failure records live in the raldalin_sys_data database and are always filtered by shop.
    /// </summary>
    public class Config:ERP.Interface.IConfig
    {
        /// <summary>
        /// Lists the databases on the server that contain an object named cp and returns one
        /// ZTModel per database. A database that raises any error while being checked is skipped
        /// rather than failing the whole list.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Connects to master, because the database list comes from master..sysdatabases.
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // Leaves out the system and sample databases by name, so only user databases are
            // checked.
            string sql = "select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            DataTable dt = db.GetDataTable(sql);
            List<ZTModel> list = new List<ZTModel>();
            ZTModel modle;
            StringBuilder strSql = new StringBuilder();

            for (int i = 0, j = dt.Rows.Count; i < j; i++)
            {
                string sName = dt.Rows[i]["name"].ToString();
                strSql.Clear();
                // Doubling "]" keeps a database name such as a]b valid inside brackets as [a]]b].
                // The existence check runs inside that database's own sysobjects.
                strSql.Append("if exists(select * from  [" + sName.Replace("]", "]]") + "]..sysobjects where name = 'cp' )");
                // Doubling single quotes lets the name be returned as a string literal. When cp is
                // missing, the if-branch yields no row, so the null check below drops that
                // database.
                strSql.Append(" select '' as ZTName,'" + sName.Replace("'", "''") + "' as ztdb");
                strSql.AppendLine("");

                DataRow row;
                try
                {
                    row = db.GetDataRow(strSql.ToString());
                }
                catch (System.Exception)
                {
                    // Any failure, such as a database that can't be opened, moves on to the next
                    // name instead of ending the scan.
                    continue;
                }
                if (row != null)
                {
                    modle = new ZTModel();
                    modle.ZT = row["ztdb"].ToString();
                    modle.ZTName = row["ZTName"].ToString();
                    // The SQL always returns an empty ZTName, so the display name falls back to
                    // the database name. For example, database Acc01 gives ZT = ZTName = Acc01.
                    if (string.IsNullOrEmpty(modle.ZTName)) { modle.ZTName = modle.ZT; }
                    list.Add(modle);
                }
            }
            return list;
        }

        /// <summary>
        /// Finds one customer by kh.Id, limited to rows with khlx=0, sfyx=1 and PartnerType other
        /// than N'226'. Brec holds the numeric Id and BtypeID holds the same Id as text. ParID is
        /// empty and Soncount is 0.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);
            string sql = @"select Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount from kh where khlx=0 and sfyx=1  and PartnerType <>  N'226' and id=@brec ";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Runs the same query as GetBtypeInfoByBrec; only the parameter name differs.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            string sql = @"select Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount from kh where khlx=0 and sfyx=1 and PartnerType <>  N'226' and id=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);
        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// With onlyType false, returns customers from kh, optionally narrowed to one customer
        /// class. With onlyType true, returns customer classes from t_bs_customerClass, whose ParID
        /// carries idparent, so callers can walk the tree.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sql;
            if (!onlyType)
            {
                string sqlWhere = "";
                // A blank parid or "00000" adds no class filter, so every customer that passes the
                // base conditions is returned.
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty());
                    sqlWhere = " and b.idpartnerclass=@parid";
                }
                sql = @"select 
                                Id as Brec,
                                cast(Id as varchar) as BtypeID,
                                '' as ParID,
                                Code as BUserCode,
                                Name as BFullName,
                                0 as Soncount 
                            from kh b
                            where khlx=0 and sfyx=1 and PartnerType<>N'226' " + sqlWhere;
            }
            else
            {
                string sqlWhere;
                // A blank parid or "00000" selects the top-level classes (depth=1). Any other
                // value selects the classes whose idparent equals it.
                if (string.IsNullOrWhiteSpace(parid) || parid == "00000")
                {
                    sqlWhere = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty());
                    sqlWhere = " and c.idparent=@parid";

                }
                sql = @"select 
                                Id as Brec,
                                cast(Id as varchar) as BtypeID,
                                cast(idparent as varchar) as ParID,
                                Code as BUserCode,
                                Name as BFullName,
                                0 as Soncount 
                            from t_bs_customerClass c
                            where khlx=0 and sfyx=1 " + sqlWhere;
            }

            return db.GetEntityList<BtypeInfo>(sql);
        }
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, Model.APIResult.OrderIndexResult order)
        {
            throw new NotImplementedException();

        }
        /// <summary>
        /// 删除ERP中已删除单位往来对应关系
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            // Deletes this shop's relation rows whose ErpBtypeID no longer matches any kh.khbh.
            // The subquery spans all shops, and the outer shopId condition limits the delete to
            // the given shop.
            string sql = @"delete raldalin_sys_data..RaldalinCustomerRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinCustomerRelations qc left join kh b on b.khbh=qc.ErpBtypeID
                                          where b.khbh is null) and shopId=" + shopId.ToString();
            db.ExecSQL(sql);
        }


        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string ErpNo = null;//ERP编号
            string ErpName = null;//ERP名称
            string RelationsType = null;//关系
            string ParID = null;//选中类别

            StringBuilder strWhere = new StringBuilder();

            // TryGetValue tolerates missing keys, and blank values add nothing. The pattern is
            // wrapped in % so the code matches anywhere.
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                db.AddInParam("ErpNo", "%" + ErpNo + "%");
                strWhere.Append(" and b.khbh like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                strWhere.Append(" and b.dwmc like @ErpName");
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // "1" keeps customers that have a relation for this shop and "2" keeps those
                // without one. Any other value adds no condition.
                switch (RelationsType)
                {
                    case "1": //已匹配
                        strWhere.Append(" and qc.ID is not null");
                        break;
                    case "2": //未匹配
                        strWhere.Append(" and qc.ID is null");
                        break;
                }
            }
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                // Keeps customers whose class inId starts with the selected class's inId, compared
                // over that inId's length. For example, if the selected class has inId "0102",
                // then left(c.inId,4)='0102' matches both "0102" and "010205".
                strWhere.Append(" and left(c.inId,(select len(inId) from t_bs_customerClass where id=@ParID))=(select inId from t_bs_customerClass where id=@ParID)");
            }
            return strWhere.ToString();
        }

        /// <summary>
        /// Pages every customer in kh, left-joined to its relation, so customers without a relation
        /// still appear with null qc columns. Row and page counts are written back onto query.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            string productWhere = GetProductWhereByDcWhere(db, query.dicWhere);
            // The shopID condition sits in the ON clause rather than WHERE. That way another
            // shop's relation neither hides a customer nor marks it as matched here.
            string sql = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.khbh as ErpBtypeID,
                                b.khbh as ErpBtypeNo,
                                b.dwmc as ErpBtypeName,
                                qc.CreateTime
                            from kh b 
                            LEFT JOIN t_bs_customerClass c on b.idpartnerclass=c.id
                            LEFT JOIN {0}RaldalinCustomerRelations qc on b.khbh=qc.ErpBtypeID and qc.shopID={1}
                            where khlx=0 and sfyx=1 {2}", "raldalin_sys_data..", query.shopId, productWhere);
            // Wrapping the select as derived table y lets the paging helper treat the joined
            // result like a single table, with y.ErpBtypeID as the second argument to AddSelect.
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // Counts are returned through the query object so the caller can render paging.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }


        /// <summary>
        /// Builds the same relation listing with the builder API. Unlike the query-param overload,
        /// this one also excludes PartnerType N'226'. Code and name filters use Like through
        /// AddWhereByTextBox.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect("kh b " + "LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.khbh=qc.ErpBtypeID and qc.shopID=" + shopID, "b.khbh");
            db.AddFilter(" ( khlx=0 and sfyx=1 and PartnerType <>  N'226') ");

            // "1" keeps customers that have a relation for this shop and "2" keeps those that
            // don't. Any other value lists both.
            if (RelationsType == "1")  //关系为 已匹配
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2") //关系为 未匹配
            {
                db.AddFilter("qc.ID is null");
            }

            db.ColumnNames = "qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,qc.IsEcDelete,b.khbh as ErpBtypeID,\r\nb.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,qc.CreateTime";

            db.AddWhereByTextBox("b.khbh", ErpNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.dwmc", ErpName, QueryOperator.Like);
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();

        }

        /// <summary>
        /// Looks up one customer code with an Equal match and reads only the first page of 10 rows.
        /// The total row count is discarded. IsEcDelete is not in the column list here.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo,  int shopId)
        {
            int rowCount;
            db.PageSize = 10;
            db.AddSelect("kh b " + "LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.khbh=qc.ErpBtypeID and qc.shopID=" + shopId, "b.khbh");
            db.AddFilter(" ( khlx=0 and sfyx=1 and PartnerType <>  N'226') ");

            db.ColumnNames = "qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.khbh as ErpBtypeID,\r\nb.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,qc.CreateTime";

            db.AddWhereByTextBox("b.khbh",  erpNo, QueryOperator.Equal);
            int pageCount;
            return db.GetResultToTable(1, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();

        }




        /// <summary>
        /// Starts from the relation table, so only customers that already have a relation are
        /// listed. The shopID condition sits in the join to kh, and the b.khbh is not null filter
        /// then drops rows from other shops and rows whose customer no longer exists in kh.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect("raldalin_sys_data..RaldalinCustomerRelations qc " + "LEFT JOIN kh b on b.khbh=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.khbh is not null");
            db.ColumnNames = @"b.khbh as ErpBtypeID,b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName ";

            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("b.khbh", ErpCustomerNo, QueryOperator.Like);

            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("b.dwmc", ErpCustomerName, QueryOperator.Like);
            }
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Unions up to five reason-coded queries, selected by the comma-separated ReasonType, into
        /// one paged list of customers that need attention. ReasonType must not be null, because
        /// Split is called on it directly.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName,
            string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] ReasonTypeArray = ReasonType.Split(',');

            // An empty ReasonType splits into one empty element, so it selects every reason, and
            // so does any "0". For example, "1,3" selects only reasons 1 and 3.
            bool AllReasonType = ReasonTypeArray.Length == 0 || ReasonTypeArray.Contains("0") || ReasonTypeArray.Contains("");

            StringBuilder strSql = new StringBuilder();

            // Reason 1 covers customers with no relation and no failure record for this shop.
            // Their code and their name must each be unique among khlx=0, sfyx=1 rows, so
            // duplicated ones are left to reason 4 instead.
            if (AllReasonType || ReasonTypeArray.Contains("1"))
            {
                strSql.Append(string.Format(@"
                select b.khbh as ErpBtypeID,b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                0 as YsTotal,0 as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from kh b LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.khbh and qc.shopID={1}
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.khbh and qpf.shopID={3}
                where khlx=0 and sfyx=1 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and b.khbh not in (select b.khbh from kh b where khlx=0 and sfyx=1  GROUP BY b.khbh HAVING count(1)>1)
                and b.dwmc not in (select b.dwmc from kh b where khlx=0 and sfyx=1  GROUP BY b.dwmc HAVING count(1)>1)
                and PartnerType <>  N'226'
               ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));
            }
            // Reason 2 covers customers that already have a relation and no failure record, but
            // whose current name or code differs from the values stored in the relation.
            if (AllReasonType || ReasonTypeArray.Contains("2"))
            {
                // " union ALL " is added only when an earlier block exists, so the combined SQL
                // never begins with a union. Every block must return the same nine columns in the
                // same order for the union to work.
                if (strSql.Length > 0) strSql.AppendLine(" union ALL ");
                strSql.Append(string.Format(@" 
                --修改 
                 select b.khbh as ErpBtypeID,b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                 0 as YsTotal,0 as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from kh b LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.khbh and qc.shopID={1}
                 left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.khbh and qpf.shopID={3}
                 where khlx=0 and sfyx=1 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.dwmc!= qc.ErpBtypeName Or b.khbh!=qc.ErpBtypeNo )
                 and b.khbh not in (select b.khbh from kh b where khlx=0 and sfyx=1  GROUP BY b.khbh HAVING count(1)>1)
                 and b.dwmc not in (select b.dwmc from kh b where khlx=0 and sfyx=1  GROUP BY b.dwmc HAVING count(1)>1)
                 and PartnerType <>  N'226'
                 ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));
            }


            // Reason 3 covers this shop's relations whose ErpBtypeID no longer finds a kh row with
            // khlx=0 and sfyx=1. The shop condition appears both in the join and in WHERE; the
            // WHERE copy is what restricts the result to this shop.
            if (AllReasonType || ReasonTypeArray.Contains("3"))
            {
                if (strSql.Length > 0) strSql.AppendLine(" union ALL ");
                strSql.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from {0}RaldalinCustomerRelations qc 
                LEFT JOIN kh b on qc.ErpBtypeID = b.khbh  and khlx=0 and sfyx=1 and qc.shopID ={1} 
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={3} 
                where b.khbh is NULL and qpf.ErpBtypeID is  null and qc.shopID ={4}", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID));
            }
            // Reason 4 lists each duplicated code and each duplicated name once, using top 1 to
            // pick a representative code and name. These two selects take no shopID, so the rows
            // are the same for every shop.
            if (AllReasonType || ReasonTypeArray.Contains("4"))
            {
                if (strSql.Length > 0) strSql.AppendLine(" union ALL ");
                strSql.Append(
                    @" 
               --编号重复
                 select(select top 1 b1.khbh from kh b1 where b1.khbh = b.khbh) as ErpBtypeID,
                b.khbh as ErpBtypeNo,
                (select top 1 b1.dwmc from kh b1 where b1.khbh = b.khbh) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from kh b
                where khlx=0 and sfyx=1 and PartnerType <>  N'226' GROUP BY b.khbh HAVING count(1) > 1 

                UNION all--名称重复
                select(select top 1 b1.khbh from kh b1 where b1.dwmc = b.dwmc) as ErpBtypeID,
                (select top 1 b1.khbh from kh b1 where b1.dwmc = b.dwmc) as ErpBtypeNo,
                b.dwmc as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from kh b
                where khlx=0 and sfyx=1  and PartnerType <>  N'226' GROUP BY b.dwmc HAVING count(1) > 1 ");

            }

            // Reason 5 lists this shop's failure records with their stored message. The left join
            // to kh keeps a record even when its customer is gone, in which case the code and name
            // come back null.
            if (AllReasonType || ReasonTypeArray.Contains("5"))
            {
                if (strSql.Length > 0) strSql.AppendLine(" union ALL ");
                strSql.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from {0}RaldalinCustomerFail qpf
                 left join kh b on qpf.ErpBtypeID=b.khbh 
                 where qpf.shopID={1}
                ", "raldalin_sys_data..", shopID));
            }
            // When ReasonType holds only unrecognised values, such as "9", no block is added. The
            // method then returns null with rowCount 0 rather than an empty list.
            if (string.IsNullOrEmpty(strSql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;
            // Wrapping the whole union as y makes the code and name filters below apply to rows of
            // every reason alike.
            db.AddSelect(string.Format("({0}) y", strSql.ToString()), "y.ErpBtypeID");

            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);

            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }

            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Finds one active department (sfyx=1) by AA_Department.Id. Drec is the numeric Id and
        /// Dtypeid is the same value as text.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);
            string sql = "select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where sfyx=1 and id=@drec";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// Runs the same query as GetDtypeInfoByDrec; only the parameter name differs.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);
            string sql = "select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where sfyx=1 and id=@dtypeid";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// parid is not used. All active departments come back as a flat list with an empty ParID.
        /// </summary>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            string sql = "select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where sfyx=1";
            return db.GetEntityList<DtypeInfo>(sql);
        }

        /// <summary>
        /// Binds erec under the name etypeid. Only users with an IdMarketingOrgan that are neither
        /// stopped nor system users are found, and parid carries the IdMarketingOrgan value.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("etypeid", erec);
            string sql = @"select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount,cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0 and id=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Runs the same query as GetEmployeeInfoByErec.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            string sql = @"select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount,cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0 and id=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// parid is not used. Every user that passes the same conditions is returned.
        /// </summary>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            string sql = @"select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount, cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0";
            return db.GetEntityList<EtypeInfo>(sql);
        }

        /// <summary>
        /// Maps a shop user id to its ERP customer through this shop's relation table, taking one
        /// relation via top(1) when several exist. Unlike the other customer lookups, this one
        /// returns the customer's salesman and sales department ids as EtypeId and DtypeId, and it
        /// does not apply the khlx or sfyx conditions.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            string sql = @"  
                      select 
                        Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount,
                        cast(idsaleman  as varchar) as EtypeId,cast(idsaledepartment  as varchar) as DtypeId
                        from kh where khbh in (
                    select top(1) ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }


        /// <summary>
        /// Builds the ERP-side settings from cfg. It returns null when cfg.Brec does not resolve to
        /// a customer that passes GetBtypeInfoByBrec's conditions. BTypeId takes the customer's
        /// Code, not its Id, while Krec, Erec and Drec are copied unchanged.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {

            RaldalinConfigErp erpCfg = new RaldalinConfigErp();

            BtypeInfo btypeInfo = GetBtypeInfoByBrec(db, cfg.Brec);
            if (btypeInfo == null) return null;
            erpCfg.BTypeId = btypeInfo.BUserCode;
            erpCfg.KTypeId = cfg.Krec;
            erpCfg.ETypeId = cfg.Erec;
            erpCfg.DTypeId = cfg.Drec;

            if (!string.IsNullOrEmpty(erpCfg.ETypeId))
            {
                // The employee name is looked up only when Erec is set, so EtypeInfo stays unset
                // otherwise.
                db.AddInParam("erec", erpCfg.ETypeId);
                string ename = db.GetString("select PersonName from EAP_User where ID=@erec");
                erpCfg.EtypeInfo = new EtypeInfo()
                {
                    EFullName = ename
                };
            }
            // Uses dlyFeePrec from extCfg when it is present, and otherwise uses an empty string,
            // so DlyFeePTypeId is never left null.
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                erpCfg.DlyFeePTypeId = cfg.extCfg.dlyFeePrec;
            }
            else
            {
                erpCfg.DlyFeePTypeId = "";
            }
            erpCfg.STypeId = "00001";
            return erpCfg;

        }

        /// <summary>
        /// Finds one active warehouse (sfyx=1) by AA_Warehouse.Id, mapping Krec to Id and ktypeid
        /// to the same value as text.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            string sql = "select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where sfyx=1 and Id=@krec";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Maps a shop storage id to an ERP warehouse through RaldalinStorageRelations for this
        /// shop, using top(1). No sfyx condition is applied to the warehouse.
        /// </summary>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            string sql = @"select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse
                      where id in(select top(1) ErpStorageID from  raldalin_sys_data..RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Runs the same query as GetKtypeInfoByKrec; only the parameter name differs.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            string sql = "select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where sfyx=1 and Id=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// parid is not used. All active warehouses are returned.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            string sql = "select  cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where sfyx=1";
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// Finds one product by AA_Inventory.Id with no further conditions, so products with
        /// isSale=0 are found too.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            string sql = "select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// Runs the same query as GetPtypeInfoByPrec; only the parameter name differs.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            string sql = "select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// With onlyType false, returns products with isSale=1, optionally narrowed to one
        /// inventory class. With onlyType true, returns inventory classes, whose ParID carries
        /// idparent.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sql;
            if (!onlyType)
            {
                string sqlWhere = "";
                // A blank parid or "00000" adds no class filter, so every product with isSale=1 is
                // returned.
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty());
                    sqlWhere = " and p.idinventoryclass=@parid";
                }
                sql = @"select 
                            id as Prec,
                            cast(Id as varchar) as PtypeID,
                            code as PUserCode,
                            name as Pfullname,
                            0 as soncount,
                            '' as ParID
                        from AA_Inventory p
                        where isSale=1 " + sqlWhere;
            }
            else
            {
                string sqlWhere;
                // A blank parid or "00000" selects the top-level classes (depth=1). Any other
                // value selects the direct children of that class.
                if (string.IsNullOrWhiteSpace(parid) || parid == "00000")
                {
                    sqlWhere = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty());
                    sqlWhere = " and c.idparent=@parid";

                }
                sql = @"select 
                                Id as Prec,
                                cast(Id as varchar) as PtypeID,
                                cast(idparent as varchar) as ParID,
                                Code as PUserCode,
                                Name as Pfullname,
                                0 as Soncount 
                            from AA_InventoryClass c
                            where sfyx=1 " + sqlWhere;
            }

            return db.GetEntityList<PtypeInfo>(sql);
        }

        public override StypeInfo GetStypeInfoBySrec(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string srec)
        {
            return null;
        }

        public override StypeInfo GetStypeInfoBySTypeID(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string parid)
        {
            throw new NotImplementedException();
        }

        public override List<StypeInfo> GetStypeInfoListByParID(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string parid)
        {
            return new List<StypeInfo>();
        }


        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes this shop's supplier relation rows whose ErpBtypeID has no matching kh.khbh. The
        /// subquery spans all shops, and the outer shopId condition limits the delete to this shop.
        /// </summary>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            string sql = @"delete raldalin_sys_data..RaldalinSupplierRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinSupplierRelations qc left join kh b on b.khbh=qc.ErpBtypeID
                                          where b.bid is null) and shopId=" + shopId.ToString();
            db.ExecSQL(sql);
        }

        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return null;

        }

        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return null;
        }

        //员工
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            throw new NotImplementedException();
        }

        public override void DeleteErpRaldalinEmployeeRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }
        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            throw new NotImplementedException();
        }
    }
}
