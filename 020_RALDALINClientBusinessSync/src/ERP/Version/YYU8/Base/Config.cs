/*
 * Maps ERP records (customers, departments, employees, warehouses, products and product classes)
 * into the shared type models, and reads and maintains the tables that link online shop entities
 * to ERP records in the raldalin_sys_data database. Single lookups register a named parameter on
 * the IDataBase object and then run one query. Paged lists configure the same object step by step
 * (AddSelect, PageSize, filters, ColumnNames, text filters) and then call GetResultToTable, which
 * also reports row and page counts. GetErpType chains several of the single lookups to build one
 * ERP configuration for a shop. Shop IDs are concatenated into SQL text, while user-entered values
 * go through parameters or AddWhereByTextBox.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YYU8.Base
{
    /// <summary>
    /// Config implements IConfig by overriding its members with queries against this ERP's own
    /// tables (Customer, Person, hr_hi_person, Warehouse, Inventory, InventoryClass, AA_Inventory,
    /// Department, tc_department). It also reads the relation and failure tables held in
    /// raldalin_sys_data.
    /// </summary>
    public class Config : IConfig
    {
        #region  账套参数

        /// <summary>
        /// Lists the accounts visible on a server by querying UFTSystem through a connection opened
        /// against the master database, so no account database has to be known beforehand.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));

            // AccountName zero-pads the account number to six digits. For example, cAcc_Num 5
            // becomes 1000005, is cast to the text '1000005', and right(...,6) gives '000005',
            // which yields '[000005]Name'. Hidden accounts are excluded, only rows whose VersionNo
            // starts with '12.1' are kept, and rows are sorted by account number.
            string getSql = @"
            select N'[' + right( cast(1000000 + a.cAcc_Num as varchar(7)),6) +  N']' + a.cAcc_Name 
            as AccountName,DsName,* 
            from UFTSystem.dbo.EAP_Account a where  a.isHide=0  and left(a.VersionNo,4)='12.1'  order by a.cAcc_Num  ";

            DataTable dt = db.GetDataTable(getSql);
            List<ZTModel> list = new List<ZTModel>();
            // Each row becomes one ZTModel. DsName becomes ZT, which identifies the account's data
            // source, and the bracketed label becomes ZTName. If no rows match, an empty list is
            // returned.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ZTModel model = new ZTModel();
                model.ZT = dt.Rows[i]["dsName"].ToString();
                model.ZTName = dt.Rows[i]["AccountName"].ToString();

                list.Add(model);
            }
            return list;


        }
        #endregion
        #region 客户档案

        /// <summary>
        /// Brec, BtypeID and BUserCode all carry the customer code, so a customer is found by
        /// cCusCode. This gives the same result as GetBtypeInfoByBTypeID for the same value.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);
            string sql = @"select cCusCode as Brec,cCusCode as BtypeID,'' as ParID,cCusCode as BUserCode,cCusName as BFullName,0 as Soncount,cCusPPerson as EUserCode,cCusDepart as DtypeId from Customer where  cCusCode=@brec";
            return db.GetEntity<BtypeInfo>(sql);
        }


        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            string sql = @"select cCusCode as Brec,cCusCode as BtypeID,'' as ParID,cCusCode as BUserCode,cCusName as BFullName,0 as Soncount,cCusPPerson as EUserCode,cCusDepart as DtypeId  from Customer where cCusCode=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);
        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }
        /// <summary>
        /// Returns every customer as a flat list ordered by code, with an empty ParID and a
        /// Soncount of 0 for each row.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sql = @"select 
                                cCusCode as Brec,
                                cCusCode as BtypeID,
                                '' as ParID,
                                cCusCode as BUserCode,
                                cCusName as BFullName,
                                0 as Soncount 
                            from Customer order by cCusCode ";
            return db.GetEntityList<BtypeInfo>(sql);
        }

        /// <summary>
        /// Resolves the ERP customer linked to an order's shop user through
        /// RaldalinCustomerRelations, taking at most one relation row (top(1)). Unlike the other
        /// customer lookups, BtypeID here is the customer's numeric iId cast to text.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, OrderIndexResult order)
        {
            string sql =
                @"select  cCusCode as Brec,cast(a.iId as varchar) as BtypeID,'' as ParID,a.cCusCode as BUserCode,a.cCusName as BFullName,0 as Soncount,
                        cast(a.cCusPPerson  as varchar) as EtypeId,b.cPersonName as EFullName,isnull(a.cCusDepart,b.cDepCode) as DtypeId
                        from Customer  a left join Person b on a.cCusPPerson =b.cPersonCode where a.iId in (
                    select top(1) ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                       ) ";
            db.AddInParam("userId", order.userID);
            db.AddInParam("shopID", shopId);
            return db.GetEntity<BtypeInfo>(sql);
        }
        /// <summary>
        /// Removes this shop's relation rows whose ErpBtypeID no longer matches any Customer.iId.
        /// The left join with b.iId is null selects exactly those orphaned rows.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {

            string sql = @"delete raldalin_sys_data..RaldalinCustomerRelations where ID in 
                                         (select qc.ID from raldalin_sys_data..RaldalinCustomerRelations qc left join Customer b on b.iId=qc.ErpBtypeID
                                          where b.iId is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }
        /// <summary>
        /// Turns the filter dictionary into extra SQL " and ..." clauses for the customer relation
        /// query. It also registers the matching parameters on db, so it must run before that query
        /// is executed on the same db object. A null or empty dictionary adds no clauses.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string ErpNo = null;
            string ErpName = null;
            string relationsType = null;
            string ParID = null;
            StringBuilder sbWhere = new StringBuilder();
            //备注客户编码
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                // The value is wrapped in % signs for a contains match. For example, ErpNo "A1"
                // becomes "%A1%".
                db.AddInParam("ErpNo", "%" + ErpNo + "%");
                sbWhere.Append(" and b.cCusCode like @ErpNo");

            }
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                sbWhere.Append(" and b.cCusName like @ErpName");

            }
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                // "1" keeps only customers that already have a relation row for the shop, and "2"
                // keeps only those without one. Any other value adds no clause.
                switch (relationsType)
                {
                    case "1":
                        sbWhere.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        sbWhere.Append(" and qc.ID is null");
                        break;
                }


            }
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID + "%");
                // Prefix match on the customer's class code, as the product filter matches
                // cInvCCode, so a parent class also selects the classes below it.
                sbWhere.Append(" and b.cCCCode like @ParID");
            }

            return sbWhere.ToString();
        }

        /// <summary>
        /// Lists every customer, whether mapped or not. Customer is the left side of the join, so
        /// the relation columns are null when no relation exists for query.shopId.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // This call has to come before the query is built and run, because it registers the
            // parameters that whereSql refers to.
            string whereSql = GetProductWhereByDcWhere(db, query.dicWhere);

            var getSql =
                        string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.iId as ErpBtypeID,
                                b.cCusCode as ErpBtypeNo,
                                b.cCusName as ErpBtypeName,
                                qc.CreateTime
                            from Customer b  
                            LEFT JOIN {0}RaldalinCustomerRelations qc on b.iId=qc.ErpBtypeID and qc.shopID={1}
                            where 1=1 {2}", "raldalin_sys_data..", query.shopId, whereSql);
            // The composed query is wrapped as a derived table y and passed to the paging helper,
            // with y.ErpBtypeID given as the key column.
            db.AddSelect("(" + getSql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int rowCount;
            int pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // The totals are written back onto the query object, so the caller reads the paging
            // counts from the same object it passed in.
            query.rowCount = rowCount;
            query.pageCount = pageCount;

            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Pages through relation rows for the shop whose linked customer still exists (b.iId is
        /// not null). Code and name are filtered through AddWhereByTextBox only when they are
        /// non-empty.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            db.AddSelect("raldalin_sys_data..RaldalinCustomerRelations qc LEFT JOIN Customer b on b.iId=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");
            db.AddFilter("b.iId is not null");
            db.ColumnNames = "cast(b.iId as varchar) as ErpBtypeID,b.cCusCode as ErpBtypeNo,b.cCusName as ErpBtypeName ";
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("b.cCusCode", ErpCustomerNo);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("b.cCusName", ErpCustomerName);
            }
            int columCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out columCount).ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Builds a union of problem lists selected by ReasonType, a comma-separated list of reason
        /// codes. For example, "1,3" yields the unmapped and deleted sets joined with union ALL.
        /// Every branch has the same column layout, so the branches can be unioned and then paged
        /// as one derived table y.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] Reasons = ReasonType.Split(',');
            // Split on an empty string returns one empty element, so an empty ReasonType, or a
            // list containing "0", selects all five branches. A null ReasonType throws at Split.
            bool all = Reasons.Length == 0 || Reasons.Contains("0") || Reasons.Contains("");//是否取全部数据
            StringBuilder sbInfo = new StringBuilder();
            if (all || Reasons.Contains("1"))
            {
                // Reason 1 covers customers that have neither a relation row nor a failure row for
                // this shop.
                sbInfo.Append(@"
                select cast(b.iId as varchar) as ErpBtypeID,b.cCusCode as ErpBtypeNo,b.cCusName as ErpBtypeName,b.cCusHand as ErpBtypeTel,
                0 as YsTotal,0 as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from Customer b LEFT JOIN " + "raldalin_sys_data.." + "RaldalinCustomerRelations qc on qc.ErpBtypeID=b.iId and qc.shopID=" + shopID +
                    @" left join " + "raldalin_sys_data.." + "RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.iId and qpf.shopID=" + shopID +
                    @" where qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null 
                ");

            }

            if (all || Reasons.Contains("2"))//客户名称
            {
                if (sbInfo.Length > 0) sbInfo.AppendLine(" union ALL "); //允许重复数据
                // Reason 2 covers mapped customers whose current name or code no longer matches
                // the values stored in the relation row.
                sbInfo.Append(@" 
                select cast(b.iId as varchar) as ErpBtypeID,b.cCusCode as ErpBtypeNo,b.cCusName as ErpBtypeName,b.cCusHand as ErpBtypeTel,
                0 as YsTotal,0 as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                from Customer b LEFT JOIN " + "raldalin_sys_data.." + "RaldalinCustomerRelations qc on qc.ErpBtypeID=b.iId and qc.shopID=" + shopID +
                    @" left join " + "raldalin_sys_data.." + "RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.iId and qpf.shopID=" + shopID +
                    @" where  qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                and (b.cCusName!= qc.ErpBtypeName Or b.cCusCode!=qc.ErpBtypeNo )
                ");

            }

            if (all || Reasons.Contains("3"))//未知的erp删除的用户
            {
                if (sbInfo.Length > 0) sbInfo.AppendLine(" union ALL ");
                // Reason 3 covers relation rows whose ERP customer has disappeared. Its columns
                // come from the relation row because there is no Customer row left to read.
                sbInfo.Append(@"  
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from " + "raldalin_sys_data.." + "RaldalinCustomerRelations qc " +
                @"LEFT JOIN Customer b on qc.ErpBtypeID = b.iId  and qc.shopID =" + shopID +
                @" left join " + "raldalin_sys_data.." + "RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID=" + shopID +
                @" where b.iId is NULL and qpf.ErpBtypeID is  null and qc.shopID =" + shopID);

            }

            if (all || Reasons.Contains("4"))//名字或编码重复的
            {
                if (sbInfo.Length > 0) sbInfo.AppendLine(" union ALL ");
                // Reason 4 reports each duplicated code, and then each duplicated name, once. The
                // subqueries pick one arbitrary matching customer (top 1) to supply the ID and the
                // other field.
                sbInfo.Append(
                @"  
                 select(select top 1 b1.iId from Customer b1 where b1.cCusCode = b.cCusCode) as ErpBtypeID,
                b.cCusCode as ErpBtypeNo,
                (select top 1 b1.cCusName from Customer b1 where b1.cCusCode = b.cCusCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from Customer b
                 GROUP BY b.cCusCode HAVING count(1) > 1 
                UNION all
                select(select top 1 b1.iId from Customer b1 where b1.cCusName = b.cCusName) as ErpBtypeID,
                (select top 1 b1.cCusCode from Customer b1 where b1.cCusName = b.cCusName) as ErpBtypeNo,
                b.cCusName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from Customer b
                  GROUP BY b.cCusName HAVING count(1) > 1 ");
            }
            if (all || Reasons.Contains("5"))//上传失败的
            {
                if (sbInfo.Length > 0) sbInfo.AppendLine(" union ALL "); //允许重复数据
                // Reason 5 lists this shop's recorded upload failures together with their stored
                // message. Because the join with Customer is a left join, the code and name can be
                // null.
                sbInfo.Append(string.Format(@" 
                 select qpf.ErpBtypeID,b.cCusCode as ErpBtypeNo,b.cCusName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from {0}RaldalinCustomerFail qpf
                 left join Customer b on qpf.ErpBtypeID=b.iId 
                 where qpf.shopID={1}
                ", "raldalin_sys_data..", shopID));
            }
            // This is reached only when ReasonType contains codes outside 0–5, such as "6". The
            // method then returns null rather than an empty list and reports rowCount 0.
            if (string.IsNullOrEmpty(sbInfo.ToString()))
            {
                rowCount = 0;
                return null;
            }


            db.PageSize = pageSize;
            // Because the code and name filters are applied to the unioned derived table y, they
            // apply across every reason branch.
            db.AddSelect(string.Format("({0}) y", sbInfo), "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName);
            }

            int columCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out columCount).ToEntitiyList<RaldalinCustomerRelations>();
        }
        #endregion

        //获取部门
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            // This lookup goes by dept_id in tc_department, while GetDtypeInfoByDTypeID matches
            // dept_code in the same table and the list method reads the Department table.
            db.AddInParam("drec", drec);
            string sql = "select CAST(dept_code as varchar) as Dtypeid,dept_code as DUserCode,dept_name as DFullName,0 as soncount,'' as ParID,dept_id as Drec from tc_department where dept_id=@drec";
            return db.GetEntity<DtypeInfo>(sql);
        }

        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);
            string sql = "select CAST(dept_code as varchar) as Dtypeid,dept_code as DUserCode,dept_name as DFullName,0 as soncount,'' as ParID,dept_id as Drec from tc_department where dept_code=@dtypeid";
            return db.GetEntity<DtypeInfo>(sql);
        }

        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            // Returns all departments with cDepCode serving as id, user code and record key.
            string sql = "select cDepCode as Dtypeid,cDepCode as DUserCode,cDepName as DFullName,0 as soncount,'' as parid,cDepCode as Drec from Department";
            return db.GetEntityList<DtypeInfo>(sql);
        }



        //获取职员
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("erec", erec);
            // For employees, the record key, type ID and user code are all cPsn_Num, so both
            // single lookups run the same query.
            string sql = "select cPsn_Num as etypeid,cPsn_Num as eusercode,cPsn_Name AS efullname,0 as soncount,'' as parid,cPsn_Num as Erec from hr_hi_person where  cPsn_Num=@erec";
            return db.GetEntity<EtypeInfo>(sql);
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            string sql = "select cPsn_Num as etypeid,cPsn_Num as eusercode,cPsn_Name AS efullname,0 as soncount,'' as parid,cPsn_Num as Erec from hr_hi_person where cPsn_Num=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);
        }

        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            string sql = @"select  
                                cPsn_Num as Erec, 
                                cPsn_Num as etypeid,
                                cPsn_Num as eusercode,
                                cPsn_Name AS efullname,
                                0 as soncount,
                                '' as parid
                            from hr_hi_person";
            return db.GetEntityList<EtypeInfo>(sql);
        }

        /// <summary>
        /// 根据ECShopUserID取ERP客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // This overload uses the customer code as BtypeID and also returns the person's code
            // as EUserCode. It materializes the result through GetDataTable and ToEntity, where
            // the other lookups use GetEntity.
            string sql =
                @"select  cCusCode as Brec,cCusCode as BtypeID,'' as ParID,a.cCusCode as BUserCode,a.cCusName as BFullName,0 as Soncount,
                        cast(a.cCusPPerson  as varchar) as EtypeId,b.cPersonCode as EUserCode,b.cPersonName as EFullName,isnull(a.cCusDepart,b.cDepCode) as DtypeId
                        from Customer  a 
                        left join Person b on a.cCusPPerson =b.cPersonCode 
                where a.iId in (
                    select top(1) ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// Builds the ERP configuration for a shop. The customer from cfg.Brec is required, and
        /// null is returned without it. The warehouse from cfg.Krec is optional. Employee and
        /// department values are then resolved from the config itself.
        /// </summary>
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            RaldalinConfigErp cfgErp = new RaldalinConfigErp();
            BtypeInfo btypeInfo = GetBtypeInfoByBrec(db, cfg.Brec); //客户档案
            if (btypeInfo == null)
            {
                return null;
            }
            cfgErp.BTypeId = btypeInfo.BUserCode;   //客户编码
            cfgErp.BtypeInfo = btypeInfo;
            cfgErp.DTypeId = btypeInfo.DtypeID; //客户部门
            cfgErp.ETypeId = btypeInfo.EUserCode;   //客户职员

            KtypeInfo ktype = GetKtypeInfoByKrec(db, cfg.Krec); //仓库档案
            if (ktype != null)
            {
                cfgErp.KTypeId = ktype.KUserCode;
                cfgErp.KtypeInfo = ktype;
            }

            cfgErp.ETypeId = cfg.Erec; //前端职员编号
            cfgErp.DTypeId = cfg.Drec; //前端部门编号

            // The employee lookup runs when an employee code is set or when no department code is
            // set. When it finds the employee, the employee's cDept_num replaces the configured
            // department.
            if (!string.IsNullOrEmpty(cfgErp.ETypeId) || string.IsNullOrEmpty(cfgErp.DTypeId))
            {
                string empSql = "select  cPsn_Num as  EUserCode, cPsn_Name as EFullName,cDept_num as DUserCode  from hr_hi_person where cPsn_Num=@EtypeId ";

                db.AddInParam("EtypeId", cfgErp.ETypeId);
                EtypeInfo emp = db.GetEntity<EtypeInfo>(empSql);

                cfgErp.EtypeInfo = emp;
                if (emp != null)
                {
                    cfgErp.DTypeId = emp.DUserCode;
                }
            }

            //运费入库编码
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                cfgErp.DlyFeePTypeId = cfg.extCfg.dlyFeePrec;
            }
            else
            {
                cfgErp.DlyFeePTypeId = "";
            }
            cfgErp.STypeId = "00001";
            return cfgErp;
        }

        #region 仓库档案
        //仓库档案
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            string sql = "select cWhCode as ktypeid,cWhCode as kusercode,cWhName as kfullname,0 as soncount,'' as parid,cWhCode as Krec from Warehouse where  cWhCode=@krec";
            return db.GetEntity<KtypeInfo>(sql);
        }
        /// <summary>
        /// 根据ECShopStorageId取ERP仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="StorageId"></param>
        /// <returns></returns>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            string sql = @"select cWhCode as ktypeid,cWhCode as kusercode,cWhName as kfullname,0 as soncount,'' as parid,cWhCode as Krec from Warehouse
                      where cWhCode in(select top(1) ErpStorageID from  raldalin_sys_data..RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(sql);
        }
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            string sql = "select  cWhCode as ktypeid,cWhCode as kusercode,cWhName as kfullname,0 as soncount,'' as parid,cWhCode as Krec from Warehouse where cWhCode=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            string sql = @"select 
                                cWhCode as Krec, 
                                cWhCode as ktypeid,
                                cWhCode as kusercode,
                                cWhName as kfullname,
                                0 as soncount,
                                '' as parid
                            from Warehouse";
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// Looks up a product in AA_Inventory by its numeric Id. PtypeID is that Id cast to text,
        /// and pusercode is the product code.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            string sql = "select cast(Id as varchar) as ptypeid,code as pusercode,name as pfullname, 0 as soncount,'' as parid,id as prec from AA_Inventory where Id=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }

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
        /// With onlyType false, the method lists products, optionally restricted to one class by
        /// numeric id. With onlyType true, it lists product classes one level below parid. In both
        /// modes, a blank parid or "00000" means the root.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            string sql = "";
            if (!onlyType)
            {
                string wh = "";
                if (!string.IsNullOrWhiteSpace(parid) && parid != "00000")
                {
                    // The class id is converted with ToInt32IfNullOrEmpty, using a default of 0,
                    // before it is compared with idinventoryclass.
                    db.AddInParam("parid", parid.ToInt32IfNullOrEmpty(0));
                    wh = " and p.idinventoryclass=@parid";
                }
                sql = @"select 
                            I_id as Prec,
                            cast(I_id as varchar) as PtypeID,
                            cInvCode as PUserCode,
                            cInvName as Pfullname,
                            0 as soncount,
                            '' as ParID
                        from Inventory p
                        where 1=1 " + wh;
            }
            else
            {
                string wh;
                string parSql;
                if (string.IsNullOrWhiteSpace(parid) || parid == "00000")
                {
                    // At the root, only first-grade classes are returned, and ParID is set to an
                    // empty string.
                    wh = " and c.iInvCGrade=1";
                    //选择非节点（商品库根节点），则选择用友产品分类里层级为一级节点的数据。
                    parSql = "''";
                }
                else
                {
                    // The child grade is derived from the code length, with two characters per
                    // level. For example, parid "0102" gives 4/2+1 = 3, so grade-3 classes whose
                    // code starts with "0102" are returned. Grade 1 is excluded even when its code
                    // matches the prefix.
                    int iLen = parid.Length / 2 + 1;
                    db.AddInParam("parid", parid);
                    wh = string.Format(" and c.cInvCCode like @parid + '%' and c.iInvCGrade<>1 and  c.iInvCGrade = {0}", iLen);
                    parSql = "@parid";
                }
                sql =
                    @"select 
                                cInvCCode as Prec,
                                cast(cInvCCode as varchar) as PtypeID,
                                cast(" + parSql + @" as varchar) as ParID,
                                cInvCCode as PUserCode,
                                cInvCName as Pfullname,
                                0 as Soncount 
                            from InventoryClass c
                            where 1=1 " + wh;
            }
            return db.GetEntityList<PtypeInfo>(sql);
        }


        #endregion

        #region  物流商档案

        /// <summary>
        /// Logistics providers have no ERP lookup here. A single lookup returns null, and the list
        /// returns an empty list.
        /// </summary>
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            return null;
        }

        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return new List<StypeInfo>();
        }

        #endregion

        #region 供应商对照表方法

        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            // The subquery reads RaldalinSupplierRelations and btype in the current database, while
            // the delete targets raldalin_sys_data.
            string sql = @"delete raldalin_sys_data..RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join btype b on b.bid=qc.ErpBtypeID
                                          where b.bid is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Both supplier mapping lists return null with rowCount 0, so callers must handle null
        /// here rather than an empty list.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            //不知道ERP供应商在哪个表里，所以无法对照
            rowCount = 0;
            return null;
        }

        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            //不知道ERP供应商在哪个表里，所以无法对照
            rowCount = 0;
            return null;
        }
        #endregion
        #region 职员对照表方法

        /// <summary>
        /// This always returns null, so no online employee is ever mapped to an ERP employee by
        /// this method.
        /// </summary>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            //不知道线上的职员在ERP中对应什么
            return null;
        }

        #endregion
        #region 业务员对照表方法
        /// <summary>
        /// 取业务员对照
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo"></param>
        /// <param name="ErpName"></param>
        /// <param name="RelationsType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID,
            int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists every employee from hr_hi_person next to this shop's salesman relation, if
            // there is one, paged by cPsn_Num. RelationsType "1" keeps mapped employees, "2" keeps
            // unmapped ones, and any other value applies no filter.
            List<RaldalinEmployeeSalesManRelations> list = new List<RaldalinEmployeeSalesManRelations>();
            db.PageSize = pageSize;
            db.AddSelect("hr_hi_person b LEFT JOIN raldalin_sys_data..RaldalinEmployeeSalesManRelations qc on b.cPsn_Num=qc.ErpEtypeID and qc.shopID=" + shopID, "b.cPsn_Num");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }

            db.ColumnNames = @"qc.ID,qc.EcShopSalesManID,qc.EcShopSalesManNo,qc.EcShopSalesManName,b.cPsn_Num as ErpEtypeID,
                               b.cPsn_Num as ErpEtypeNo,b.cPsn_Name as ErpEtypeName,qc.CreateTime";

            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.cPsn_Num", ErpNo);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.cPsn_Name", ErpName);
            }
            int columCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out columCount).ToEntitiyList<RaldalinEmployeeSalesManRelations>();
        }

        /// <summary>
        /// 根据线上的SalesManId查找对应的ERPEtypeID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="SalesManId"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            // Resolves the ERP employee linked to an online salesman through at most one relation
            // row for the shop. DtypeID is returned as an empty string, so callers have no
            // department from this lookup.
            string sql = @"
                select cPsn_Num as etypeid,cPsn_Num as eusercode,cPsn_Name as efullname,0 as Soncount,'' as parid,cPsn_Num as Erec,'' as DtypeID
                from hr_hi_person where
                cPsn_Num in (select top(1) ErpEtypeID from  raldalin_sys_data..RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID ); ";
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sql);
        }

        #endregion
    }

}
