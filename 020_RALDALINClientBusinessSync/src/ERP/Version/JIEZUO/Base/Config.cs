/*
 * Reads customer, department, employee, warehouse and product records and their shop links from
 * one ERP database, through a caller-supplied IDataBase. Most lookups register named values on
 * that db with AddInParam before running SQL whose @names match, so each parameter must be added
 * on the same db instance before its query executes. The paged methods first set a select source,
 * filters and a column list on db, then call GetResultToTable, which returns one page and reports
 * the total row count. Shop link and failure tables are read from the raldalin_sys_data database
 * by a three-part name and joined to kh on khbh, per shopID. GetAccounting is the only method that
 * opens its own connection, to master.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JIEZUO.Base
{
    /// <summary>
    /// Uses override on every member, so Interface.IConfig is a base class whose members this type
    /// replaces.
    /// </summary>
    public class Config : Interface.IConfig
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Builds its own connection to the master database from the server credentials, so it
            // needs no caller db and works before any account database has been chosen.
            var db = MyDBHelper.DataBaseHelper.GetDataBase(MyDBHelper.DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
           
            // Every row of master..ymzt becomes one ZTModel, with dbname as ZT and ztname as
            // ZTName.
            string sqlStr = @"select * from master..ymzt ";
            var dt = db.GetDataTable(sqlStr);
            var rltList = new List<ZTModel>();
            ZTModel model;
            // An empty table gives an empty list, not null; a DBNull cell becomes an empty string
            // through ToString.
            for (int i = 0, length = dt.Rows.Count; i < length; i++)
            {
                model = new ZTModel();
                model.ZT = dt.Rows[i]["dbname"].ToString();
                model.ZTName = dt.Rows[i]["ztname"].ToString();
                rltList.Add(model);
            }
            return rltList;
        }

        /// <summary>
        /// Returns only a kh row with khlx=0, sfyx=1 and PartnerType other than N'226'. GetErpType
        /// treats a null result as a missing customer and returns null itself.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);
            // Brec and BtypeID both come from Id, one as a number and one cast to varchar; ParID
            // is '' and Soncount 0, so the row carries no hierarchy.
            var sqlStr = @"select Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount from kh where khlx=0 and sfyx=1  and PartnerType <>  N'226' and id=@brec ";
            return db.GetEntity<BtypeInfo>(sqlStr);
        }

        /// <summary>
        /// Runs the same filtered query as GetBtypeInfoByBrec; only the parameter name differs, so
        /// both look a row up by kh.Id.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            var sqlStr = @"select Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount from kh where khlx=0 and sfyx=1 and PartnerType <>  N'226' and id=@btypeid";
            return db.GetEntity<BtypeInfo>(sqlStr);
        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // Passing false returns kh rows rather than class rows.
            return GetBtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Has two modes. With onlyType false it lists kh rows, optionally limited to one
        /// idpartnerclass. With onlyType true it lists t_bs_customerClass rows, either the top
        /// level or the direct children of parid.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sqlStr;
            if (!onlyType)
            {
                var wheresql = "";

                // A blank parid or "00000" means no class filter, so every kh row that passes the
                // base conditions is returned.
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    // The value is bound as an integer after ToInt32IfNullOrEmpty(0), not as the
                    // raw string.
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    wheresql = " and b.idpartnerclass=@parid";
                }

                sqlStr = @"select 
                                Id as Brec,
                                cast(Id as varchar) as BtypeID,
                                '' as ParID,
                                Code as BUserCode,
                                Name as BFullName,
                                0 as Soncount 
                            from kh b
                            where khlx=0 and sfyx=1 and PartnerType<>N'226' " + wheresql;
            }
            else
            {
                string wheresql;
                // For classes, blank or "00000" selects depth=1, the top level. Any other value
                // selects direct children: parid "12" gives c.idparent=12, not deeper descendants.
                if (string.IsNullOrWhiteSpace(parid) || parid == "00000")
                {
                    wheresql = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    wheresql = " and c.idparent=@parid";
                }
                // ParID comes from idparent here, so callers can walk the class tree one level at
                // a time.
                sqlStr = @"select 
                                Id as Brec,
                                cast(Id as varchar) as BtypeID,
                                cast(idparent as varchar) as ParID,
                                Code as BUserCode,
                                Name as BFullName,
                                0 as Soncount 
                            from t_bs_customerClass c
                            where khlx=0 and sfyx=1 " + wheresql;
            }


            return db.GetEntityList<BtypeInfo>(sqlStr);
        }

        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            // Removes this shop's relation rows whose ErpBtypeID no longer matches any kh.khbh.
            // The LEFT JOIN with a "b.khbh is null" test finds those orphans, and the outer shopId
            // condition keeps other shops' rows.
            var sql = @"delete raldalin_sys_data..RaldalinCustomerRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinCustomerRelations qc left join kh b on b.khbh=qc.ErpBtypeID
                                          where b.khbh is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Turns the filter dictionary into extra SQL text, each part starting with " and", while
        /// binding the values on db. A null or empty dictionary gives an empty string and binds
        /// nothing. The text refers to aliases b, qc and c, so it only fits a query that defines
        /// all three.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || dicWhere.Any() == false)
            {
                return string.Empty;
            }

            string ErpNo = null, ErpName = null, RelationsType = null, ParID = null;

            var strWhereSql = new System.Text.StringBuilder();
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                // Wraps the text in % for a contains match: ErpNo "A1" binds "%A1%" and matches
                // codes such as "XA12".
                db.AddInParam("ErpNo", "%" + ErpNo + "%");
                strWhereSql.Append(" and b.khbh like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                strWhereSql.Append(" and b.dwmc like @ErpName");
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // "1" keeps only kh rows linked for this shop and "2" only unlinked ones. Any
                // other value adds no condition.
                switch (RelationsType)
                {
                    case "1":
                        strWhereSql.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        strWhereSql.Append(" and qc.ID is null");
                        break;
                }
            }

            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                // Matches the chosen class and every class under it. The left part of c.inId, as
                // long as the ancestor's inId, is compared with that inId. If the ancestor's inId
                // is "0102", a class with inId "010203" matches and one with "0103" does not.
                strWhereSql.Append(" and left(c.inId,(select len(inId) from t_bs_customerClass where id=@ParID))=(select inId from t_bs_customerClass where id=@ParID)");
            }
            return strWhereSql.ToString();
        }

        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // Has to run before AddSelect so the parameters it binds are already on db when the
            // paged query executes.
            var where = GetProductWhereByDcWhere(db, (query.dicWhere));
            // The shop condition sits in the LEFT JOIN, not the WHERE. So kh rows with no link for
            // this shop still appear, with null qc columns, and RelationsType "2" can select them.
            var sql = string.Format(@"select 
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
                            where khlx=0 and sfyx=1 {2}",
                                          "raldalin_sys_data..", query.shopId, where);

            // Wraps the whole query as derived table y so the paging layer can count and page over
            // it.
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount, rowCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // Writes the totals back into the query object, so the caller reads rowCount and
            // pageCount from there.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Builds the same linked and unlinked listing through db's builder calls instead of a text
        /// filter. RelationsType "1" or "2" narrows the result as in GetProductWhereByDcWhere, and
        /// any other value keeps both.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect("kh b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.khbh=qc.ErpBtypeID and qc.shopID=" + shopID, "b.khbh");
            db.AddFilter(" ( khlx=0 and sfyx=1 and PartnerType <>  N'226') ");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }

            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,qc.IsEcDelete,b.khbh as ErpBtypeID,
b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,qc.CreateTime";
            // Called even for empty input, unlike GetCustomerCan, which checks for empty text
            // first.
            db.AddWhereByTextBox("b.khbh", ErpNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.dwmc", ErpName, QueryOperator.Like);
            int pageSizeTotal;
            DataTable dtTemp = db.GetResultToTable(pageCurrent, out rowCount, out pageSizeTotal);
            return dtTemp.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Returns at most the first page of 10 rows for one exact ERP code. The row and page
        /// totals are read but not passed back.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            int pageSizeTotal, rowCount;
            var pageCurrent = 1;
            db.PageSize = 10;
            db.AddSelect("kh b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.khbh=qc.ErpBtypeID and qc.shopID=" + shopId, "b.khbh");
            db.AddFilter(" ( khlx=0 and sfyx=1 and PartnerType <>  N'226') ");
            // Omits IsEcDelete, which the other overloads select.
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.khbh as ErpBtypeID,
b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,qc.CreateTime";
            db.AddWhereByTextBox("b.khbh", erpNo, QueryOperator.Equal);
            DataTable dtTemp = db.GetResultToTable(pageCurrent, out rowCount, out pageSizeTotal);
            return dtTemp.ToEntitiyList<RaldalinCustomerRelations>();
        }

        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // Starts from the relation table. Because qc.shopID is in the join condition,
            // relations of other shops get a null b and are dropped by the "b.khbh is not null"
            // filter. What remains is this shop's links whose code still exists in kh.
            db.AddSelect("raldalin_sys_data..RaldalinCustomerRelations qc LEFT JOIN kh b on b.khbh=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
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
            int pageSizeTotal;
            DataTable dtTemp = db.GetResultToTable(pageCurrent, out rowCount, out pageSizeTotal);
            return dtTemp.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Builds one UNION ALL query from the reason blocks that ReasonType selects and pages over
        /// it. Every block must yield the same nine columns in the same order: ErpBtypeID,
        /// ErpBtypeNo, ErpBtypeName, ErpBtypeTel, YsTotal, YfTotal, Reason, EcShopStoreID, message.
        /// Otherwise the union fails.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName,
            string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            // Split is called directly, so ReasonType must not be null.
            string[] strReasonTypeArr = ReasonType.Split(',');
            // A "0" entry or an empty entry selects every block. "" splits to one empty entry, so
            // it selects all. "1,3" selects blocks 1 and 3 only, and "9" selects none.
            bool isNull = strReasonTypeArr.Length == 0 || strReasonTypeArr.Contains("0") || strReasonTypeArr.Contains("");
            System.Text.StringBuilder strTypeSql = new System.Text.StringBuilder();
            // Reason 1: active kh rows with no link and no failure record for this shop. Codes or
            // names that occur more than once among kh rows with khlx=0 and sfyx=1 are left out,
            // since block 4 reports them.
            if (isNull || strReasonTypeArr.Contains("1"))
            {
                strTypeSql.Append(string.Format(@"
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
            // Reason 2: linked rows whose current dwmc or khbh differs from the name or code
            // stored in the relation.
            if (isNull || strReasonTypeArr.Contains("2"))
            {
                // A union keyword goes in only when an earlier block was appended, which the
                // builder length shows.
                if (strTypeSql.Length > 0) { strTypeSql.AppendLine(" union ALL "); }
                strTypeSql.Append(string.Format(@" 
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
            // Reason 3: this shop's relation rows with no matching active kh row and no failure
            // record. The values come from the stored relation, since no kh row exists.
            if (isNull || strReasonTypeArr.Contains("3"))
            {
                if (strTypeSql.Length > 0) { strTypeSql.AppendLine(" union ALL "); }
                strTypeSql.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from {0}RaldalinCustomerRelations qc 
                LEFT JOIN kh b on qc.ErpBtypeID = b.khbh  and khlx=0 and sfyx=1 and qc.shopID ={1} 
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={3} 
                where b.khbh is NULL and qpf.ErpBtypeID is  null and qc.shopID ={4}", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID));
            }
            // Reason 4: one row per duplicated khbh and one per duplicated dwmc. For each group,
            // TOP 1 subqueries supply the other columns. These rows do not depend on shopID.
            if (isNull || strReasonTypeArr.Contains("4"))
            {
                if (strTypeSql.Length > 0) { strTypeSql.AppendLine(" union ALL "); }
                strTypeSql.Append(@" 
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
            // Reason 5: every failure record for this shop with its stored message. Code and name
            // come from kh when a row still matches.
            if (isNull || strReasonTypeArr.Contains("5"))
            {
                if (strTypeSql.Length > 0) { strTypeSql.AppendLine(" union ALL "); }
                strTypeSql.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from {0}RaldalinCustomerFail qpf
                 left join kh b on qpf.ErpBtypeID=b.khbh 
                 where qpf.shopID={1}
                ", "raldalin_sys_data..", shopID));
            }
            // Empty only when no entry named a known reason. The result is then null, not an empty
            // list, with rowCount 0.
            if (string.IsNullOrEmpty(strTypeSql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;
            // The union becomes derived table y, so the name and code filters below apply to every
            // block through y's columns.
            db.AddSelect(string.Format("({0}) y", strTypeSql.ToString()), "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            int pageSizeTotal;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageSizeTotal);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);
            // Only departments with sfyx=1 are found. ParID is '' and soncount 0, so departments
            // are returned as a flat list.
            var sqlStr = @"select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where sfyx=1 and id=@drec";

            return db.GetEntity<DtypeInfo>(sqlStr);
        }

        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);
            var sqlStr = @"select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where sfyx=1 and id=@dtypeid";

            return db.GetEntity<DtypeInfo>(sqlStr);
        }

        /// <summary>
        /// parid is not used; every AA_Department row with sfyx=1 is returned.
        /// </summary>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            var sqlStr = @"select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where sfyx=1";
            return db.GetEntityList<DtypeInfo>(sqlStr);
        }

        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            // The value is bound as etypeid, the same name GetEmployeeInfoByETypeID uses, so both
            // look up EAP_User.Id.
            db.AddInParam("etypeid", erec);
            // Skips stopped users, system users and users with no IdMarketingOrgan. That column
            // becomes parid.
            var sqlStr = @"select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount,cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0 and id=@etypeid";
            return db.GetEntity<EtypeInfo>(sqlStr);
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            var sqlStr = @"select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount,cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0 and id=@etypeid";
            return db.GetEntity<EtypeInfo>(sqlStr);
        }

        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            // parid is not used; all users passing the same filters are returned.
            var sqlStr = @"select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount, cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0";
            return db.GetEntityList<EtypeInfo>(sqlStr);
        }

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Takes one ErpBtypeID linked to this shop user, with no ORDER BY, so any one of
            // several links may be picked. It then returns the kh row with that khbh, plus
            // salesman and department ids as EtypeId and DtypeId.
            string strSql = @"  
                      select 
                        Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount,
                        cast(idsaleman  as varchar) as EtypeId,cast(idsaledepartment  as varchar) as DtypeId
                        from kh where khbh in (
                    select top(1) ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(strSql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Builds the ERP defaults for a shop config. The result is null when cfg.Brec does not
        /// resolve through GetBtypeInfoByBrec.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            var config = new RaldalinConfigErp();
            var btype = GetBtypeInfoByBrec(db, cfg.Brec);
            if (btype == null)
                return null;
            // BTypeId holds the customer's Code (BUserCode), not its numeric Id.
            config.BTypeId = btype.BUserCode;
            config.KTypeId = cfg.Krec;//库房ID，用于发货
            config.ETypeId = cfg.Erec; //操作员ID
            config.DTypeId = cfg.Drec;
            // EtypeInfo is filled only when Erec is set, and then only EFullName, read from
            // EAP_User.
            if (!string.IsNullOrEmpty(config.ETypeId))
            {
                db.AddInParam("erec", config.ETypeId);
                string sqlStr = "select PersonName from EAP_User where ID=@erec";
                var fullname = db.GetString(sqlStr);
                config.EtypeInfo = new EtypeInfo() { EFullName = fullname };
            }

            // DlyFeePTypeId becomes an empty string, never null, when there is no extCfg or no
            // dlyFeePrec.
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                config.DlyFeePTypeId = cfg.extCfg.dlyFeePrec;
            }
            else {
                config.DlyFeePTypeId = "";
            }

            config.STypeId = "00001";
            return config;
        }

        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            // Only warehouses with sfyx=1 are found, as in GetKtypeInfoByKTypeID, which runs the
            // same query.
            var sqlStr = @"select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where sfyx=1 and Id=@krec";
            return db.GetEntity<KtypeInfo>(sqlStr);
        }

        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            // Follows one storage link for this shop, picked by TOP(1) with no order. This lookup,
            // unlike the other warehouse queries, does not filter on sfyx.
            string strSql = @"select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse
                      where id in(select top(1) ErpStorageID from  raldalin_sys_data..RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(strSql);
        }

        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            var sqlStr = @"select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where sfyx=1 and Id=@ktypeid";
            return db.GetEntity<KtypeInfo>(sqlStr);
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // parid is not used; all warehouses with sfyx=1 are returned as a flat list.
            var sqlStr = @"select  cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where sfyx=1";
            return db.GetEntityList<KtypeInfo>(sqlStr);
        }

        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            // No status filter applies here, so any AA_Inventory row with that Id is returned.
            var sqlstr = @"select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@prec";
            return db.GetEntity<PtypeInfo>(sqlstr);
        }

        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            var sqlstr = @"select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@ptypeid";
            return db.GetEntity<PtypeInfo>(sqlstr);
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Follows the same two modes as GetBtypeInfoListByParID. Product mode returns isSale=1
        /// items, optionally in one idinventoryclass. Class mode returns AA_InventoryClass rows at
        /// depth=1 or the direct children of parid.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sqlStr;
            if (!onlyType)
            {
                var wheresql = "";

                // A blank parid or "00000" returns every saleable item; any other value is bound
                // as an integer class id.
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    wheresql = " and p.idinventoryclass=@parid";
                }

                sqlStr = @"select 
                            id as Prec,
                            cast(Id as varchar) as PtypeID,
                            code as PUserCode,
                            name as Pfullname,
                            0 as soncount,
                            '' as ParID
                        from AA_Inventory p
                        where isSale=1 " + wheresql;
            }
            else
            {
                string wheresql;
                // "00000" or blank lists the top-level classes; parid "7" lists classes whose
                // idparent is 7.
                if (string.IsNullOrWhiteSpace(parid) || parid == "00000")
                {
                    wheresql = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    wheresql = " and c.idparent=@parid";
                }
                sqlStr = @"select 
                                Id as Prec,
                                cast(Id as varchar) as PtypeID,
                                cast(idparent as varchar) as ParID,
                                Code as PUserCode,
                                Name as Pfullname,
                                0 as Soncount 
                            from AA_InventoryClass c
                            where sfyx=1 " + wheresql;
            }


            return db.GetEntityList<PtypeInfo>(sqlStr);
        }

        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            return null;
        }

        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<StypeInfo>();
        }

        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            var sql = @"delete raldalin_sys_data..RaldalinSupplierRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinSupplierRelations qc left join kh b on b.khbh=qc.ErpBtypeID
                                          where b.bid is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType,
            int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return null;
        }

        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return null;
        }
    }
}
