/*
 * Maps ERP customer lookups onto the KSDAK table, where KS_ID serves as record key, id and code at
 * once and GSMC as the full name. Single lookups bind parameters on the shared IDataBase and then
 * run their query. Paged lookups set a select source, a column list and a page size on that same
 * object before calling GetResultToTable. Links between shop users and ERP customers live in
 * RaldalinCustomerRelations in the raldalin_sys_data database, and every query against them
 * filters by shop id. Employee, warehouse and product lookups return fixed values without
 * querying.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HYSW.Base
{
    public class Config : IConfig
    {
        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            // KS_ID is aliased to Brec, BtypeID and BUserCode alike, so a record's key, id and
            // code are always the same value.
            string sql = @"select KS_ID as Brec,KS_ID as BtypeID, KS_ID as BUserCode,GSMC as BFullName
                            from ksdak
                            where KS_ID=@brec
                            ";
            db.AddInParam("brec", brec);
            return db.GetEntity<BtypeInfo>(sql);

        }

        public override PageResult<List<BtypeInfo>> GetBtypeInfoPageListByParID(IDataBase db, QueryPageParam queryParam, string parid, bool onlyType)
        {
            db.AddSelect(" ksdak ", "KS_ID"); 
            // Every row reports Soncount 0 and ParID '0', so KSDAK comes back as a flat list with
            // no child groups.
            db.ColumnNames = @"KS_ID as Brec,KS_ID as BtypeID, KS_ID as BUserCode,GSMC as BFullName,0 as Soncount,'0' as ParID";
            db.PageSize = queryParam.pageSize;
            int rowCount = 0;
            int pageCount = 0;
            // Row and page counts arrive through the out parameters and are copied into the result
            // together with the requested page size.
            var data = db.GetResultToTable(queryParam.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<BtypeInfo>>
            {
                data = data.ToEntitiyList<BtypeInfo>(),
                pageCount = pageCount,
                pageSize = queryParam.pageSize,
                rowCount = rowCount
            };

        }

        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            // Returns a new EtypeInfo with Erec "0" for any input, without a query.
            return new EtypeInfo() { Erec = "0" };
        }

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // The subquery takes top(1) of the relation rows for this shop and shop user, so at
            // most one KS_ID can match.
            string sql = @"  
                    select KS_ID as btypeid,KS_ID as busercode,GSMC as bfullname   
                    from KSDAK where KS_ID in (
                   select top(1) ErpBtypeID from raldalin_sys_data..RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";

            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);

            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, Model.APIResult.OrderIndexResult order)
        {
            // Delegates to the lookup above, using order.userID as the shop user id.
            var re = GetErpBtypeByEcShopUserId(db, shopId, order.userID);
            return re;
        }


        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {
        }

        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            var re = new RaldalinConfigErp();
            var erp = GetBtypeInfoByBrec(db, cfg.Brec);
            // Null when no KSDAK row has KS_ID equal to cfg.Brec, or when the record reports child
            // records through a nonzero Soncount.
            if (erp == null || erp.Soncount != 0)
            {
                return null;
            }
            re.BTypeId = erp.BtypeID;
            // Only the customer id is filled in; DTypeId and STypeId are set to empty strings.
            re.DTypeId = "";
            re.STypeId = "";           
            return re;
        }

        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            // Both Ktype lookups return a new KtypeInfo with Krec "0" for any input.
            return new KtypeInfo() { Krec = "0" };
        }

        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            return new KtypeInfo() { Krec = "0" };

        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            // Returns an empty list whatever parid is.
            return new List<PtypeInfo>();
        }

        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
         // Built first because it binds its own parameters on db, and the paged query below runs
         // with them.
         string sqlWhere=   GetProductWhereByDcWhere(db, query.dicWhere);
            // The LEFT JOIN keeps every KSDAK customer and leaves the qc columns null where no
            // relation exists for this shop. shopId is an int, so it is formatted straight into
            // the SQL text.
            string sql = string.Format(@"select 
                                qc.ID,
                                qc.EcShopStoreID,
                                qc.EcShopStoreNo,
                                qc.EcShopStoreName,
                                qc.IsEcDelete,
                                b.ks_Id as ErpBtypeID,
                                b.ks_Id as ErpBtypeNo,
                                b.GSMC as ErpBtypeName,
                                qc.CreateTime
                            from KSDAK b 
                            LEFT JOIN {0}RaldalinCustomerRelations qc on b.ks_Id=qc.ErpBtypeID and qc.shopID={1}
                            where 1=1 {2}", "raldalin_sys_data..", query.shopId, sqlWhere);
            // The query is wrapped as derived table y and handed to AddSelect with y.ErpBtypeID,
            // following the same pattern as the KSDAK/KS_ID paging above.
            db.AddSelect("(" + sql + ")y", "y.ErpBtypeID");
            db.PageSize = query.pageSize;
            int rowCount = 0, pageCount = 0;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // The counts are written back onto the caller's query object, because the method
            // returns only the rows.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinCustomerRelations>();
        }

        protected string GetProductWhereByDcWhere(IDataBase db,Dictionary<string,string> dicWhere) {
            // A null or empty dictionary yields an empty fragment, so the caller's "where 1=1"
            // stays unfiltered.
            if (dicWhere==null || dicWhere.Any()==false)
            {
                return string.Empty;
            }
            string erpNo = null;
            string erpName = null;
            string relationsType = null;
            StringBuilder sqlWhere=new StringBuilder();
            if (dicWhere.TryGetValue("ErpNo",out erpNo)&&!string.IsNullOrWhiteSpace(erpNo))
            {
                // The value is wrapped in % for a contains match. For example, "12" becomes "%12%"
                // and matches KS_ID "051203".
                db.AddInParam("ErpNo", "%"+erpNo+"%");
                sqlWhere.Append(" and b.ks_Id like @ErpNo");
            }
            if (dicWhere.TryGetValue("ErpName", out erpName) && !string.IsNullOrWhiteSpace(erpName))
            {
                db.AddInParam("ErpName", "%" + erpName + "%");
                sqlWhere.Append(" and b.GSMC like @ErpName");
            }
            // RelationsType "1" keeps only customers linked to the shop and "2" only unlinked
            // ones. Any other value adds no condition.
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                switch (relationsType)
                {
                    case "1":
                        sqlWhere.Append(" and qc.ID is not null");
                        break;
                    case "2":
                        sqlWhere.Append(" and qc.ID is null");
                        break;
                    default:
                        break;
                }                
            }
            return sqlWhere.ToString();
        }
    }
}
