/*
 * Reads master data (customers, products, warehouses, employees) from an ERP SQL Server database
 * and maps e-commerce shop identifiers to ERP records through per-shop relation tables. Most
 * lookups register named parameters on the caller's IDataBase with AddInParam and then run one
 * statement through GetEntity, GetEntityList or GetDataTable, so parameters must be added before
 * the executing call. Paged listings stage a derived table, filters, columns and sort on the same
 * db object and then call GetResultToTable, which returns the page plus row and page counts.
 * GetErpType chains several record lookups into one RaldalinConfigErp and gives up with null as
 * soon as any required record is missing or is a category node. The "CanNot" methods build UNION
 * ALL queries that sort ERP records into numbered reason groups for the sync screens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using System.Text;
using RALDALIN.Client.Model.APIResult;


namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    /// <summary>
    /// Overrides the base configuration type's lookups with queries against the btype, ptype, stock
    /// and employee tables and the Raldalin relation and failure tables.
    /// </summary>
    public class Config : Interface.IConfig
    {
        /// <summary>
        /// 获取账套信息
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Connects to the server's master database rather than an account database, with 30
            // passed as the final connection argument, because the account-set table lives there.
            var db = global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDataBase(global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            string sql = "select * from dbo.GraspcwZt;";
            DataTable dt = db.GetDataTable(sql);
            List<ZTModel> list = new List<ZTModel>();
            ZTModel model;
            // Each row becomes one ZTModel, with the dbname column as ZT and fullname as ZTName;
            // an empty table yields an empty list, not null.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                model = new ZTModel();
                model.ZT = dt.Rows[i]["dbname"].ToString();
                model.ZTName = dt.Rows[i]["fullname"].ToString();
                list.Add(model);
            }
            return list;
        }
        /// <summary>
        /// 获取客户信息List
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // Passes onlyType = false, so both leaf records and category nodes under the parent
            // are returned.
            return GetBtypeInfoListByParID(db, parid, false);
        }

        /// <summary>
        /// 获取客户信息List
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            // The parameter is registered before the SQL text is chosen; both branches below
            // reference the same @parid.
            db.AddInParam("parid", parid);
            //注： 客户档案中的编码应该为 00000 ,插入金蝶20130225
            string sql = "";
            // The root code "00000" gets the same query plus an extra parid!='0' condition; every
            // other parent code uses the plain parent match.
            if (parid != "00000")
            {
                sql = "select BtypeID,BUserCode,BFullName,bsonnum as Soncount,ParID,Brec from btype where   deleted=0   and parid=@parid";
            }
            else
            {
                sql = "select BtypeID,BUserCode,BFullName,bsonnum as Soncount,ParID,Brec from btype where   deleted=0   and parid=@parid and parid!='0'";
            }
            //是否只查询客户类别
            if (onlyType)
            {
                // bsonnum counts child records, so bsonnum>0 keeps only category nodes that have
                // children.
                sql += " and bsonnum>0 ";
            }
            // Columns are mapped to BtypeInfo by name, which is why bsonnum is aliased to
            // Soncount.
            return db.GetEntityList<BtypeInfo>(sql);
        }
        /// <summary>
        /// 获取客户信息对象
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            db.AddInParam("btypeid", btypeid);
            // No deleted filter here, so a soft-deleted customer is still found by its btypeid,
            // unlike the Brec lookup further down.
            string sql = "select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec from btype where btypeid=@btypeid";
            return db.GetEntity<BtypeInfo>(sql);
        }
        /// <summary>
        /// 获取商品信息List
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            // Passes onlyType = false, so both products and product categories under the parent
            // are returned.
            return GetPtypeInfoListByParID(db, parid, false);
        }
        /// <summary>
        /// 获取商品信息List
        /// </summary>
        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid, bool onlyType)
        {
            db.AddInParam("parid", parid);
            string sql = "";
            // Same root handling as the customer list: "00000" adds the parid!='0' condition.
            if (parid != "00000")
            {
                sql = "select PtypeID,PUserCode,PFullName,psonnum as Soncount,ParID,Prec from ptype where deleted=0 and parid=@parid";

            }
            else
            {
                sql = "select PtypeID,PUserCode,PFullName,psonnum as Soncount,ParID,Prec from ptype where deleted=0 and parid=@parid and parid!='0'";

            }
            //是否只查询商品分类
            if (onlyType)
            {
                // Restricts the result to product categories, meaning rows that have at least one
                // child (psonnum>0).
                sql += " and psonnum>0";
            }
            return db.GetEntityList<PtypeInfo>(sql);
        }
        /// <summary>
        /// 获取商品信息对象
        /// </summary>
        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            // No deleted filter, so soft-deleted products are still returned when looked up by
            // ptypeid.
            string sql = "select Ptypeid,Pusercode,Pfullname,psonnum as Soncount,parid,Prec from Ptype where ptypeid=@ptypeid";
            return db.GetEntity<PtypeInfo>(sql);
        }
        /// <summary>
        /// 获取仓库信息List
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            string sql = "";

            // Warehouses use the same root rule as customers and products but have no onlyType
            // variant.
            if (parid != "00000")
            {
                sql = "select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock where   deleted=0   and parid=@parid";
            }
            else
            {
                sql = "select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock where   deleted=0   and parid=@parid  and parid!='0'";
            }
            return db.GetEntityList<KtypeInfo>(sql);
        }
        /// <summary>
        /// 获取仓库信息对象
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            // Looks up by ktypeid without a deleted filter.
            string sql = "select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock where ktypeid=@ktypeid";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// 根据关联表中平台仓库id获取ERP的仓库信息
        /// </summary>
        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            db.AddInParam("StorageId", StorageId);
            db.AddInParam("shopID", shopID);
            // The subquery takes top(1) ErpStorageID for the shop and platform storage id and
            // matches it against stock.Krec, so at most one relation row decides the warehouse.
            // The stock row itself is not filtered on deleted.
            string sql = @"select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock 
                      where Krec in(select top(1) ErpStorageID from  RaldalinStorageRelations where EcShopStorageID =@StorageId and shopID=@shopID)  ";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// 获取职员信息List
        /// </summary>    
        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            db.AddInParam("parid", parid);
            //注： 职员档案中的编码应该为 00000 ,插入金蝶20130225
            string sql = "";
            if (parid != "00000")
            {
                // Same parent-based listing as the other archives, applied to the employee table
                // with esonnum as the child count.
                sql = "select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec from employee where   deleted=0   and parid=@parid";
            }
            else
            {
                sql = "select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec from employee where   deleted=0   and parid=@parid and  parid!='0'";
            }
            return db.GetEntityList<EtypeInfo>(sql);
        }
        /// <summary>
        /// 获取职员信息对象
        /// </summary>      
        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            db.AddInParam("etypeid", etypeid);
            // Looks up by etypeid without a deleted filter.
            string sql = "select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec from employee where etypeid=@etypeid";
            return db.GetEntity<EtypeInfo>(sql);
        }
        /// <summary>
        /// 获取职员信息对象
        /// </summary>        
        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            db.AddInParam("erec", erec);
            // Unlike the etypeid lookup, this one requires deleted=0, so a soft-deleted employee
            // is not found by its record id; GetErpType relies on this lookup.
            string sql = "select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec from employee where erec=@erec and deleted=0";
            return db.GetEntity<EtypeInfo>(sql);
        }
        /// <summary>
        /// 获取仓库信息对象
        /// </summary>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            db.AddInParam("krec", krec);
            // Requires deleted=0, so GetErpType cannot resolve a soft-deleted warehouse.
            string sql = "select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec from stock where krec=@krec and deleted=0";
            return db.GetEntity<KtypeInfo>(sql);
        }

        /// <summary>
        /// 获取客户信息对象
        /// </summary>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            db.AddInParam("brec", brec);
            // Requires deleted=0; GetErpType uses this to resolve the configured customer.
            string sql = "select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec from btype where brec=@brec and deleted=0 ";
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 获取商品信息对象
        /// </summary>
        /// <returns></returns>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            db.AddInParam("prec", prec);
            // Adds ErpKWIds from RaldalinProductRelations, joined on the product record id only,
            // with no shop condition; a product with no relation row still returns with ErpKWIds
            // null because of the left join.
            string sql = @"select 
                                a.ptypeid,a.pusercode,a.pfullname,a.psonnum as Soncount,a.parid,a.prec,
                                b.ErpKWIds 
                        from ptype a 
                        left join RaldalinProductRelations b on a.prec=b.ErpProductId
                        where a.prec=@prec and a.deleted=0";
            return db.GetEntity<PtypeInfo>(sql);
        }

        /// <summary>
        /// 1.3.2新增，获取货位号改为多货位号多条
        /// </summary>
        /// <param name="db"></param>
        /// <param name="prec"></param>
        /// <returns></returns>
        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, int shopId, string prec)
        {
            // This overload is shop-aware and takes ErpKWIds from the product's location detail
            // rows instead of from the relation table.
            db.AddInParam("shopId", shopId);
            db.AddInParam("prec", prec);
            // For each product the inner FOR XML PATH('') query concatenates ','+kwrec for every
            // location row, ordered by kwrec, and STUFF(...,1,1,'') removes the leading comma. For
            // example, location records 3 and 7 give ",3,7" and then "3,7". A product with no
            // location rows gets NULL. Only rows with deleted=0 and the given prec are returned.
            string sql = @"select 
                            a.ptypeid,a.pusercode,a.pfullname,a.psonnum as Soncount,a.parid,a.prec,
                            temp.kwids as ErpKWIds 
                        from ptype a 
                        left join RaldalinProductRelations b on a.prec=b.ErpProductId and b.ShopId=@shopId
                        left join 
                        (
                            select stuff(
		                                (
			                                select ','+convert(varchar,b.kwrec) 
			                                FROM kwdetail a 
			                                inner join kwtype b on a.KWtypeid=b.kwtypeid   
			                                WHERE ptypeId = p.ptypeId and a.KWtypeid=b.kwtypeid 
			                                order by b.kwrec 
			                                for xml path('')
		                                ),1,1,'') as kwids ,
		                                p.prec
                            from ptype p
                        ) temp on a.prec=temp.prec
                        where a.prec=@prec and a.deleted=0";
            return db.GetEntity<PtypeInfo>(sql);
        }


        /// <summary>
        /// 获取部门档案List
        /// </summary>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            // Returns null for every input, so callers of the department and settlement-type
            // lookups must accept null; GetErpType fills DTypeId and STypeId with fixed values
            // instead of calling these.
            return null;
        }
        /// <summary>
        /// 获取部门档案对象
        /// </summary>
        /// <returns></returns>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string parid)
        {
            return null;
        }

        /// <summary>
        /// 获取部门档案对象
        /// </summary>
        /// <returns></returns>
        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            return null;
        }

        /// <summary>
        /// 获取结算方式档案List
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }
        /// <summary>
        /// 获取结算方式档案对象
        /// </summary>
        /// <returns></returns>
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid)
        {
            return null;
        }

        /// <summary>
        /// 获取结算方式档案对象
        /// </summary>
        /// <returns></returns>
        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            return null;
        }



        /// <summary>
        /// 根据匹配关系 转换为 基础档案数据结构 RaldalinConfigErp
        /// </summary>      
        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            // Required records are resolved in a fixed order: customer, warehouse, employee, then
            // the optional freight product and platform account. The first failure returns null,
            // so a partly filled object is never returned.
            RaldalinConfigErp m = new RaldalinConfigErp();
            ///Btype BtypeInfo 
            var btype = GetBtypeInfoByBrec(db, cfg.Brec);
            // Soncount is the child count, so a configured Brec that points at a customer group
            // (for example Soncount 3) is rejected and the whole mapping returns null.
            if (btype == null || btype.Soncount != 0)//客户档中不显示明细记录
                return null;
            m.BTypeId = btype.BtypeID;

            ////Ktype  KtypeInfo 
            var ktype = GetKtypeInfoByKrec(db, cfg.Krec);
            // The warehouse must exist, must not be soft-deleted, and must be a leaf with no child
            // warehouses.
            if (ktype == null || ktype.Soncount != 0)//仓库档中不显示明细记录
                return null;
            m.KTypeId = ktype.KtypeID;

            /// Etype EtypeInfo  kuaiji 职员档              
            var etype = GetEmployeeInfoByErec(db, cfg.Erec);
            // The employee must be a non-deleted leaf, by the same rule as the customer and
            // warehouse.
            if (etype == null || etype.Soncount != 0)//职员档中不显示明细记录
                return null;
            m.ETypeId = etype.EtypeID;

            /// 运费类商品
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                // Uses the shop-independent product overload, which checks only that the product
                // exists and is not deleted; freight products may be categories because Soncount
                // is not tested.
                var ptype = GetPtypeInfoByPrec(db, cfg.extCfg.dlyFeePrec);
                if (ptype == null)
                    return null;
                m.DlyFeePTypeId = ptype.PtypeID;
            }
            else
                m.DlyFeePTypeId = "";

            //与平台通迅ID
            if (cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                // Finds the ExtInfo entry whose KeyWord equals the name of
                // EnumIdentification.SendShopSell; only that entry's KeyValue is used as the
                // platform account id.
                var telecomIdItem = cfg.ExtInfo.Find(p => p.KeyWord == EnumIdentification.SendShopSell.ToString());
                if (telecomIdItem != null && !string.IsNullOrEmpty(telecomIdItem.KeyValue))
                {
                    // The account lookup implementation is chosen per shop through SyncFactory
                    // using the shop id as a string. A missing account gives an empty AtypeId
                    // rather than a null result. When no matching ExtInfo entry exists, AtypeId
                    // keeps whatever the new object holds.
                    var atype = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, telecomIdItem.KeyValue);
                    m.AtypeId = atype != null ? atype.aTypeId : "";
                }
            }
            // Department is always blank and the settlement type is always "00001", whatever the
            // configuration says.
            m.DTypeId = "";
            m.STypeId = "00001";

            return m;
        }

      

        #region 客户对照
        /// <summary>
        /// 获取客户对照
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo"></param>
        /// <param name="ErpName"></param>
        /// <param name="RelationsType"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The keys must match the names GetProductWhereByDcWhere looks up. No ParID key is
            // added here, so the prefix filter is never applied from this overload.
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("ErpNo", ErpNo);
            dicWhere.Add("ErpName", ErpName);
            dicWhere.Add("RelationsType", RelationsType);

            QueryPageParam query = new QueryPageParam
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            // The QueryPageParam overload writes the total row count back into query, which is
            // then copied to the out parameter.
            var list = GetRaldalinCustomerRelations(db, query);
            rowCount = query.rowCount;
            return list;
        }

        /// <summary>
        /// 获取关联客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // Builds the condition fragment first, because it registers the LIKE parameters on db
            // that the paged query will use. The fragment starts with " and " and is appended
            // after the fixed conditions.
            string sql = GetProductWhereByDcWhere(db, query.dicWhere);

            // Lists every non-deleted leaf customer, left-joined to this shop's relation rows, so
            // unrelated customers appear with null relation columns. The shop id is an int and is
            // formatted straight into the text.
            string select = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.brec as ErpBtypeID,
                                b.busercode as ErpBtypeNo,
                                b.bfullname as ErpBtypeName,
                                qc.CreateTime
                            from btype b 
                            LEFT JOIN RaldalinCustomerRelations qc on b.brec=qc.ErpBtypeID and qc.shopID={0}
                            where deleted=0 and bsonnum=0 {1}", query.shopId, sql);

            // The whole query is wrapped as derived table y and handed to the paging helper
            // together with the y.ErpBtypeID column.
            db.AddSelect("(" + select + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int pageCount;
            int rowCount;
            // Returns only the requested page; the total rows and pages come back through the out
            // arguments.
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            // The counts are stored on query so that the caller (including the out-parameter
            // overload) can read them after the call.
            query.rowCount = rowCount;
            query.pageCount = pageCount;

            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// 根据查询条件获取sql查询
        /// </summary>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no conditions, so the caller's query returns every
            // leaf customer.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            // The fragment relies on the caller's aliases b for btype and qc for the relation
            // table.
            string ErpNo, ErpName, RelationsType, ParID;
            StringBuilder sb = new StringBuilder();
            //根据ERP编号查询
            if (dicWhere.TryGetValue("ErpNo", out ErpNo) && !string.IsNullOrWhiteSpace(ErpNo))
            {
                // Wraps the value in % for a contains match: "A1" becomes "%A1%", which matches
                // codes such as "XA10".
                db.AddInParam("ErpNo", "%" + ErpNo + "%");
                sb.Append(" and b.busercode like @ErpNo");
            }
            //根据ERP名称查询
            if (dicWhere.TryGetValue("ErpName", out ErpName) && !string.IsNullOrWhiteSpace(ErpName))
            {
                db.AddInParam("ErpName", "%" + ErpName + "%");
                sb.Append(" and b.bfullname like @ErpName");
            }
            //根据状态查询
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // "1" keeps customers that already have a relation for the shop and "2" keeps
                // those without one; any other value adds no condition.
                switch (RelationsType)
                {
                    case "1":
                        sb.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        sb.Append(" and qc.ID is null");
                        break;
                    default:
                        break;
                }
            }
            //根据左分组查询
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                // Matches by prefix, cutting b.parid to the length of the given value. ParID
                // "00001" gives left(b.parid,5)=@ParID, which selects children of that node and of
                // any node whose code starts with it. Only the integer length is formatted into
                // the text; the value itself stays a parameter.
                sb.Append(string.Format(" and left(b.parid,{0})=@ParID", ParID.Length));
            }
            return sb.ToString();
        }


        /// <summary>
        /// 获取关联客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpNo"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            // Always fetches page 1 with 10 rows and discards the counts; the result is meant as a
            // small lookup by exact code.
            int pageIndex = 1;
            int pageSize = 10;
            int rowCount;
            int pageCount;
            db.PageSize = pageSize;
            // The shop id sits in the join condition, so every non-deleted leaf customer is listed
            // and relation columns are filled only for this shop.
            db.AddSelect("btype b LEFT JOIN RaldalinCustomerRelations qc on b.brec=qc.ErpBtypeID and qc.shopID=" + shopId.ToString(), "b.brec");
            db.AddFilter("deleted=0");
            db.AddFilter("bsonnum=0");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.brec as ErpBtypeID,
            b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,qc.CreateTime";
            // Equal is passed as the operator, so this is an exact code match rather than the
            // contains match used by the listing screens.
            db.AddWhereByTextBox("b.busercode", erpNo, QueryOperator.Equal);

            DataTable dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);

            return dt.ToEntitiyList<RaldalinCustomerRelations>();

        }

        /// <summary>
        /// 获取客户信息
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Returns the ERP customer linked to the platform user through the first relation row
            // for the shop. Definput is mapped to EtypeID so the caller also gets the customer's
            // default employee.
            string sql = @"  
                    select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec,Definput as EtypeID   from btype where brec in (
                   select top(1) ErpBtypeID from RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";
            // Parameters are added after the SQL text is built but before GetDataTable runs it,
            // which is all the order that matters here.
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, OrderIndexResult order)
        {
            // Of the configuration and the order, only order.userID is used.
            BtypeInfo b = GetErpBtypeByEcShopUserId(db, shopId, order.userID);

            return b;
        }

        /// <summary>
        /// 获取erp中已经删除客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
            //联邦，erp被删除
            string deleteSql = @"delete RaldalinCustomerRelations where ID in 
                                         (select qc.ID from RaldalinCustomerRelations qc left join btype b on b.brec=qc.ErpBtypeID
                                          where b.brec is null) and shopId=" + shopId.ToString();
            db.ExecSQL(deleteSql);
        }
        #endregion

        #region 客户对照拉取，处理文件
        /// <summary>
        /// erp已对照客户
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
            db.PageSize = pageSize;
            // Because qc.shopID is part of the join condition, relation rows from other shops get
            // null b columns and the b.brec filter below drops them. The result is the relations
            // of this shop whose ERP customer still exists.
            db.AddSelect("RaldalinCustomerRelations qc LEFT JOIN btype b on b.brec=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "qc.ErpBtypeID");
            db.AddFilter("b.brec is not null");

            db.ColumnNames = @"b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName ";
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                // Code and name filters are added only when supplied and use a LIKE match.
                db.AddWhereByTextBox("b.busercode", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("b.bfullname", ErpCustomerName, QueryOperator.Like);
            }
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// erp未对照客户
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
            // ReasonType must not be null because Split is called on it directly. "" or any list
            // containing "0" selects every reason; "1,3", for example, builds only the new and
            // deleted branches.
            string[] reasons = ReasonType.Split(',');
            bool isReasonAll = reasons.Length == 0 || reasons.Contains("0") || reasons.Contains("");
            var sb = new StringBuilder();
            // Reason 1 (new): active, non-stopped leaf customers with no relation and no failure
            // record for this shop, and whose code no other active leaf shares. Customers with
            // duplicate codes are reported under reason 4 instead.
            if (isReasonAll || reasons.Contains("1"))
            {
                sb.AppendFormat(@" select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.moPhone as ErpBtypeTel,b.ARTotal as YsTotal,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={0}
                where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
               ", shopID);
            }
            // Reason 2 (changed): related, not failed, still active, and with name, code,
            // receivable total or payable total different from the values stored on the relation.
            // Null totals compare as 0 on both sides.
            if (isReasonAll || reasons.Contains("2"))
            {
                // Every branch must return the same columns in the same order for UNION ALL; a
                // column added to one branch has to be added to all five.
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                sb.AppendFormat(@" 
                --修改 
                 select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                 b.moPhone as ErpBtypeTel,b.ARTotal as YsTotal,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                 left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={0}
                 where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.bFullName!= qc.ErpBtypeName Or b.bUserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0) )
                 and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
                ", shopID);
            }
            // Reason 3 (deleted): this shop's relations whose customer is gone or soft-deleted.
            // Code and name come from the relation row because the btype row may be missing.
            if (isReasonAll || reasons.Contains("3"))
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                sb.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from RaldalinCustomerRelations qc 
                LEFT JOIN btype b on qc.ErpBtypeID = b.brec  and  b.deleted=0  and qc.shopID ={0} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.brec is NULL and qpf.ErpBtypeID is  null and qc.shopID ={0}", shopID);
            }
            // Reason 4 lists duplicated codes and duplicated names among active leaf customers. It
            // does not depend on the shop, so it uses Append without formatting, and it shows one
            // representative record chosen by top 1 for each duplicated value.
            if (isReasonAll || reasons.Contains("4"))
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                sb.Append(@" 
               --编号重复
                select(select top 1 b1.brec from btype b1 where b1.bUserCode = b.bUserCode) as ErpBtypeID,
                b.BUserCode as ErpBtypeNo,
                (select top 1 b1.bfullname from btype b1 where b1.bUserCode = b.bUserCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0 GROUP BY b.bUserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.brec from btype b1 where b1.bFullName = b.bFullName) as ErpBtypeID,
                (select top 1 b1.bUserCode from btype b1 where b1.bFullName = b.bFullName) as ErpBtypeNo,
                b.bFullName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0 GROUP BY b.bFullName HAVING count(1) > 1");
            }
            // Reason 5 lists this shop's failure records with their stored message. Code and name
            // come from btype and are null when the customer no longer exists.
            if (isReasonAll || reasons.Contains("5"))
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.bUserCode as ErpBtypeNo,b.bfullname as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.brec 
                 where qpf.shopID={0}
                ", shopID);
            }
            // Reached only when no known reason was requested, for example ReasonType "9"; the
            // method then returns null with rowCount 0 instead of an empty list.
            if (string.IsNullOrEmpty(sb.ToString())) { rowCount = 0; return null; }
            db.PageSize = pageSize;
            // The union is wrapped as derived table y so the code and name filters and the sort
            // can apply across all reason groups.
            db.AddSelect(string.Format("({0}) y", sb.ToString()), "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Sorting by Reason groups new customers first and failures last within the paged
            // result.
            db.SortColumnNames = "y.Reason asc";
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }
        #endregion

        #region 供应商对照
        /// <summary>
        /// 获取供应商对照
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo"></param>
        /// <param name="ErpName"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // Every non-deleted leaf btype row is listed against this shop's supplier relations;
            // suppliers share the btype table with customers.
            db.AddSelect("btype b LEFT JOIN RaldalinSupplierRelations qc on b.brec=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "b.brec");
            db.AddFilter("deleted=0");
            db.AddFilter("bsonnum=0");
            // "1" keeps suppliers that already have a relation and "2" keeps those without one;
            // any other value shows both.
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopSupplierID,qc.EcShopSupplierNo,qc.EcShopSupplierName,b.brec as ErpBtypeID,
b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,qc.CreateTime";
            // The code and name filters are added unconditionally, unlike the customer listing, so
            // how empty input behaves depends on AddWhereByTextBox.
            db.AddWhereByTextBox("b.busercode", ErpNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.bfullname", ErpName, QueryOperator.Like);
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }

        /// <summary>
        /// 获取供应商信息
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            // Same lookup as the customer version but against RaldalinSupplierRelations, and
            // without the default employee column.
            string sql = @"  
                    select btypeid,busercode,bfullname,bsonnum as Soncount,parid,Brec from btype where brec in (
                   select top(1) ErpBtypeID from RaldalinSupplierRelations where EcShopSupplierID=@userid  and shopID=@shopID
                ) ";
            db.AddInParam("userid", supplierId);
            db.AddInParam("shopID", shopID);
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        /// <summary>
        /// 获取erp中已经删除供应商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            //联邦，erp被删除
            string deleteSql = @"delete RaldalinSupplierRelations where ID in 
                                         (select qc.ID from RaldalinSupplierRelations qc left join btype b on b.brec=qc.ErpBtypeID
                                          where b.brec is null) and shopId=" + shopId.ToString();
            db.ExecSQL(deleteSql);
        }
        #endregion

        #region 供应商对照拉取，处理文件
        /// <summary>
        /// erp已处理供应商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpSupplierNo"></param>
        /// <param name="ErpSupplierName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The same reason-code parsing as the customer version: "" or any list containing "0"
            // builds every branch.
            string[] reasons = ReasonType.Split(',');
            bool isReasonAll = reasons.Length == 0 || reasons.Contains("0") || reasons.Contains("");
            var sb = new StringBuilder();
            // Unlike customers, new and changed suppliers must have both a unique code and a
            // unique full name among active leaves, and the isStop flag is not checked.
            if (isReasonAll || reasons.Contains("1"))
            {
                sb.AppendFormat(@" select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.ARTotal as YsTotal,b.APTotal as YfTotal,
                1 as Reason,0 as EcShopSupplierID,'新增' as message
                from btype b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={0}
                where b.deleted=0 and b.bsonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null 
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
				and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and bfullname=b.bfullname and b.brec!=brec )
               ", shopID);
            }
            if (isReasonAll || reasons.Contains("2"))
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                // Changed means the name, code or either total differs from the relation row, with
                // null totals treated as 0.
                sb.AppendFormat(@" 
                --修改
                select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.ARTotal as YsTotal,b.APTotal as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message
                from btype b 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={0} 
                where b.deleted=0 and b.bsonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null  
                and (b.bfullname!= qc.ErpBtypeName Or b.busercode!=qc.ErpBtypeNo or  isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
				and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and bfullname=b.bfullname and b.brec!=brec )

                ", shopID);
            }
            if (isReasonAll || reasons.Contains("3"))
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                // Supplier relations whose btype row is gone or soft-deleted, reported with the
                // values stored on the relation.
                sb.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message
                from RaldalinSupplierRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.brec  and  b.deleted=0 and qc.shopID ={0} 
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.brec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }
            if (isReasonAll || reasons.Contains("4"))
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                // Duplicated codes and names among active leaf btype rows, not tied to the shop,
                // with one representative record per value.
                sb.Append(@" 
               --编号重复
                select(select top 1 b1.brec from btype b1 where b1.busercode = b.busercode) as ErpBtypeID,
                b.busercode as ErpBtypeNo,
                (select top 1 b1.bfullname from btype b1 where b1.busercode = b.busercode) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0  GROUP BY b.busercode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.brec from btype b1 where b1.bFullName = b.bfullname) as ErpBtypeID,
                (select top 1 b1.busercode from btype b1 where b1.bFullName = b.bfullname) as ErpBtypeNo,
                b.bfullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0 GROUP BY b.bfullname HAVING count(1) > 1");
            }
            if (isReasonAll || reasons.Contains("5"))
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                // This shop's supplier failure records; code and name are null when the btype row
                // no longer exists.
                sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopSupplierID,qpf.message
                 from RaldalinSupplierFail qpf
                 left join btype b on qpf.ErpBtypeID=b.brec
                 where   qpf.shopID={0} 
                ", shopID);
            }
            // An empty union, such as for ReasonType "7", returns null with rowCount 0.
            if (string.IsNullOrEmpty(sb.ToString())) { rowCount = 0; return null; }
            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", sb.ToString()), "y.ErpBtypeID");
            // Also filters y by the raw reason list, so "1,3" becomes y.Reason in (1,3). With
            // "0,1" every branch is built, but only reason-1 rows pass, because no branch produces
            // Reason 0.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName, QueryOperator.Like);
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }


        /// <summary>
        /// erp已对照供应商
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
            db.PageSize = pageSize;
            // The shop id in the join condition plus the b.brec filter limits the result to this
            // shop's relations whose btype row still exists.
            db.AddSelect("RaldalinSupplierRelations qc LEFT JOIN btype b on b.brec=qc.ErpBtypeID and qc.shopID=" + shopID.ToString(), "qc.ErpBtypeID");
            db.AddFilter("b.brec is not null");

            db.ColumnNames = @"b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName ";
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("b.busercode", ErpSupplierNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("b.bfullname", ErpSupplierName, QueryOperator.Like);
            }
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinSupplierRelations>();
        }
        #endregion



        #region 职员对照
        /// <summary>
        /// 获取职员对照
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo"></param>
        /// <param name="ErpName"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // Lists non-deleted leaf employees keyed by ERec, with this shop's relation columns
            // filled when a relation exists.
            db.AddSelect("employee b LEFT JOIN RaldalinEmployeeRelations qc on b.ERec=qc.ErpEtypeID and qc.shopID=" + shopID.ToString(), "b.erec");
            db.AddFilter("deleted=0");
            db.AddFilter("esonnum=0");
            // "1" keeps employees that already have a relation, "2" keeps those without; anything
            // else shows both.
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopEmployeeID,qc.EcShopEmployeeNO,qc.EcShopEmployeeName,b.Erec as ErpEtypeID,
                               b.eusercode as ErpEtypeNo,b.efullname as ErpEtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.eusercode", ErpNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.efullname", ErpName, QueryOperator.Like);
            }
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);

            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// 获取职员信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="EmployeeId"></param>
        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            // Resolves the ERP employee from the first relation row for the platform employee and
            // shop, and maps Department to DtypeID for the caller.
            string sql = @"
                select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec,Department as DtypeID
                from Employee where
                Erec in (select top(1) ErpEtypeID from  RaldalinEmployeeRelations where EcShopEmployeeID =@EmployeeId and shopID=@shopID ); ";
            db.AddInParam("EmployeeId", EmployeeId);
            db.AddInParam("shopID", shopID);

            return db.GetEntity<EtypeInfo>(sql);
        }
        #endregion

        #region 职员对照拉取，处理文件
        /// <summary>
        /// erp已处理职员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpEmployeeNo"></param>
        /// <param name="ErpEmployeeName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Same reason parsing as the customer and supplier versions; ReasonType must not be
            // null.
            string[] reasons = ReasonType.Split(',');
            bool isReasonAll = reasons.Length == 0 || reasons.Contains("0") || reasons.Contains("");
            var sb = new StringBuilder();
            if (isReasonAll || reasons.Contains("1"))
            {
                // Here duplicates are excluded through the grouped derived tables g1 (codes) and
                // g2 (names), which join only when a value occurs more than once. g1.eusercode is
                // null and g2.efullname is null mean both code and name are unique.
                sb.AppendFormat(@" select b.eRec as ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName,
                1 as Reason,0 as EcShopEmployeeID,'新增' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.eRec and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.eRec and qpf.shopID={0} 
                left join (select eusercode,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eusercode) g1 on g1.eusercode=b.eusercode and g1.num>1
                left join (select eFullName,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eFullName) g2 on g2.eFullName=b.eFullName and g2.num>1
                where b.deleted=0 and b.esonnum=0 and qc.ErpEtypeID is NULL  and qpf.ErpEtypeID is null
                and g1.eusercode is null and g2.efullname is null
               ", shopID);
            }
            if (isReasonAll || reasons.Contains("2"))
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                // Changed employees compare only name and code with the relation row, because
                // employees carry no totals.
                sb.AppendFormat(@" 
                --修改
                select b.eRec as ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName,
                2 as Reason,qc.EcShopEmployeeID,'修改' as message
                from Employee b 
                LEFT JOIN RaldalinEmployeeRelations qc on qc.ErpEtypeID=b.eRec and qc.shopID={0}
                left join RaldalinEmployeeFail qpf on qpf.ErpEtypeID=b.eRec and qpf.shopID={0} 
                left join (select eusercode,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eusercode) g1 on g1.eusercode=b.eusercode and g1.num>1
                left join (select eFullName,count(0) as num from Employee b where b.deleted=0 and b.esonnum=0 GROUP BY b.eFullName) g2 on g2.eFullName=b.eFullName and g2.num>1
                where b.deleted=0 and b.esonnum=0 and qc.ErpEtypeID is not NULL and qpf.ErpEtypeID is null
                and (b.efullname!= qc.ErpEtypeName Or b.eUsercode!=qc.ErpEtypeNo)
                and g1.eusercode is null and g2.efullname is null", shopID);
            }
            if (isReasonAll || reasons.Contains("3"))
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                // Relations whose employee is gone or soft-deleted for this shop, reported with
                // the values stored on the relation.
                sb.AppendFormat(@" 
                --删除
                select qc.ErpEtypeID,qc.ErpEtypeNo,qc.ErpEtypeName,3 as Reason,qc.EcShopEmployeeID,'删除' as message
                from RaldalinEmployeeRelations qc LEFT JOIN Employee b on qc.ErpEtypeID = b.eRec and b.deleted=0 and qc.shopID ={0} 
                left join raldalinEmployeeFail qpf on qpf.ErpEtypeID=qc.ErpEtypeID and qpf.shopID={0} 
                where b.eRec is NULL and qpf.ErpEtypeID is null and qc.shopID ={0}", shopID);
            }
            if (isReasonAll || reasons.Contains("4"))
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                // Duplicated employee codes and names among active leaves, not tied to the shop,
                // with one representative ERec chosen by top 1.
                sb.Append(@" 
               --编号重复
                select(select top 1 b1.ERec from Employee b1 where b1.eUserCode = b.eUsercode) as ErpEtypeID,
                b.eUsercode as ErpEtypeNo,
                (select top 1 b1.efullname from Employee b1 where b1.eUserCode = b.eUsercode) as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'编号重复' as message
                 from Employee b
                where b.deleted = 0 and b.esonnum = 0   GROUP BY b.eUsercode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.ERec from Employee b1 where b1.eFullName = b.efullname) as ErpEtypeID,
                (select top 1 b1.eUserCode from Employee b1 where b1.eFullName = b.efullname) as ErpEtypeNo,
                b.efullname as ErpEtypeName,
                4 as Reason,0 as EcShopEmployeeID,'名称重复' as message
                 from Employee b
                where b.deleted = 0 and b.esonnum = 0   GROUP BY b.efullname HAVING count(1) > 1");
            }
            if (isReasonAll || reasons.Contains("5"))
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                // This shop's employee failure records with their message; code and name are null
                // when the employee row is gone.
                sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName,5 as Reason,0 as EcShopEmployeeID,qpf.message
                 from RaldalinEmployeeFail qpf
                 left join Employee b on qpf.ErpEtypeID=b.eRec
                 where  qpf.shopID={0} 
                ", shopID);
            }
            if (string.IsNullOrEmpty(sb.ToString())) { rowCount = 0; return null; }
            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", sb.ToString()), "y.ErpEtypeID");
            // Filters y by the raw reason list, as the supplier version does.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            db.AddWhereByTextBox("y.ErpEtypeNo", ErpEmployeeNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpEtypeName", ErpEmployeeName, QueryOperator.Like);
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }

        /// <summary>
        /// erp已对照职员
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
            db.PageSize = pageSize;
            // The shop id in the join condition plus the b.eRec filter keeps only this shop's
            // relations whose employee still exists.
            db.AddSelect("RaldalinEmployeeRelations qc LEFT JOIN employee b on b.eRec=qc.ErpEtypeID and qc.shopID=" + shopID.ToString(), "qc.ErpEtypeID");
            db.AddFilter("b.eRec is not null");

            db.ColumnNames = @"b.eRec as ErpEtypeID,b.eUsercode as ErpEtypeNo,b.efullname as ErpEtypeName ";
            if (!string.IsNullOrEmpty(ErpEmployeeNo))
            {
                db.AddWhereByTextBox("b.eUsercode", ErpEmployeeNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpEmployeeName))
            {
                db.AddWhereByTextBox("b.efullname", ErpEmployeeName, QueryOperator.Like);
            }
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinEmployeeRelations>();
        }
        #endregion


        #region 业务员对照
        /// <summary>
        /// 获取业务员对照
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpNo"></param>
        /// <param name="ErpName"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // Same shape as the employee relation listing but joined to the salesman relation
            // table, so one ERP employee can be linked both as employee and as salesman.
            db.AddSelect("employee b LEFT JOIN RaldalinEmployeeSalesManRelations qc on b.ERec=qc.ErpEtypeID and qc.shopID=" + shopID.ToString(), "b.erec");
            db.AddFilter("deleted=0");
            db.AddFilter("esonnum=0");
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopSalesManID,qc.EcShopSalesManNo,qc.EcShopSalesManName,b.Erec as ErpEtypeID,
                               b.eusercode as ErpEtypeNo,b.efullname as ErpEtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.eusercode", ErpNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.efullname", ErpName, QueryOperator.Like);
            }
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);

            return dt.ToEntitiyList<RaldalinEmployeeSalesManRelations>();
        }

        /// <summary>
        /// 获取业务员信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="SalesManId"></param>
        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            // Resolves the ERP employee from the first salesman relation row for the platform
            // salesman and shop, including the Department column as DtypeID.
            string sql = @"
                select etypeid,eusercode,efullname,esonnum as Soncount,parid,Erec,Department as DtypeID
                from Employee where
                Erec in (select top(1) ErpEtypeID from  RaldalinEmployeeSalesManRelations where EcShopSalesManID =@SalesManId and shopID=@shopID ); ";
            db.AddInParam("SalesManId", SalesManId);
            db.AddInParam("shopID", shopID);

            return db.GetEntity<EtypeInfo>(sql);
        }

        #endregion



        #region 仓库对照
        /// <summary>
        /// 获取仓库对照
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageRelationsByEcshopKID(IDataBase db, RaldalinConfig cfg, List<string> kids)
        {
            // The platform storage ids are joined into the IN list by ToJoinSqlString.
            string koids = kids.ToJoinSqlString();
            // The WHERE clause repeats a.ErpStorageID=k.krec, so relations whose ERP warehouse
            // record is missing are dropped despite the left join. ERPType carries the warehouse's
            // ktypeid, and the shop id is formatted into the text as a quoted value.
            string sql = string.Format(@"select 
                a.ErpStorageID,a.EcShopStorageID,a.ErpStorageName,a.ErpStorageNo,
                a.EcShopStorageName,a.EcShopStorageNo,k.ktypeid as ERPType
                from RaldalinStorageRelations  a
                left join stock k on a.ErpStorageID=k.krec and shopID='{0}'
                where a.ErpStorageID=k.krec and
                EcShopStorageID in({1}) and shopID='{2}'", cfg.shopID, koids, cfg.shopID);
            return db.GetEntityList<RaldalinStorageRelations>(sql);
        }


        #endregion
    }
}
