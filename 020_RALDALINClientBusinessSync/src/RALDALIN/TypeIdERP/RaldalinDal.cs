/*
 * Writes and reads the tables that link shop-side customers, suppliers, employees, salesmen,
 * products and storages to their ERP counterparts, and also logs customer sync failures. Most Set
 * methods first check the required keys and return false without touching the database when a key
 * is missing. Each method then registers its values as named parameters on the shared db object,
 * builds one SQL batch, and returns the result of a single ExecSQL call. Customer, supplier and
 * salesman links are always replaced by a delete followed by an insert. Employee, product and
 * storage links switch to an in-place update when the type argument is not "1".
 */
using System;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.TypeIdERP
{
    /// <summary>
    /// Overrides the InterFace.RaldalinDal base. The links are keyed by shop plus either an ERP id
    /// or the ERPType column, and GetEcShopStorageID reads the storage link back by that same
    /// ERPType key.
    /// </summary>
    public class RaldalinDal : InterFace.RaldalinDal
    {
        #region 基础数据同步关联关系
        /// <summary>
        /// 添加客户档案关联表
        /// </summary>
        /// <param name="raldalinCustomerRelations"></param>
        public override bool SetStoreRelations(IDataBase db, RaldalinCustomerRelations raldalinCustomerRelations, string Type)
        {
            // Rejects a store id below 1. It also rejects the record when ErpBtypeID is blank and
            // ERPType is empty, so any record that passes takes one of the two delete branches
            // below. ErpBtypeID is tested with IsNullOrWhiteSpace but ERPType with IsNullOrEmpty,
            // so an ERPType of only spaces still passes.
            if (raldalinCustomerRelations.EcShopStoreID < 1 || (string.IsNullOrWhiteSpace(raldalinCustomerRelations.ErpBtypeID) && string.IsNullOrEmpty(raldalinCustomerRelations.ERPType)))
            {
                // Nothing is written and no parameters are added when the guard fails.
                return false;
            }
            // All parameters are added before the SQL text is built; the @names in the batch below
            // use these same names.
            db.AddInParam("EcShopStoreID", raldalinCustomerRelations.EcShopStoreID);
            db.AddInParam("EcShopStoreNo", raldalinCustomerRelations.EcShopStoreNo);
            db.AddInParam("EcShopStoreName", raldalinCustomerRelations.EcShopStoreName);
            db.AddInParam("ErpBtypeID", raldalinCustomerRelations.ErpBtypeID);
            db.AddInParam("ERPType", raldalinCustomerRelations.ERPType);
            db.AddInParam("ErpBtypeNo", raldalinCustomerRelations.ErpBtypeNo);
            db.AddInParam("ErpBtypeName", raldalinCustomerRelations.ErpBtypeName);
            // CreateTime is the local clock at save time, not a value taken from the record.
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinCustomerRelations.shopID);
            db.AddInParam("YsTotal", raldalinCustomerRelations.YsTotal);
            db.AddInParam("YfTotal", raldalinCustomerRelations.YfTotal);

            // ErpBtypeID takes priority as the replace key. With ErpBtypeID B01 and ERPType T1,
            // only this shop's rows with ErpBtypeID B01 are deleted. With a blank ErpBtypeID and
            // ERPType T1, the shop's rows with ERPType T1 are deleted instead.
            string insertSql = "";
            if (!string.IsNullOrWhiteSpace(raldalinCustomerRelations.ErpBtypeID))
            {
                insertSql = "delete from  [RaldalinCustomerRelations] where ErpBtypeID=@ErpBtypeID and shopID=@shopID;";
            }
            else if (!string.IsNullOrEmpty(raldalinCustomerRelations.ERPType))
            {
                insertSql = "delete from  [RaldalinCustomerRelations] where ERPType=@ERPType and shopID=@shopID;";
            }
            // The insert follows the delete in the same command text, so one ExecSQL call removes
            // the old link and writes the new one. Only the new row is left for that key and shop.
            insertSql += @"INSERT INTO [RaldalinCustomerRelations]
                  ([EcShopStoreID], [EcShopStoreNo], [EcShopStoreName], [ErpBtypeID],[ERPType], [ErpBtypeNo], [ErpBtypeName], [CreateTime],[shopID],YsTotal,YfTotal) 
                  VALUES (@EcShopStoreID,@EcShopStoreNo,@EcShopStoreName,@ErpBtypeID,@ERPType,@ErpBtypeNo,@ErpBtypeName,@CreateTime,@shopID,@YsTotal,@YfTotal);";
            // Returns what ExecSQL reports for the whole delete-and-insert batch.
            return db.ExecSQL(insertSql);
        }

        /// <summary>
        /// 添加供应商档案关联表
        /// </summary>
        /// <param name="raldalinSuppRelations"></param>
        public override bool SetSupplierRelations(IDataBase db, RaldalinSupplierRelations raldalinSuppRelations, string Type)
        {
            // There is no guard here, so the record is saved whatever its id fields hold.
            db.AddInParam("EcShopSupplierID", raldalinSuppRelations.EcShopSupplierID);
            db.AddInParam("EcShopSupplierNo", raldalinSuppRelations.EcShopSupplierNo);
            db.AddInParam("EcShopSupplierName", raldalinSuppRelations.EcShopSupplierName);
            db.AddInParam("ErpBtypeID", raldalinSuppRelations.ErpBtypeID);
            db.AddInParam("ERPType", raldalinSuppRelations.ERPType);
            db.AddInParam("ErpBtypeNo", raldalinSuppRelations.ErpBtypeNo);
            db.AddInParam("ErpBtypeName", raldalinSuppRelations.ErpBtypeName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinSuppRelations.shopID);
            db.AddInParam("YsTotal", raldalinSuppRelations.YsTotal);
            db.AddInParam("YfTotal", raldalinSuppRelations.YfTotal);
            string insertSql = "";

            // The delete matches on ERPType or on EcShopSupplierID, which keeps a link unique from
            // both sides. Saving supplier S with ERPType T first removes any earlier row for T and
            // any earlier row for S in this shop.
            insertSql = "delete from [RaldalinSupplierRelations] where shopID=@shopID and (ERPType=@ERPType or EcShopSupplierID=@EcShopSupplierID);";
            insertSql += @"INSERT INTO [RaldalinSupplierRelations]
 ([EcShopSupplierID], [EcShopSupplierNo], [EcShopSupplierName], [ErpBtypeID],[ERPType], [ErpBtypeNo], [ErpBtypeName], [CreateTime],[shopID],YsTotal,YfTotal) 
VALUES (@EcShopSupplierID,@EcShopSupplierNo,@EcShopSupplierName,@ErpBtypeID,@ERPType,@ErpBtypeNo,@ErpBtypeName,@CreateTime,@shopID,@YsTotal,@YfTotal);";

            return db.ExecSQL(insertSql);
        }

        /// <summary>
        /// 添加职员档案关联表
        /// </summary>
        /// <param name="raldalinEmpRelations"></param>
        public override bool SetEmployeeRelations(IDataBase db, RaldalinEmployeeRelations raldalinEmpRelations, string type)
        {
            // A blank EcShopEmployeeID stops the save with false before any parameter is added.
            if (string.IsNullOrWhiteSpace(raldalinEmpRelations.EcShopEmployeeID))
            {
                return false;
            }
            db.AddInParam("EcShopEmployeeID", raldalinEmpRelations.EcShopEmployeeID);
            db.AddInParam("EcShopEmployeeNo", raldalinEmpRelations.EcShopEmployeeNo);
            db.AddInParam("EcShopEmployeeName", raldalinEmpRelations.EcShopEmployeeName);
            db.AddInParam("ErpEtypeID", raldalinEmpRelations.ErpEtypeID);
            db.AddInParam("ERPType", raldalinEmpRelations.ERPType);
            db.AddInParam("ErpEtypeNo", raldalinEmpRelations.ErpEtypeNo);
            db.AddInParam("ErpEtypeName", raldalinEmpRelations.ErpEtypeName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinEmpRelations.shopID);

            string insertSql = "";
            // Only the exact string "1" selects delete-and-insert. Any other value, null included,
            // updates the row found by ERPType and shop.
            if (type == "1")
            {
                insertSql = "delete from [RaldalinEmployeeRelations] where shopID=@shopID and ERPType=@ERPType;";

                insertSql += @"INSERT INTO [RaldalinEmployeeRelations]
 ([EcShopEmployeeID], [EcShopEmployeeNo], [EcShopEmployeeName], [ErpEtypeID],[ERPType], [ErpEtypeNo], [ErpEtypeName], [CreateTime],[shopID]) 
VALUES (@EcShopEmployeeID,@EcShopEmployeeNo,@EcShopEmployeeName,@ErpEtypeID,@ERPType,@ErpEtypeNo,@ErpEtypeName,@CreateTime,@shopID);";
            }
            else
            {
                // The update leaves ErpEtypeID and CreateTime as stored and changes only the
                // shop-side fields and the ERP number and name. If no row matches, nothing is
                // inserted, because an UPDATE never adds rows.
                insertSql = @"update [RaldalinEmployeeRelations] set EcShopEmployeeID=@EcShopEmployeeID,EcShopEmployeeNo=@EcShopEmployeeNo,
EcShopEmployeeName=@EcShopEmployeeName,ErpEtypeNo=@ErpEtypeNo,ErpEtypeName=@ErpEtypeName
where ERPType=@ERPType and shopID=@shopID";
            }
            return db.ExecSQL(insertSql);
        }

        /// <summary>
        /// 添加业务员档案关联表
        /// </summary>
        /// <param name="raldalinEmpRelations"></param>
        public override bool SetSalesManRelations(IDataBase db, RaldalinEmployeeSalesManRelations raldalinEmpRelations, string type)
        {
            // This check uses IsNullOrEmpty, unlike the employee check, so an id made only of
            // spaces passes.
            if (string.IsNullOrEmpty(raldalinEmpRelations.EcShopSalesManID))
            {
                return false;
            }

            db.AddInParam("EcShopSalesManID", raldalinEmpRelations.EcShopSalesManID);
            db.AddInParam("EcShopSalesManNo", raldalinEmpRelations.EcShopSalesManNo);
            db.AddInParam("EcShopSalesManName", raldalinEmpRelations.EcShopSalesManName);
            db.AddInParam("ErpEtypeID", raldalinEmpRelations.ErpEtypeID);
            db.AddInParam("ERPType", raldalinEmpRelations.ERPType);
            db.AddInParam("ErpEtypeNo", raldalinEmpRelations.ErpEtypeNo);
            db.AddInParam("ErpEtypeName", raldalinEmpRelations.ErpEtypeName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinEmpRelations.shopID);

            string insertSql = "";
            // Every save deletes the shop's rows for this ERPType and inserts a new one, so
            // CreateTime is reset each time.
            insertSql = "delete from [RaldalinEmployeeSalesManRelations] where shopID=@shopID and ERPType=@ERPType;";
       

            insertSql += @"INSERT INTO [RaldalinEmployeeSalesManRelations]
                     ([EcShopSalesManID], [EcShopSalesManNo], [EcShopSalesManName], [ErpEtypeID],[ERPType], [ErpEtypeNo], [ErpEtypeName], [CreateTime],[shopID]) 
                     VALUES (@EcShopSalesManID,@EcShopSalesManNo,@EcShopSalesManName,@ErpEtypeID,@ERPType,@ErpEtypeNo,@ErpEtypeName,@CreateTime,@shopID);";
        

            return db.ExecSQL(insertSql);
        }

        /// <summary>
        /// 添加商品档案关联表
        /// </summary>
        /// <param name="raldalinProductRelations"></param>
        public override bool SetProductRelations(IDataBase db, RaldalinProductRelations raldalinProductRelations, string Type)
        {
            // Both the SKU id and the product id must be non-blank; if either is blank, the method
            // returns false.
            if (string.IsNullOrWhiteSpace(raldalinProductRelations.EcShopSkuID) || string.IsNullOrWhiteSpace(raldalinProductRelations.EcShopProductID))
            {
                return false;
            }
            db.AddInParam("EcShopProductID", raldalinProductRelations.EcShopProductID);
            db.AddInParam("EcShopSkuID", raldalinProductRelations.EcShopSkuID);
            db.AddInParam("EcShopSkuNo", raldalinProductRelations.EcShopSkuNo);
            db.AddInParam("EcShopSkuName", raldalinProductRelations.EcShopSkuName);
            db.AddInParam("EcShopSpecification", raldalinProductRelations.EcShopSpecification);
            db.AddInParam("ErpProductID", raldalinProductRelations.ErpProductID);
            db.AddInParam("ERPType", raldalinProductRelations.ERPType);
            db.AddInParam("ErpProductNo", raldalinProductRelations.ErpProductNo);
            db.AddInParam("ErpProductName", raldalinProductRelations.ErpProductName);
            db.AddInParam("OwnerID", raldalinProductRelations.OwnerID);
            db.AddInParam("OwnerNo", raldalinProductRelations.OwnerNo);
            db.AddInParam("OwnerName", raldalinProductRelations.OwnerName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinProductRelations.shopID);
            // Price, CostPrice and MktPrice are bound as 0, so both the insert and the update
            // write zero prices whatever the record holds.
            db.AddInParam("Price", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("MktPrice", 0);
            string insertSql;
            // Type "1" replaces the link for this ERPType and shop; any other value updates it in
            // place.
            if (Type == "1")
            {
                // T-SQL accepts DELETE without FROM. This removes every existing link for the
                // ERPType in this shop before the insert.
                insertSql = "delete RaldalinProductRelations where ERPType=@ERPType  and ShopID=@shopID;";
                insertSql += @"INSERT INTO [RaldalinProductRelations]
                         (EcShopProductID,[EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [EcShopSpecification], [ErpProductID],[ERPType], [ErpProductNo], [ErpProductName], [CreateTime],UpdateTime,OwnerID,OwnerNo,OwnerName,shopID,Price,CostPrice,MktPrice) 
                          VALUES (@EcShopProductID,@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,@ErpProductID,@ERPType,@ErpProductNo,@ErpProductName,@CreateTime,@UpdateTime,@OwnerID,@OwnerNo,@OwnerName,@shopID,@Price,@CostPrice,@MktPrice);";
                // Both branches clear RaldalinStock for the same ERPType and shop, so stock rows are
                // dropped whenever the product link changes.
                insertSql += "delete RaldalinStock where ERPType=@ERPType and ShopID=@shopID;";
            }
            else
            {
                // The update keeps ErpProductID and CreateTime and sets UpdateTime to now. It
                // affects no rows when no link exists for the ERPType and shop.
                insertSql = @"update RaldalinProductRelations set EcShopProductID=@EcShopProductID,EcShopSkuID=@EcShopSkuID,EcShopSkuNo=@EcShopSkuNo,EcShopSkuName=@EcShopSkuName,
                        EcShopSpecification=@EcShopSpecification,ErpProductNo=@ErpProductNo,ErpProductName=@ErpProductName,OwnerID=@OwnerID,UpdateTime=@UpdateTime,
                        OwnerNo=@OwnerNo,OwnerName=@OwnerName,Price=@Price,CostPrice=@CostPrice,MktPrice=@MktPrice
                        where ERPType=@ERPType and shopID=@shopID;";
                insertSql += "delete RaldalinStock where ERPType=@ERPType and ShopID=@shopID;";
            }

            return db.ExecSQL(insertSql);
        }

        /// <summary>
        /// 添加仓库档案关联表
        /// </summary>
        /// <param name="raldalinStorageRelations"></param>
        public override bool SetStorageRelations(IDataBase db, RaldalinStorageRelations raldalinStorageRelations, string Type)
        {
            // A non-blank shop storage id and a non-empty ERPType are both required, since ERPType
            // is the key that both branches below match on.
            if (string.IsNullOrWhiteSpace(raldalinStorageRelations.EcShopStorageID) || string.IsNullOrEmpty(raldalinStorageRelations.ERPType))
            {
                return false;
            }
            db.AddInParam("EcShopStorageID", raldalinStorageRelations.EcShopStorageID);
            db.AddInParam("EcShopStorageNo", raldalinStorageRelations.EcShopStorageNo);
            db.AddInParam("EcShopStorageName", raldalinStorageRelations.EcShopStorageName);
            db.AddInParam("ErpStorageID", raldalinStorageRelations.ErpStorageID);
            db.AddInParam("ERPType", raldalinStorageRelations.ERPType);
            db.AddInParam("ErpStorageNo", raldalinStorageRelations.ErpStorageNo);
            db.AddInParam("ErpStorageName", raldalinStorageRelations.ErpStorageName);
            db.AddInParam("CreateTime", DateTime.Now);
            // The model property is ShopID, but it is bound under the name shopID to match @shopID
            // in the SQL.
            db.AddInParam("shopID", raldalinStorageRelations.ShopID);

            string insertSql = "";
            // Type "1" deletes and re-inserts. Other values update the existing row and leave
            // ErpStorageID and CreateTime unchanged.
            if (Type == "1")
            {
                insertSql = "delete from [RaldalinStorageRelations] where shopID=@shopID and ERPType=@ERPType;";

                insertSql += @"INSERT INTO [RaldalinStorageRelations]
                       ([EcShopStorageID], [EcShopStorageNo], [EcShopStorageName], [ErpStorageID],[ERPType], [ErpStorageNo], [ErpStorageName], [CreateTime],[shopID]) 
                       VALUES (@EcShopStorageID,@EcShopStorageNo,@EcShopStorageName,@ErpStorageID,@ERPType,@ErpStorageNo,@ErpStorageName,@CreateTime,@shopID);";
            }
            else
            {
                insertSql = @"update RaldalinStorageRelations set EcShopStorageID=@EcShopStorageID,EcShopStorageNo=@EcShopStorageNo,
                    EcShopStorageName=@EcShopStorageName,ErpStorageNo=@ErpStorageNo,ErpStorageName=@ErpStorageName 
                    where ERPType=@ERPType and shopID=@shopID";
            }


            return db.ExecSQL(insertSql);
        }
        #endregion

        #region 同步失败的数据
        /// <summary>
        /// 添加客户档案同步失败记录
        /// </summary>
        /// <param name="btype"></param>
        /// <param name="raldalinConfig"></param>
        public override bool AddBtypeFail(IDataBase db, RaldalinCustomerRelations btype, RaldalinConfig raldalinConfig)
        {
            // Each call appends a new failure row and deletes nothing first, so repeated failures
            // for the same ERPType build up as separate rows.
            string InsertSql = @"INSERT INTO [RaldalinCustomerFail] ([ERPType], [ShopID], [CreateTime], [state], [message]) 
                           VALUES (@ERPType,@ShopID,@CreateTime,@state,@message);
";

            db.AddInParam("ERPType", btype.ERPType);
            // The shop comes from raldalinConfig, not from the failed record.
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            // state and message are copied from the record exactly as the caller set them.
            db.AddInParam("state", btype.state);
            db.AddInParam("message", btype.message);
            return db.ExecSQL(InsertSql);
        }
        #endregion

        /// <summary>
        /// Reads the shop storage id linked to an ERP storage within one shop. The ErpStorageID
        /// argument is compared with the ERPType column, the key SetStorageRelations deletes and
        /// updates by. top(1) has no ORDER BY, so when several rows share that key and shop, which
        /// row is returned is not fixed.
        /// </summary>
        public override string GetEcShopStorageID(IDataBase db, string ErpStorageID, int shopId)
        {
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("shopId", shopId);
            string sql = "select top(1) EcShopStorageID  from RaldalinStorageRelations where ERPType=@ErpStorageID and shopId=@shopId";
            return db.GetString(sql);
        }
    }
}
