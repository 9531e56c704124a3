/*
 * Runs lookup and reporting queries against an ERP database: it reads single btype, ptype,
 * Department, employee and stock rows by rec or typeid, lists the children under a parid, and maps
 * shop-side ids, numbers and storage ids to ERP rows through the link tables. Most methods work on
 * a caller-supplied IDataBase in one of two ways. Some register named values with AddInParam and
 * then run a command whose @ names must match them. Others set paging state (PageSize, AddSelect,
 * AddFilter, ColumnNames, AddWhereByTextBox) and finish with GetResultToTable. GetErpType chains
 * several single-row lookups into one RaldalinConfigErp, and the CanNot methods build a UNION ALL
 * of numbered reason categories for customers, suppliers and employees.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.QueryParam;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88
{
    /// <summary>
    /// Overrides the IConfig members for one ERP layout. Every query here depends on that layout's
    /// table and column names (btype, ptype, Department, employee, stock, Branch and the link and
    /// fail tables), so a schema change there means editing the SQL text in these methods.
    /// </summary>
    public class Config : IConfig
    {

        /// <summary>
        /// 获取账套
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbUser"></param>
        /// <param name="dbPsw"></param>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // The account list comes from a stored procedure run in the master database, so no
            // account database has to be chosen first; the connection is built only from the
            // server, user and password arguments.
            string connStr = DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30);
            var db = DataBaseHelper.GetDataBase(connStr);
            string commandText = "exec graspcw_getztA";
            var dt = db.GetDataTable(commandText);

            List<ZTModel> list = new List<ZTModel>();
            // Each result row becomes one ZTModel, with dbname copied to ZT and fullname copied to
            // ZTName. A DBNull cell turns into an empty string through ToString, and a procedure
            // that returns no rows gives an empty list rather than null.
            for (int i = 0, j = dt.Rows.Count; i < j; i++)
            {
                ZTModel ztModel = new ZTModel();
                ztModel.ZT = dt.Rows[i]["dbname"].ToString();
                ztModel.ZTName = dt.Rows[i]["fullname"].ToString();
                list.Add(ztModel);
            }

            return list;
        }

        /// <summary>
        /// 根据rec获取往来客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="brec"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            // The parameter name "brec" must match @brec in the command text. The column aliases
            // line the btype columns up with the BtypeInfo members, so renaming an alias changes
            // which member gets filled.
            db.AddInParam("brec", brec);
            string strCmd = "select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec from btype where rec=@brec";
            return db.GetEntity<BtypeInfo>(strCmd);
        }

        //根据btypeid获取往来客户信息
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            // Unlike the lookup by rec, this one also reads JsBtypeID into BtypeID2. A caller that
            // needs BtypeID2 has to come through this method or through one of the link-table
            // lookups that select it too.
            db.AddInParam("btypeid", btypeid);
            string strCmd = "select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec,JsBtypeID as BtypeID2 from btype where typeid=@btypeid";
            return db.GetEntity<BtypeInfo>(strCmd);
        }

        /// <summary>
        /// 根据ptyeid获取商品类别信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            // Reads only the basic ptype columns; the colour and size id lists are returned only
            // by the lookup by rec below.
            db.AddInParam("ptypeid", ptypeid);
            string strCmd = "select typeid as Ptypeid,usercode as Pusercode,fullname as Pfullname,soncount,parid,rec as Prec from Ptype where typeid=@ptypeid";
            return db.GetEntity<PtypeInfo>(strCmd);
        }
        /// <summary>
        /// 根据rec获取商品类别信息
        /// </summary>
        /// <param name="prec"></param>
        /// <returns></returns>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            // Besides the basic columns, this query reads colorIdList and sizeIdList, which
            // GetErpType does not use but other callers of a ptype looked up by rec may rely on.
            string strCmd = "select typeid as ptypeid,usercode as pusercode,fullname as pfullname,soncount,parid,rec as prec,colorIdList,sizeIdList from ptype where rec=@prec";
            return db.GetEntity<PtypeInfo>(strCmd);
        }

        /// <summary>
        /// 根据父id获取往来单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // Passing false for onlyType means every non-deleted customer child of parid is
            // returned, whether it has children of its own or not.
            return GetBtypeInfoListByParID(db, parid, false);
        }
        /// <summary>
        /// 根据父id获取往来单位  onlyType=true 只取得带有子分类的往来单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <param name="onlyType"></param>
        /// <returns></returns>
        //往来类型2：往来客户
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // Both branches select btype rows with usertype 2 that are not deleted and whose parid
            // equals the argument. When the argument is "00000", the query also appends a
            // parid!='root' condition to that same filter.
            db.AddInParam("parid", parid);
            string strCmd = "";
            if (parid != "00000")
            {
                strCmd = "select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,Soncount,ParID,rec as Brec from btype where usertype=2 and  deleted=0 and parid=@parid";
            }
            else
            {
                strCmd = "select typeid as BtypeID,usercode as BUserCode,fullname as BFullName,Soncount,ParID,rec as Brec from btype where usertype=2 and  deleted=0 and parid=@parid and parid!='root'";
            }
            // With onlyType set, " and Soncount>0" is appended, so only rows that have children of
            // their own remain. For example, a parent with three children of which only one has
            // children yields one row instead of three.
            if (onlyType)
            {
                strCmd += " and Soncount>0";
            }
            return db.GetEntityList<BtypeInfo>(strCmd);
        }

        //根据父id获取商品分类
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            // Delegates with onlyType false, so leaf products and categories under parid are both
            // returned.
            return GetPtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// 根据父id获取商品分类  onlyType=true 只取得带有子分类的商品分类
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <param name="onlyType"></param>
        /// <returns></returns>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // Unlike the btype listing, there is no usertype filter here, and the "00000" branch
            // appends parid!='0' instead of parid!='root'.
            db.AddInParam("parid", parid);
            string strCmd = "";
            if (parid != "00000")
            {
                strCmd = "select typeid as PtypeID,usercode as PUserCode,fullname as PFullName,Soncount,ParID,rec as Prec from ptype where deleted=0 and parid=@parid";
            }
            else
            {
                strCmd = "select typeid as PtypeID,usercode as PUserCode,fullname as PFullName,Soncount,ParID,rec as Prec from ptype where deleted=0 and parid=@parid and parid!='0'";
            }
            // The onlyType rule is the same as for btype: only rows with Soncount greater than
            // zero are kept.
            if (onlyType)
            {
                strCmd += " and Soncount>0";
            }
            return db.GetEntityList<PtypeInfo>(strCmd);
        }



        /// <summary>
        /// 根据drec获取部门信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="drec"></param>
        /// <returns></returns>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            // Returns the Department row with the given rec whatever its deleted state or child
            // count. GetErpType checks Soncount on the result itself.
            db.AddInParam("drec", drec);
            string strCmd = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where rec=@drec";
            return db.GetEntity<DtypeInfo>(strCmd);
        }

        /// <summary>
        /// 根据dtypeid获取部门信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dtypeid"></param>
        /// <returns></returns>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);
            // Looks up by typeid instead of rec, with the same column mapping as the rec lookup,
            // so both give DtypeInfo values of the same shape.
            string strCmd = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where typeid=@dtypeid";
            return db.GetEntity<DtypeInfo>(strCmd);
        }

        //根据父id获取部门信息
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            // Lists non-deleted departments directly under parid. There is no onlyType overload
            // here, so leaf and non-leaf departments come back together.
            db.AddInParam("parid", parid);
            string strCmd = "";
            if (parid != "00000")
            {
                strCmd = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where deleted=0 and  parid=@parid";
            }
            else
            {
                strCmd = "select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,soncount,parid,rec as Drec from Department where deleted=0 and parid=@parid and parid!='root'";
            }
            return db.GetEntityList<DtypeInfo>(strCmd);
        }
        /// <summary>
        /// 根据EREC获取员工信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erec"></param>
        /// <returns></returns>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            // Besides matching rec, the query requires soncount=0, Deleted=0 and [stop]=0, so a
            // stopped, deleted or non-leaf employee gives no row at all. DtypeID is included so
            // GetErpType can take the employee's own department.
            db.AddInParam("erec", erec);
            string strCmd = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec,DtypeID from employee where rec=@erec and soncount=0 and Deleted=0 and [stop]=0";
            return db.GetEntity<EtypeInfo>(strCmd);
        }

        /// <summary>
        /// 根据ETYPEID获取员工信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="etypeid"></param>
        /// <returns></returns>
        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            // Unlike the lookup by rec, this query has no deleted, stop or soncount conditions, so
            // it also finds inactive and non-leaf employees.
            string strCmd = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec,DtypeID  from employee where typeid=@etypeid";
            return db.GetEntity<EtypeInfo>(strCmd);
        }

        /// <summary>
        /// 根据父ETYPEID获取子员工信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            // The "00000" branch appends parid!='0', as the ptype listing does. Department ids are
            // not selected here, unlike the single-employee lookups.
            db.AddInParam("parid", parid);
            string strCmd = "";
            if (parid != "00000")
            {
                strCmd = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec from employee where deleted=0 and parid=@parid";
            }
            else
            {
                strCmd = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as erec from employee where deleted=0 and parid=@parid and  parid!='0'";
            }
            return db.GetEntityList<EtypeInfo>(strCmd);
        }

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // The inner select picks at most one ErpBtypeID from the customer link rows of this
            // shop whose EcShopStoreID equals userId. With no ORDER BY, which link wins is not
            // fixed when several match. The outer query then reads that btype row, including
            // JSBtypeID as BtypeID2.
            string strCmd = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec,JSBtypeID as BtypeID2
                from btype where
                Rec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";
            // The parameters are registered after the command text is built. That works because
            // the text is only executed in GetEntity, once both @userId and @shopID exist.
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(strCmd);
        }

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, Model.APIResult.OrderIndexResult order)
        {
            // Only order.userID is taken from the order; the config argument is not read, and the
            // work is done by the lookup by shop user id above.
            return GetErpBtypeByEcShopUserId(db, shopId, order.userID);
        }

        //获取商城对应的erp参数
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            // Builds the ERP side of a shop config step by step. Any missing or non-leaf
            // department, customer, stock or employee, or a missing delivery-fee product, makes
            // the whole method return null rather than a partly filled object.
            RaldalinConfigErp erpCfg = new RaldalinConfigErp();

            //部门是否存在
            DtypeInfo dtype = GetDtypeInfoByDrec(db, cfg.Drec);
            // A department that has children (Soncount not 0) is rejected the same way as a
            // missing one, so the configured Drec has to point at a leaf department.
            if (dtype == null || dtype.Soncount != 0)
                return null;
            erpCfg.DTypeId = dtype.DtypeID;

            //往来客户是否存在
            BtypeInfo btype = GetBtypeInfoByBrec(db, cfg.Brec);
            // The configured Brec must name a leaf btype row. No usertype check is made, so any
            // leaf btype row passes.
            if (btype == null || btype.Soncount != 0)
                return null;
            erpCfg.BTypeId = btype.BtypeID;

            //仓库是否存在
            KtypeInfo stock = GetKtypeInfoByKrec(db, cfg.Krec);
            // Same leaf rule for the stock row named by Krec.
            if (stock == null || stock.Soncount != 0)
                return null;
            erpCfg.KTypeId = stock.KtypeID;

            //员工是否存在
            EtypeInfo etype = GetEmployeeInfoByErec(db, cfg.Erec);
            // GetEmployeeInfoByErec already filters on soncount, deleted and stop, so a null here
            // also covers a stopped or deleted employee. The Soncount check repeats the leaf rule
            // for consistency with the other three.
            if (etype == null || etype.Soncount != 0)
            {
                return null;
            }
            erpCfg.ETypeId = etype.EtypeID;
            // The employee's own department overrides the configured one when it is set. For
            // example, config department D1 with employee DtypeID D2 gives DTypeId D2, and an
            // employee with an empty DtypeID keeps D1.
            erpCfg.DTypeId = !string.IsNullOrEmpty(etype.DtypeID) ? etype.DtypeID : erpCfg.DTypeId;

            //商品类别是否存在
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                // Returns null if the configured delivery-fee product rec no longer exists.
                PtypeInfo dlyFeePtype = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec);
                // Only reached when extCfg names a delivery-fee product. Without one,
                // DlyFeePTypeId is set to an empty string and no product lookup runs.
                if (dlyFeePtype == null)
                    return null;
                erpCfg.DlyFeePTypeId = dlyFeePtype.PtypeID;
            }
            else
            {
                erpCfg.DlyFeePTypeId = "";
            }
            // The account type is optional. It is read from the ExtInfo entry whose KeyWord equals
            // the _AccountType enum name, and a missing entry or empty value leaves AtypeId
            // untouched.
            if (cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                RaldalinExtConfig atype = cfg.ExtInfo.Find(x => x.KeyWord == Model.EnumIdentification._AccountType.ToString());
                if (atype != null && !string.IsNullOrEmpty(atype.KeyValue))
                {
                    // The account lookup goes through the sync factory for this shop's id. A
                    // missing account does not make the config fail; it only sets AtypeId to an
                    // empty string.
                    AtypeModel model = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, atype.KeyValue);
                    erpCfg.AtypeId = model != null ? model.aTypeId : "";
                }
            }
            // STypeId is set to a fixed literal here, independent of the shop config and of the
            // stock row found above.
            erpCfg.STypeId = "0000100001";
            return erpCfg;
        }


        /// <summary>
        /// 根据krec获取仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="krec"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            // The stock row is looked up by rec with no deleted or child filter; GetErpType
            // applies the leaf check on the returned Soncount.
            string strCmd = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,rec as Krec from stock where rec=@krec";
            return db.GetEntity<KtypeInfo>(strCmd);
        }
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            // The link table maps a shop storage id to an ErpStorageID for one shopID. top(1)
            // limits the inner select to a single rec, so at most one stock row is returned even
            // when several links match.
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);

            string strCmd = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,rec as Krec from stock 
                      where rec in(select top(1) ErpStorageID from  RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(strCmd);

        }

        /// <summary>
        /// 根据ktypeid获取仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            // This lookup by typeid also returns BranchID as StypeID, which the lookup by rec does
            // not select.
            string strCmd = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,soncount,parid,rec as Krec,BranchID as StypeID from stock where typeid=@ktypeid";
            return db.GetEntity<KtypeInfo>(strCmd);
        }



        /// <summary>
        /// 根据父id获取仓库列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // The stock table keeps its child count in sonnum, aliased to soncount here. Only rows
            // with BranchType=1 are listed, in both the "00000" branch and the other branch.
            db.AddInParam("parid", parid);
            string strCmd = "";
            if (parid != "00000")
            {
                strCmd = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec from stock where deleted=0 and parid=@parid  and BranchType=1";
            }
            else
            {
                strCmd = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec from stock where deleted=0 and parid=@parid  and parid!='root' and BranchType=1";
            }
            return db.GetEntityList<KtypeInfo>(strCmd);
        }

        public override List<RaldalinStorageRelations> GetStorageRelationsByEcStoragNo(IDataBase db, int shopId, List<string> storagNo)
        {
            // Each storage number becomes its own parameter, so the IN list holds only @names.
            // Example: ["A","B"] gives "@ecSNo0,@ecSNo1", with ecSNo0="A" and ecSNo1="B". The
            // inner join drops links whose stock row no longer exists, and BranchID is returned as
            // StypeID.
            string ecSNo = AddInParamList(db, "ecSNo", storagNo);
            string strCmd = string.Format(@"select a.*,b.typeId as ERPType,b.BranchID as StypeID
                            from RaldalinStorageRelations a inner join Stock b on a.ErpStorageID=b.rec where EcShopStorageNo in({0}) and shopID='{1}'", ecSNo, shopId);

            return db.GetEntityList<RaldalinStorageRelations>(strCmd);
        }


        public override List<KtypeInfo> GetKtypeInfoByUserCode(IDataBase db, List<string> userCode)
        {
            // Matches stock rows whose usercode is in the list and keeps only leaf rows
            // (sonnum=0). The parameter prefix differs from the other IN lists, so its names
            // cannot clash with ecSNo or ecKid parameters on the same db.
            string strWhere = AddInParamList(db, "kUserCode", userCode);
            string strCmd = "select typeid as ktypeid,usercode as kusercode,fullname as kfullname,SonCount as soncount,parid,rec as Krec,BranchID as StypeID from stock where usercode in (" + strWhere + ") and sonnum=0";
            return db.GetEntityList<KtypeInfo>(strCmd);
        }

        /// <summary>
        /// Registers one parameter per value and returns the comma-joined @ names for an IN clause.
        /// The names depend on prefix plus index, so two calls with the same prefix on one db
        /// produce the same names.
        /// </summary>
        private static string AddInParamList(IDataBase db, string prefix, List<string> values)
        {
            // For a null or empty list no parameters are registered, and the returned text comes
            // from the ToJoinSqlString extension for that list.
            if (values == null || values.Count == 0)
            {
                return values.ToJoinSqlString<string>();
            }
            List<string> names = new List<string>();
            // Index-based names keep the parameter order equal to the list order. Example: prefix
            // "kUserCode" with three values gives "@kUserCode0,@kUserCode1,@kUserCode2".
            for (int i = 0; i < values.Count; i++)
            {
                string name = prefix + i;
                db.AddInParam(name, values[i]);
                names.Add("@" + name);
            }
            return string.Join(",", names);
        }

        #region 往来客户关系

        /// <summary>
        /// 获取往来客户数据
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
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The flat arguments are wrapped in a QueryPageParam so that both overloads share one
            // query builder. No ParID key is added here, so this entry point never filters by
            // parent.
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("ErpNo", ErpNo);
            dicWhere.Add("ErpName", ErpName);
            dicWhere.Add("RelationsType", RelationsType);

            QueryPageParam query = new QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };

            var list = GetRaldalinCustomerRelations(db, query);
            // The paging overload writes the total row count back into query.rowCount, and that
            // value is copied into the out parameter after the call.
            rowCount = query.rowCount;
            return list;
        }
        /// <summary>
        /// 获取往来客户数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // The filter fragment is built first because it registers its own @ErpNo, @ErpName and
            // @ParID parameters on db. It is then placed after the fixed conditions inside the
            // derived table.
            string strWhere = GetProductWhereByDcWhere(db, query.dicWhere);
            // shopID sits in the LEFT JOIN's ON clause, not in WHERE, so every active leaf
            // customer (usertype 2, sonnum 0) appears once for this shop. Rows without a link
            // carry null qc columns, which is what the RelationsType "1" and "2" filters test.
            string parSql = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.rec as ErpBtypeID,
                                b.usercode as ErpBtypeNo,
                                b.fullname as ErpBtypeName,
                                qc.CreateTime
                            from btype b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.rec=qc.ErpBtypeID and qc.shopID={0}
                            where deleted=0 and sonnum=0 and usertype=2 {1}", query.shopId, strWhere);
            // The whole select becomes derived table y, so the paging layer only sees the aliased
            // columns such as y.ErpBtypeID. Filters added later have to use those aliases.
            db.AddSelect(string.Concat("(", parSql, ")y"), "y.ErpBtypeID");

            db.PageSize = query.pageSize;
            int colCount, rowCount;
            // Page size is set on db before this call. The call's two out values are stored on the
            // query object as rowCount and pageCount for the caller.
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out colCount);
            query.rowCount = rowCount;
            query.pageCount = colCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }


        /// <summary>
        /// Turns the known dictionary keys into " and ..." SQL fragments, so the result can be
        /// appended directly after an existing WHERE. A null or empty dictionary gives an empty
        /// string and no parameters. Keys are matched with the dictionary's comparer, which is
        /// case-sensitive for a default Dictionary.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }

            string ErpNo = null;
            string ErpName = null;
            string RelationsType = null;
            string ParID = null;

            StringBuilder sbWhere = new StringBuilder();
            // Number and name filters are substring matches: the value is wrapped in %, so ErpNo
            // "A1" becomes the parameter "%A1%" and matches codes such as "XA12". Blank or
            // whitespace values add nothing.
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                db.AddInParam("ErpNo", "%" + ErpNo + "%");
                sbWhere.Append(" and b.usercode like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                sbWhere.Append(" and b.fullname like @ErpName");
            }
            // Only "1" (link exists for this shop) and "2" (no link) change the query. Any other
            // value, such as "0", adds no condition and returns both.
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                switch (RelationsType)
                {
                    case "1":
                        sbWhere.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        sbWhere.Append(" and qc.ID is null");
                        break;
                }
            }
            // ParID filters by prefix of b.parid, using the length of the given value. For
            // example, ParID "00001" gives left(b.parid,5)=@ParID, which matches rows whose parid
            // starts with "00001".
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                sbWhere.Append(string.Format(" and left(b.parid,{0})=@ParID", ParID.Length));
            }

            return sbWhere.ToString();
        }

        /// <summary>
        /// 获取往来客户数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpNo"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            // This overload always asks for page 1 with 10 rows and an exact match on usercode. It
            // is meant to find the customer row for one ERP number, not to page a list.
            int colCount, rowCount;
            int pageSize = 10, pageCurrent = 1;
            db.PageSize = pageSize;
            // As in the paging query, the shop condition is in the ON clause, so an unlinked
            // customer still comes back with null link columns.
            db.AddSelect("btype b LEFT JOIN RaldalinCustomerRelations qc on b.rec=qc.ErpBtypeID and qc.shopID=" + shopId, "b.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("usertype=2");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.rec as ErpBtypeID,
                               b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,qc.CreateTime";
            db.AddWhereByTextBox("b.usercode", erpNo, QueryOperator.Equal);
            var dt = db.GetResultToTable(pageCurrent, out colCount, out rowCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            return null;
        }

        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string parid)
        {
            return null;
        }

        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }

        //去ERP标记shopId的往来客户表删除多余的数据
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            // Removes this shop's customer link rows whose ErpBtypeID no longer matches any
            // btype.rec. Only missing rows count; a btype row that still exists but is marked
            // deleted keeps its link.
            string sql = @"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc left join btype b on b.rec=qc.ErpBtypeID
                                          where b.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 显示已经建立关联的数据 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="ErpCustomerName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            List<RaldalinCustomerRelations> listRel = new List<RaldalinCustomerRelations>();

            db.PageSize = pageSize;
            // Because qc.shopID is part of the ON clause, links of other shops get null b columns,
            // and the b.rec filter then drops them. The result is this shop's links whose btype
            // row still exists.
            db.AddSelect("RaldalinCustomerRelations qc LEFT JOIN btype b on b.rec=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");

            db.AddFilter("b.rec is not null");

            db.ColumnNames = "b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";
            db.AddWhereByTextBox("b.usercode", ErpCustomerNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", ErpCustomerName, QueryOperator.Like);

            int colCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out colCount);

            listRel = dt.ToEntitiyList<RaldalinCustomerRelations>();
            return listRel;
        }

        /// <summary>
        /// 显示未建立关联的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="ErpCustomerName"></param>
        /// <param name="ReasonType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            // An empty ReasonType splits into one empty element, which sets the all-categories
            // flag below. "1,3", for example, builds only the new and deleted selects.
            string[] reasonTypeAry = ReasonType.Split(',');

            // "0" or an empty token selects every category. String.Split on a non-null string
            // always returns at least one element, so only those tokens turn the flag on.
            bool where = reasonTypeAry.Length == 0 || reasonTypeAry.Contains("0") || reasonTypeAry.Contains("");

            StringBuilder pSQL = new StringBuilder();

            if (where || reasonTypeAry.Contains("1"))
            {
                // Reason 1 (new) is an active leaf customer with no link and no failure row for
                // this shop. The two NOT EXISTS clauses also require that no other active leaf
                // customer shares its usercode or its fullname. Those duplicates are reported
                // under reason 4 instead.
                pSQL.AppendFormat(@" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                ARTotal as YsTotal ,APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,b.tel1 as  ErpBtypeTel
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                --left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and b.usertype = 2 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
               -- left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and b.usertype = 2 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null AND b.usertype = 2
               -- and g1.usercode is null and g2.fullname is null
                and not EXISTS (select usercode from btype b1 where b1.deleted=0 and b1.sonnum=0 and b1.usertype = 2 and b1.usercode=b.usercode and b1.rec!=b.rec) 
                and not EXISTS (select usercode from btype b1 where b1.deleted=0 and b1.sonnum=0 and b1.usertype = 2 and b1.fullname=b.fullname and b1.rec!=b.rec) 
               ", shopID);
            }

            if (where || reasonTypeAry.Contains("2"))
            {
                // The branches are joined with UNION ALL, so every branch must return the same
                // columns in the same order: ErpBtypeID, ErpBtypeNo, ErpBtypeName, YsTotal,
                // YfTotal, Reason, EcShopStoreID, message and ErpBtypeTel. Adding a column means
                // adding it to all five branches.
                if (pSQL.Length > 0) { pSQL.AppendLine(" union ALL "); }

                // Reason 2 (modified) covers a linked customer whose current fullname, usercode,
                // ARTotal or APTotal differs from the values stored on the link row. isnull maps
                // missing totals to 0, so a null total and 0 count as equal.
                pSQL.AppendFormat(@" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                ARTotal as YsTotal ,APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,b.tel1 as  ErpBtypeTel
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                --left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and b.usertype = 2 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                --left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and b.usertype = 2 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null AND b.usertype = 2
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                --and g1.usercode is null and g2.fullname is null
                and not EXISTS (select usercode from btype b1 where b1.deleted=0 and b1.sonnum=0 and b1.usertype = 2 and b1.usercode=b.usercode and b1.rec!=b.rec)
                and not EXISTS (select usercode from btype b1 where b1.deleted=0 and b1.sonnum=0 and b1.usertype = 2 and b1.fullname=b.fullname and b1.rec!=b.rec)  
                ", shopID);
            }

            if (where || reasonTypeAry.Contains("3"))
            {
                if (pSQL.Length > 0) { pSQL.AppendLine(" union ALL "); }

                // Reason 3 (deleted) starts from this shop's link rows and reports those whose
                // btype row is gone, is no longer usertype 2, or is marked deleted. The stored
                // number and name come from the link row because the btype row may not exist.
                pSQL.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,'' as  ErpBtypeTel
                from RaldalinCustomerRelations qc 
                LEFT JOIN btype b on qc.ErpBtypeID = b.rec AND b.usertype = 2 and b.deleted=0 and qc.shopID ={0} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }

            if (where || reasonTypeAry.Contains("4"))
            {
                if (pSQL.Length > 0) { pSQL.AppendLine(" union ALL "); }

                // Reason 4 groups active leaf customers by UserCode and by FullName and reports
                // each value shared by more than one row. The id and the other column come from a
                // top 1 subquery over all btype rows with that value, and this category has no
                // shop condition.
                pSQL.Append(@" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,'' as  ErpBtypeTel
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 AND b.usertype = 2 GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.rec from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message,'' as  ErpBtypeTel
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 AND b.usertype = 2 GROUP BY b.FullName HAVING count(1) > 1");
            }

            if (where || reasonTypeAry.Contains("5"))
            {
                if (pSQL.Length > 0) { pSQL.AppendLine(" union ALL "); }

                // Reason 5 lists every failure row of this shop. The left join keeps a failure
                // even when its btype row is gone, in which case the number and name are null.
                pSQL.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,'' as  ErpBtypeTel
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec
                 where qpf.shopID={0}
                ", shopID);
            }

            List<RaldalinCustomerRelations> listRel = new List<RaldalinCustomerRelations>();

            db.PageSize = pageSize;
            // The union becomes derived table y, so the number and name filters and the sort below
            // use y's aliases rather than btype columns.
            db.AddSelect(string.Format("({0}) y", pSQL.ToString()), "y.ErpBtypeID");

            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Sorting by Reason puts the categories in order 1 to 5 across pages. Within one
            // reason the row order is not fixed by this query.
            db.SortColumnNames = "y.Reason asc";

            int colCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out colCount);

            listRel = dt.ToEntitiyList<RaldalinCustomerRelations>();
            return listRel;
        }



        #endregion

        #region 往来供应商关系

        /// <summary>
        /// 获取往来供应商数据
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
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            List<RaldalinSupplierRelations> listRel = new List<RaldalinSupplierRelations>();


            db.PageSize = pageSize;
            // Suppliers are btype rows with usertype 1 in this query, joined to the supplier link
            // table. As with customers, the shop condition is in the ON clause so unlinked
            // suppliers still appear.
            db.AddSelect("btype b LEFT JOIN RaldalinSupplierRelations qc on b.rec=qc.ErpBtypeID and qc.shopID=" + shopID, "b.rec");

            db.AddFilter("b.deleted=0");
            db.AddFilter("b.sonnum=0");
            db.AddFilter("b.usertype=1");
            // RelationsType "1" keeps suppliers that have a link for this shop and "2" keeps those
            // without one. Any other value lists both.
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }

            db.ColumnNames = @"qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.rec as ErpBtypeID,
b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName, QueryOperator.Like);
            }


            int colCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out colCount);

            listRel = dt.ToEntitiyList<RaldalinSupplierRelations>();
            return listRel;
        }

        //根据商城供应商ID查询往来供应商信息
        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            // Maps a shop supplier id to at most one btype row through the supplier link table.
            // Unlike the customer lookup, BtypeID2 is not selected here.
            string strCmd = @"
                select typeid as btypeid,usercode as busercode,fullname as bfullname,soncount,parid,rec as Brec 
                from btype where
                rec in (select top(1) ErpBtypeID from  RaldalinSupplierRelations where EcShopSupplierID =@supplierId and shopID=@shopID ); ";
            db.AddInParam("supplierId", supplierId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(strCmd);
        }

        //去ERP标记shopId的往来供应商表删除多余的数据
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            // Same cleanup as for customers: this shop's supplier links whose btype rec no longer
            // exists are deleted, while links to rows marked deleted stay.
            string sql = @"delete RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join btype b on b.rec=qc.ErpBtypeID
                                          where b.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 显示未建立关联的数据 供应商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpSupplierNo"></param>
        /// <param name="ErpSupplierName"></param>
        /// <param name="ReasonType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>

        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] reasonTypeAry = ReasonType.Split(',');

            bool where = reasonTypeAry.Length == 0 || reasonTypeAry.Contains("0") || reasonTypeAry.Contains("");

            StringBuilder pSQL = new StringBuilder();

            if (where || reasonTypeAry.Contains("1"))
            {
                // For suppliers, duplicate codes and names are excluded through the g1 and g2
                // grouped joins instead of NOT EXISTS. A row whose usercode or fullname occurs
                // more than once among active leaf suppliers gets a non-null g1 or g2 and is
                // filtered out.
                pSQL.AppendFormat(@" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                ARTotal as YsTotal ,APTotal as YfTotal,
                1 as Reason,0 as EcShopSupplierID,'新增' as message
                from btype b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and b.usertype=1 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and b.usertype=1 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and b.usertype=1
                and g1.usercode is null and g2.fullname is null
               ", shopID);
            }

            if (where || reasonTypeAry.Contains("2"))
            {
                if (pSQL.Length > 0) { pSQL.AppendLine(" union ALL "); }

                // Every supplier branch returns the same eight columns in the same order
                // (ErpBtypeID through message). There is no telephone column here, unlike the
                // customer union.
                pSQL.AppendFormat(@" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
               ARTotal as YsTotal ,APTotal as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message
                from btype b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and b.usertype=1 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and b.usertype=1 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and b.usertype=1 
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                and g1.usercode is null and g2.fullname is null", shopID);
            }

            if (where || reasonTypeAry.Contains("3"))
            {
                if (pSQL.Length > 0) { pSQL.AppendLine(" union ALL "); }

                // In the deleted category the shop, usertype and deleted conditions sit in the
                // join, so a link whose btype row is missing, deleted or not a supplier counts as
                // removed.
                pSQL.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message
                from RaldalinSupplierRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.rec and qc.shopID ={0} and b.usertype=1 and  b.deleted=0 
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }

            if (where || reasonTypeAry.Contains("4"))
            {
                if (pSQL.Length > 0) { pSQL.AppendLine(" union ALL "); }

                pSQL.Append(@" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and b.usertype=1  GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.rec from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and b.usertype=1  GROUP BY b.FullName HAVING count(1) > 1");
            }

            if (where || reasonTypeAry.Contains("5"))
            {
                if (pSQL.Length > 0) { pSQL.AppendLine(" union ALL "); }

                // The WHERE test on b.usertype=1 drops failure rows whose btype row no longer
                // exists, since the left join leaves b.usertype null for them.
                pSQL.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopSupplierID,qpf.message
                 from RaldalinSupplierFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec
                 where  b.usertype=1  and qpf.shopID={0} 
                ", shopID);
            }

            // A ReasonType whose tokens match no category, such as "9", leaves the SQL empty. The
            // method then reports zero rows and returns null rather than an empty list, so callers
            // must handle null.
            if (string.IsNullOrEmpty(pSQL.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinSupplierRelations> listRel = new List<RaldalinSupplierRelations>();

            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", pSQL.ToString()), "y.ErpBtypeID");

            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                // Only tokens that parse as integers go into the IN list. For example, "1,x,3"
                // becomes "y.Reason in (1,3)", and a list with no numeric token adds no filter.
                string reasonList = string.Join(",", reasonTypeAry.Where(x => { int r; return int.TryParse(x, out r); }));
                if (reasonList.Length > 0)
                {
                    db.AddFilter("y.Reason in (" + reasonList + ")");
                }
            }
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName, QueryOperator.Like);
            }


            int colCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out colCount);

            listRel = dt.ToEntitiyList<RaldalinSupplierRelations>();
            return listRel;
        }

        /// <summary>
        /// 显示已经建立关联的数据 供应商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpSupplierNo"></param>
        /// <param name="ErpSupplierName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            List<RaldalinSupplierRelations> listRel = new List<RaldalinSupplierRelations>();

            db.PageSize = pageSize;
            db.AddSelect("RaldalinSupplierRelations qc LEFT JOIN btype b on b.rec=qc.ErpBtypeID and qc.shopID=" + shopID, "qc.ErpBtypeID");

            db.AddFilter("b.rec is not null");

            db.ColumnNames = "b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";
            db.AddWhereByTextBox("b.usercode", ErpSupplierNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", ErpSupplierName, QueryOperator.Like);

            int colCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out colCount);

            listRel = dt.ToEntitiyList<RaldalinSupplierRelations>();
            return listRel;
        }
        #endregion

        #region 往来员工关系

        /// <summary>
        /// 获取往来员工数据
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
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            List<RaldalinEmployeeRelations> listRel = new List<RaldalinEmployeeRelations>();


            db.PageSize = pageSize;
            // Employees are joined to their link table on rec. Only the deleted and sonnum filters
            // apply, since the employee table has no usertype.
            db.AddSelect("employee b LEFT JOIN RaldalinEmployeeRelations qc on b.rec=qc.ErpEtypeID and qc.shopID=" + shopID, "b.rec");

            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            // Same RelationsType rule as for suppliers: "1" keeps linked employees, "2" keeps
            // unlinked ones, and anything else returns both.
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }

            db.ColumnNames = @"qc.ID,qc.EcShopEmployeeID,qc.EcShopEmployeeNO,qc.EcShopEmployeeName,b.rec as ErpEtypeID,
                               b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName, QueryOperator.Like);
            }


            int colCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out colCount);

            listRel = dt.ToEntitiyList<RaldalinEmployeeRelations>();
            return listRel;



        }

        //根据商城员工ID查询往来员工信息
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            // Resolves a shop employee id through the employee link table to at most one employee
            // row, and also returns DtypeID and BranchId (as StypeId) for order processing.
            string strCmd = @"
                select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as Erec, DtypeID,BranchId as StypeId 
                from Employee where
                rec in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeID =@EmployeeId and shopID=@shopID ); ";
            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(strCmd);
        }

        //去ERP标记shopId的往来员工表删除多余的数据
        public override void DeleteErpRaldalinEmployeeRelations(IDataBase db, int shopId)
        {
            // This shop's employee links whose employee rec no longer exists are deleted. Links to
            // employees marked deleted are kept.
            string sql = @"delete RaldalinEmployeeRelations where ID in 
                                         (select qc.ID from RaldalinEmployeeRelations qc 
                                         left join Employee b on b.rec=qc.ErpEtypeID
                                          where b.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 显示未建立关联的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpEmployeeNo"></param>
        /// <param name="ErpEmployeeName"></param>
        /// <param name="ReasonType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>

        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] reasonTypeAry = ReasonType.Split(',');

            bool where = reasonTypeAry.Length == 0 || reasonTypeAry.Contains("0") || reasonTypeAry.Contains("");

            StringBuilder pSQL = new StringBuilder();

            if (where || reasonTypeAry.Contains("1"))
            {
                // The employee union has no total or telephone columns, so every branch returns
                // ErpEtypeID, ErpEtypeNo, ErpEtypeName, Reason, EcShopEmployeeID and message.
                // Duplicate codes and names are excluded from reasons 1 and 2 through the g1 and
                // g2 joins.
                pSQL.AppendFormat(@" select b.rec as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,
                1 as Reason,0 as EcShopEmployeeID,'新增' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.rec and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpEtypeID is NULL  and qpf.ErpEtypeID is null
                and g1.usercode is null and g2.fullname is null
               ", shopID);
            }

            if (where || reasonTypeAry.Contains("2"))
            {
                if (pSQL.Length > 0) { pSQL.AppendLine(" union ALL "); }

                // For employees, only a changed fullname or usercode counts as modified, since
                // there are no totals to compare.
                pSQL.AppendFormat(@" 
                --修改
                select b.rec as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,
                2 as Reason,qc.EcShopEmployeeID,'修改' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.rec and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpEtypeID is not NULL and qpf.ErpEtypeID is null
                and (b.FullName!= qc.ErpEtypeName Or b.UserCode!=qc.ErpEtypeNo)
                and g1.usercode is null and g2.fullname is null", shopID);
            }

            if (where || reasonTypeAry.Contains("3"))
            {
                if (pSQL.Length > 0) { pSQL.AppendLine(" union ALL "); }

                // A link counts as removed when its employee row is missing or marked deleted. The
                // stop flag is not checked here.
                pSQL.AppendFormat(@" 
                --删除
                select qc.ErpEtypeID,qc.ErpEtypeNo,qc.ErpEtypeName,3 as Reason,qc.EcShopEmployeeID,'删除' as message
                from RaldalinEmployeeRelations qc LEFT JOIN Employee b on qc.ErpEtypeID = b.rec and qc.shopID ={0} and b.deleted=0
                left join raldalinEmployeeFail qpf on qpf.ErpEtypeID=qc.ErpEtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpEtypeID is null and qc.shopID ={0}", shopID);
            }

            if (where || reasonTypeAry.Contains("4"))
            {
                if (pSQL.Length > 0) { pSQL.AppendLine(" union ALL "); }

                // The employee duplicate report works like the btype one: one row per shared
                // UserCode and one per shared FullName among active leaf employees, not limited to
                // the shop.
                pSQL.Append(@" 
               --编号重复
                select(select top 1 b1.rec from Employee b1 where b1.UserCode = b.UserCode) as ErpEtypeID,
                b.UserCode as ErpEtypeNo,
                (select top 1 b1.fullname from Employee b1 where b1.UserCode = b.UserCode) as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'编号重复' as message
                 from Employee b
                where b.deleted = 0 and b.sonnum = 0   GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.rec from Employee b1 where b1.FullName = b.FullName) as ErpEtypeID,
                (select top 1 b1.UserCode from Employee b1 where b1.FullName = b.FullName) as ErpEtypeNo,
                b.FullName as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'名称重复' as message
                 from Employee b
                where b.deleted = 0 and b.sonnum = 0   GROUP BY b.FullName HAVING count(1) > 1");
            }

            if (where || reasonTypeAry.Contains("5"))
            {
                if (pSQL.Length > 0) { pSQL.AppendLine(" union ALL "); }

                pSQL.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpEtypeID,b.UserCode as ErpEtypeNo,b.fullname as ErpEtypeName,5 as Reason,0 as EcShopEmployeeID,qpf.message
                 from RaldalinEmployeeFail qpf
                 left join Employee b on qpf.ErpEtypeID=b.rec
                 where  qpf.shopID={0} 
                ", shopID);
            }

            // As for suppliers, no matching category means zero rows and a null result.
            if (string.IsNullOrEmpty(pSQL.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinEmployeeRelations> listRel = new List<RaldalinEmployeeRelations>();

            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", pSQL.ToString()), "y.ErpEtypeID");

            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                string reasonList = string.Join(",", reasonTypeAry.Where(x => { int r; return int.TryParse(x, out r); }));
                if (reasonList.Length > 0)
                {
                    db.AddFilter("y.Reason in (" + reasonList + ")");
                }
            }

            // These calls run even when the search values are empty, unlike in the supplier
            // version, so whether an empty value adds a condition is up to AddWhereByTextBox.
            db.AddWhereByTextBox("y.ErpEtypeNo", ErpEmployeeNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpEtypeName", ErpEmployeeName, QueryOperator.Like);

            int colCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out colCount);

            listRel = dt.ToEntitiyList<RaldalinEmployeeRelations>();
            return listRel;
        }

        /// <summary>
        /// 显示已经建立关联的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpEmployeeNo"></param>
        /// <param name="ErpEmployeeName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            List<RaldalinEmployeeRelations> listRel = new List<RaldalinEmployeeRelations>();

            db.PageSize = pageSize;
            // Only this shop's employee links that still point to an existing employee row survive
            // the b.rec filter, because the shop condition is part of the join.
            db.AddSelect("RaldalinEmployeeRelations qc LEFT JOIN employee b on b.rec=qc.ErpEtypeID and qc.shopID=" + shopID, "qc.ErpEtypeID");

            db.AddFilter("b.rec is not null");

            db.ColumnNames = "b.rec as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName ";
            db.AddWhereByTextBox("b.usercode", ErpEmployeeNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", ErpEmployeeName, QueryOperator.Like);

            int colCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out colCount);

            listRel = dt.ToEntitiyList<RaldalinEmployeeRelations>();
            return listRel;
        }
        #endregion

        #region 导购员

        //根据商城导购员ID查询导购员信息
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            // Salesmen use their own link table, separate from the employee links, but resolve to
            // the same Employee rows and the same columns as GetErpEtypeByEcShopEmployeeId.
            string strCmd = @"
                select typeid as etypeid,usercode as eusercode,fullname as efullname,Soncount,parid,rec as Erec, DtypeID,BranchId as StypeId
                from Employee where
                rec in (select top(1) ErpEtypeID from  RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID ); ";
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(strCmd);
        }
        #endregion
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            // The shop's storage ids become @ecKid0, @ecKid1 and so on. The inner join to stock
            // drops links whose stock row is gone, and each result carries the stock TypeID as
            // ERPType.
            string ecKids = AddInParamList(db, "ecKid", kids);

            string strCmd = string.Format(@"select 
                a.ErpStorageID,a.EcShopStorageID,a.ErpStorageName,a.ErpStorageNo,
                a.EcShopStorageName,a.EcShopStorageNo,k.TypeID as ERPType
                from RaldalinStorageRelations  a
                inner join stock k on a.ErpStorageID=k.Rec and a.shopID={0}
                where a.EcShopStorageID in({1})", cfg.shopID, ecKids);
            return db.GetEntityList<RaldalinStorageRelations>(strCmd);
        }

        public override EtypeInfo GetErpEtypeByEcShopEmployeeNo(IDataBase db, int shopID, string ecEmpNo)
        {
            // Matches on the shop-side employee number rather than its id. Otherwise it works like
            // the lookup by employee id, except that BranchId is not returned.
            string strCmd = @"
                select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec as Erec,DtypeID 
                from Employee where
                rec in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeNo=@EcShopEmployeeNo and shopID=@shopID ); ";
            db.AddInParam("EcShopEmployeeNo", ecEmpNo);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(strCmd);
        }
        public override EtypeInfo GetEmployeeInfoByEUserCode(IDataBase db, string eusercode)
        {
            // Finds an active leaf employee by usercode. rec is selected without the erec alias
            // used by the other employee queries.
            db.AddInParam("usercode", eusercode);
            string strCmd = "select typeid as etypeid,usercode as eusercode,fullname as efullname,soncount,parid,rec,DtypeID from employee where usercode=@usercode and soncount=0 and deleted=0";
            return db.GetEntity<EtypeInfo>(strCmd);
        }

        public override RaldalinCustomerRelations GetRaldalinCustomerRelations(IDataBase db, int shopId, string userNo)
        {

            // Looks the shop number up in both the customer and the supplier link tables of the
            // shop, and isnull prefers the customer link's fields over the supplier's. Unlike the
            // other relation queries, ErpBtypeID here is filled from btype.typeid, and JSBtypeId
            // is returned as ErpBtypeId2.
            string strSQL = string.Format(@"select isnull(qc.ID,su.ID) as ID,isnull(qc.EcShopStoreID,su.EcShopSupplierID) as EcShopStoreID,isnull(qc.EcShopStoreNo,su.EcShopSupplierNo) as EcShopStoreNo,isnull(qc.EcShopStoreName,su.EcShopSupplierName) as EcShopStoreName,isnull(qc.CreateTime,su.CreateTime) as CreateTime ,b.typeid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.JSBtypeId as ErpBtypeId2 from btype b LEFT JOIN RaldalinCustomerRelations qc on b.rec=qc.ErpBtypeID and qc.shopID={0} LEFT JOIN RaldalinSupplierRelations su on b.rec=su.ErpBtypeID and su.shopID={1}  where (qc.ecshopstoreno=@EcShopStoreNo or su.EcShopSupplierNo=@EcShopStoreNo)", shopId, shopId);
            db.AddInParam("EcShopStoreNo", userNo);
            return db.GetDataTable(strSQL).ToEntity<RaldalinCustomerRelations>();
        }
        public override BtypeInfo GetErpBtypeByEcShopUserNo(IDataBase db, int shopID, string userNo)
        {
            // Matches btype.usercode directly against the shop user number, without going through
            // a link table, and returns JSBtypeId as BtypeID2.
            string strCmd = "select typeid as btypeid,usercode as busercode,fullname as bfullname,Soncount,parid,rec as Brec,JSBtypeId as BtypeID2 from btype where usercode=@userNo";

            db.AddInParam("userNo", userNo);
            return db.GetDataTable(strCmd).ToEntity<BtypeInfo>();
        }

        public override KtypeInfo GetErpStypeByEcShopStorageId(IDataBase db, int shopID, string storageId)
        {
            // Only links of the given shop match the storage id.
            string strCmd = @"
              SELECT k.Rec AS Krec,k.typeId AS KtypeID,k.UserCode AS KUserCode,k.FullName AS KFullName,e.BranchID AS StypeID 
                FROM RaldalinStorageRelations q
                LEFT JOIN  Stock k ON q.ErpStorageID=k.Rec 
                LEFT JOIN Branch e ON k.BranchID=e.BranchID
                WHERE k.Rec IS NOT NULL AND q.EcShopStorageID=@StorageId AND q.shopID=@shopID;";

            // The WHERE test on k.Rec turns the stock join into a required match, so links to
            // missing stock rows give no result. A missing Branch row leaves StypeID null.
            db.AddInParam("StorageId", storageId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<KtypeInfo>(strCmd);
        }
    }
}
