/*
 * Provides customer lookups for one ERP variant. It reads ERP customers from t_base_sales_customer
 * and matches them against the per-shop customer relation and failure tables in raldalin_sys_data.
 * The paged methods build a query by setting state on the passed IDataBase: page size, FROM
 * clause, filters, columns and LIKE conditions. They then call GetResultToTable, whose table is
 * converted to RaldalinCustomerRelations, so all setup calls must come before that call.
 * GetCustomerCanNot wraps a UNION ALL of reason-tagged subqueries in derived table y, so one set
 * of filters and one sort covers every reason. Single-row lookups pass user values through
 * AddInParam as named parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.AlneRix.Base
{
    public class Config : IConfig
    {
        /// <summary>
        /// Ignores the server, user and password and returns an empty list, so callers get no
        /// account sets from this variant.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return new List<ZTModel>();
        }

        public override void DeleteErpRaldalinEmployeeRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }

        public override void DeleteErpRaldalinSupplierRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }

        public override BtypeInfo GetBtypeInfoByBrec(IDataBase db, string brec)
        {
            throw new NotImplementedException();
        }

        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            throw new NotImplementedException();
        }

        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            parid = string.IsNullOrEmpty(parid) || parid == ("00000") ? "00001" : parid;
            db.AddInParam("parid", parid);
            // The query has no parent condition. It returns every customer with state '1' as a
            // flat list, with Soncount 0, empty ParID and Brec 0 on each row.
            string sql = "";
            if (parid != "00000")
            {
                sql = @"select id as BtypeID,shopno as BUserCode,name as BFullName,0 as Soncount,'' as ParID,0 as Brec from t_base_sales_customer where `state`='1'";
            }
            else
            {
                sql = @"select id as BtypeID,shopno as BUserCode,name as BFullName,0 as Soncount,'' as ParID,0 as Brec from t_base_sales_customer where `state`='1'";
            }

            return db.GetEntityList<BtypeInfo>(sql);
        }

        public override List<RaldalinCustomerRelations> GetCustomerCan(IDataBase db, string ErpCustomerNo, string ErpCustomerName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // Starts from relation rows and left-joins the customer table. The shop id sits in the
            // join condition, so a relation from another shop, or one whose customer row is gone,
            // joins to an empty customer side.
            db.AddSelect(@"raldalin_sys_data.RaldalinCustomerRelations qc LEFT JOIN t_base_sales_customer b on b.id=qc.ErpBtypeId and qc.shopID=" + shopID, "qc.Id");

            // Requiring a matched customer id drops the rows with an empty customer side. That
            // leaves only this shop's relations whose ERP customer still exists.
            db.AddFilter("b.id=qc.ErpBtypeId");
            db.ColumnNames = @"b.id as ErpType,b.Id as ErpBtypeNo,b.name as ErpBtypeName ";
            // The customer number and name searches are LIKE conditions on the customer id and
            // name columns.
            db.AddWhereByTextBox("b.Id", ErpCustomerNo, QueryOperator.Like);
            db.AddWhereByTextBox("b.name", ErpCustomerName, QueryOperator.Like);
            int rs;
            // GetResultToTable runs everything set up on db for page pageCurrent and fills
            // rowCount. Its last out value is not used here.
            return db.GetResultToTable(pageCurrent, out rowCount, out rs).ToEntitiyList<RaldalinCustomerRelations>();
        }

        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType must not be null, because Split is called on it directly. For example,
            // "1,3" yields ["1","3"], while "" yields a single empty entry.
            string[] types = ReasonType.Split(',');
            // With "0", "" or any empty entry such as "1,", every block is built. With "1,3", only
            // the reason 1 and reason 3 blocks are built.
            bool IsDefrault = types.Length == 0 || types.Contains("0") || types.Contains("");
            StringBuilder tempSql = new StringBuilder();

            #region 状态
            // Reason 1 (new): an active customer with neither a relation row nor a failure row for
            // this shop.
            if (IsDefrault || types.Contains("1"))
            {
                //1未生成关系   
                tempSql.Append(@" select b.Id as ErpType,b.id as ErpBtypeID,b.Id as ErpBtypeNo,b.name as ErpBtypeName,b.mobile as ErpBtypeTel,
                0 as YsTotal,0 as YfTotal,
                1 as Reason,0 as EcShopStoreID,'新增' as message
                from t_base_sales_customer b 
                LEFT JOIN " + "raldalin_sys_data." + @"RaldalinCustomerRelations qc on qc.ErpBtypeID=b.id and qc.shopID=" + shopID + @"
                left join " + "raldalin_sys_data." + @"RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.id and qpf.shopID=" + shopID + @"
                where b.state=1 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null 
               ");
            }
            // Reason 2 (changed): an active customer already related for this shop whose current
            // name or id differs from the name or number stored in the relation.
            if (IsDefrault || types.Contains("2"))
            {
                //2修改    
                if (tempSql.Length > 0) tempSql.AppendLine(" union ALL ");
                tempSql.Append(@" 
                select b.id as ErpType,b.id as ErpBtypeID,b.Id as ErpBtypeNo,b.name as ErpBtypeName,b.mobile as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                2 as Reason,qc.EcShopStoreID,'修改' as message
                from t_base_sales_customer b 
                LEFT JOIN " + "raldalin_sys_data." + @"RaldalinCustomerRelations qc on qc.ErpBtypeID=b.id and qc.shopID=" + shopID + @"
                left join " + "raldalin_sys_data." + @"RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.id and qpf.shopID=" + shopID + @" 
               
                where b.state=1 and qc.ErpBtypeID=b.id
                and (b.name!= qc.ErpBtypeName Or b.Id!=qc.ErpBtypeNo  
                )
               ");
            }
            // Reason 3 (deleted): a relation row of this shop whose customer row no longer exists
            // and which has no failure row. The columns come from the relation, since the customer
            // side is empty.
            if (IsDefrault || types.Contains("3"))
            {
                //3删除    
                if (tempSql.Length > 0) tempSql.AppendLine(" union ALL ");
                tempSql.Append(@" 
                select qc.erpType,qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from " + "raldalin_sys_data." + @"RaldalinCustomerRelations qc 
                LEFT JOIN t_base_sales_customer b on qc.ErpBtypeID = b.id and qc.shopID =" + shopID + @" 
                left join " + "raldalin_sys_data." + @"RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID=" + shopID + @" 
                where b.id is NULL and qpf.ErpBtypeID is null and qc.shopID =" + shopID);
            }
            // Reason 5 (failed validation): every failure row of this shop. The number and name
            // come from the customer if it still exists and are otherwise empty.
            if (IsDefrault || types.Contains("5"))
            {
                //未通过验证    
                if (tempSql.Length > 0) tempSql.AppendLine(" union ALL ");
                tempSql.Append(@"
                 select '' as ErpType,qpf.ErpBtypeID,b.Id as ErpBtypeNo,b.name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from " + "raldalin_sys_data." + @"RaldalinCustomerFail qpf
                 left join t_base_sales_customer b on qpf.ErpBtypeID=b.id
                 where  qpf.shopID=" + shopID + @" 
                ");
            }
            #endregion 状态
            // Reached when no block was chosen, for example with ReasonType "4". rowCount is set
            // to 0 and null is returned rather than an empty list.
            if (string.IsNullOrEmpty(tempSql.ToString()))
            {
                rowCount = 0;
                return null;
            }



            db.PageSize = pageSize;
            // The combined union becomes derived table y, so the filters and sort below apply
            // across all reasons at once.
            db.AddSelect(@"(" + tempSql.ToString() + ") y", "y.ErpBtypeID");
            // An explicit reason list also filters on y.Reason. For "1,3" this adds "y.Reason in
            // (1,3)". For "0" or "" no reason filter is added, and all built blocks are kept.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                var reasons = new List<string>();
                foreach (var t in types)
                {
                    int reason;
                    // Entries that are not integers, such as "" or "x", are dropped, so "2,x"
                    // filters on Reason 2 only. If nothing parses, no reason filter is added.
                    if (int.TryParse(t, out reason)) reasons.Add(reason.ToString());
                }
                if (reasons.Count > 0)
                {
                    db.AddFilter(@" y.Reason in (" + string.Join(",", reasons) + ")");
                }
            }
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Sorting by Reason puts new rows first, then changed, deleted and failed rows.
            db.SortColumnNames = @"y.Reason asc";
            int ret;
            return db.GetResultToTable(pageCurrent, out rowCount, out ret).ToEntitiyList<RaldalinCustomerRelations>();
        }

        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // Lists active customers, each with its relation for this shop where one exists.
            // Customers without a relation come back with empty relation columns.
            db.AddSelect(@"t_base_sales_customer b LEFT JOIN raldalin_sys_data.RaldalinCustomerRelations qc on b.id=qc.ErpBtypeId and qc.shopID=" + shopID, "b.id");
            db.AddFilter("b.`state`=1");
            // RelationsType "1" keeps only related customers and "2" keeps only unrelated ones.
            // Any other value keeps both.
            if (RelationsType == "1")
            {
                db.AddFilter("qc.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qc.ID is null");
            }
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,qc.IsEcDelete,b.id as ErpBtypeID,
b.Id as ErpBtypeNo,b.name as ErpBtypeName,qc.CreateTime";
            if (!string.IsNullOrEmpty(ErpNo))
            {
                db.AddWhereByTextBox("b.Id", ErpNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpName))
            {
                db.AddWhereByTextBox("b.name", ErpName, QueryOperator.Like);
            }
            int rs;
            return db.GetResultToTable(pageCurrent, out rowCount, out rs).ToEntitiyList<RaldalinCustomerRelations>();
        }

        /// <summary>
        /// Looks up one ERP customer by exact id and returns at most the first page of 10 rows, one
        /// per matching relation row, or a single row with empty relation columns. erpNo must not
        /// be null, because Trim is called on it.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, string erpNo, int shopId)
        {
            int pageCurrent = 1;
            int pageSize = 10;
            int rowCount;
            int rs;
            db.PageSize = pageSize;
            db.AddSelect(@"t_base_sales_customer b LEFT JOIN raldalin_sys_data.RaldalinCustomerRelations qc on b.id=qc.ErpBtypeId and qc.shopID=" + shopId, "b.id");
            db.ColumnNames = @"qc.ID,qc.EcShopStoreID,qc.EcShopStoreNo,qc.EcShopStoreName,b.id as ErpBtypeID,
b.Id as ErpBtypeNo,b.name as ErpBtypeName,qc.CreateTime";
            // The filter refers to the @erpNO parameter, which is supplied with the trimmed number
            // on the next line. A value with surrounding spaces still matches.
            db.AddFilter("b.Id=@erpNO");
            db.AddInParam("erpNO", erpNo.Trim());
            return db.GetResultToTable(pageCurrent, out rowCount, out rs).ToEntitiyList<RaldalinCustomerRelations>();
        }

        public override DtypeInfo GetDtypeInfoByDrec(IDataBase db, string drec)
        {
            throw new NotImplementedException();
        }

        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            throw new NotImplementedException();
        }

        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinEmployeeRelations> GetEmployeeCan(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinEmployeeRelations> GetEmployeeCanNot(IDataBase db, string ErpEmployeeNo, string ErpEmployeeName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override EtypeInfo GetEmployeeInfoByErec(IDataBase db, string erec)
        {
            throw new NotImplementedException();
        }

        public override EtypeInfo GetEmployeeInfoByETypeID(IDataBase db, string btypeid)
        {
            throw new NotImplementedException();
        }

        public override List<EtypeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            throw new NotImplementedException();
        }

        public override BtypeInfo GetErpBtypeByEcShopSupplierId(IDataBase db, int shopID, string supplierId)
        {
            throw new NotImplementedException();
        }

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Finds the customers whose id appears in any relation of this shop with the given
            // shop-side user id. The id is used as BtypeID, BUserCode and Brec.
            var sql = @"  
                    select 
                        Id as btypeid,
                        id as busercode,
                        name as bfullname,
                        0 as soncount,
                        '' as parid,
                        id as Brec 
                        from t_base_sales_customer where Id in (
                   select ErpBtypeID from " + "raldalin_sys_data." + @"RaldalinCustomerRelations where EcShopStoreID=@userid  and shopID=@shopID
                ) ";
            // Both values go in as named parameters matching @userid and @shopID in the SQL above.
            db.AddInParam("userid", userId);
            db.AddInParam("shopID", shopID);
            // The table returned by GetDataTable is converted into a single BtypeInfo by ToEntity.
            return db.GetDataTable(sql).ToEntity<BtypeInfo>();
        }

        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, RaldalinConfig config, int shopId, OrderIndexResult order)
        {
            throw new NotImplementedException();
        }

        public override void GetErpDeleteRaldalinCustomerRelations(IDataBase db, int shopId)
        {

        }

        public override EtypeInfo GetErpEtypeByEcShopEmployeeId(IDataBase db, int shopID, string EmployeeId)
        {
            throw new NotImplementedException();
        }

        public override EtypeInfo GetErpEtypeByEcShopSalesManId(IDataBase db, int shopID, string SalesManId)
        {
            throw new NotImplementedException();
        }

        public override KtypeInfo GetErpKtypeByEcShopStorageId(IDataBase db, int shopID, string StorageId)
        {
            throw new NotImplementedException();
        }

        public override RaldalinConfigErp GetErpType(IDataBase db, RaldalinConfig cfg)
        {
            // Builds the ERP type ids straight from the shop configuration. The b, k, e and d rec
            // values are copied unchanged, without any database lookup.
            RaldalinConfigErp result = new RaldalinConfigErp();
            result.BTypeId = cfg.Brec;
            result.KTypeId = cfg.Krec;
            result.ETypeId = cfg.Erec;
            result.DTypeId = cfg.Drec;
            // The delivery-fee product id is taken from the extended config only when that config
            // exists and the value is non-empty. Otherwise it is "", never null.
            if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                result.DlyFeePTypeId = cfg.extCfg.dlyFeePrec;
            }
            else
            {
                result.DlyFeePTypeId = "";
            }
            // STypeId is always the fixed value "00001", whatever the configuration holds.
            result.STypeId = "00001";
            return result;
        }

        public override KtypeInfo GetKtypeInfoByKrec(IDataBase db, string krec)
        {
            throw new NotImplementedException();
        }

        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            // Returns null for any id, so callers get no storage info from this variant.
            return null;
        }

        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            throw new NotImplementedException();
        }

        public override PtypeInfo GetPtypeInfoByPrec(IDataBase db, string prec)
        {
            throw new NotImplementedException();
        }

        public override PtypeInfo GetPtypeInfoByPTypeID(IDataBase db, string ptypeid)
        {
            throw new NotImplementedException();
        }

        public override List<PtypeInfo> GetPtypeInfoListByParID(IDataBase db, string parid)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinEmployeeRelations> GetRaldalinEmployeeRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinEmployeeSalesManRelations> GetRaldalinEmployeeSalesManRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinSupplierRelations> GetRaldalinSupplierRelations(IDataBase db, string ErpNo, string ErpName, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override StypeInfo GetStypeInfoBySrec(IDataBase db, string srec)
        {
            throw new NotImplementedException();
        }

        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string parid)
        {
            throw new NotImplementedException();
        }

        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinSupplierRelations> GetSupplierCan(IDataBase db, string ErpSupplierNo, string ErpSupplierName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
    }
}
