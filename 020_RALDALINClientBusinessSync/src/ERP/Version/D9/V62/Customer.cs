/*
 * Looks up ERP customer rows in BD_Btype by linked shop account, phone, name or code, creates a
 * customer from an order, and pages through a shop's linked customers with their price mapping.
 * The lookups and the insert each add named parameters with AddInParam right before the single
 * statement that uses them, so they go on the same IDataBase call in that order. Each lookup maps
 * the first matching row to BtypeInfo. AddBtype inserts the row, reads back the new identity, then
 * hands that id to AddCtomsVal for the companion BD_Btype_CustomVal row and records it on the
 * passed StoreModel.
 */
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.SDK.JalveVan;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    /// <summary>
    /// Customer lookups and creation against the BD_Btype customer table, with the shop-to-ERP link
    /// kept in RaldalinCustomerRelations per shop.
    /// </summary>
    public class Customer : global::RALDALIN.Client.Business.Sync.ERP.Interface.ICustomer
    {
        /// <summary>
        /// 1.5 通过ecshop账户ID 查询（客户）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // The inner top(1) picks one ErpBtypeID from this shop's relation rows for the shop
            // account, so at most one customer matches. With no relation for this shop the in-list
            // is empty and no row comes back. Brec repeats BTypeID.
            var sql = @"
                select 
                    b.BTypeID as btypeid,
                    b.BTypeCode as busercode,
                    b.BTypeName as bfullname,
                    b.BTypeID as Brec
                from BD_Btype b
                where b.BTypeID in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID );  ";
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 1.4 通过ecshop账户手机号 查询（客户）
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcshopMobile(IDataBase db, int shopID, string mobile)
        {
            // One parameter is matched against both the landline Tel and the mobile MTel. TOP 1
            // has no ORDER BY, so when several customers share the number the query does not fix
            // which one is returned. The left join keeps customers without an employee; their
            // DtypeID is then NULL.
            var sql = string.Format(@"SELECT TOP 1  b.BTypeID as btypeid,b.BTypeID as btypeid2,
                        b.BTypeCode as busercode,b.BTypeName as bfullname,
                        0 as soncount,b.BTypeID as Brec,b.ElyID as etypeid,
                     e.DeptId as DtypeID 
                      FROM BD_Btype b 
                      left join BD_Employee e on e.ElyID=b.ElyID
                      WHERE  (b.Tel=@Mobile OR b.MTel=@Mobile )  ");
            db.AddInParam("Mobile", mobile);
            db.AddInParam("shopId", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 1.3  通过ecshop账户姓名 查询（客户）
        /// </summary>
        public override BtypeInfo GetErpBtypeByName(IDataBase db, int shopID, string name)
        {
            // Exact match on the customer name with the same column set as the phone lookup; TOP 1
            // with no ORDER BY, so a shared name yields one unspecified row.
            var sql = string.Format(@"SELECT TOP 1  b.BTypeID as btypeid,b.BTypeID as btypeid2,
                        b.BTypeCode as busercode,b.BTypeName as bfullname,
                        0 as soncount,b.BTypeID as Brec,b.ElyID as etypeid,
                     e.DeptId as DtypeID 
                      FROM BD_Btype b 
                      left join BD_Employee e on e.ElyID=b.ElyID
                WHERE b.BTypeName = @FullName;");
            db.AddInParam("FullName", name);
            db.AddInParam("shopId", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }


        /// <summary>
        /// 1.2   通过ecshop账户编号 查询（客户）
        /// </summary>
        public override BtypeInfo GetErpBtypeByUserCode(IDataBase db, int shopID, string userCode)
        {

            // NOT EXISTS drops customers already linked to this shop in RaldalinCustomerRelations.
            // A code that exists but is already mapped for this shop returns no row, so the same
            // ERP customer is not bound to a second shop account.
            var sql = @"
                        SELECT TOP 1  b.BTypeID as btypeid,b.BTypeID as btypeid2,
                        b.BTypeCode as busercode,b.BTypeName as bfullname,
                        0 as soncount,b.BTypeID as Brec,b.ElyID as etypeid,
                     e.DeptId as DtypeID 
                      FROM BD_Btype b 
                      left join BD_Employee e on e.ElyID=b.ElyID
                     WHERE b.BTypeCode=@userCode and
                     NOT EXISTS(select * from RaldalinCustomerRelations where erpbtypeId=b.BTypeID and shopId=@shopId)";

            db.AddInParam("userCode", userCode);
            db.AddInParam("shopId", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }

        /// <summary>
        /// 云友通自建客户档案
        /// </summary>
        //在 YYT 中，除了在 bd_Btype 表中写入记录，还要在 bd_Btype_CustomVal 表中插入相应记录。
        public override StoreModel AddBtype(IDataBase db, RaldalinConfig config, OrderIndexResult order, StoreModel rtnStore)
        {
            // SCOPE_IDENTITY in the same batch returns the identity generated by this insert, so
            // the scalar read by ExecSQLReturnObj is the new BTypeID.
            var sql = @"insert into bd_Btype(
                        BTypeName ,BTypeCode ,Spell ,BTypeAbbName ,BtypeTypeID ,AreaID ,
                        PriceLvl ,LinkMan ,Tel ,MTel ,Email ,Bank ,BankAcntNo ,TaxNo ,Boss ,
                        Remark ,Adress ,PaidCircle ,StatementPeriod ,PriceTrack ,PaidDeadline ,ElyID ,UpdateDate ,
                        AlertDays ,LastSalesDay ,LastPurchaseDay ,LastSalesOrderDay ,LastPurchaseOrderDay ,SaleDiscount ,
                    PurchaseDiscount ,SaleRate ,PurchaseRate ) 
                    VALUES(
                        @BTypeName ,@BTypeCode ,@Spell ,@BTypeAbbName ,@BtypeTypeID ,@AreaID ,
                        @PriceLvl ,@LinkMan ,@Tel ,@MTel ,@Email ,@Bank ,@BankAcntNo ,@TaxNo ,@Boss ,
                        @Remark ,@Adress ,@PaidCircle ,@StatementPeriod ,@PriceTrack ,@PaidDeadline ,@ElyID ,@UpdateDate ,
                        @AlertDays ,@LastSalesDay ,@LastPurchaseDay ,@LastSalesOrderDay ,@LastPurchaseOrderDay ,
                        @SaleDiscount ,@PurchaseDiscount ,@SaleRate ,@PurchaseRate );

                        select SCOPE_IDENTITY() as BTypeID;
                        ";

            var ysBtypeDefault = "3"; //默认是3
            // The YSBtypeDefault extension setting overrides the customer type. Only the text
            // before the first ';' is used, so a KeyValue of "2;x" gives "2". A missing or empty
            // setting keeps "3".
            if (config != null && config.ExtInfo != null && config.ExtInfo.Count > 0)
            {
                RaldalinExtConfig ext = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.YSBtypeDefault.ToString());
                if (ext != null && !string.IsNullOrEmpty(ext.KeyValue))
                {
                    ysBtypeDefault = ext.KeyValue.Split(';')[0];
                }
            }

            db.AddInParam("BTypeName", order.userName);
            // The customer code is the store number, which also lets GetErpBtypeByUserCode find
            // this row later.
            db.AddInParam("BTypeCode", rtnStore?.storeNo);
            // Spell holds the pinyin of the user name as computed by PinyinHelper.
            db.AddInParam("Spell", PinyinHelper.GetPYString(order.userName));
            db.AddInParam("BTypeAbbName", "");
            db.AddInParam("BtypeTypeID", ysBtypeDefault); // 1：供应商 2;客户  3：客户/供应商  4：O2O客户
            db.AddInParam("AreaID", 0);
            db.AddInParam("PriceLvl", 1);
            db.AddInParam("LinkMan", order.addName);
            db.AddInParam("Tel", (string.IsNullOrEmpty(order.addTel)) ? "" : order.addTel);
            db.AddInParam("MTel", (string.IsNullOrEmpty(order.addMobile)) ? "" : order.addMobile);
            db.AddInParam("Email", "");
            db.AddInParam("Bank", "");
            db.AddInParam("BankAcntNo", "");
            db.AddInParam("TaxNo", "");
            db.AddInParam("Boss", "");
            db.AddInParam("Remark", "线上客户");
            db.AddInParam("Adress", order.addAddr);
            db.AddInParam("PaidCircle", 0);
            db.AddInParam("StatementPeriod", 0);
            db.AddInParam("PriceTrack", 0);
            db.AddInParam("PaidDeadline", 0);
            db.AddInParam("ElyID", 0);
            db.AddInParam("UpdateDate", DateTime.Now);
            db.AddInParam("AlertDays", 0);
            // The four last-activity day columns start as empty strings.
            db.AddInParam("LastSalesDay", "");
            db.AddInParam("LastPurchaseDay", "");
            db.AddInParam("LastSalesOrderDay", "");
            db.AddInParam("LastPurchaseOrderDay", "");
            // Discounts of 1 and rates of 0 are the values written for a new customer.
            db.AddInParam("SaleDiscount", 1);
            db.AddInParam("PurchaseDiscount", 1);
            db.AddInParam("SaleRate", 0);
            db.AddInParam("PurchaseRate", 0);
            var result = db.ExecSQLReturnObj(sql);
            // The identity is converted to an int; only a positive id leads to the custom-value
            // row and to ErpId being set. Otherwise rtnStore comes back with ErpId as it was
            // passed in.
            int BaseID = result.ToInt32IfNull();
            if (BaseID > 0) //执行成功，继续将自定义字段插入数据表
            {
                AddCtomsVal(db, BaseID);
                rtnStore.ErpId = result.ToString();
            }
            return rtnStore;
        }

        /// <summary>
        /// 自定义字段，在添加客户时一并插入
        /// </summary>
        /// <param name="db"></param>
        /// <param name="BaseID"></param>
        /// <returns></returns>
        protected virtual bool AddCtomsVal(IDataBase db, int BaseID)
        {
            // Works as an upsert keyed on BaseID: an existing row is updated, otherwise one is
            // inserted. Either way all five custom values end up as empty strings, so calling it
            // again for the same id resets them.
            var sql = @"
                IF EXISTS(SELECT 1 FROM dbo.BD_Btype_CustomVal WHERE BaseID = @BaseID)
                        UPDATE dbo.BD_Btype_CustomVal SET BaseID = BaseID ,CustVal1 = @CustVal1 ,CustVal2 = @CustVal2 ,CustVal3 = @CustVal3 ,CustVal4 = @CustVal4 ,CustVal5 = @CustVal5  WHERE BaseID = @BaseID
                ELSE
                    INSERT INTO dbo.BD_Btype_CustomVal(BaseID ,CustVal1 ,CustVal2 ,CustVal3 ,CustVal4 ,CustVal5 ) VALUES (@BaseID , @CustVal1 , @CustVal2 , @CustVal3 , @CustVal4 , @CustVal5)";

            db.AddInParam("BaseID", BaseID);
            db.AddInParam("CustVal1", "");
            db.AddInParam("CustVal2", "");
            db.AddInParam("CustVal3", "");
            db.AddInParam("CustVal4", "");
            db.AddInParam("CustVal5", "");
            return db.ExecSQL(sql);
        }

        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            // The ON clause pairs each customer with this shop's relation row, and the WHERE
            // b.BTypeID=a.ErpBtypeID keeps only customers that have one. PriceLvl is turned into a
            // price code, e.g. level 2 becomes 'Price2', and that code is looked up in this shop's
            // RaldalinPriceRelations. Level 0 customers are excluded.
            string sql = string.Format(@"
                select  a.EcShopStoreID,a.ErpBtypeID,b.BTypeName as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations where ErpPriceCode='Price'+convert(varchar, b.PriceLvl)
                and shopID={0})as EcshopPriceID
                 from BD_Btype b
                left join  RaldalinCustomerRelations a on  b.BTypeID=a.ErpBtypeID and a.shopID={1}
                where  b.BTypeID=a.ErpBtypeID and b.PriceLvl>0
                ", cfg.shopID, cfg.shopID);
            int recordCount = 0;
            int pageCount = 0;
            db.PageSize = pageSize;
            // The query is wrapped as derived table y and paged on y.EcShopStoreID;
            // GetResultToTable fills the total record and page counts used in the result.
            db.AddSelect($"({sql})y", "y.EcShopStoreID");
            var entity = db.GetResultToTable(pageIndex, out recordCount, out pageCount);
            return new QueryListResult<RaldalinCustomerRelations>()
            {
                list = entity.ToEntitiyList<RaldalinCustomerRelations>(),
                count = recordCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
    }
}
