/*
 * Reads and writes the A8 ERP database for the shop sync client: master-data lookups for units,
 * products, employees, warehouses, departments and branches, conversion of a shop's saved defaults
 * into ERP type ids, and upkeep of the Raldalin*Relations tables that map shop records to ERP
 * rows. Every method runs on the IDataBase it is given. Parameters, select text, filters, columns
 * and page size are queued on that object before the call that executes, so they must be set first
 * and on the same instance. The *CanNot methods union one SQL branch per reason code into one
 * paged list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System.Text;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Data.Common;
using RALDALIN.Client.Business.Sync.Utils;
using QueryParam = RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    /// <summary>
    /// Each override receives the IDataBase to use, so the caller picks the connection. Anything
    /// already queued on that object, such as parameters, filters or paging, is picked up by the
    /// query the method runs. Type ids (typeid) and numeric record ids (bid, pid, eid, kid, rec,
    /// sid) are kept apart throughout: the *ByRec lookups match the record id and the *ByTypeID
    /// lookups match typeid.
    /// </summary>
    public class Config : IConfig
    {

        /// <summary>
        /// Lists the account sets on a SQL Server instance. It connects to master with the given
        /// credentials, enumerates the user databases, and keeps a database only if it holds an
        /// A8ZTinfo table. The entry's code is the database name and its display name comes from
        /// that table. A database whose probe query fails, for example because this login cannot
        /// read it, is skipped rather than aborting the whole list.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // The connection is opened against master because sysdatabases is read there. Each
            // per-database probe then names its database explicitly with the [db].. prefix, so one
            // connection serves every candidate.
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // System databases and the two classic sample databases are excluded by name before
            // probing. Any other database, including ones unrelated to the ERP, is probed and then
            // dropped by the A8ZTinfo existence test.
            string sql = @"select name from master..sysdatabases where name not in('master','model','msdb','tempdb','northwind','pubs')";
            DataTable dt = db.GetDataTable(sql);
            List<ZTModel> ztList = new List<ZTModel>();
            ZTModel ztModel;
            StringBuilder sbSql = new StringBuilder();
            // The row count is read once into rCount. The loop body issues its own queries on the
            // same db object, so the list of candidate names is fixed before probing starts.
            for (int i = 0, rCount = dt.Rows.Count; i < rCount; i++)
            {
                // The builder is reused for every database, so it must be cleared here. Without
                // the clear, the second probe would carry the first database's SQL in front of its
                // own and return the wrong set.
                sbSql.Clear();
                // The "if exists" guard makes the batch run the select only when the table is
                // present. A database without A8ZTinfo then yields no row instead of an
                // invalid-object error, and it is dropped at the null check further down.
                sbSql.AppendFormat(
                    @"if exists(select * from  [{0}]..sysobjects where name ='A8ZTinfo' )",
                    dt.Rows[i]["name"].ToString()
                    );
                sbSql.AppendFormat(
                    @" select ZTCode,ZTName,'{0}' as ztdb from [{0}]..A8ZTinfo",
                    dt.Rows[i]["name"].ToString());
                sbSql.AppendLine("");
                DataRow dr;
                // GetDataRow returns at most one row per database, so one entry is produced per
                // account-set database even if A8ZTinfo holds several lines. The ztdb column
                // echoes the database name back so it can be read from the row.
                try
                {
                    dr = db.GetDataRow(sbSql.ToString());
                }
                catch (System.Exception)
                {
                    // Any exception on one database, such as a permission or offline error, only
                    // skips that database. The names already collected are kept and the loop moves
                    // on.
                    continue;
                }
                if (dr != null)
                {
                    ztModel = new ZTModel();
                    ztModel.ZT = dr["ztdb"].ToString();
                    ztModel.ZTName = dr["ZTName"].ToString();
                    // An empty ZTName falls back to the database name, so the display list never
                    // shows a blank entry. For example, a database named ShopDb with an empty
                    // ZTName becomes ZT = ShopDb and ZTName = ShopDb.
                    if (string.IsNullOrEmpty(ztModel.ZTName))
                    {
                        ztModel.ZTName = ztModel.ZT;
                    }
                    ztList.Add(ztModel);
                }
            }
            return ztList;
        }
        /// <summary>
        /// Looks up a unit by its numeric bid. The result carries both typeid (BtypeID) and
        /// denominatedid (BtypeID2). GetErpType later uses BtypeID2 and falls back to BtypeID when
        /// it is empty.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);
            // The brec parameter must be added on db before this select runs, because the SQL
            // refers to it by name. No deleted filter is applied here, so a soft-deleted unit is
            // still returned.
            string sql = @"select typeid as btypeid,denominatedid as btypeid2,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,bid as Brec from btype where bid=@brec";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Same projection as GetBtypeInfoByBrec, but keyed on typeid instead of bid. The two are
        /// interchangeable only in what they return, not in the key they accept.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid",btypeid);
            string sql = @"select typeid as btypeid,denominatedid as btypeid2,usercode as busercode,fullname as bfullname,sonnum as soncount,parid,bid as Brec from btype where typeid=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// Reads one product by typeid. The numeric pid comes back as Prec, so callers can move
        /// between the two keys.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            string sql = @"select typeid as Ptypeid,usercode as Pusercode,fullname as Pfullname,sonnum as soncount,parid,pid as Prec from Ptype where typeid=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// Reverse lookup of a product by pid. GetErpType uses it to turn the configured
        /// delivery-fee product record into a typeid.
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec",prec);
            string sql = @"select typeid as ptypeid,usercode as pusercode,fullname as pfullname,sonnum as soncount,parid,pid as prec from ptype where pid=@prec";
            return db.GetEntity<PtypeInfo>(sql);
        }
        /// <summary>
        /// Convenience overload that lists every non-deleted child unit, not only category nodes.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetBtypeInfoListByParID(db, parid, false);
        }
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // Top-level requests are redirected to the "00001" node, which the customer queries
            // below treat as the customer branch. For example, parid "" or "00000" both list units
            // whose parid is "00001", while "0000100003" is used as given.
            parid = parid.IsNullOrEmpty() || parid == "00000" ? "00001" : parid;
            db.AddInParam("parid", parid);           
            string sql=@"select 
                                typeid as BtypeID,
                                usercode as BUserCode,
                                fullname as BFullName,
                                sonnum as Soncount,
                                ParID,
                                bid as Brec 
                            from btype where deleted=0 and parid=@parid";
            // With onlyType the list keeps only rows with children (sonnum > 0), that is category
            // nodes for a tree picker, and drops leaf units.
            if (onlyType)
            {
                sql += " and sonnum>0 ";
            }          
            return db.GetEntityList<BtypeInfo>(sql);
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            return GetPtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// Unlike the unit version, there is no default substitution here. A null or empty parid is
        /// bound as is, so the caller must pass a real parent id such as "00000" for the top level.
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = @"select typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,pid as Prec from ptype where deleted=0 and parid=@parid";
            }
            else
            {
                sql = @"select typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,pid as Prec from ptype where deleted=0 and parid=@parid and parid!='0'";
            }
            if (onlyType)
            {
                sql += " and sonnum>0";
            }
            return db.GetEntityList<PtypeInfo>(sql);
        }
        /// <summary>
        /// 获取往来单位分类
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<PTypeCategory> GetPTypeCategory(IDataBase db) 
        {
            // Flattens every non-deleted product category (sonnum > 0, root "00000" excluded)
            // together with its parent category. The parent columns come from a self-join that
            // uses the same category filter. When the parent is the root or not a category,
            // ParentId, ParentCode and ParentName are returned as '' rather than null. Level comes
            // from the table's leveal column.
            string sql = @"select 
                            p.typeid as CategoryId,
                            p.usercode as  CategoryCode,
                            p.fullname as CategoryName,
                            ISNULL(p1.typeid,'') as ParentId,
                            ISNULL(p1.usercode,'') as ParentCode,
                            ISNULL(p1.fullname,'') as ParentName,
                            p.leveal as [Level]
                        from ptype p 
                        left join (
	                        select typeid,usercode,fullname from ptype where deleted=0 and typeId!='00000' and sonnum>0
                        ) p1 on p1.typeid=p.ParId
                        where p.deleted=0 and p.typeId!='00000' and p.sonnum>0
                        ";
            return db.GetEntityList<PTypeCategory>(sql);
        }

        /// <summary>
        /// Looks up an employee by numeric eid. A left join to SType adds the employee's branch
        /// name and code, and the Department column is returned as DfullName. If the employee has
        /// no branch, StypeName and StypeNo are null but the row is still returned.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("erec", erec);
            string sql = @"select a.typeid as etypeid,a.usercode as eusercode,a.fullname as efullname,a.sonnum as soncount,a.parid,eid as erec,a.DtypeID,a.Department as DfullName,a.StypeId,s.FullName as StypeName,s.UserCode as StypeNo from employee a left join SType s on s.TypeId=a.STypeID where eid=@erec";
            return db.GetEntity<EtypeInfo>(sql);
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            // This variant has no SType join, so StypeName and StypeNo stay unset on the result.
            // Only the StypeId column is available to callers of the typeid lookup.
            string sql = @"select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,eid as erec,DtypeID,Department as DfullName,StypeId  from employee where typeid=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Matches on the employee's user code but only among leaf (sonnum = 0), non-deleted
        /// employees. A category node that shares the code is ignored.
        /// </summary>
        public override EtypeInfo GetEmployeeInfoByEUserCode(IDataBase db, string eusercode)
        {
            db.AddInParam("usercode", eusercode);
            string sql = @"select a.StypeId,s.FullName as StypeName,s.UserCode as StypeNo,a.typeid as etypeid,a.usercode as eusercode,a.fullname as efullname,a.sonnum as soncount,a.parid,eid as erec,a.DtypeID,a.Department as DfullName from employee a left join SType s on s.TypeId=a.STypeID where a.UserCode=@usercode and a.sonnum=0 and a.deleted=0";
            return db.GetEntity<EtypeInfo>(sql);
        }

        /// <summary>
        /// Lists non-deleted children of an employee node. The "00000" branch adds one more
        /// condition to the same parid match.
        /// </summary>
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db,string parid)
        {
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql =@"select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,eid as erec,DtypeID,Department as DfullName,StypeId from employee where deleted=0 and parid=@parid";
            }
            else
            {
                sql =@"select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,eid as erec,DtypeID,Department as DfullName,StypeId from employee where deleted=0 and parid=@parid and  parid!='root'";
            }          
            return db.GetEntityList<EtypeInfo>(sql);
        }

        /// <summary>
        /// Warehouse lookup by numeric kid. StypeID is the warehouse's own branch, which GetErpType
        /// prefers over the configured default branch.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            string sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where kid=@krec";
            return db.GetEntity<KtypeInfo>(sql);
        }
        /// <summary>
        /// 获取erp默认经手人工号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        public virtual string GetEtype2(IDataBase db, int shopID)
        {
            // The default handler for a shop is stored in raldalinExtConfig as an employee eid under
            // the ETypeId keyword. It is joined back to employee to get the typeid, and both sides
            // are converted to varchar because keyvalue is not stored with the type of eid.
            string select = @" SELECT etypeid FROM (
                    (SELECT keyvalue FROM raldalinExtConfig q WHERE keyword =@keyWord AND shopId = @ShopId) QEC
                    LEFT JOIN(SELECT eid as erec, typeid as etypeid from employee) e on CONVERT(VARCHAR,QEC.keyvalue) = CONVERT(VARCHAR,e.erec) )";
            // The keyword and shop id are bound after the SQL text is built but before GetDataRow,
            // which is the call that uses them. The eid stored as keyvalue is turned into the
            // employee's typeid through the join in the select.
            db.AddInParam("keyWord", ConstantSet.ETypeId);
            db.AddInParam("ShopId", shopID);
            // If there is no config row for this shop, the method returns "" here. If a config row
            // exists but no employee matches, the left join still yields a row whose value is
            // DBNull, and DBNull's ToString gives "". Both cases therefore end as an empty handler
            // id.
            var dicRow = db.GetDataRow(select);
            if (dicRow == null)
            {
                return "";
            }
            return dicRow.ItemArray.FirstOrDefault()?.ToString();
        }

        /// <summary>
        /// Warehouse lookup by typeid that also brings back the branch name and code and the
        /// CargoId of the warehouse's default cargo type (IsDefault = 1). Each joined value is null
        /// when that row does not exist.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            string sql = @"select a.typeid as ktypeid,a.usercode as kusercode,a.fullname as kfullname,a.sonnum as soncount,a.parid,a.kid as Krec,a.StypeID,s.FullName as StypeName,s.UserCode as StypeNo,b.CargoId from stock a left join SType s on s.TypeId=a.STypeID left join CargoType b on a.typeid = b.ktypeid and b.IsDefault = 1 where a.typeid=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// Turns a shop-side storage id into the ERP warehouse through RaldalinStorageRelations for
        /// this shop. Only the first mapped ErpStorageID is used (top(1)), and the result is null
        /// when the storage has no mapping.
        /// </summary>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            string sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock 
                      where kid in(select top(1) ErpStorageID from  RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(sql);
        }


        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // The branch filter is read from the current web request, not from the method
            // arguments. The result therefore depends on the request this runs in, and outside a
            // request carrying stypeID no branch filter is applied.
            string stypeid = WebHelper.GetRequestParam("stypeID");
            if (!stypeid.IsNullOrEmpty())
            {
                // The stypeID parameter is registered only when the value exists. The SQL fragment
                // that uses it is appended under the same condition, so the two stay in step.
                db.AddInParam("stypeID", stypeid);
            }
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid";
                if (!stypeid.IsNullOrEmpty()) 
                {
                    sql += " and stypeID=@stypeID";
                }
            }
            else
            {
                sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec,StypeID from stock where deleted=0 and parid=@parid  and parid!='root'";
                if (!stypeid.IsNullOrEmpty())
                {
                    sql += " and stypeID=@stypeID";
                }
            } 
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// Lists non-deleted child departments of a node. The record id comes from the rec column
        /// as Drec.
        /// </summary>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = @"select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,rec as Drec from Department where deleted=0 and  parid=@parid";
            }
            else
            {
                sql = @"select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,rec as Drec from Department where deleted=0 and parid=@parid and parid!='root'";
            }           
            return db.GetEntityList<DtypeInfo>(sql);
        }

        /// <summary>
        /// Department lookup by typeid, with no deleted filter.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            db.AddInParam("dtypeid", dtypeid);
            string sql = @"select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,rec as Drec from Department where typeid=@dtypeid";
            return db.GetEntity<DtypeInfo>(sql);
        }

        /// <summary>
        /// Department lookup by numeric rec. GetErpType uses it to resolve the configured default
        /// department.
        /// </summary>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            db.AddInParam("drec", drec);
            string sql = @"select typeId as Dtypeid,UserCode as DUserCode,FullName as DFullName,sonnum as soncount,parid,rec as Drec from Department where rec=@drec";
            return db.GetEntity<DtypeInfo>(sql);
        }

        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            string sql = "";
            // An empty parid returns every non-deleted branch except those directly under 'root',
            // with no parent filter. In that case no parameter is registered, because the SQL uses
            // none.
            if (parid.IsNullOrEmpty())
            {
                sql = @"select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sonnum as soncount,parid,sid as Srec FROM stype where deleted=0 and parid!='root'";
            }
            else
            {
                db.AddInParam("parid", parid);
                if (parid != "00000")
                {
                    sql = @"select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sonnum as soncount,parid,sid as Srec FROM stype where deleted=0 and  parid=@parid";
                }
                else
                {
                    sql = @"select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sonnum as soncount,parid,sid as Srec FROM stype where deleted=0 and parid=@parid and parid!='root'";
                }
            }
            
            return db.GetEntityList<StypeInfo>(sql);
        }

        /// <summary>
        /// Branch lookup by typeid.
        /// </summary>
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid)
        {
            db.AddInParam("stypeid", stypeid);
            string sql = @"select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sonnum as soncount,parid,sid as Srec FROM stype where typeid=@stypeid";
            return db.GetEntity<StypeInfo>(sql);
        }

        /// <summary>
        /// Branch lookup by numeric sid. GetErpType uses it as the fallback source of STypeId when
        /// the default warehouse has no branch of its own.
        /// </summary>
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            db.AddInParam("srec", srec);
            string sql = @"select typeId as Stypeid,UserCode as SUserCode,FullName as SFullName,sonnum as soncount,parid,sid as Srec FROM stype where sid=@srec";
            return db.GetEntity<StypeInfo>(sql);
        }


        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            // Builds the ERP ids for a shop's defaults (unit, employee, department, warehouse,
            // branch, delivery-fee product, account) from the record ids saved in cfg. Each
            // default must resolve to a leaf record, otherwise a BusinessException with a
            // user-facing message stops the whole build. The steps run unit, employee, department,
            // warehouse, so the first bad default is the one reported.
            RaldalinConfigErp config = new RaldalinConfigErp();

            //往来单位
            BtypeInfo bInfo = GetBtypeInfoByBrec(db, cfg.Brec);
            // A missing unit or one with children fails here. For example, a unit whose Soncount
            // is 3 is a category with three sub-units, and orders cannot be booked against it, so
            // the user is asked to pick again.
            if (bInfo == null || bInfo.Soncount != 0)
            {
                throw new CustomEx.BusinessException("默认往来单位已分层，请重新选择");
            }
            config.BTypeId = bInfo.BtypeID;
            // BTypeId2 takes the unit's denominatedid when it has one. Otherwise it repeats
            // BTypeId, so downstream code can always read a non-empty second id when BTypeId is
            // set.
            config.BTypeId2 = string.IsNullOrEmpty(bInfo.BtypeID2) ? config.BTypeId : bInfo.BtypeID2;

            EtypeInfo eInfo = GetEmployeeInfoByErec(db, cfg.Erec);
            if (eInfo == null || eInfo.Soncount != 0)
            {
                throw new CustomEx.BusinessException("默认职员已分层，请重新选择");
            }
            config.ETypeId = eInfo.EtypeID;

            // The handler is read from raldalinExtConfig for the shop and may be "". It is not
            // checked, unlike the default employee above.
            config.EtypeId2 = GetEtype2(db,cfg.shopID); 

            DtypeInfo dInfo = GetDtypeInfoByDrec(db, cfg.Drec);
            if (dInfo == null || dInfo.Soncount != 0)
            {
                throw new CustomEx.BusinessException("默认部门已分层，请重新选择");
            }
            config.DTypeId = dInfo.DtypeID;

            KtypeInfo kInfo = GetKtypeInfoByKrec(db, cfg.Krec);
            if (kInfo == null || kInfo.Soncount != 0)
            {
                throw new CustomEx.BusinessException("默认仓库已分层，请重新选择");
            }
            config.KTypeId = kInfo.KtypeID;

            // The warehouse's own branch wins. cfg.Srec is looked up only when the warehouse has
            // none. If that lookup returns null, the null-conditional leaves STypeId null instead
            // of throwing.
            config.STypeId = string.IsNullOrEmpty(kInfo.StypeID) ? GetStypeInfoBySrec(db, cfg.Srec)?.StypeID : kInfo.StypeID;


            // Without an extended config or a delivery-fee product record, the fee product id is
            // set to "". A configured record that no longer matches any product yields null
            // through the null-conditional.
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                config.DlyFeePTypeId = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec)?.PtypeID;
            }
            else {
                config.DlyFeePTypeId = "";
            }
            

            // The leaf checks above do not guarantee non-empty ids. A matched row whose typeid
            // column is empty is caught here with a combined message for unit, employee and
            // department.
            if (string.IsNullOrEmpty(config.BTypeId) || string.IsNullOrEmpty(config.ETypeId) || string.IsNullOrEmpty(config.DTypeId))
            {
                throw new CustomEx.BusinessException("往来单位/职员/部门不存在，请重新选择");
            }

            //其他配置
            if (cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                // The account id is optional. Only an AtypeID entry with a non-empty value
                // triggers a lookup through the shop's Atype provider, and an id that is not found
                // leaves AtypeId as "".
                RaldalinExtConfig extCf = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AtypeID.ToString());
                if (extCf != null && !string.IsNullOrEmpty(extCf.KeyValue))
                {
                    // SyncFactory picks the account implementation by the shop id as a string, so
                    // account lookup can differ per shop while everything else here stays the
                    // same.
                    AtypeModel atype = SyncFactory.GetAtype(cfg.shopID.ToString())
                        .GetAtypeById(db, extCf.KeyValue);
                    config.AtypeId = atype != null ? atype.aTypeId : "";
                }
            }
            // SettlementModes is read from the ERP's user configuration on every build, so a
            // change made in the ERP is picked up the next time this method runs.
            config.SettlementModes = getErpConfigBalanceMode(db);
            // A config without a warehouse id is returned as null instead of raising an error.
            // Callers must check for null, unlike the failures above, which throw.
            if (!string.IsNullOrEmpty(config.KTypeId))
            {
                return config;
            }
            else
            {
                return null;
            }
        }



        public int getErpConfigBalanceMode(IDataBase db)
        {
            // Reads the paymentforptype setting from Userconfig as an integer. GetErpType stores
            // the value as the settlement mode.
            string sql = @"select [Value] from Userconfig where ConfigName ='paymentforptype'";
            return db.GetInt32(sql);
        }

        /// <summary>
        /// 查询erp往来单位数据
        /// </summary>
        /// <param name="ErpNo">erp编码</param>
        /// <param name="ErpName">名称</param>
        /// <param name="RelationsType">切换标识(1.已切换2.未切换)</param>
        /// <param name="shopID">店铺</param>
        /// <param name="pageCurrent">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="rowCount">总数</param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Adapter that packs the flat arguments into a QueryPageParam. The three filter keys
            // are always added, even with empty values, so the dictionary is never empty and the
            // default "00001" branch filter in GetCustomerWhereByDicWhere applies.
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("ErpNo", ErpNo);
            dicWhere.Add("ErpName", ErpName);
            dicWhere.Add("RelationsType", RelationsType);

            QueryParam.QueryPageParam query = new QueryParam.QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            List<RaldalinCustomerRelations> list = GetRaldalinCustomerRelations(db, query);
            // The query object's rowCount is written by the overload it calls, so it is copied out
            // only after that call returns.
            rowCount = query.rowCount;
            return list;
        }

        /// <summary>
        /// 查询erp往来单位数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db,QueryParam.QueryPageParam query)
        {
            // The where text must be built before the select is queued, because building it
            // registers the ErpNo, ErpName, ErpMobile and ParID parameters on the same db. Every
            // fragment begins with " and ", so it is pasted after the fixed leaf (sonnum = 0) and
            // client = 1 conditions.
            string whereStr = GetCustomerWhereByDicWhere(db, query.dicWhere);
            // The left join from btype keeps unmapped customer units in the result with null
            // relation columns, and the RelationsType filter keys on that. The shop id is an int
            // interpolated into the join condition, so only this shop's mappings count.
            string sqlSearchCustomer =
            $@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.bid as ErpBtypeID,
                                b.usercode as ErpBtypeNo,
                                b.fullname as ErpBtypeName,
                                b.deleted as Deleted,
                                b.tel1 as ErpBtypeTel,
                                qc.CreateTime
                            from btype b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.bid=qc.ErpBtypeID and qc.shopID={query.shopId}
                            where sonnum=0 and client=1 {whereStr}";
            // The query is wrapped as derived table y, and y.ErpBtypeID is handed to AddSelect as
            // the key column. The page size is set, then GetResultToTable reads the requested page
            // and reports the total row and page counts, which are copied back onto query.
            db.AddSelect(("(" + sqlSearchCustomer + ")y"), "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount, rowCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
        /// <summary>
        /// 根据dicWhere条件,生成Where语句
        /// </summary>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetCustomerWhereByDicWhere(IDataBase db, Dictionary<string,string> dicWhere) {
            // A null or empty dictionary returns no conditions at all, so even the default "00001"
            // branch restriction below is skipped in that case.
            if (dicWhere == null || !dicWhere.Any()) {
                return string.Empty;
            }
            string ErpNo = null;
            string FullName = null;
            string Mobile = null;
            string RelationsType = null;
            string ParID = null;

            
            StringBuilder strWhere = new StringBuilder();
            // Each text filter uses an exact match only when its companion "...QueryOperator" key
            // is present, non-blank and converts to QueryOperator.Equal. Otherwise it becomes a
            // contains match. For example, ErpNo "A01" with no operator binds "%A01%" and appends
            // "b.usercode like @ErpNo".
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                string Operator = null;
                if (dicWhere.TryGetValue("ErpNoQueryOperator", out Operator) && !string.IsNullOrWhiteSpace(Operator) && Operator.ToEnum<QueryOperator>(QueryOperator.Equal) == QueryOperator.Equal)
                {
                    db.AddInParam("ErpNo", ErpNo);
                    strWhere.Append(" and b.usercode = @ErpNo");
                }
                else {
                    db.AddInParam("ErpNo", "%" + ErpNo + "%");
                    strWhere.Append(" and b.usercode like @ErpNo");
                }
            }

            if (dicWhere.TryGetValue("ErpName", out FullName) && !string.IsNullOrWhiteSpace(FullName))
            {
                string Operator = null;
                if (dicWhere.TryGetValue("ErpNameQueryOperator", out Operator) && !string.IsNullOrWhiteSpace(Operator) && Operator.ToEnum<QueryOperator>(QueryOperator.Equal) == QueryOperator.Equal)
                {
                    db.AddInParam("ErpName", FullName);
                    strWhere.Append(" and b.fullname=@ErpName");
                }
                else {
                    db.AddInParam("ErpName", "%" + FullName + "%");
                    strWhere.Append(" and b.fullname like @ErpName");
                }
               
            }
            
            // The mobile filter compares only against tel1. GetBtypeInfo, by contrast, matches
            // Tel1, Tel2 and Tel3 when it searches for a mobile number.
            if (dicWhere.TryGetValue("ErpMobile", out Mobile) && !string.IsNullOrWhiteSpace(Mobile))
            {
                string Operator = null;
                if (dicWhere.TryGetValue("ErpMobileQueryOperator", out Operator) && !string.IsNullOrWhiteSpace(Operator) && Operator.ToEnum<QueryOperator>(QueryOperator.Equal) == QueryOperator.Equal)
                {
                    db.AddInParam("ErpMobile", Mobile);
                    strWhere.Append(" and b.tel1=@ErpMobile");
                }
                else {
                    db.AddInParam("ErpMobile","%"+Mobile+"%");
                    strWhere.Append(" and b.tel1 like @ErpMobile");
                }               
            }
            // "1" keeps units that already have a mapping (qc.ID not null) and "2" keeps units
            // without one. Any other value adds nothing, so both kinds are listed.
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                switch (RelationsType)
                {
                    case "1":
                        strWhere.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        strWhere.Append(" and qc.ID is null");
                        break;
                    default:
                        break;
                }
            }
            // ParID selects a subtree by prefix of the same length. For example, ParID
            // "0000100002" (10 characters) becomes left(b.parid,10) = @ParID. Without ParID, the
            // list is limited to the "00001" customer branch.
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                strWhere.Append($" and left(b.parid,{ParID.Length})=@ParID");
            }
            else {
                strWhere.Append(" and left(b.parid,5)='00001'");
            }
            return strWhere.ToString();
        }
        /// <summary>
        /// 查询erp往来单位数据
        /// </summary>
        /// <param name="ErpNo">Erp往来单位编码</param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, int shopID)
        {
            // Fetches the first page of up to 10 customer units, optionally narrowed to an exact
            // user code. The conditions are queued on db through AddSelect, AddFilter and
            // ColumnNames before GetResultToTable runs them. Unlike the paged overload, this one
            // also requires deleted = 0.
            int rowCount, pageCurrent = 1;
           
            db.PageSize = 10;
            db.AddSelect("btype b LEFT JOIN RaldalinCustomerRelations qc on b.bid=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "b.bid");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("client=1");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.bid as ErpBtypeID,
b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo, QueryOperator.Equal);
            }
            db.AddFilter("left(parid,5)='00001'");
            int pageCount=-1;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }
        /// <summary>
        /// 根据店铺的会员信息查询erp往来单位
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Resolves a shop member to its ERP unit through RaldalinCustomerRelations for this
            // shop, using the first mapped bid only (top(1)). It also derives STypeID and DtypeID
            // from the unit's employee. KTypeId is the default warehouse that
            // RaldalinStypeDefaultStock sets for that branch in this shop, or '' when none exists.
            string sqlBtype = @"
                select b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.sonnum as soncount,b.parid,b.bid as Brec,b.etypeid,
                e.STypeID as STypeID,e.DtypeID as DtypeID,
                ISNULL((
                select top 1 k1.typeid
                from RaldalinStypeDefaultStock a1,stype s1,Stock k1 
                where a1.stypeId=s1.sid and a1.StockId=k1.kid and a1.shopId=@shopID and s1.typeid=e.stypeId),'') as KTypeId 
                from btype b
                left join employee e on e.typeId=b.etypeid
                where
                bid in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sqlBtype);
        }
        /// <summary>
        /// 根据店铺的会员信息查询erp往来单位
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config,int shopId, OrderIndexResult order)
        {
            // Same query as the two-argument overload, keyed on order.userID. When the member is
            // not mapped yet, the method moves on to automatic matching or creation, driven by the
            // BtypeID entry in the shop's extended config.
            string sqlBtype = @"
                select b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.sonnum as soncount,b.parid,b.bid as Brec,b.etypeid,
                e.STypeID as STypeID,e.DtypeID as DtypeID,
                ISNULL((
                select top 1 k1.typeid
                from RaldalinStypeDefaultStock a1,stype s1,Stock k1 
                where a1.stypeId=s1.sid and a1.StockId=k1.kid and a1.shopId=@shopID and s1.typeid=e.stypeId),'') as KTypeId  
                from btype b
                left join employee e on e.typeId=b.etypeid
                where
                bid in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID ); ";
            db.AddInParam("userId",order.userID);
            db.AddInParam("shopID", shopId);
            BtypeInfo btypeInfo = db.GetEntity<BtypeInfo>(sqlBtype);
            if (btypeInfo != null) {
                return btypeInfo;
            }
            // ExtInfo must be non-null here, because Find is called on it directly. An absent or
            // empty BtypeID entry turns off automatic matching, and the method returns null.
            RaldalinExtConfig extConfig = config.ExtInfo.Find(x => x.KeyWord ==
           EnumIdentification.BtypeID.ToString());
            if (extConfig == null || string.IsNullOrEmpty(extConfig.KeyValue))
            {
                return null;
            }
            else {
                return GetBtypeInfo(db, config, extConfig, order, shopId);
            }
        }

        /// <summary>
        /// 获取往来单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="raldalinExtConfig"></param>
        /// <param name="order"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        private BtypeInfo GetBtypeInfo(IDataBase db, RaldalinConfig config,RaldalinExtConfig raldalinExtConfig, OrderIndexResult order,  int shopId)
        {
            // The KeyValue text is checked by substring against the names of
            // AutoDownLoadCustomerEnum values. The matching rules are tried in the order mobile,
            // full name, user code, and the first rule that finds a unit wins. If none finds one,
            // a new unit is inserted. Whatever unit results is then mapped and read back.
            if (string.IsNullOrEmpty(raldalinExtConfig.KeyValue)) {
                return null;
            }
            BtypeInfo btypeInfo = null;
            // The member's store data comes from the platform API and may be null. In that case
            // the mobile and user-code rules are skipped, while the full-name rule still runs on
            // order.userName.
            StoreModel store=GetShopBTypeInfo(config,order);
            // IndexOf with ordinal comparison is a case-sensitive substring test. For example, a
            // KeyValue of "Mobile,Fullname" enables the first two rules, while "mobile" enables
            // neither.
            if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.Mobile.ToString(), StringComparison.Ordinal) > -1 && store!=null&& !string.IsNullOrEmpty(store.Tel))
            {
                // Each matching query skips units already mapped to any member of this shop (the
                // NOT EXISTS test). This keeps one ERP unit from being linked to two members of
                // the same shop. TOP 1 picks an arbitrary unit when several match.
                string sql = @"SELECT TOP 1  b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.sonnum as soncount,b.parid,b.bid as Brec,b.etypeid,
                      e.STypeID as STypeID,e.DtypeID as DtypeID 
                      FROM btype b 
                      left join employee e on e.typeId=b.etypeid
                      WHERE  (b.Tel1=@Mobile OR b.Tel2=@Mobile OR b.Tel3=@Mobile) and
                     NOT EXISTS(select bid from RaldalinCustomerRelations where erpbtypeId=b.Bid and shopId=@shopId)";
                db.AddInParam("Mobile", store.Tel);
                db.AddInParam("shopId", shopId);
                btypeInfo = db.GetEntity<BtypeInfo>(sql);
            }
            if (btypeInfo == null)//配置名称
            {
                if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.Fullname.ToString(), StringComparison.Ordinal) > -1)
                {
                    string sql = @"SELECT TOP 1 b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.sonnum as soncount,b.parid,b.bid as Brec,b.etypeid,
                      e.STypeID as STypeID,e.DtypeID as DtypeID 
                      FROM btype b left join employee e on e.typeId=b.etypeid WHERE b.FullName = @FullName and
                     NOT EXISTS(select bid from RaldalinCustomerRelations where erpbtypeId=b.Bid and shopId=@shopId);";
                    db.AddInParam("FullName", order.userName);
                    db.AddInParam("shopId", shopId);
                    btypeInfo = db.GetEntity<BtypeInfo>(sql);
                }
            }

            if (btypeInfo == null)
            {
                if (raldalinExtConfig.KeyValue.IndexOf(AutoDownLoadCustomerEnum.Username.ToString(), StringComparison.Ordinal) > -1 && store != null && !string.IsNullOrEmpty(store.storeNo))
                {
                    string sql = @"SELECT TOP 1 b.typeid as btypeid,b.denominatedid as btypeid2,b.usercode as busercode,b.fullname as bfullname,b.sonnum as soncount,b.parid,b.bid as Brec,b.etypeid,
                      e.STypeID as STypeID,e.DtypeID as DtypeID 
                      FROM btype b left join employee e on e.typeId=b.etypeid 
                     WHERE b.userCode=@userCode and
                     NOT EXISTS(select bid from RaldalinCustomerRelations where erpbtypeId=b.Bid and shopId=@shopId)";
                    db.AddInParam("userCode", store.storeNo);
                    db.AddInParam("shopId", shopId);
                    btypeInfo = db.GetEntity<BtypeInfo>(sql);
                }
            }
          
           
            if (btypeInfo == null)
            {
                // The store fetched earlier is passed in, so InsertBType does not call the API
                // again unless it was null. A null return means the new unit could not be found by
                // its code after the insert, and no mapping is written.
                store = InsertBType(db, config, order,store);
                if (store == null)
                {
                    return null;
                }
                // Only the fields the relation needs are set. Brec carries the new bid and
                // BUserCode the store number. The complete record is read again at the end through
                // GetErpBtypeByEcShopUserId.
                btypeInfo = new BtypeInfo()
                {
                    Brec = store.storeID,
                    BtypeID2 = order.dlyCorpCode,
                    BUserCode = store.storeNo,
                    BFullName = order.userName,
                    Soncount= ObjectExtensions.ToInt32IfNull(order.itemsQty)
                };

               
            }

            RaldalinDal dal = new RaldalinDal();
            // The relation stores the unit's bid as text in ErpBtypeID. It uses the ERP user code
            // as EcShopStoreNo, so lookups by store number (GetRaldalinCustomerRelations by
            // userNo) match the ERP code rather than a separate shop-side number.
            RaldalinCustomerRelations relations =
                new RaldalinCustomerRelations()
                {
                    ErpBtypeNo = btypeInfo.BUserCode,
                    ErpBtypeName = btypeInfo.BFullName,
                    ErpBtypeID = btypeInfo.Brec.ToString(),
                    EcShopStoreID = order.userID.ToInt(),
                    EcShopStoreName = order.userName,
                    EcShopStoreNo = btypeInfo.BUserCode,
                    shopID = shopId
                };
            // A failed save returns null without rolling back any unit inserted above. That unit
            // stays in the ERP unmapped and can be found by the matching rules on the next
            // attempt.
            if (!dal.SetStoreRelations(db, relations, "")) {
                return null;
            }
            // Calling back through the relation lookup returns the same shape as the
            // already-mapped path, including the employee-derived branch, department and KTypeId.
            // The relation just saved lets the first query of that method match.
            return GetErpBtypeByEcShopUserId(db, config, shopId, order);
        }

        /// <summary>
        /// 插入往来单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="config"></param>
        /// <param name="order"></param>
        /// <param name="rtnStore"></param>
        /// <returns></returns>
        private StoreModel InsertBType(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // If no store was passed in, the store is fetched from the platform here. If that also
            // fails, the order's userCode and userName are used as the unit's code and name.
            if (rtnStore == null)
            {
                rtnStore = GetShopBTypeInfo(config, order);
            }

            // Gp_InsertB takes its arguments by position, and each @name in this text needs a
            // matching AddInParam below. The parameters are bound by name, so their AddInParam
            // order does not have to follow this list; LinkEMail1 is added last, for example.
            string sqlInsertBType = @"exec Gp_InsertB @Parid,@DbName,@UserCode,@FullName,@Name,@Area,
                         @TelAndAddress,@PostCode,@Person,@TaxNumber,@bankandacount,@Artotal00,@Aptotal00,@Comment,
                         @Client,@ARLimit,@ARLimitTime,@PaymentLTime,
                         @Tel1,@Tel2,@Tel3,@WWW,@Email,@Fax,@Bank,@BankName,@LinkMan1,@LinkSex1,@LinkBirthDay1,
                         @LinkJob1,@LinkCall1,@LinkTel1,@LinkMobile1,@LinkEMail1,@LinkPost1,@LinkAddress1,@LinkComment1,@LinkMan2,@LinkSex2,@LinkBirthDay2,
                         @LinkJob2,@LinkCall2,@LinkTel2,@LinkMobile2,@LinkEMail2,@LinkPost2,@LinkAddress2,
                         @LinkComment2,@CreateDate,@SaleZeKou,@BuyZeKou,@PyCode,@Price,@AreaTypeID,
                         @ifStype,@etypeid,@buyprice,@consignee,@consigneetel,@consigneeaddress,@valeditprice,@denominatedid,
                         @backlimitday,@backpercent,@cid,@pricetrackenable,@cqdays,@chkskmonthday,@skmonthday,
                         @chkfkmonthday,@fkmonthday, @dzdays,@dzwarningdays,@ckarlimittime,@ckpaymentltime,@fkcqdays,@fkdzdays,
                         @fkdzwarningdays,@iscarrier";
            // New units go under "00001", the customer branch used by the customer queries, unless
            // the shop's ParID extended config names another parent.
            string parID = "00001";
            RaldalinExtConfig extConfig = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.ParID.ToString());
            if (extConfig != null && !string.IsNullOrEmpty(extConfig.KeyValue))
            {
                parID = extConfig.KeyValue;
            }

            if (rtnStore ==null) {
                rtnStore = new StoreModel();
                rtnStore.storeNo = order.userCode;
                rtnStore.storeName = order.userName;
            }
            db.AddInParam("Parid", parID);
            db.AddInParam("DbName", "Btype");
            db.AddInParam("UserCode", rtnStore.storeNo);
            db.AddInParam("FullName", rtnStore.storeName);
            db.AddInParam("Name", "");
            db.AddInParam("Area", "");
            // Only the order's address and mobile, the store name and code and a pinyin code from
            // the user name carry real data. The other columns get fixed defaults. Client = 1
            // matches the client = 1 filter in the customer queries, so the new unit shows up
            // there.
            db.AddInParam("TelAndAddress", order.addAddr);
            db.AddInParam("PostCode", "");
            db.AddInParam("Person", "");
            db.AddInParam("TaxNumber", "");
            db.AddInParam("bankandacount", "");
            db.AddInParam("Artotal00", 0);
            db.AddInParam("Aptotal00", 0);
            db.AddInParam("Comment", "商城客户");
            db.AddInParam("Client", 1);
            db.AddInParam("ARLimit",null);
            db.AddInParam("ARLimitTime", 9999d);
            db.AddInParam("PaymentLTime", 9999d);
            db.AddInParam("Tel1", order.addMobile);
            db.AddInParam("Tel2", "");
            db.AddInParam("Tel3", "");
            db.AddInParam("WWW", "");
            db.AddInParam("Email", "");
            db.AddInParam("Fax", "");
            db.AddInParam("Bank", "");
            db.AddInParam("BankName", "");
            db.AddInParam("LinkMan1", null);
            db.AddInParam("LinkSex1", 1);
            db.AddInParam("LinkBirthDay1", "1980-01-01 00:00:00");
            db.AddInParam("LinkJob1", null);
            db.AddInParam("LinkCall1", null);
            db.AddInParam("LinkTel1", null);
            db.AddInParam("LinkMobile1", null);
            db.AddInParam("LinkPost1", null);
            db.AddInParam("LinkAddress1", null);
            db.AddInParam("LinkComment1", null);
            db.AddInParam("LinkMan2", null);
            db.AddInParam("LinkSex2", 1);
            db.AddInParam("LinkBirthDay2", "1980-01-01 00:00:00");
            db.AddInParam("LinkJob2", null);
            db.AddInParam("LinkCall2", null);
            db.AddInParam("LinkTel2", null);
            db.AddInParam("LinkMobile2", null);
            db.AddInParam("LinkEMail2", null);
            db.AddInParam("LinkPost2", null);
            db.AddInParam("LinkAddress2", null);
            db.AddInParam("LinkComment2", null);
            db.AddInParam("CreateDate", DateTime.Now);
            db.AddInParam("SaleZeKou", null);
            db.AddInParam("BuyZeKou", null);
            // PyCode is built from order.userName, not from rtnStore.storeName, so the pinyin
            // search code can differ from the stored full name when the two differ.
            db.AddInParam("PyCode", PinyinHelper.GetPYString(order.userName));
            db.AddInParam("Price", "0");
            db.AddInParam("AreaTypeID", "");
            db.AddInParam("ifStype", 1);
            db.AddInParam("etypeid", "");
            db.AddInParam("buyprice", "0");
            db.AddInParam("consignee",null);
            db.AddInParam("consigneetel", null);
            db.AddInParam("consigneeaddress", null);
            db.AddInParam("valeditprice", 0);
            db.AddInParam("denominatedid", "");
            db.AddInParam("backlimitday", 0);
            db.AddInParam("backpercent", 0);
            db.AddInParam("cid", null);
            db.AddInParam("pricetrackenable", 1);
            db.AddInParam("cqdays", null);
            db.AddInParam("chkskmonthday", 0);
            db.AddInParam("skmonthday", null);
            db.AddInParam("chkfkmonthday", 0);
            db.AddInParam("fkmonthday", null);
            db.AddInParam("dzdays", null);
            db.AddInParam("dzwarningdays", null);
            db.AddInParam("ckarlimittime", 1);
            db.AddInParam("ckpaymentltime", 1);
            db.AddInParam("fkcqdays", null);
            db.AddInParam("fkdzdays", null);
            db.AddInParam("fkdzwarningdays", null);
            db.AddInParam("iscarrier", 0);
            db.AddInParam("LinkEMail1", null);
            db.DestroyTransaction();
            db.ExecSQL(sqlInsertBType);
            //根据编码获取id
            string sqlBtype = @"SELECT * FROM BType where UserCode=@storeNo";
            db.AddInParam("storeNo", rtnStore.storeNo);
            DataRow dr = db.GetDataRow(sqlBtype);
            if (dr == null)
            {
                return null;
            }
            // storeID is filled with the unit's Bid as text. GetBtypeInfo copies it into Brec and
            // then into the relation's ErpBtypeID.
            rtnStore.storeID = dr["Bid"].ToString();
            return rtnStore;
        }


        /// <summary>
        /// Asks the platform API for the single store whose id is order.userID, with page 1 and
        /// page size 1. It returns null when the order has no user id or the API reports a negative
        /// code, and otherwise returns the first store, or null when the list is empty.
        /// </summary>
        private StoreModel GetShopBTypeInfo(RaldalinConfig config,OrderIndexResult order)
        {
            if (order.userID.IsNullOrEmpty()) {
                return null;
            }
            RaldalinServiceAPI api = new RaldalinServiceAPI(config.appSecret, config.AccessToken, config.shopID);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["storeId"] = order.userID;
            dic["page"] = "1";
            dic["pageSize"] = "1";
            CoreAPIResult<StoreResult> result = api.GetStoreList(dic);
            if (result.code < 0)
            {
                return null;
            }
            return result.result.storeList.FirstOrDefault();
        }

        /// <summary>
        /// Removes this shop's customer mappings whose ERP unit row no longer exists at all. A unit
        /// that is only soft-deleted (deleted = 1) still exists and keeps its mapping. The inner
        /// select scans mappings of every shop, and the outer shopId condition limits the delete to
        /// this shop.
        /// </summary>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db,int shopId)
        {
            string strSql =
                @"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc left join btype b on b.bid=qc.ErpBtypeID
                                          where b.bid is null) and shopId=" + shopId.ToString();
            db.ExecSQL(strSql);
        }

        /// <summary>
        /// 查询erp往来单位数据检查会员
        /// </summary>
        /// <param name="ErpCustomerNo">erp编码</param>
        /// <param name="ErpCustomerName">名称</param>
        /// <param name="shopID">店铺</param>
        /// <param name="pageCurrent">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="rowCount">总数</param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists this shop's mappings whose ERP unit still exists. Because the shop condition
            // sits in the join, mappings from other shops get a null b.Bid and are dropped by the
            // filter. The net effect is existing units mapped by this shop only.
            db.PageSize = pageSize;
            db.AddSelect("RaldalinCustomerRelations qc LEFT JOIN btype b on b.Bid=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "qc.ErpBtypeID");
            db.AddFilter("b.Bid is not null");
            db.ColumnNames = "b.Bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";
            db.AddWhereByTextBox("b.usercode", ErpCustomerNo);
            db.AddWhereByTextBox("b.fullname", ErpCustomerName);
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }
        /// <summary>
        /// 查询erp往来单位数据检查不存在的会员
        /// </summary>
        /// <param name="ErpCustomerNo">erp编码</param>
        /// <param name="ErpCustomerName">名称</param>
        /// <param name="ReasonType">切换标识(0或者空全部，1.已切换2.未切换)</param>
        /// <param name="shopID">店铺</param>
        /// <param name="pageCurrent">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="rowCount">总数</param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType is a comma list of codes. A "0" or an empty element selects every branch:
            // "" splits into one empty element, so an empty ReasonType means all reasons. Only the
            // branches for the listed codes are built, and they are joined with UNION ALL.
            string[] array = ReasonType.Split(',');
            bool isAll = (array.Length == 0 || array.Contains("0") || array.Contains(""));

            var sql = new StringBuilder();

            // Reason 1 lists leaf customer units in the "00001" branch with no mapping and no
            // failure record for this shop, whose user code is unique among such units. YsTotal
            // and YfTotal are the unit's summed receivable and payable amounts.
            if (isAll || array.Contains("1"))
            {
                sql.AppendFormat(
                    @" select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.tel1 as ErpBtypeTel,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
               --0 as YsTotal,0 as YfTotal,
                1 as Reason,0 as EcShopStoreID,'新增' as message,
                '' as Province,'' as city,'' as county,'' as address
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={0}
                --left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                --left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00001'
                and NOT EXISTS (select usercode from btype b1 where b1.deleted=0 and b1.sonnum=0 and LEFT(b1.parid,5)='00001' and b1.bid!=b.bid and b1.usercode=b.usercode)
                --and g1.usercode is null and g2.FullName is null
               ",
                shopID
                );
            }
            if (isAll || array.Contains("2"))
            {
                
                // Every branch must return the same columns in the same order, because they are
                // combined with UNION ALL. A column added to one branch must be added to all the
                // others, or the whole query fails.
                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                // Reason 2 lists mapped units whose current name or code differs from the copy
                // stored in the mapping. Units whose code or name is shared with another leaf unit
                // in the branch are left out through the g1 and g2 joins.
                sql.AppendFormat(
                    @" 
                --修改
                select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.tel1 as ErpBtypeTel,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
               -- 0 as YsTotal,0 as YfTotal,
                2 as Reason,qc.EcShopStoreID,'修改' as message,
                '' as Province,'' as city,'' as county,'' as address
                from btype b 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
               
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00001'
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo  
                -- or isnull((select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YsTotal,0) or 
                -- isnull((select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YfTotal,0)
                )
                and g1.usercode is null and g2.FullName is null
                ", shopID);
            }
            if (isAll || array.Contains("3"))
            {
                

                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                // A deleted customer is a mapping of this shop whose unit is gone, soft-deleted or has
                // left the "00001" branch, and that has no failure record.
                sql.AppendFormat(
                    @" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,
                '' as province,'' as city,'' as county,'' as address
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.bid and qc.shopID ={0} and LEFT(b.parid,5)='00001' and b.deleted=0
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.bid is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }
            if (isAll || array.Contains("4"))
            {


                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                // Reason 4 returns one row per duplicated user code. Its ErpBtypeID and name come
                // from an arbitrary unit with that code (top 1 over all units, deleted or not). No
                // shop id is involved, so this branch uses Append without formatting.
                sql.Append(
                    @" 
               --编号重复
                select(select top 1 b1.bid from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,
                '' as province,'' as city,'' as county,'' as address
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00001'  GROUP BY b.UserCode HAVING count(1) > 1");
            }
            if (isAll || array.Contains("5"))
            {


                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                // Reason 5 lists this shop's recorded failures. The where test on b.parid also
                // drops failures whose unit no longer exists, because LEFT of a null parid is
                // never "00001".
                sql.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,5 as Reason,
                0 as EcShopStoreID,qpf.message,
               '' as province,'' as city,'' as county,'' as address
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.bid
                 where  LEFT(b.parid,5)='00001'  and qpf.shopID={0} 
                ", shopID);
            }

            // The text is empty only when no listed code matches a branch. For example, ReasonType
            // "7" builds nothing and returns null with rowCount 0 instead of an empty list.
            if (string.IsNullOrEmpty(sql.ToString()))
            {
                rowCount = 0;
                return null;
            }

            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", sql.ToString()), "y.ErpBtypeID");
            // The reason filter is added only when every element is a non-empty digit string. For
            // example, "1,3" becomes "y.Reason in (1,3)". With "0,2" all branches are built but
            // the filter keeps only rows with reason 0 or 2, so only reason-2 rows come back.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType) && array.All(x => x.Length > 0 && x.All(char.IsDigit)))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName);
            }
            // Rows are ordered by reason code, so new units come first and failures last on each
            // page.
            db.SortColumnNames = "y.Reason asc";
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 查询erp往来单位数据
        /// </summary>
        /// <param name="ErpNo">erp编码</param>
        /// <param name="ErpName">名称</param>
        /// <param name="RelationsType">切换标识(1.已切换2.未切换)</param>
        /// <param name="shopID">店铺</param>
        /// <param name="pageCurrent">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="rowCount">总数</param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Same mapping list as for customers, but for suppliers. It is limited to the "00002"
            // branch, and unlike the customer list it has no client filter.
            db.PageSize = pageSize;
            db.AddSelect("btype b LEFT JOIN RaldalinSupplierRelations qc on b.bid=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "b.bid");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.bid as ErpBtypeID,
b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,qc.CreateTime,b.TelAndAddress Address,b.Comment Remark,b.Tel1 ErpBtypeTel";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName);
            }
            db.AddFilter("left(parid,5)='00002'");
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinSupplierRelations>();

        }
        /// <summary>
        /// 根据店铺的供应商信息查询erp往来单位
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            // Resolves a shop supplier id to its first mapped ERP unit, with the employee's branch
            // and that branch's default warehouse for this shop. It returns no denominatedid
            // column, unlike the customer lookup.
            string sqlBtype = @"
                select b.typeId as btypeid,b.UserCode as busercode,b.FullName as bfullname,b.sonnum as soncount,b.parid,b.Bid as Brec,b.EtypeID,e.StypeId,
                ISNULL((
                select top 1 k1.typeid
                from RaldalinStypeDefaultStock a1,stype s1,Stock k1 
                where a1.stypeId=s1.sid and a1.StockId=k1.kid and a1.shopId=@shopID and s1.typeid=e.stypeId),'') as KTypeId 
                from btype b
                left join employee e on e.typeId=b.etypeid where
                bid in (select top(1) ErpBtypeID from  RaldalinSupplierRelations where EcShopSupplierID =@userId and shopID=@shopID ); ";
            db.AddInParam("userId", supplierId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sqlBtype);
        }

        /// <summary>
        /// 删除供应商对应关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db,int shopId)
        {
            // Removes this shop's supplier mappings whose ERP unit row no longer exists, with the
            // same shape as the customer cleanup.
            string strSql =
                @"delete RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join btype b on b.bid=qc.ErpBtypeID
                                          where b.bid is null) and shopId=" + shopId.ToString();
            db.ExecSQL(strSql);
        }

        /// <summary>
        /// 查询erp往来单位数据
        /// </summary>
        /// <param name="ErpSupplierNo">erp编码</param>
        /// <param name="ErpSupplierName">名称</param>
        /// <param name="ReasonType">切换标识(1.已切换2.未切换)</param>
        /// <param name="shopID">店铺</param>
        /// <param name="pageCurrent">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="rowCount">总数</param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Supplier version of the difference list, in the "00002" branch. Reason 1 here also
            // excludes units with a duplicated name. Reason 2 also flags changed receivable or
            // payable totals against the totals stored on the mapping. Reason 4 adds a separate
            // branch for duplicated names. parName is the parent category's name.
            string[] array = ReasonType.Split(',');
            bool isAll = (array.Length == 0 || array.Contains("0") || array.Contains(""));

            var sql = new StringBuilder();

            if (isAll || array.Contains("1"))
            {
                sql.AppendFormat(
                    @" select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
                1 as Reason,0 as EcShopSupplierID,'新增' as message,b.TelAndAddress Address,b.Comment Remark,b.Tel1 ErpBtypeTel,isnull(bp.fullname,'') parName  
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.parid not in ('root','00000')  and b.parid = bp.typeId 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
               
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00002'
                 and g1.usercode is null and g2.FullName is null      
               ",
                shopID
                );
            }
            if (isAll || array.Contains("2"))
            {

                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                sql.AppendFormat(
                    @" 
                --修改
                select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message,b.TelAndAddress Address,b.Comment Remark,b.Tel1 ErpBtypeTel,isnull(bp.fullname,'') parName   
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.parid not in ('root','00000')  and b.parid = bp.typeId 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
               
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00002' 
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or 
                isnull((select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YsTotal,0) or 
                isnull((select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YfTotal,0))
                 and g1.usercode is null and g2.FullName is null", shopID);
            }
            if (isAll || array.Contains("3"))
            {
                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                // Reason 3 lists this shop's supplier mappings whose unit is missing, soft-deleted
                // or outside "00002", and that have no failure record. The columns come from the
                // mapping itself, because the unit row may not exist.
                sql.AppendFormat(
                    @" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message,b.TelAndAddress Address,b.Comment Remark,b.Tel1 ErpBtypeTel,'' parName  
                from RaldalinSupplierRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.bid and qc.shopID ={0} and LEFT(b.parid,5)='00002' and b.deleted=0
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.bid is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }
            if (isAll || array.Contains("4"))
            {

                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                // For suppliers, reason 4 covers both duplicated codes and duplicated names.
                sql.Append(
                    @" 
               --编号重复
                select(select top 1 b1.bid from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message,max(b.TelAndAddress) Address,max(b.Comment) Remark,max(b.Tel1) ErpBtypeTel ,'' parName 
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00002'  GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.bid from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message,max(b.TelAndAddress) Address,max(b.Comment) Remark,max(b.Tel1) ErpBtypeTel,'' parName  
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00002'  GROUP BY b.FullName HAVING count(1) > 1");
            }
            if (isAll || array.Contains("5"))
            {
                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                sql.AppendFormat(
                    @"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopSupplierID,qpf.message,b.TelAndAddress Address,b.Comment Remark,b.Tel1 ErpBtypeTel,isnull(bp.fullname,'') parName 
                 from RaldalinSupplierFail qpf
                 left join btype b on qpf.ErpBtypeID=b.bid 
                left join btype bp on bp.soncount > 0 and bp.parid not in ('root','00000')  and b.parid = bp.typeId 
                 where  LEFT(b.parid,5)='00002'  and qpf.shopID={0} 
                ", shopID);
            }

            if (string.IsNullOrEmpty(sql.ToString()))
            {
                rowCount = 0;
                return null;
            }


            // The paging, the reason filter and the text filters work as in GetCustomerCanNot. No
            // sort column is set for suppliers, so the order of rows within a page is left to the
            // paging layer.
            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", sql.ToString()), "y.ErpBtypeID");
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType) && array.All(x => x.Length > 0 && x.All(char.IsDigit)))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName);
            }
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinSupplierRelations>();
        }
        /// <summary>
        /// 查询erp往来单位数据检查可以使用的供应商
        /// </summary>
        /// <param name="ErpSupplierNo">erp编码</param>
        /// <param name="ErpSupplierName">名称</param>
        /// <param name="shopID">店铺</param>
        /// <param name="pageCurrent">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="rowCount">总数</param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists this shop's supplier mappings whose ERP unit still exists. Mappings of other
            // shops fail the shop condition in the join and are removed by the b.Bid not-null
            // filter.
            db.PageSize = pageSize;
            db.AddSelect("RaldalinSupplierRelations qc LEFT JOIN btype b on b.Bid=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "qc.ErpBtypeID");
            db.AddFilter("b.Bid is not null");
            db.ColumnNames = "b.Bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName ";
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpSupplierNo);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("b.fullname", ErpSupplierName);
            }
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// 查询erp职员对应关系
        /// </summary>
        /// <param name="ErpNo">erp编码</param>
        /// <param name="ErpName">名称</param>
        /// <param name="RelationsType">切换标识(1.已切换2.未切换)</param>
        /// <param name="shopID">店铺</param>
        /// <param name="pageCurrent">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="rowCount">总数</param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists leaf, non-deleted employees with this shop's employee mapping, if any. Unlike
            // the unit lists, there is no branch prefix, so the whole employee tree is searched.
            db.PageSize = pageSize;
            db.AddSelect("employee b LEFT JOIN RaldalinEmployeeRelations qc on b.eid=qc.ErpEtypeID and qc.shopID=" + shopID.ToString(), "b.eid");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopEmployeeID,qc.EcShopEmployeeNO,qc.EcShopEmployeeName,b.Eid as ErpEtypeID,
                               b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName);
            }
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinEmployeeRelations>();

        }
        /// <summary>
        /// 根据店铺的导购员ID查询Erp对应职员信息
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="EmployeeId"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {

            // Maps a shop employee id to the ERP employee through the first matching relation for
            // this shop. The result is null when the employee is unmapped.
            string sqlBtype = @"
                select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,Eid as Erec,DtypeID,StypeId
                from Employee where
                Eid in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeID =@EmployeeId and shopID=@shopID ); ";
            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sqlBtype);
        }


        /// <summary>
        /// 根据店铺的导购员ID查询Erp对应职员信息
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="EmployeeId"></param>
        /// <returns></returns>
        public override List<EtypeInfo> GetErpEtypeByEcShopEmployeeIdList(IDataBase db, int shopID, List<string> EmployeeIdList)
        {
            // The ids are joined into the IN list by ToJoinSqlString. The inner join drops ids
            // with no mapping, and each row carries EcShopEmployeeID so the caller can pair
            // results with its input list.
            string sqlBtype = $@"
                select raldalin.EcShopEmployeeID,typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,Eid as Erec,DtypeID,StypeId
                from Employee e
                inner join RaldalinEmployeeRelations raldalin on raldalin.shopID={shopID} and e.Eid=raldalin.ErpEtypeID
                where raldalin.EcShopEmployeeID in ({EmployeeIdList.ToJoinSqlString()})";
            return db.GetDataTable(sqlBtype).ToEntitiyList<EtypeInfo>();
        }

        /// <summary>
        /// 根据店铺的导购员编号查询Erp对应的职员
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="EmployeeId"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeNo(IDataBase db, int shopID, string ecEmpNo)
        {
            // Looks up by the shop-side employee number instead of the id and adds the branch name
            // and code. The first mapping found wins.
            string sqlBtype = @"
               select a.typeid as etypeid,a.usercode as eusercode,a.fullname as efullname,a.sonnum as soncount,a.parid,Eid as Erec,a.DtypeID,a.Department as DfullName,a.StypeId,s.FullName as StypeName,s.UserCode as StypeNo
                 from Employee a left join SType s on s.TypeId=a.STypeID where
                 a.Eid in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeNo=@EcShopEmployeeNo and shopID=@shopID ); ";
            db.AddInParam("EcShopEmployeeNo", ecEmpNo);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sqlBtype);
        }

        /// <summary>
        /// 查询erp职员数据检查不存在的员工
        /// </summary>
        /// <param name="ErpEmployeeNo">erp编码</param>
        /// <param name="ErpEmployeeName">名称</param>
        /// <param name="ReasonType">切换标识(0或者空全部，1.已切换2.未切换)</param>
        /// <param name="shopID">店铺</param>
        /// <param name="pageCurrent">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="rowCount">总数</param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Employee version of the difference list. Reasons 1 and 2 skip employees whose code
            // or name is duplicated among leaf employees. Reason 3 only catches mappings whose
            // employee row is gone entirely, because the join does not test deleted. Reason 4
            // covers duplicated codes and duplicated names.
            string[] array = ReasonType.Split(',');
            bool isAll = (array.Length == 0 || array.Contains("0") || array.Contains(""));

            var sql = new StringBuilder();

            if (isAll || array.Contains("1"))
            {
                sql.AppendFormat(
                    @" select b.eid as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,
                1 as Reason,0 as EcShopEmployeeID,'新增' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.eid and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.eid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpEtypeID is NULL  and qpf.ErpEtypeID is null
                and g1.usercode is null and g2.fullname is null
               ",
                shopID
                );
            }
            if (isAll || array.Contains("2"))
            {
                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                sql.AppendFormat(
                    @" 
                --修改
                select b.eid as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,
                2 as Reason,qc.EcShopEmployeeID,'修改' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.eid and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.eid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from Employee b where b.deleted=0 and b.sonnum=0 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpEtypeID is not NULL and qpf.ErpEtypeID is null
                and (b.FullName!= qc.ErpEtypeName Or b.UserCode!=qc.ErpEtypeNo)
                and g1.usercode is null and g2.fullname is null", shopID);

            }
            if (isAll || array.Contains("3"))
            {
                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                sql.AppendFormat(
                    @" 
                --删除
                select qc.ErpEtypeID,qc.ErpEtypeNo,qc.ErpEtypeName,3 as Reason,qc.EcShopEmployeeID,'删除' as message
                from RaldalinEmployeeRelations qc LEFT JOIN Employee b on qc.ErpEtypeID = b.eid and qc.shopID ={0} 
                left join raldalinEmployeeFail qpf on qpf.ErpEtypeID=qc.ErpEtypeID and qpf.shopID={0} 
                where b.eid is NULL and qpf.ErpEtypeID is null and qc.shopID ={0}", shopID);
            }

            if (isAll || array.Contains("4"))
            {

                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                sql.Append(
                    @" 
               --编号重复
                select(select top 1 b1.eid from Employee b1 where b1.UserCode = b.UserCode) as ErpEtypeID,
                b.UserCode as ErpEtypeNo,
                (select top 1 b1.fullname from Employee b1 where b1.UserCode = b.UserCode) as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'编号重复' as message
                 from Employee b
                where b.deleted = 0 and b.sonnum = 0   GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.eid from Employee b1 where b1.FullName = b.FullName) as ErpEtypeID,
                (select top 1 b1.UserCode from Employee b1 where b1.FullName = b.FullName) as ErpEtypeNo,
                b.FullName as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'名称重复' as message
                 from Employee b
                where b.deleted = 0 and b.sonnum = 0   GROUP BY b.FullName HAVING count(1) > 1");
            }
            if (isAll || array.Contains("5"))
            {

                if (sql.Length > 0)
                {
                    sql.AppendLine(" union ALL ");
                }
                // Failures are listed even when their employee row is gone. Those rows then carry
                // null code and name, because the join to Employee is left and has no further
                // condition.
                sql.AppendFormat(
                    @"
                 ---失败列表
                 select qpf.ErpEtypeID,b.UserCode as ErpEtypeNo,b.fullname as ErpEtypeName,5 as Reason,0 as EcShopEmployeeID,qpf.message
                 from RaldalinEmployeeFail qpf
                 left join Employee b on qpf.ErpEtypeID=b.eid
                 where  qpf.shopID={0} 
                ", shopID);
            }

            if (string.IsNullOrEmpty(sql.ToString()))
            {
                rowCount = 0;
                return null;
            }

            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", sql.ToString()), "y.ErpEtypeID");
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType) && array.All(x => x.Length > 0 && x.All(char.IsDigit)))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            // The text filters are queued without an emptiness check here, unlike the supplier
            // version. The behaviour on empty input is whatever AddWhereByTextBox does with an
            // empty value.
            db.AddWhereByTextBox("y.ErpEtypeNo", ErpEmployeeNo);
            db.AddWhereByTextBox("y.ErpEtypeName", ErpEmployeeName);
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinEmployeeRelations>();
        }
        /// <summary>
        /// 查询erp职员数据检查可以使用的职员
        /// </summary>
        /// <param name="ErpEmployeeNo">erp编码</param>
        /// <param name="ErpEmployeeName">名称</param>
        /// <param name="shopID">店铺</param>
        /// <param name="pageCurrent">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="rowCount">总数</param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Lists this shop's employee mappings whose ERP employee still exists. The shop
            // condition in the join combined with the not-null filter removes mappings of other
            // shops.
            db.PageSize = pageSize;
            db.AddSelect("RaldalinEmployeeRelations qc LEFT JOIN employee b on b.eid=qc.ErpEtypeID and qc.shopID=" + shopID.ToString(), "qc.ErpEtypeID");
            db.AddFilter("b.eid is not null");
            db.ColumnNames = "b.eid as ErpEtypeID,b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName ";
            db.AddWhereByTextBox("b.usercode", ErpEmployeeNo);
            db.AddWhereByTextBox("b.fullname", ErpEmployeeName);
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinEmployeeRelations>();
        }


        /// <summary>
        /// 查询erp往来单位数据
        /// </summary>
        /// <param name="ErpNo">erp编码</param>
        /// <param name="ErpName">名称</param>
        /// <param name="RelationsType">切换标识(1.已切换2.未切换)</param>
        /// <param name="shopID">店铺</param>
        /// <param name="pageCurrent">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="rowCount">总数</param>
        /// <returns></returns>
        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Same as the employee mapping list, but against RaldalinEmployeeSalesManRelations and
            // the sales staff columns.
            db.PageSize = pageSize;
            db.AddSelect("employee b LEFT JOIN RaldalinEmployeeSalesManRelations qc on b.eid=qc.ErpEtypeID and qc.shopID=" + shopID.ToString(), "b.eid");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if(RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopSalesManID,qc.EcShopSalesManNo,qc.EcShopSalesManName,b.Eid as ErpEtypeID,
                               b.usercode as ErpEtypeNo,b.fullname as ErpEtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.usercode", ErpNo);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.fullname", ErpName);
            }
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinEmployeeSalesManRelations>();

        }
        /// <summary>
        /// 根据店铺的导购员ID查询Erp对应职员信息
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="SalesManId"></param>
        /// <returns></returns>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            // Maps a shop sales staff id to the ERP employee and adds KTypeId, the default
            // warehouse set for the employee's branch in this shop, or '' when none exists.
            string sqlBtype = @"
                select typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,Eid as Erec ,DtypeID,stypeId,
                ISNULL((
                select top 1 k1.typeid
                from RaldalinStypeDefaultStock a1,stype s1,Stock k1 
                where a1.stypeId=s1.sid and a1.StockId=k1.kid and a1.shopId=@shopID and s1.typeid=e.stypeId),'') as KTypeId 
                from Employee e where
                Eid in (select top(1) ErpEtypeID from  RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID ); ";
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<EtypeInfo>(sqlBtype);
        }

        /// <summary>
        /// 根据店铺的导购员ID查询Erp对应职员信息
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="SalesManId"></param>
        /// <returns></returns>
        public override List<EtypeInfo> GetErpEtypeByEcShopSalesManIdList(IDataBase db, int shopID, List<string> SalesManIdList)
        {
            // EcShopSalesManID is aliased as EcShopEmployeeID so the rows bind to the same
            // EtypeInfo property that the employee list fills. Callers can then pair results with
            // their inputs in the same way.
            string sqlBtype = $@"
                select raldalin.EcShopSalesManID as EcShopEmployeeID,typeid as etypeid,usercode as eusercode,fullname as efullname,sonnum as soncount,parid,Eid as Erec ,DtypeID,stypeId,
                ISNULL((
                select top 1 k1.typeid
                from RaldalinStypeDefaultStock a1,stype s1,Stock k1 
                where a1.stypeId=s1.sid and a1.StockId=k1.kid and a1.shopId={shopID} and s1.typeid=e.stypeId),'') as KTypeId 
                from Employee e 
                inner join RaldalinEmployeeSalesManRelations raldalin on shopID={shopID} and raldalin.ErpEtypeID=e.Eid
                where raldalin.EcShopSalesManID in ({SalesManIdList.ToJoinSqlString()}); ";
            return db.GetDataTable(sqlBtype).ToEntitiyList<EtypeInfo>();
        }

        /// <summary>
        /// 根据编码查询STypeID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID">店铺Id</param>
        /// <param name="storageId">编码</param>
        /// <returns></returns>
        public override KtypeInfo GetErpStypeByEcShopStorageId(IDataBase db, int shopID, string storageId)
        {
            // Returns the ERP warehouse and its branch typeid for a shop storage id. The shop
            // condition sits in the join, and k.Kid IS NOT NULL removes relation rows from other
            // shops or rows pointing at a missing warehouse.
            string sqlKtype = @"
              SELECT k.Kid AS Krec,k.typeId AS KtypeID,k.UserCode AS KUserCode,k.FullName AS KFullName,e.TypeId AS StypeID 
                FROM RaldalinStorageRelations q
                LEFT JOIN  Stock k ON q.ErpStorageID=k.Kid AND q.shopID=@shopID
                LEFT JOIN SType e ON k.STypeID=e.TypeId
                WHERE k.Kid IS NOT NULL AND q.EcShopStorageID=@StorageId;";
            db.AddInParam("StorageId", storageId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<KtypeInfo>(sqlKtype);
        }

        /// <summary>
        /// 客户销售代表关系检查
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> GetErpCustomerSalesManRelations(IDataBase db,QueryParam.QueryPageParam param)
        {

            // Lists customer and sales staff pairs for this shop. It follows customer mapping,
            // then the ERP unit, then the unit's employee (btype.etypeid), then that employee's
            // sales staff mapping. All joins are inner, so a customer appears only when it is
            // mapped and its employee is also mapped as sales staff in the same shop.
            string sql = $@"select 
                                qcr.EcShopStoreID,qcr.EcShopStoreNo,qcr.EcShopStoreName,
                                 b.bId as ErpBtypeId,b.usercode as ErpBtypeNo,b.FullName as ErpBtypeName,
                                qesr.EcShopSalesManID AS EcShopEmployeeID,qesr.EcShopSalesManNo AS EcShopEmployeeNo,qesr.EcShopSalesManName AS EcShopEmployeeName,
                                e.eid as ErpEtypeId,e.usercode as ErpEtypeNo,e.FullName AS ErpEtypeName 
                                FROM  btype b 
                                INNER JOIN RaldalinCustomerRelations qcr ON qcr.ErpBtypeID=b.Bid AND qcr.shopId={param.shopId}
                                INNER JOIN employee e ON e.typeId=b.etypeid
                                INNER JOIN RaldalinEmployeeSalesManRelations qesr ON qesr.ErpEtypeID=e.Eid AND qesr.shopId={param.shopId}
                                WHERE b.deleted=0 AND b.sonnum=0  
                                ";
            db.PageSize = param.pageSize;
            // The inner query is wrapped as derived table a, with a.ErpEtypeId as the key.
            // ColumnNames "*" passes every aliased column through to the page. The row count and
            // page count returned by GetResultToTable are copied into the PageResult.
            db.AddSelect("( " + sql + ") a", "a.ErpEtypeId");
            db.ColumnNames = "*";
            int c = 0, pSize = 0;
            DataTable dt = db.GetResultToTable(param.pageIndex, out c, out pSize);
           return new PageResult<List<RaldalinCustomerSalesManRelationUploadLog>> {
                data = dt.ToEntitiyList<RaldalinCustomerSalesManRelationUploadLog>(),
                pageCount=pSize,
                pageSize=param.pageSize,
                rowCount=c
            };
        }
        /// <summary>
        /// 查询对应仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="kids"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            // Returns this shop's warehouse mappings for the given shop storage ids, with the ERP
            // typeid as ERPType and the default cargo type id as text. The where test
            // a.ErpStorageID = k.Kid drops mappings whose warehouse is missing, even though the
            // join is written as left.
            string idlsitStr = kids.ToJoinSqlString();
            string sql = $@"select 
                a.ErpStorageID,a.EcShopStorageID,a.ErpStorageName,a.ErpStorageNo,
                a.EcShopStorageName,a.EcShopStorageNo,k.typeId as ERPType,
               (select top 1 CONVERT(varchar,ID) from CargoType where KtypeID=k.typeId and deleted=0 and IsDefault=1) as cargoId
                from RaldalinStorageRelations  a
                left join stock k on a.ErpStorageID=k.Kid and shopID='{cfg.shopID}'
                where a.ErpStorageID=k.Kid and
                EcShopStorageID in({idlsitStr}) and shopID='{cfg.shopID}'";
            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }

        /// <summary>
        /// 根据仓库编码集合查询仓库资料
        /// </summary>
        /// <param name="db"></param>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public override List<KtypeInfo> GetKtypeInfoByUserCode(IDataBase db, List<string> userCode)
        {
            // Resolves a list of warehouse codes to leaf warehouses, with branch name and code and
            // the default cargo type id. Codes with no matching leaf warehouse are simply absent
            // from the result.
            string sql = $@"select a.StypeId,s.FullName as StypeName,s.UserCode as StypeNo,a.typeid as ktypeid,a.usercode as kusercode,a.fullname as kfullname,a.sonnum as soncount,a.parid,Kid as Krec,b.CargoID from stock a left join SType s on s.TypeId=a.STypeID left join CargoType b on a.typeId = b.KtypeID and b.IsDefault = 1 where a.UserCode in ({userCode.ToJoinSqlString()}) and a.sonnum=0";
            return db.GetEntityList<KtypeInfo>(sql);
        }

        /// <summary>
        /// 仓库Qct对应查询
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="storagNo"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcStoragNo(IDataBase db, int shopId, List<string> storagNo)
        {
            // Looks up this shop's warehouse mappings by shop-side storage number and enriches
            // them with the warehouse typeid, default cargo, branch id, name and code. The inner
            // join drops mappings whose warehouse no longer exists.
            string sql = $@"select a.*,b.typeId as ERPType,c.CargoID,b.StypeId,s.FullName as StypeName,s.UserCode as StypeNo 
                            from RaldalinStorageRelations a inner join Stock b on a.ErpStorageID=b.Kid left join SType s on s.TypeId=b.STypeID left join CargoType c on b.typeId = c.KtypeID and c.IsDefault = 1  where EcShopStorageNo in({storagNo.ToJoinSqlString()}) and shopID='{shopId}'";
            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }
        
        /// <summary>
        /// 查询对应会员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="userNo"></param>
        /// <returns></returns>
        public override RaldalinCustomerRelations GetRaldalinCustomerRelations(IDataBase db, int shopId, string userNo)
        {
            // Finds a unit mapped in this shop under the given number as either a customer or a
            // supplier. isnull prefers the customer mapping's fields when both exist. Here
            // ErpBtypeID is filled with btype.typeid, while the paged customer queries fill it
            // with the numeric bid.
            string sql = $@"select isnull(qc.ID,su.ID) as ID,isnull(qc.EcShopStoreID,su.EcShopSupplierID) as EcShopStoreID,isnull(qc.EcShopStoreNo,su.EcShopSupplierNo) as EcShopStoreNo,isnull(qc.EcShopStoreName,su.EcShopSupplierName) as EcShopStoreName,isnull(qc.CreateTime,su.CreateTime) as CreateTime ,b.typeId as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.denominatedid as ErpBtypeId2 from btype b LEFT JOIN RaldalinCustomerRelations qc on b.Bid=qc.ErpBtypeID and qc.shopID={shopId} LEFT JOIN RaldalinSupplierRelations su on b.Bid=su.ErpBtypeID and su.shopID={shopId}  where (qc.ecshopstoreno=@EcShopStoreNo or su.EcShopSupplierNo=@EcShopStoreNo)";
            db.AddInParam("EcShopStoreNo", userNo);
            return db.GetDataTable(sql).ToEntity<RaldalinCustomerRelations>();
        }
        /// <summary>
        /// 根据编码获得往来单位信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userNo"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserNo(IDataBase db, int shopID, string userNo) {
            // Looks up a unit directly by its ERP user code, without going through any mapping
            // table.
            string sql = "select typeid as btypeid,usercode as usercode,fullname as bfullname,sonnum as Soncount,parid,Bid as Brec,denominatedid as btypeid2 from btype where  usercode=@userNo";
            db.AddInParam("userNo", userNo);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// 获取省市列表
        /// </summary>
        /// <param name="parid">传入父ID，不传则取省级别</param>
        public override List<BtypeInfo> GetAreaList(IDataBase db, string parid)
        {
            // A missing parid defaults to "00000", which returns the top-level areas as the
            // existing comment describes. Area rows are returned in the unit DTO, and PkId is
            // placed in Brec.
            parid = parid.IsNullOrEmpty() ? "00000" : parid;
            db.AddInParam("parid", parid);
            string sql = @"select 
                                typeid as BtypeID,
                                usercode as BUserCode,
                                fullname as BFullName,
                                sonnum as Soncount,
                                ParID,
                                PkId as Brec 
                            from AreaType where deleted=0 and parid=@parid";
            return db.GetEntityList<BtypeInfo>(sql);
        }

    }
}
