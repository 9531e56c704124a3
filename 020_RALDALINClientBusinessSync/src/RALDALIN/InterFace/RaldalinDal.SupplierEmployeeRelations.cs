/*
 * Data-access methods on the abstract RaldalinDal keep per-shop mapping tables between shop-side
 * and ERP-side records: storage, supplier, employee, salesman and price relations, plus failure
 * logs and upload-order settings. Each method registers its named parameters on the passed
 * IDataBase with AddInParam and then runs a single SQL text against it, so the parameters must be
 * added before that method's ExecSQL, GetString, GetDataRow or GetDataTable call. Most writes
 * replace a mapping by running a delete and an insert in one batch. Only
 * SetRaldalinUpOrderBillConfig opens a transaction itself, and it commits or rolls back on the
 * same db.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpStore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// QCT标准抽象类
    /// </summary>
    public abstract partial class RaldalinDal
    {
        /// <summary>
        /// 删除关系逻辑删除QctStorageRelations表，1.清空IsEcDelete为0的数据2.更新IsEcDelete为1
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="storageIdList"></param>
        /// <returns></returns>
        public virtual bool LogicDeleteRaldalinStorageRelationByEcShopStorageId(IDataBase db, int shopId, List<int> storageIdList)
        {
            // A null or empty list returns false before any SQL runs, so the shop's existing flags
            // are left as they are.
            if (storageIdList == null || !storageIdList.Any())
                return false;
            bool result = false;
            // RemoveAll changes the caller's list in place, so the caller also loses its zero ids.
            // Distinct then builds a new list that only this method uses.
            storageIdList.RemoveAll(i => i == 0);
            storageIdList = storageIdList.Distinct().ToList();
            // If every id was zero, the method returns false here, before the shop-wide reset
            // below runs.
            if (!storageIdList.Any())
                return false;

            // Clears every flag for the shop first, so after this call only the ids in this list
            // are marked. shopId is an int, so formatting it into the text can only insert digits.
            var sqlClear = string.Format("update RaldalinStorageRelations set IsEcDelete=0 where ShopId={0} and IsEcDelete=1;", shopId);
            // The return value of this reset is not kept. The method's result reflects only the
            // marking statement or statements that follow.
            db.ExecSQL(sqlClear);

            // Up to 99 ids fit in one UPDATE. Larger lists are split into chunks of 100 below.
            if (storageIdList.Count < 100)
            {
                // Marks the listed shop storage ids as deleted. The int ids are embedded in the IN
                // list via ToJoinString(',').
                var sql = string.Format(@"update RaldalinStorageRelations set IsEcDelete=1 where ShopId={0} and EcShopStorageID in ({1});", shopId, storageIdList.ToJoinString(','));
                result = db.ExecSQL(sql);
            }
            else
            {
                // Every chunk's UPDATE is appended to one builder and sent as a single batch, so
                // there is one round trip however many chunks there are.
                StringBuilder sb = new StringBuilder(1000);

                int pageIndex = 1;
                int pageSize = 100;

                while (true)
                {
                    // Pages are 1-based. With 250 ids, pages 1, 2 and 3 take 100, 100 and 50 ids,
                    // and page 4 is empty, which ends the loop.
                    List<int> list = storageIdList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    if (list == null || !list.Any())
                        break;

                    sb.Append(string.Format(@"update RaldalinStorageRelations set IsEcDelete=1 where ShopId={0} and EcShopStorageID in ({1});", shopId, list.ToJoinString(',')));
                    pageIndex++;
                }
                // The result is the outcome of the whole batch as ExecSQL reports it, not of each
                // chunk.
                result = db.ExecSQL(sb.ToString());
            }

            return result;
        }

        /// <summary>
        /// RaldalinStorageRelations中所有商城id
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual List<int> GetAllEcShopStorageId(IDataBase db, int shopId)
        {
            // Returns each storage id once per shop, even if several relation rows share it.
            // ToIntList converts the single-column table.
            var sql = string.Format(@"select distinct EcShopStorageID from RaldalinStorageRelations where shopId={0};", shopId);
            return db.GetDataTable(sql).ToIntList();
        }


        /// <summary>
        /// 操作-倒写供应商时使用
        /// 删除供应经商ID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public virtual bool ClearSupplierRelations(IDataBase db, string ID)
        {
            // ID is the relation table's own row key, not a shop or ERP id, so exactly the chosen
            // mapping row is targeted.
            db.AddInParam("ID", ID);
            var sql = @"delete RaldalinSupplierRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 修改商城供应商的关闭状态时使用
        /// 操作 删除供应经商ID RaldalinSupplierRelations表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopSupplierID"></param>
        /// <returns></returns>
        public virtual bool CloseSupplierRelations(IDataBase db, string EcShopSupplierID, int shopId)
        {
            // Removes the mapping for one shop supplier, but only within the given shop.
            db.AddInParam("EcShopSupplierID", EcShopSupplierID);
            db.AddInParam("shopID", shopId);
            var sql = @"delete RaldalinSupplierRelations where EcShopSupplierID=@EcShopSupplierID and shopID=@shopID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Replaces the supplier mapping for a shop. The delete removes any row that already uses
        /// either this ERP id or this shop supplier id, so each side maps to at most one partner.
        /// For example, with rows A↔X and B↔Y, setting A↔Y deletes both rows and inserts only A↔Y.
        /// The Type argument is not read.
        /// </summary>
        public virtual bool SetSupplierRelations(IDataBase db, RaldalinSupplierRelations raldalinSuppRelations, string Type)
        {
              
            db.AddInParam("EcShopSupplierID", raldalinSuppRelations.EcShopSupplierID);
            db.AddInParam("EcShopSupplierNo", raldalinSuppRelations.EcShopSupplierNo);
            db.AddInParam("EcShopSupplierName", raldalinSuppRelations.EcShopSupplierName);
            db.AddInParam("ErpBtypeID", raldalinSuppRelations.ErpBtypeID);
            db.AddInParam("ErpBtypeNo", raldalinSuppRelations.ErpBtypeNo);
            db.AddInParam("ErpBtypeName", raldalinSuppRelations.ErpBtypeName);
            // CreateTime is set here from the local clock, not taken from the passed object.
            db.AddInParam("CreateTime", System.DateTime.Now);
            db.AddInParam("shopID", raldalinSuppRelations.shopID);
            db.AddInParam("YsTotal", raldalinSuppRelations.YsTotal);
            db.AddInParam("YfTotal", raldalinSuppRelations.YfTotal);
            var sql = "";
            // The delete and the insert go in one batch and run in that order, so the new row
            // cannot be caught by its own delete.
            sql = @"delete from [RaldalinSupplierRelations] where shopID=@shopID and (ErpBtypeID=@ErpBtypeID or EcShopSupplierID=@EcShopSupplierID);";
            sql += @"INSERT INTO [RaldalinSupplierRelations]
 ([EcShopSupplierID], [EcShopSupplierNo], [EcShopSupplierName], [ErpBtypeID], [ErpBtypeNo], [ErpBtypeName], [CreateTime],[shopID],YsTotal,YfTotal) 
VALUES (@EcShopSupplierID,@EcShopSupplierNo,@EcShopSupplierName,@ErpBtypeID,@ErpBtypeNo,@ErpBtypeName,@CreateTime,@shopID,@YsTotal,@YfTotal);";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 检查商城供应商是否已匹配ERP供应商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopSupplierID"></param>
        /// <returns></returns>
        public virtual string CheckEcShopSupplier(IDataBase db, string EcShopSupplierID, int shopID)
        {
            // The count comes back as a string through GetString, so callers compare text such as
            // "0" rather than a number.
            db.AddInParam("EcShopSupplierID", EcShopSupplierID);
            db.AddInParam("shopID", shopID);
            var sql = @"select count(1) from RaldalinSupplierRelations where EcShopSupplierID=@EcShopSupplierID and shopID=@shopID";
            return db.GetString(sql);
        }
        /// <summary>
        /// 添加供应商转换失败信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="btype"></param>
        /// <returns></returns>
        public virtual bool AddSupplierFail(IDataBase db, RaldalinSupplierRelations btype, RaldalinConfig raldalinConfig)
        {
            // The shop id comes from the config argument, not from btype, so the row is logged
            // under the configured shop.
            var sql = @"INSERT INTO [RaldalinSupplierFail] ([ErpBtypeID], [ShopID], [CreateTime], [state], [message]) 
                           VALUES (@ErpBtypeID,@ShopID,@CreateTime,@state,@message);
";
            db.AddInParam("ErpBtypeID", btype.ErpBtypeID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", System.DateTime.Now);
            db.AddInParam("state", btype.state);
            db.AddInParam("message", btype.message);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 删除供应商转换失败信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpBtypeID"></param>
        /// <returns></returns>
        public virtual bool DeleteSupplierFail(IDataBase db, string ErpBtypeID, int shopID)
        {
            // Clears the failure entries of one ERP supplier in one shop. Typically used once that
            // supplier converts successfully.
            var sql = @"delete RaldalinSupplierFail where ErpBtypeID=@ErpBtypeID and shopID=@shopID";
            db.AddInParam("ErpBtypeID", ErpBtypeID);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 删除所有转换失败信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual bool DeleteSupplierFail(IDataBase db, int shopID)
        {
            // Clears every supplier failure entry of the shop, whatever ERP id it has.
            var sql = @"delete RaldalinSupplierFail where  shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取商城未操作供应商，已修改供应商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopStores"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual List<SupplierInfoDto> GetNoOperationSupplier(IDataBase db, List<SupplierInfoDto> shopStores, int shopId)
        {
            // Finds the existing mapping rows that match the incoming suppliers by shop supplier
            // id or by non-blank ERP number, limited to one shop. The ERP-number clause is added
            // only when some incoming item has such a number.
            var querybtype = string.Empty;
            // query3 is lazy, so Any and AddInParams each enumerate shopStores again.
            var query3 = shopStores.Where(x => !x.ErpBtypeNo.IsNullOrWhiteSpace()).Select(x => x.ErpBtypeNo);
            if (query3.Any())
                querybtype = " or ErpBtypeNo in (" + AddInParams(db, "ErpBtypeNo", query3) + ") ";


            // The two prefixes differ, so parameter names such as EcShopSupplierID0 and
            // ErpBtypeNo0 cannot collide. With an empty shopStores, the id list becomes NULL and
            // the IN matches nothing.
            string sql = "SELECT EcShopSupplierID,EcShopSupplierNo,EcShopSupplierName FROM RaldalinSupplierRelations WHERE (EcShopSupplierID in (" + AddInParams(db, "EcShopSupplierID", shopStores.Select(x => x.EcShopSupplierID)) + ") " + querybtype + ") AND shopID=@shopID";
            db.AddInParam("shopID", shopId);
            // Returns only the three shop-side columns mapped onto SupplierInfoDto. Other fields
            // are left unset by the query.
            return db.GetDataTable(sql).ToEntitiyList<SupplierInfoDto>();
        }

        internal static string AddInParams<T>(IDataBase db, string prefix, IEnumerable<T> values)
        {
            var names = new List<string>();
            foreach (var value in values)
            {
                // The counter is the number of names added so far, so the suffixes run 0, 1, 2 and
                // so on in enumeration order.
                var name = prefix + names.Count;
                db.AddInParam(name, value);
                names.Add("@" + name);
            }
            return names.Count > 0 ? string.Join(",", names) : "NULL";
        }

        /// <summary>
        /// 操作-倒写员工时使用
        /// 删除员工ID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public virtual bool ClearEmployeeRelations(IDataBase db, string ID)
        {
            // Deletes one employee mapping by its row key ID.
            db.AddInParam("ID", ID);
            var sql = @"delete RaldalinEmployeeRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 修改商城员工的关闭状态时使用
        /// 操作 删除员工ID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopEmployeeID"></param>
        /// <returns></returns>
        public virtual bool CloseEmployeeRelations(IDataBase db, string EcShopEmployeeID, int shopId)
        {
            // Removes the mapping of one shop employee within the given shop.
            db.AddInParam("EcShopEmployeeID", EcShopEmployeeID);
            db.AddInParam("shopID", shopId);
            var sql = @"delete RaldalinEmployeeRelations where EcShopEmployeeID=@EcShopEmployeeID and shopID=@shopID";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 检查商城员工是否已匹配ERP员工
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopEmployeeID"></param>
        /// <returns></returns>
        public virtual DataRow CheckEcShopEmployee(IDataBase db, string EcShopEmployeeID, int shopID)
        {
            // Returns the full mapping row, or whatever GetDataRow yields when none matches. The
            // string-returning supplier check returns a count instead.
            db.AddInParam("EcShopEmployeeID", EcShopEmployeeID);
            db.AddInParam("shopID", shopID);
            var sql = @"select * from RaldalinEmployeeRelations where EcShopEmployeeID=@EcShopEmployeeID and shopID=@shopID";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// Writes an employee mapping. A blank shop employee id returns false with no SQL and no
        /// parameters added.
        /// </summary>
        public virtual bool SetEmployeeRelations(IDataBase db, RaldalinEmployeeRelations raldalinEmpRelations, string Type)
        {
            if (string.IsNullOrWhiteSpace(raldalinEmpRelations.EcShopEmployeeID))
                return false;

            db.AddInParam("EcShopEmployeeID", raldalinEmpRelations.EcShopEmployeeID);
            // When the shop-side number is blank, the ERP employee number is stored in its place.
            // For example, an empty EcShopEmployeeNo with ErpEtypeNo E01 stores E01.
            db.AddInParam("EcShopEmployeeNo", string.IsNullOrWhiteSpace(raldalinEmpRelations.EcShopEmployeeNo) ? raldalinEmpRelations.ErpEtypeNo : raldalinEmpRelations.EcShopEmployeeNo);
            db.AddInParam("EcShopEmployeeName", raldalinEmpRelations.EcShopEmployeeName);
            db.AddInParam("ErpEtypeID", raldalinEmpRelations.ErpEtypeID);
            db.AddInParam("ErpEtypeNo", raldalinEmpRelations.ErpEtypeNo);
            db.AddInParam("ErpEtypeName", raldalinEmpRelations.ErpEtypeName);
            db.AddInParam("CreateTime", System.DateTime.Now);
            db.AddInParam("shopID", raldalinEmpRelations.shopID);
            var sql = "";
            // Type "1" replaces the ERP employee's row in the shop with delete plus insert. Any
            // other value updates the existing row in place, keyed by ERP id and shop.
            if (Type == "1")
            {
                // Only ErpEtypeID is used to delete, unlike the supplier version, so another row
                // that already uses the same shop employee id is kept.
                sql = @"delete from [RaldalinEmployeeRelations] where shopID=@shopID and ErpEtypeID=@ErpEtypeID;";
                sql += @"INSERT INTO [RaldalinEmployeeRelations]
 ([EcShopEmployeeID], [EcShopEmployeeNo], [EcShopEmployeeName], [ErpEtypeID], [ErpEtypeNo], [ErpEtypeName], [CreateTime],[shopID]) 
VALUES (@EcShopEmployeeID,@EcShopEmployeeNo,@EcShopEmployeeName,@ErpEtypeID,@ErpEtypeNo,@ErpEtypeName,@CreateTime,@shopID);";
            }
            else
            {
                // The update does not touch CreateTime, so the original creation time is kept even
                // though the parameter was added.
                sql = @"update [RaldalinEmployeeRelations] set EcShopEmployeeID=@EcShopEmployeeID,EcShopEmployeeNo=@EcShopEmployeeNo,
EcShopEmployeeName=@EcShopEmployeeName,ErpEtypeNo=@ErpEtypeNo,ErpEtypeName=@ErpEtypeName
where ErpEtypeID=@ErpEtypeID and shopID=@shopID";
            }
          
            return db.ExecSQL(sql);
        }


        /// <summary>
        /// 业务员转化添加
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinEmpRelations"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public virtual bool SetSalesManRelations(IDataBase db, RaldalinEmployeeSalesManRelations raldalinEmpRelations, string Type)
        {
            // Uses IsNullOrEmpty, so an id made only of spaces gets past this check. The employee
            // version rejects such an id.
            if (string.IsNullOrEmpty(raldalinEmpRelations.EcShopSalesManID)) { return false; }
            db.AddInParam("EcShopSalesManID", raldalinEmpRelations.EcShopSalesManID);
            db.AddInParam("EcShopSalesManNo", raldalinEmpRelations.EcShopSalesManNo);
            db.AddInParam("EcShopSalesManName", raldalinEmpRelations.EcShopSalesManName);
            db.AddInParam("ErpEtypeID", raldalinEmpRelations.ErpEtypeID);
            db.AddInParam("ErpEtypeNo", raldalinEmpRelations.ErpEtypeNo);
            db.AddInParam("ErpEtypeName", raldalinEmpRelations.ErpEtypeName);
            db.AddInParam("CreateTime", System.DateTime.Now);
            db.AddInParam("shopID", raldalinEmpRelations.shopID);
            var sql = "";
            // One shop salesman per ERP employee per shop: any earlier row for this ErpEtypeID is
            // deleted before the insert in the same batch.
            sql = @"delete from [RaldalinEmployeeSalesManRelations] where shopID=@shopID and ErpEtypeID=@ErpEtypeID;";
            sql += @"INSERT INTO [RaldalinEmployeeSalesManRelations]
 ([EcShopSalesManID], [EcShopSalesManNo], [EcShopSalesManName], [ErpEtypeID], [ErpEtypeNo], [ErpEtypeName], [CreateTime],[shopID]) 
VALUES (@EcShopSalesManID,@EcShopSalesManNo,@EcShopSalesManName,@ErpEtypeID,@ErpEtypeNo,@ErpEtypeName,@CreateTime,@shopID);";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 检查商城业务员是否已匹配ERP员工
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopSaleManID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public virtual DataRow CheckEcShopSaleManEmployee(IDataBase db, string EcShopSaleManID, int shopID)
        {
            // The parameter is named EcShopSalesManID to match the SQL, although the argument is
            // spelled EcShopSaleManID.
            db.AddInParam("EcShopSalesManID", EcShopSaleManID);
            db.AddInParam("shopID", shopID);
            var sql = @"select * from RaldalinEmployeeSalesManRelations where EcShopSalesManID=@EcShopSalesManID and shopID=@shopID";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// 删除业务员关系及其上传记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public virtual bool ClearSaleManRelations(IDataBase db, string ID)
        {
            db.AddInParam("ID", ID);
            // The upload-log delete must run first, because its subquery reads ErpEtypeID from the
            // relation row that the second statement removes. In the reverse order, the subquery
            // would find no row.
            var sql = @"delete RaldalinCustomerSalesManRelationUploadLog where ErpEtypeID=(select ErpEtypeID from RaldalinEmployeeSalesManRelations where ID=@ID);delete RaldalinEmployeeSalesManRelations where ID=@ID;";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 添加员工转换失败信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="etype"></param>
        /// <returns></returns>
        public virtual bool AddEmployeeFail(IDataBase db, RaldalinEmployeeRelations etype, RaldalinConfig raldalinConfig)
        {
            // Mirrors AddSupplierFail for employees. The shop comes from the config, and the state
            // and message come from the relation object.
            var sql = @"INSERT INTO [RaldalinEmployeeFail] ([ErpEtypeID], [ShopID], [CreateTime], [state], [message]) 
                           VALUES (@ErpEtypeID,@ShopID,@CreateTime,@state,@message);
";
            db.AddInParam("ErpEtypeID", etype.ErpEtypeID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", System.DateTime.Now);
            db.AddInParam("state", etype.state);
            db.AddInParam("message", etype.message);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除员工转换失败信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpEtypeID"></param>
        /// <returns></returns>
        public virtual bool DeleteEmployeeFail(IDataBase db, string ErpEtypeID, int shopID)
        {
            // Clears one ERP employee's failure entries within one shop.
            var sql = @"delete RaldalinEmployeeFail where ErpEtypeID=@ErpEtypeID and shopID=@shopID";
            db.AddInParam("ErpEtypeID", ErpEtypeID);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除所有转换失败信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual bool DeleteEmployeeFail(IDataBase db, int shopID)
        {
            // Clears all employee failure entries of the shop.
            var sql = @"delete RaldalinEmployeeFail where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 操作-倒写价格时使用
        /// 删除价格ID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public virtual bool ClosePriceRelations(IDataBase db, string ID)
        {
            // Deletes the price mapping by row key ID, whatever its price code.
            db.AddInParam("ID", ID);
            var sql = @"delete RaldalinPriceRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 检查商城价格是否已匹配ERP价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcshopPriceID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public virtual string CheckEcShopPrice(IDataBase db, string EcshopPriceID, int shopID)
        {
            db.AddInParam("EcshopPriceID", EcshopPriceID);
            db.AddInParam("shopID", shopID);
            // The count is returned as text, as in CheckEcShopSupplier.
            var sql = @"select count(1) from RaldalinPriceRelations where EcshopPriceID=@EcshopPriceID and shopID=@shopID";
            return db.GetString(sql);
        }

        /// <summary>
        /// Returns every price mapping of the shop as entities.
        /// </summary>
        public virtual List<RaldalinPriceRelations> GetPriceRelations(IDataBase db, int shopID)
        {
            var sql = "select  * from RaldalinPriceRelations where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<RaldalinPriceRelations>(sql);
        }
        /// <summary>
        /// Replaces the mapping for one ERP price code in a shop. Rows are keyed by ErpPriceCode,
        /// not by ErpPriceID, so a new ERP id with the same code overwrites the old row.
        /// </summary>
        public virtual bool SetPriceRelations(IDataBase db, RaldalinPriceRelations raldalinPriceRelations)
        {

            db.AddInParam("ErpPriceID", raldalinPriceRelations.ErpPriceID);
            db.AddInParam("ErpPriceCode", raldalinPriceRelations.ErpPriceCode);
            db.AddInParam("ErpPriceOldName", raldalinPriceRelations.ErpPriceOldName);
            db.AddInParam("ErpPriceNewName", raldalinPriceRelations.ErpPriceNewName);
            db.AddInParam("EcshopPriceID", raldalinPriceRelations.EcshopPriceID);
            db.AddInParam("EcshopPriceName", raldalinPriceRelations.EcshopPriceName);
            db.AddInParam("CreateTime", System.DateTime.Now);
            db.AddInParam("shopID", raldalinPriceRelations.ShopID);
            var sql = "";
            // The delete runs before the insert in one batch, so at most one row per code and shop
            // is left.
            sql = @"delete from [RaldalinPriceRelations] where shopID=@shopID and ErpPriceCode=@ErpPriceCode;";
            sql += @"INSERT INTO [RaldalinPriceRelations]
 ([ErpPriceID], [ErpPriceCode], [ErpPriceOldName], [ErpPriceNewName], [EcshopPriceID], [EcshopPriceName], [CreateTime],[shopID]) 
VALUES (@ErpPriceID,@ErpPriceCode,@ErpPriceOldName,@ErpPriceNewName,@EcshopPriceID,@EcshopPriceName,@CreateTime,@shopID);";
        
            return db.ExecSQL(sql);
        }

        #region RaldalinUpOrderBillConfig

        /// <summary>
        /// orderType filters only when above 0, so both 0 and the default -1 mean every type.
        /// orderUsing filters when 0 or above, so only a negative value means both enabled and
        /// disabled.
        /// </summary>
        public virtual List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfig(IDataBase db, int shopId, int orderType = -1, int orderUsing = -1)
        {
            var sql = @"SELECT * from RaldalinUpOrderBillConfig WHERE ShopId=@shopId";
            if (orderType > 0)
            {
                sql = sql + " and OrderType=@OrderType";
                db.AddInParam("OrderType", orderType);
            }

            if (orderUsing > -1)
            {
                sql = sql + " and OrderUsing=@OrderUsing";
                db.AddInParam("OrderUsing", orderUsing);
            }

            // shopId is always bound, and last, after the optional filter parameters.
            db.AddInParam("shopId", shopId);
            var dataTable = db.GetDataTable(sql);
            // An empty or missing table gives an empty list, never null, so callers can iterate
            // the result directly.
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                return dataTable.ToEntitiyList<RaldalinUpOrderBillConfig>();
            }
            return new List<RaldalinUpOrderBillConfig>();
        }

        /// <summary>
        /// Looks up one configuration entry by its ID, restricted to the shop. The result is a
        /// list, and it is empty when nothing matches.
        /// </summary>
        public virtual List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfigById(IDataBase db, int shopId, int id)
        {
            var sql = @"SELECT * from RaldalinUpOrderBillConfig WHERE ShopId=@shopId and ID=@id";
            db.AddInParam("ID", id);
            db.AddInParam("shopId", shopId);
            var dataTable = db.GetDataTable(sql);
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                return dataTable.ToEntitiyList<RaldalinUpOrderBillConfig>();
            }
            return new List<RaldalinUpOrderBillConfig>();
        }

        /// <summary>
        /// Saves order-upload settings inside one transaction and returns the ids it saved. Rows
        /// with an ID are updated, and new rows are inserted only when enabled.
        /// </summary>
        public virtual List<int> SetRaldalinUpOrderBillConfig(IDataBase db, List<RaldalinUpOrderBillConfig> list)
        {
            db.BeginTransaction();
            string sql;
            List<int> result = new List<int>();
            foreach (var model in list)
            {
                // shopID is bound for every model, including new disabled ones, which run no SQL
                // at all.
                db.AddInParam("shopID", model.shopID);
                // A positive ID means an existing row, so only its enabled flag, status, begin
                // time and CreateTime change. Type, code, name and condition stay as stored.
                if (model.ID > 0)
                {
                    db.AddInParam("ID", model.ID);
                    db.AddInParam("OrderUsing", model.OrderUsing ? 1 : 0);
                    db.AddInParam("OrderStatus", model.OrderStatus);
                    db.AddInParam("BeginTime", model.BeginTime);
                    db.AddInParam("CreateTime", DateTime.Now);
                    sql = "update RaldalinUpOrderBillConfig set OrderUsing=@OrderUsing,OrderStatus=@OrderStatus,BeginTime=@BeginTime,CreateTime=@CreateTime where ShopId=@shopId and ID=@ID";
                    // A failed update just leaves this ID out of the result. It does not cause a
                    // rollback.
                    if (db.ExecSQL(sql))
                    {
                        result.Add(model.ID);
                    }
                }
                else
                {
                    // New rows that are disabled are skipped and not stored. Each enabled one is
                    // inserted with OrderUsing fixed to 1.
                    if (model.ID <= 0 && model.OrderUsing)
                    {
                        db.AddInParam("OrderType", model.OrderType);
                        db.AddInParam("OrderCode", model.OrderCode);
                        db.AddInParam("OrderName", model.OrderName);
                        db.AddInParam("OrderStatus", model.OrderStatus);
                        db.AddInParam("BeginTime", model.BeginTime);
                        db.AddInParam("Condition", model.Condition);
                        db.AddInParam("CreateTime", DateTime.Now);
                        sql = "INSERT INTO [RaldalinUpOrderBillConfig] (shopID,OrderUsing,OrderType,OrderCode,OrderName,BeginTime,OrderStatus,Condition,CreateTime) VALUES (@shopID,1,@OrderType,@OrderCode,@OrderName,@BeginTime,@OrderStatus,@Condition,@CreateTime);select @@IDENTITY;";
                        // select @@IDENTITY returns the new key. A null result becomes -1, which
                        // the check below treats as a failed insert.
                        var id = db.ExecSQLReturnObj(sql).ToInt32IfNull(-1);
                        result.Add(id);
                    }
                }
            }

            // Any -1 from an insert rolls back every statement of the call, updates included, and
            // returns null instead of a partial list.
            if (result.Where(p => p < 0).Any())
            {
                db.RollbackTransaction();
                return null;
            }

            // When no insert failed, all updates and inserts are committed together. The list
            // holds the updated IDs and new keys in input order.
            db.CommitTransaction();
            return result;
        }
        #endregion
    }
}
