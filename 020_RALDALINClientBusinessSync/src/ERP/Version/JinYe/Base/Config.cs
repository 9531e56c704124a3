/*
 * Reads base data (accounts, customers, departments, employees, warehouses, products and their
 * classes) from the ERP tables. It also reads and maintains the customer relation rows kept in the
 * raldalin_sys_data database. Each lookup writes one SQL statement whose column aliases match the
 * model properties, and the IDataBase helper maps the result rows onto those models. Named
 * parameters are added to the shared IDataBase object with AddInParam before the query that reads
 * them runs. The paged queries configure that same object step by step: PageSize, AddSelect,
 * AddFilter, ColumnNames and AddWhereByTextBox. GetResultToTable then executes the query and
 * returns the row and page counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Data;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JinYe.Base
{
    /// <summary>
    /// Implements the IConfig overrides for the JinYe ERP. The class holds no fields, so every call
    /// works only with the IDataBase passed in.
    /// </summary>
    public class Config : IConfig
    {

        /// <summary>
        /// Builds the account list by connecting to the master database of the given server. Each
        /// user database is probed in turn, and only databases containing an object named 'cp'
        /// become a ZTModel.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            IDataBase dB = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));


            // Leaves out the SQL Server system databases and the two classic sample databases, so
            // they are never probed.
            string sql_accounting = @"select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";


            DataTable dtAccounting = dB.GetDataTable(sql_accounting);

            List<ZTModel> zts = new List<ZTModel>();

            ZTModel szt;


            StringBuilder sb = new StringBuilder();

            // The row count is cached once, and one StringBuilder is reused by clearing it on each
            // pass.
            for (int i = 0, count = dtAccounting.Rows.Count; i < count; i++)
            {
                string name = dtAccounting.Rows[i]["name"].ToString();

                sb.Clear();

                // The query yields a row only when the object exists, and that row carries the
                // database name as ztdb. The code treats a null row as "not an account database"
                // and skips it.
                sb.Append("if exists(select * from  [" + name + "]..sysobjects where name = 'cp' )");
                sb.Append(" select '' as ZTName,'" + name + "' as ztdb");
                sb.AppendLine("");
                DataRow drAccounting;
                try
                {
                    // Any exception while probing one database skips only that database, so the
                    // rest of the list is still built.
                    drAccounting = dB.GetDataRow(sb.ToString());
                }
                catch (System.Exception)
                {
                    continue;
                }
                if (drAccounting != null)
                {
                    szt = new ZTModel();
                    szt.ZT = drAccounting["ztdb"].ToString();
                    szt.ZTName = drAccounting["ZTName"].ToString();
                    // The query always returns an empty ZTName, so this branch always applies. A
                    // database named "abc" becomes ZT "abc" and ZTName "abc".
                    if (string.IsNullOrEmpty(szt.ZTName))
                    {
                        szt.ZTName = szt.ZT;
                    }
                    zts.Add(szt);
                }


            }



            return zts;
        }


        /// <summary>
        /// 如果是直接读取基础资料的接口，如果提供了此接口，则以直接读基础资料为准，不再从本地缓存读取
        /// 如果没有提供此接口，则以本地缓存为准
        /// 另外在实现此接口的时候，不需要过滤单位的特定属性 比如 将isUnit 设置为1
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            // The brec parameter must be on db before GetEntity runs, because the SQL reads @brec.
            // Rows are limited to khlx=0, sfyx=1 and PartnerType other than N'226'. ParID is
            // always empty and Soncount is always 0, so a customer found here is treated as a leaf
            // with no parent.
            db.AddInParam("brec", brec);

            StringBuilder sb = new StringBuilder();

            sb.Append(@"select Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount from kh where khlx=0 and sfyx=1  and PartnerType <>  N'226' and id=@brec ");



            return db.GetEntity<BtypeInfo>(sb.ToString());

        }

        /// <summary>
        /// Runs the same query as GetBtypeInfoByBrec, because BtypeID is just Id cast to text. The
        /// same number therefore finds the same customer through either method.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {

            db.AddInParam("btypeid", btypeid);

            StringBuilder sb = new StringBuilder();

            sb.Append(@"select Id as Brec,cast(Id as varchar) as BtypeID,'' as ParID,Code as BUserCode,Name as BFullName,0 as Soncount from kh where khlx=0 and sfyx=1 and PartnerType <>  N'226' and id=@btypeid");


            return db.GetEntity<BtypeInfo>(sb.ToString());

        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // Delegates to the three-argument overload with onlyType false, so it returns
            // customers and never classes.
            return this.GetBtypeInfoListByParID(db, parid, false);
        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sqlWhere;
            string sqlText;

            if (!onlyType)
            {
                sqlWhere = "";
                // A blank parid or "00000" means "no class chosen", so no filter is added and
                // every matching customer is returned.
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    sqlWhere = " and b.idpartnerclass=@parid";
                }


                sqlText = @"select 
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
                // With no parent given, the class tree starts from its top level (depth 1) rather
                // than from every class.
                if (string.IsNullOrWhiteSpace(parid) || parid == "00000")
                {
                    sqlWhere = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    sqlWhere = " and c.idparent=@parid";
                }


                sqlText = @"select 
                                Id as Brec,
                                cast(Id as varchar) as BtypeID,
                                cast(idparent as varchar) as ParID,
                                Code as BUserCode,
                                Name as BFullName,
                                0 as Soncount 
                            from t_bs_customerClass c
                            where khlx=0 and sfyx=1 " + sqlWhere;
            }
            return db.GetEntityList<BtypeInfo>(sqlText);
        }


        /// <summary>
        /// Removes this shop's relation rows whose ErpBtypeID no longer matches any kh.khbh. The
        /// left join with "is null" finds those orphan rows across all shops, and the outer shopId
        /// condition limits the delete to the given shop.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            string sqlText = @"delete raldalin_sys_data..RaldalinCustomerRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinCustomerRelations qc left join kh b on b.khbh=qc.ErpBtypeID
                                          where b.khbh is null) and shopId=" + shopId;
            db.ExecSQL(sqlText);
        }


        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no filters and no parameters.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }

            string ErpNo = null;
            string ErpName = null;
            string RelationsType = null;
            string ParID = null;


            StringBuilder sb = new StringBuilder();

            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                db.AddInParam("ErpNo", "%" + ErpNo + "%");
                sb.Append(" and b.khbh like @ErpNo");
            }

            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                sb.Append(" and b.dwmc like @ErpName");
            }

            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // "1" keeps only customers that already have a relation for the shop, and "2"
                // keeps only those without one. Any other value adds nothing.
                switch (RelationsType)
                {
                    case "1":
                        sb.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        sb.Append(" and qc.ID is null");
                        break;
                }
            }

            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                // Selects the chosen class and all its descendants by inId prefix. If class @ParID
                // has inId "0102", a customer whose class inId is "010205" matches, because its
                // left four characters equal "0102".
                sb.Append(" and left(c.inId,(select len(inId) from t_bs_customerClass where id=@ParID))=(select inId from t_bs_customerClass where id=@ParID)");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Lists every active customer, with its relation columns for this shop or nulls when none
        /// exists, applying the dictionary filters. It writes the resulting rowCount and pageCount
        /// back into the query object.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // Must run before AddSelect and GetResultToTable, because it registers the parameters
            // the final SQL reads.
            string Where = GetProductWhereByDcWhere(db, query.dicWhere);
            string sql = $@"select 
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
                            LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.khbh=qc.ErpBtypeID and qc.shopID={query.shopId}
                            where khlx=0 and sfyx=1 {Where}";

            // Wrapping the composed statement as derived table y lets the pager treat the joins
            // and filters as one source. The y.ErpBtypeID column is passed as the second argument.
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount, rowCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }



        /// <summary>
        /// An older paged listing of customers and their relations for one shop, built from pager
        /// calls instead of one SQL string. RelationsType "1" and "2" have the same meaning as in
        /// GetProductWhereByDcWhere.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinCustomerRelations> ErpCustomerlist = new List<RaldalinCustomerRelations>();

            db.PageSize = pageSize;

            // The shop condition sits in the join, so customers without a relation for this shop
            // still appear, with null relation columns.
            db.AddSelect("kh b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.khbh=qc.ErpBtypeID and qc.shopID=" + shopID, "b.khbh");

            db.AddFilter(" ( khlx=0 and sfyx=1 and PartnerType <>  N'226') ");
            if (RelationsType == "1")
            {
                //已对应
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")// 未对应
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = "qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,qc.IsEcDelete,b.khbh as ErpBtypeID,\r\nb.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,qc.CreateTime";

            // The code and name filters use Like matching through AddWhereByTextBox and are passed
            // even when the text is null or empty.
            db.AddWhereByTextBox("b.khbh", ErpNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.dwmc", ErpName, QueryOperator.Like);
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
        /// <summary>
        /// Finds the relation for one exact customer code in one shop, reading only the first page
        /// of ten rows. IsEcDelete is not among its columns, so that property is not filled here.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            int pageCount, rowCount;
            int pageCurrent = 1;
            db.PageSize = 10;
            db.AddSelect("kh b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on b.khbh=qc.ErpBtypeID and qc.shopID=" + shopId, "b.khbh");
            db.AddFilter(" ( khlx=0 and sfyx=1 and PartnerType <>  N'226') ");
            db.ColumnNames = "qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.khbh as ErpBtypeID,\r\nb.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,qc.CreateTime";
            db.AddWhereByTextBox("b.khbh", erpNo, QueryOperator.Equal);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Lists the customers that already have a relation in this shop. The query starts from the
        /// relation rows and joins kh with the shop condition inside the join. A relation from
        /// another shop therefore gets a null b.khbh, and the "is not null" filter drops it along
        /// with relations whose customer code is gone.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinCustomerRelations> RaldalinCustomerlist = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            db.AddSelect("raldalin_sys_data..RaldalinCustomerRelations qc LEFT JOIN kh b on b.khbh=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.khbh is not null");
            db.ColumnNames = "b.khbh as ErpBtypeID,b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName ";
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("b.khbh", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("b.dwmc", ErpCustomerName, QueryOperator.Like);
            }
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Reads ReasonType as a comma-separated set of reason numbers. An empty string splits
            // into one empty item, which, like "0", selects all five reasons. Example: "1,3"
            // builds only the add and delete branches, joined by "union ALL".
            string[] ReasonTypes = ReasonType.Split(',');
            bool isAll = ReasonTypes.Length == 0 || ReasonTypes.Contains("0") || ReasonTypes.Contains("");
            StringBuilder sb = new StringBuilder();
            if (isAll || ReasonTypes.Contains("1"))
            {
                // Reason 1: active customers with no relation and no failure record for the shop.
                // Codes or names repeated among active customers are left out here, because reason
                // 4 reports them.
                sb.Append($@"
                select b.khbh as ErpBtypeID,b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                0 as YsTotal,0 as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from kh b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on qc.ErpBtypeID=b.khbh and qc.shopID={shopID}
                left join raldalin_sys_data..RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.khbh and qpf.shopID={shopID}
                where khlx=0 and sfyx=1 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and b.khbh not in (select b.khbh from kh b where khlx=0 and sfyx=1  GROUP BY b.khbh HAVING count(1)>1)
                and b.dwmc not in (select b.dwmc from kh b where khlx=0 and sfyx=1  GROUP BY b.dwmc HAVING count(1)>1)
                and PartnerType <>  N'226'
               ");
            }
            if (isAll || ReasonTypes.Contains("2"))
            {
                // Every branch after the first is preceded by "union ALL". All branches select the
                // same nine columns in the same order, which the union needs.
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }

                // Reason 2: related customers whose current name or code differs from the values
                // stored in the relation. Rows that are failed or duplicated are excluded, as in
                // reason 1. The join is on ErpBtypeID=khbh, so the code test only fires when the
                // stored ErpBtypeNo differs from ErpBtypeID.
                sb.Append($@" 
                --修改 
                 select b.khbh as ErpBtypeID,b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,b.customeraddressphone as ErpBtypeTel,
                 0 as YsTotal,0 as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from kh b LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on qc.ErpBtypeID=b.khbh and qc.shopID={shopID}
                 left join raldalin_sys_data..RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.khbh and qpf.shopID={shopID}
                 where khlx=0 and sfyx=1 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.dwmc!= qc.ErpBtypeName Or b.khbh!=qc.ErpBtypeNo )
                 and b.khbh not in (select b.khbh from kh b where khlx=0 and sfyx=1  GROUP BY b.khbh HAVING count(1)>1)
                 and b.dwmc not in (select b.dwmc from kh b where khlx=0 and sfyx=1  GROUP BY b.dwmc HAVING count(1)>1)
                 and PartnerType <>  N'226'
                 ");
            }
            if (isAll || ReasonTypes.Contains("3"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }

                // Reason 3: this shop's relations whose code no longer matches an active customer.
                // The khlx and sfyx conditions sit in the join, so an inactive customer also
                // counts as missing. The values come from the stored relation because b is null.
                sb.Append($@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from raldalin_sys_data..RaldalinCustomerRelations qc 
                LEFT JOIN kh b on qc.ErpBtypeID = b.khbh  and khlx=0 and sfyx=1 and qc.shopID ={shopID} 
                left join raldalin_sys_data..RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={shopID} 
                where b.khbh is NULL and qpf.ErpBtypeID is  null and qc.shopID ={shopID}");
            }
            if (isAll || ReasonTypes.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }

                // Reason 4: one row per code and one row per name that occurs more than once among
                // active customers. The "top 1" subqueries pick a representative code or name for
                // each group. These rows do not depend on the shop.
                sb.Append(@" 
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
            if (isAll || ReasonTypes.Contains("5"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }

                // Reason 5: this shop's failure records, carrying their stored message. The ERP
                // code and name come back null when the failed code no longer exists in kh.
                sb.Append($@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.khbh as ErpBtypeNo,b.dwmc as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from raldalin_sys_data..RaldalinCustomerFail qpf
                 left join kh b on qpf.ErpBtypeID=b.khbh 
                 where qpf.shopID={shopID}
                ");
            }
            // The builder stays empty only when no known reason number was given, for example "6".
            // The method then returns null with rowCount 0 rather than an empty list.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;
            // The whole union becomes derived table y, so the code and name filters below narrow
            // the combined result of every selected reason.
            db.AddSelect(string.Format("({0}) y", sb.ToString()), "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Looks up one active department by Id. ParID is empty and soncount is 0.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);

            StringBuilder sb = new StringBuilder();

            sb.Append(@"select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where sfyx=1 and id=@drec");

            return db.GetEntity<DtypeInfo>(sb.ToString());
        }

        /// <summary>
        /// Runs the same query as GetDtypeInfoByDrec, because Dtypeid is the Id cast to text.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {

            db.AddInParam("dtypeid", dtypeid);

            StringBuilder sb = new StringBuilder();

            sb.Append(@"select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where sfyx=1 and id=@dtypeid");

            return db.GetEntity<DtypeInfo>(sb.ToString());
        }

        /// <summary>
        /// 如果提供了此接口，则直接从基础资料中读取 
        /// 如果没有提供此接口 则从本地QCTBASE中读取
        /// </summary>
        /// <returns></returns>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            // The parid argument is not used, so this always returns every active department as a
            // flat list.
            string sqlText = @"select CAST( Id as varchar) as Dtypeid,Code as DUserCode,Name as DFullName,0 as soncount,'' as ParID,Id as Drec from AA_Department where sfyx=1";
            return db.GetEntityList<DtypeInfo>(sqlText);
        }

        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            // The erec value is bound under the name "etypeid", which is the name the SQL reads.
            // Only employees that are not stopped, not system users and have an IdMarketingOrgan
            // are found, and that organ id becomes parid.
            db.AddInParam("etypeid", erec);

            string sql = "select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount,cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0 and id=@etypeid";

            return db.GetEntity<EtypeInfo>(sql);
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            // Runs the same query as GetEmployeeInfoByErec, because etypeid is the Id cast to
            // text.
            db.AddInParam("etypeid", etypeid);

            string sql = "select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount,cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0 and id=@etypeid";

            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// 如果提供了此接口 则以此为准 如果没有 则从本地QCTBASE中读取
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            // The parid argument is not used, so this returns every employee that passes the same
            // three conditions.
            string sql = "select cast(Id as varchar) as etypeid,Code as eusercode,PersonName AS efullname,0 as soncount, cast(IdMarketingOrgan as varchar) as parid,Id as Erec from EAP_User where IdMarketingOrgan is  not null and isStoped=0 and issystem=0";

            return db.GetEntityList<EtypeInfo>(sql);
        }

        /// <summary>
        /// Finds the first relation for the store user in this shop, then returns the kh row with
        /// that code. The result also includes the salesman and sales department ids as EtypeId and
        /// DtypeId. Both parameters are added before GetDataTable runs, even though the SQL text is
        /// built first.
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
        /// Builds the ERP defaults for a shop from its config. It returns null when cfg.Brec does
        /// not resolve to a customer through GetBtypeInfoByBrec.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            RaldalinConfigErp erpType = new RaldalinConfigErp();
            BtypeInfo btypeInfo = GetBtypeInfoByBrec(db, cfg.Brec);

            if (btypeInfo == null)
            {
                return null;
            }
            // BTypeId takes the customer's code (BUserCode), not its Id. The warehouse, employee
            // and department values are copied from the config unchanged.
            erpType.BTypeId = btypeInfo.BUserCode;
            erpType.KTypeId = cfg.Krec;
            erpType.ETypeId = cfg.Erec;
            erpType.DTypeId = cfg.Drec;


            // Fills only EFullName of EtypeInfo, read from EAP_User, and only when an employee
            // value is present.
            if (!string.IsNullOrEmpty(erpType.ETypeId))
            {
                db.AddInParam("etypeid", erpType.ETypeId);
                string sqlText = "select PersonName from EAP_User where ID=@etypeid";
                string employeeName = db.GetString(sqlText);
                erpType.EtypeInfo = new EtypeInfo()
                {
                    EFullName = employeeName
                };
            }

            // Falls back to an empty string when there is no extCfg or no delivery fee value, so
            // DlyFeePTypeId is never null.
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                erpType.DlyFeePTypeId = cfg.extCfg.dlyFeePrec;
            }
            else
            {
                erpType.DlyFeePTypeId = "";
            }

            erpType.STypeId = "00001";
            return erpType;
        }
        /// <summary>
        /// Looks up one active warehouse by Id. parid is empty and soncount is 0.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            StringBuilder sb = new StringBuilder();

            sb.Append(@"select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where sfyx=1 and Id=@krec");

            return db.GetEntity<KtypeInfo>(sb.ToString());
        }

        /// <summary>
        /// Resolves a store's storage id to the ERP warehouse through the first matching storage
        /// relation for the shop. The sfyx filter is not applied here.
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
        /// Runs the same query as GetKtypeInfoByKrec, because ktypeid is the Id cast to text.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            StringBuilder sb = new StringBuilder();

            sb.Append(@"select cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where sfyx=1 and Id=@ktypeid");

            return db.GetEntity<KtypeInfo>(sb.ToString());
        }

        /// <summary>
        /// The parid argument is not used, so this returns every active warehouse.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            string sqlText = @"select  cast(id as varchar) as ktypeid,code as kusercode,name as kfullname,0 as soncount,'' as parid,id as Krec from AA_Warehouse where sfyx=1";
            return db.GetEntityList<KtypeInfo>(sqlText);
        }

        /// <summary>
        /// Looks up a product by Id in AA_Inventory with no isSale or sfyx condition. Any inventory
        /// row can therefore be found here, even when the list query would omit it.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);

            string sql = @"select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@prec";

            return db.GetEntity<PtypeInfo>(sql);
        }

        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);

            string sql = @"select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@ptypeid";

            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// Delegates with onlyType false, so it returns products and never classes.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return this.GetPtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Follows the same two-mode pattern as the customer list. Products are limited to isSale=1
        /// and optionally to one class through idinventoryclass. Classes come from
        /// AA_InventoryClass, starting at depth 1 or under the given parent. A blank parid or
        /// "00000" means no parent was chosen.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sqlText;
            string sqlWhere;
            if (!onlyType)
            {
                sqlWhere = "";
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    sqlWhere = " and p.idinventoryclass=@parid";
                }

                sqlText = @"select 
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
                if (string.IsNullOrWhiteSpace(parid) || parid == "00000")
                {
                    sqlWhere = " and c.depth=1";
                }
                else
                {
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    sqlWhere = " and c.idparent=@parid";
                }
                sqlText = @"select 
                                Id as Prec,
                                cast(Id as varchar) as PtypeID,
                                cast(idparent as varchar) as ParID,
                                Code as PUserCode,
                                Name as Pfullname,
                                0 as Soncount 
                            from AA_InventoryClass c
                            where sfyx=1 " + sqlWhere;
            }
            return db.GetEntityList<PtypeInfo>(sqlText);
        }

        /// <summary>
        /// This ERP supplies no service type data, so a lookup always returns null.
        /// </summary>
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            return null;
        }

        /// <summary>
        /// Always returns an empty list, never null.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<StypeInfo>();
        }
        /*
         * 供应商对应关系
         */
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            // Removes this shop's supplier relation rows whose ErpBtypeID finds no kh row through
            // the left join, tested on b.bid.
            string sqlText = @"delete raldalin_sys_data..RaldalinSupplierRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinSupplierRelations qc left join kh b on b.khbh=qc.ErpBtypeID
                                          where b.bid is null) and shopId=" + shopId;
            db.ExecSQL(sqlText);
        }

        /// <summary>
        /// Runs no query. It returns null with rowCount 0.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return null;
        }

        /// <summary>
        /// Runs no query. It returns null with rowCount 0.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return null;
        }
    }

}
