/*
 * Turns shop orders and returned orders into sale-delivery vouchers through the JalveVanSDK API,
 * and runs queries that compare the local RaldalinNewOrder and RaldalinNewReturnedOrder tables
 * with ERP tables to build cancel, unsynced, existing and repair lists. For orders, ImportOrder or
 * ImportWaveOrder calls addErpOrder, and addErpOrder calls addOrderIndexByAPI. That method builds
 * a SaleDeliveryCreateParam and posts it to "saleDelivery/Create". addErpOrder then reads the
 * ERP-assigned code back through ExistsBill and stores the order relation and a log row. Returned
 * orders take a parallel path through addErpReturnedOrder and AddReturnOrderIndexByAPI inside a
 * database transaction, using negated quantities and amounts. A separate draft path, addOrderIndex
 * with getCols, getRows and getRowValue, serializes an OrderJSON into eap_voucherdraft instead.
 * One SDK login per Order instance is kept in _sdk by GetYYSDK and shared by every API call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using System.Data;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.ERP;
using System.Web.Security;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.JalveVan.Param;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120
{
    /// <summary>
    /// T+12.0 销售出库单接口，接口对接客户销售订单
    /// </summary>
    public class Order : Interface.IOrder
    {
        /// <summary>
        /// Cached SDK returned by GetYYSDK on every later call on this instance, so delErpOrder,
        /// addOrderIndexByAPI and AddReturnOrderIndexByAPI share one login. It is assigned only
        /// after a token or re-login succeeds, and nothing in this class clears it, so changed
        /// credentials are not picked up while the instance lives.
        /// </summary>
        private JalveVanSDK _sdk;

        /// <summary>
        /// Type descriptor string written into OrderJSON data.__type by addOrderIndex; it is
        /// virtual, so a subclass can return a different descriptor without changing addOrderIndex.
        /// </summary>
        public virtual string YYDllInfo
        {
            get
            {
                return "Ufida.T.SA.DTO.SaleDeliveryDTO, Ufida.T.SA.DTO, Version = 12.1.0.0, Culture = neutral, PublicKeyToken = null";
            }
        }

        /// <summary>
        /// Descriptor placed in saledeliverydetails.__type by addOrderIndex, beside the cols list
        /// and the rows built by getRows.
        /// </summary>
        public virtual string saledeliverydetailsDllInfo
        {
            get
            {
                return "AjaxPro.DTOCollectionConverter,AjaxPro.2";
            }
        }

        /// <summary>
        /// 订单作废
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="cfg">配置对象</param>
        /// <param name="order">订单对象</param>
        /// <returns>是否操作成功</returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Finds the voucher linked to a non-cancelled local order of this shop by joining
            // erpOrderNo to SA_SaleDelivery.code, because the delete API needs the voucher's
            // ExternalCode rather than its code. SchemePrefix and shopID are formatted into the
            // text, while the order id is bound as @a_orderID.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,issync,b.ExternalCode
                            from {0}RaldalinNewOrder a
                            inner join SA_SaleDelivery b on a.erpOrderNo=b.code
                            where a.isCancel = 0  and a.shopId = '{1}' and a.orderID = @a_orderID 
                            ", RaldalinConfig.SchemePrefix, cfg.shopID);

            db.AddInParam("a_orderID", order.orderID);
            DataSet ds = db.GetDataSet(sql);

            // Only the first row is read. When no linked voucher is found, the method reports true
            // without calling the API, so an order with nothing in the ERP counts as already
            // deleted.
            var dr = ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : null;
            if (dr == null)
            {
                return true;
            }

            // The delete request identifies the voucher by ExternalCode, wrapped as an anonymous
            // object { dto = { ExternalCode } }.
            var param = new { dto = new { ExternalCode = dr["ExternalCode"].ToString() } };

            // Any exception, including one thrown while GetYYSDK logs in, turns into false; true
            // is returned only when Call completes without throwing.
            try
            {
                JalveVanSDK sdk = GetYYSDK(db, cfg);
                sdk.Call("saleDelivery/Delete", param);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Paged cancel list built with the IDataBase query builder: AddSelect names the aliased
        /// source table, ColumnNames, AddInWhere, PageSize and SortColumnNames are set first, and
        /// GetResultToTable then runs the page query and overwrites rowCount and pageCount. The
        /// param dictionary is not read by this overload.
        /// </summary>
        public override List<RaldalinNewOrder> GetCancelList(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            rowCount = 1;
            pageCount = 1;

            db.AddSelect(RaldalinConfig.SchemePrefix + "RaldalinNewOrder a ", "");
            // Erpdraft is the number of SA_SaleDelivery rows whose ExternalCode equals the order's
            // erpOrderNo and whose voucherState is 189, with isnull turning a null result into 0.
            db.ColumnNames = @"
                a.orderID,a.erpOrderNo,issync,
                 isnull((select COUNT(*) as erpDraft from SA_SaleDelivery  where ExternalCode=a.erpOrderNo and voucherState=189),0) as Erpdraft
                  ";

            // Only rows with isCancel 1 for this shop are listed, newest updateTime first.
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", cfg.shopID.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "a.updateTime desc";

            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);

            return dt.ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// Query-based overload: a null query or a shopId of zero or below throws
        /// ArgumentNullException before any database work. The shop's config is loaded through
        /// RaldalinDal so that DownLoadOrderType decides which bill table Erpdraft is checked
        /// against.
        /// </summary>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            if (query == null || query.shopId <= 0)
                throw new ArgumentNullException(nameof(query));

            var raldalinDal = new RaldalinDal();
            var cfg = raldalinDal.GetRaldalinConfig(db, query.shopId.ToString());

            string billTableName = "";
            // 出库单 maps to SA_SaleDelivery and 销售订单 to SA_SaleOrder; only these two enum values set
            // a table name.
            switch (cfg.DownLoadOrderType)
            {
                case DownLoadOrderTypeEnum.出库单:
                    billTableName = "SA_SaleDelivery";
                    break;
                case DownLoadOrderTypeEnum.销售订单:
                    billTableName = "SA_SaleOrder";
                    break;
            }

            db.AddSelect(RaldalinConfig.SchemePrefix + "RaldalinNewOrder a ", "");
            // Unlike the older overload, Erpdraft here holds the code of the first bill with
            // voucherState 189 that matches erpOrderNo by either ExternalCode or code, and the
            // text '1' when none matches.
            db.ColumnNames = @"a.orderID,a.erpOrderNo,issync,
                 isnull((select top 1 code as erpDraft from " + billTableName + "  where (ExternalCode=a.erpOrderNo or code=a.erpOrderNo) and voucherState=189),'1') as Erpdraft";

            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());
            // A keyword narrows the list to an exact orderID match; blank or whitespace keywords
            // add no filter.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                db.AddInWhere("a.orderID", query.keyword);
            }

            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";

            // pageIndex is passed as the page number. The total row count and page count come back
            // as out values and are copied into the PageResult together with the requested
            // pageSize.
            DataTable dt = db.GetResultToTable(query.pageIndex, out int total, out int pageCount);
            var li = dt.ToEntitiyList<RaldalinNewOrder>();

            return new PageResult<List<RaldalinNewOrder>>()
            {
                data = li,
                pageCount = pageCount,
                pageSize = query.pageSize,
                rowCount = total
            };
        }

        /// <summary>
        /// Returns the quantity and itemID of each line of one shop order from
        /// RaldalinNewOrderItems, read from the fixed raldalin_sys_data database rather than
        /// through SchemePrefix; erpOrder is bound as a parameter.
        /// </summary>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            string sql = @"
                        select c.qty as Qty,c.itemID
                        from raldalin_sys_data..RaldalinNewOrderItems c 
                        where 
                          c.orderID=@orderId and c.shopID=@shopID 
                        ";

            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);

            return db.GetDataTable(sql);
        }

        /// <summary>
        /// 获取订单作废列表
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="cfg">配置对象</param>
        /// <returns>是否</returns>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {

            // Lists every non-cancelled order of the shop with Erpdraft 0 when a voucher with
            // ExternalCode equal to erpOrderNo and voucherState 189 exists, and 1 otherwise. The
            // subquery selects the constant 0, so its result is either 0 or null, which isnull
            // maps to 1.
            string sql = @"select a.orderID,a.erpOrderNo,issync, 
                        isnull( (select 0 as erpDraft from SA_SaleDelivery  where ExternalCode=a.erpOrderNo and voucherState=189),1)  as Erpdraft
                        from raldalin_sys_data..RaldalinNewOrder a
                        where  a.isCancel = 0  and a.shopId = '" + cfg.shopID.ToString() + "'";

            return db.GetDataTable(sql);
        }

        /// <summary>
        /// 获取未审核的订单号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // The current time is formatted as text for the NextSyncTime comparison, so orders
            // scheduled for a later retry are held back until that time passes.
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Although this is a left join, the WHERE test on b.voucherState = 189 keeps only
            // orders that have a matching voucher. Only unsynced rows with faileCount below 6 are
            // returned, highest id first, and storageID is the voucher's idwarehouse cast to text.
            string sql = string.Format(@" select a.orderID,a.erpOrderNo,a.issync,CAST(b.idwarehouse as varchar) as storageID
                            from  {0}RaldalinNewOrder a 
                            left join SA_SaleDelivery b on a.erpOrderNo=b.Code 
                            where a.issync=0 and  b.voucherState=189 and a.erpOrderNo=b.Code and a.shopId='{1}' 
                            and a.faileCount<6 and a.NextSyncTime<='{2}' 
                            order by a.id desc", RaldalinConfig.SchemePrefix, shopId, time);


            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// Imports each order on its own; a failure does not stop the loop, and callEvent runs once
        /// per order. addErpOrder's "1" counts as success, "" as already existing, and any other
        /// text as failure. callEvent gets true for both success and already existing. Example:
        /// results "1", "", "0" give successCount 1, existCount 1, failCount 1 and flags true,
        /// true, false. A null or empty list returns zero counts and raises no events.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult r = new ImportOrderResult();
            r.successCount = 0;
            r.failCount = 0;
            if (orders == null || orders.Count == 0)
            {
                return r;
            }
            int i = 0;
            int n = orders.Count;
            for (i = 0; i < n; i++)
            {
                string err = addErpOrder(cfg, JobbatchId, orders[i]);
                if (err == "1")
                    r.successCount++;
                else if (err == "")
                    r.existCount++;
                else
                    r.failCount++;
                bool isSuccess = err == "1" || err == "";
                callEvent(cfg, orders[i], isSuccess);
            }
            return r;
        }

        /// <summary>
        /// 订单备注截取
        /// </summary>
        /// <param name="comment">订单备注</param>
        /// <param name="length">截取长度</param>
        /// <returns>截取后内容</returns>
        public virtual string SubOrderCommentLength(string comment, int length)
        {
            // Lengths are counted in bytes of Encoding.Default, not in characters. When the byte
            // count exceeds length, the first length bytes are decoded and the next line then
            // drops one more character. Example in a single-byte encoding: "abcdefg" with length 5
            // decodes to "abcde" and returns "abcd". A comment within the limit is returned
            // unchanged.
            string subComment = Encoding.Default.GetByteCount(comment) > length ? System.Text.Encoding.Default.GetString(Encoding.Default.GetBytes(comment), 0, length) : comment;

            return Encoding.Default.GetByteCount(comment) > length ? subComment.Substring(0, subComment.Length - 1) : subComment;
        }

        /// <summary>
        /// Updates and returns the erpcfg passed in. With a btype, BTypeId takes BtypeID when that
        /// is non-empty, and BTypeId2 takes BtypeID2 or else the BTypeId just resolved. ETypeId and
        /// DTypeId are replaced only by non-empty btype values. A null btype leaves erpcfg as it
        /// was. Example: BtypeID "" and BtypeID2 "" with a configured BTypeId of C01 set both
        /// fields to C01.
        /// </summary>
        protected virtual RaldalinConfigErp GetOrderErpCfg(IDataBase db, RaldalinConfigErp erpcfg, BtypeInfo btype, RaldalinConfig cfg, OrderIndexResult order)
        {
            //BUserCode为空,获取配置中默认客户会员
            if (btype != null)
            {
                // This must run before the BTypeId2 assignment, because that fallback reads the
                // BTypeId resolved here.
                erpcfg.BTypeId = string.IsNullOrEmpty(btype.BtypeID) ? erpcfg.BTypeId : btype.BtypeID;

                //销售客户ID为空获取开单客户
                erpcfg.BTypeId2 = string.IsNullOrEmpty(btype.BtypeID2) ? erpcfg.BTypeId : btype.BtypeID2;
            }

            //从客商档案获取层级取业务员和所属部门
            if (btype != null)
            {
                if (!string.IsNullOrEmpty(btype.EtypeID))
                {
                    erpcfg.ETypeId = btype.EtypeID;
                }
                if (!string.IsNullOrEmpty(btype.DtypeID))
                {
                    erpcfg.DTypeId = btype.DtypeID;
                }
            }

            return erpcfg;
        }

        /// <summary>
        /// 订单导入Erp
        /// </summary>
        /// <param name="cfg">配置对象</param>
        /// <param name="order">订单对象</param>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo = "")
        {
            // Returns "1" on success, including orders skipped by the excepted-warehouse check, ""
            // when a voucher with the order's external code already exists, and "0" on any
            // failure. Every "0" path writes a log row; the "" path writes none. The database, the
            // config service and the maximum bill number length are resolved per shop on each
            // call.
            RALDALINOrderLogDal logdal = new RALDALINOrderLogDal();
            RaldalinOrderDal dal = new RaldalinOrderDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            IConfig ibass = SyncFactory.GetConfig(cfg.shopID.ToString());
            int maxBillNumberLength = RaldalinConfigHelper.GetMaxBillNumberLength(cfg.ExtInfo);
            // Callers such as ImportWaveOrder pass a number in; otherwise it is derived from the
            // order id. A number longer than the configured maximum is blanked, so the Code sent
            // to the API is empty. Example: a maximum of 20 and a 24-character number give "".
            if (ErpOrderNo == "")
                ErpOrderNo = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);

            if (ErpOrderNo.Length > maxBillNumberLength)
                ErpOrderNo = "";

            try
            {
                RaldalinConfigErp erpcfg = ibass.GetErpType(db, cfg);
                // Without ERP base settings, the order is logged at level 2 and rejected before
                // any customer lookup or API call.
                if (erpcfg == null)//新增的erp要参考这个，从客商表获取基本信息
                {
                    logdal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", null);
                    return "0";
                }

                // The customer record is looked up by shop user only when userType is "2".
                // Otherwise null goes to OrderImportUtil.GetOrderErpCfg.
                BtypeInfo btype = order.userType == "2" ? ibass.GetErpBtypeByEcShopUserId(db, cfg, cfg.shopID, order) : null;

                //订单导入获取层级对应信息赋值
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, btype, cfg, order);

                // When a customer record is attached, its BUserCode replaces BTypeId;
                // addOrderIndexByAPI sends this value as Customer.Code and uses it for tax rate
                // lookups.
                if (erpcfg.BtypeInfo != null)
                    erpcfg.BTypeId = erpcfg.BtypeInfo.BUserCode;

                // Orders in an excepted warehouse are linked and marked synced without creating
                // any voucher, then reported as success "1".
                if (OrderImportUtil.CheckExceptWarehouse(cfg, erpcfg, order.StorageId))
                {
                    dal.addRelation(db, cfg, order);
                    dal.UpdateSyncTag(db, order.orderID, cfg.shopID);
                    logdal.addLog(cfg.shopID, JobbatchId, order, "订单处于例外仓库中，已排除", 1, "", null);
                    return "1";
                }

                string error = "";
                int rsRows = 0;
                string extendCode;
                // addOrderIndexByAPI returns -1 when the external code already exists, 1 after the
                // create call returns, and 0 with error set otherwise. extendCode receives the
                // ExternalCode it used, which the lookup below needs.
                rsRows = addOrderIndexByAPI(db, cfg, erpcfg, order, ref error, out extendCode, ErpOrderNo);

                if (rsRows == -1)
                {
                    return "";//订单已存在
                }

                // An error message takes precedence over the row count, so an API error is logged
                // with its own text rather than the generic failure text.
                if (!string.IsNullOrEmpty(error))
                {
                    logdal.addLog(cfg.shopID, JobbatchId, order, error, 2, "0", null);
                    return "0";
                }

                if (rsRows < 1)
                {
                    logdal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0", null);
                    return "0";
                }


                // The base addOrderPayInfo returns null, so this step passes unless a subclass
                // supplies payment handling. On an error, the rollback runs before the log row is
                // written with db.
                string error2 = addOrderPayInfo(db, cfg, erpcfg, rsRows, order);
                if (!string.IsNullOrEmpty(error2))
                {
                    db.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, order, error2, 2, "0", db);
                    return "0";
                }

                // The create call's response is not used. The ERP-assigned code is read back by
                // ExternalCode, and exactly one matching voucher is required; zero or several
                // matches count as a failed import.
                DataTable dt = ExistsBill(db, extendCode, "");
                if (dt == null || dt.Rows.Count != 1)
                {
                    logdal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败,ERP入库失败", 2, "0", null);
                    return "0";
                }
                // ErpOrderNo now holds the code the ERP assigned, not the number requested, and
                // this is what addRelation stores for later joins on erpOrderNo.
                ErpOrderNo = dt.Rows[0]["code"].ToString();

                if (!new RaldalinOrderDal().addRelation(db, cfg, order, ErpOrderNo, false))
                {
                    logdal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0", null);
                    return "0";
                }

                // Success is logged with the ERP code and db; failure logs pass "0" and null
                // instead.
                logdal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, ErpOrderNo, db);
                return "1";

            }
            catch (Exception e)
            {
                // Any exception, including a login failure inside GetYYSDK, is logged at level 3
                // with its message and falls through to "0".
                logdal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + e.Message, 3, "0", null);
            }
            return "0";
        }

        /// <summary>
        /// 订单导入--记录付款信息
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="cfg">配置对象</param>
        /// <param name="erpcfg">配置对像</param>
        /// <param name="orderIndexId">订单</param>
        /// <param name="order">订单信息</param>
        /// <returns>状态</returns>
        public virtual string addOrderPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int orderIndexId, OrderIndexResult order) { return null; }

        /// <summary>
        /// 当前ERP单据是否已存在
        /// </summary>
        /// <param name="billCode">单据编码</param>
        /// <param name="billType">单据类型</param>
        /// <returns>单据是否已存在</returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // Matches SA_SaleDelivery on ExternalCode, not code, and returns the code column of
            // each match. addOrderIndex and addOrderIndexByAPI treat any row as already existing,
            // while addErpOrder and addErpReturnedOrder need exactly one.
            db.AddInParam("billcode", billCode);
            string sql = @"
             select code from SA_SaleDelivery  where ExternalCode=@billcode";
            return db.GetDataTable(sql);
        }

        public string masterBillDftSql
        {
            get
            {
                // Parameterized insert into eap_voucherdraft; addOrderIndex binds all eight @
                // names on the same db object before running it with ExecSQL.
                return @"insert into [eap_voucherdraft]
                        ([DraftType],[VoucherName],[Json],[Name],[CreatedTime],[Code],[UserId],[IsHandMade])
                        values
                        (@DraftType,@VoucherName,@Json,@Name,@CreatedTime,@Code,@UserId,@IsHandMade)";
            }
        }

        /// <summary>
        /// Returns an empty string for every call.
        /// </summary>
        public string getBillCode()
        {
            return "";
        }

        /// <summary>
        /// Alternative column list for getRowValue. Compared with getCols, it has
        /// pricestrategytypeid instead of lastmodifiedfield and adds the promotion present and
        /// group fields. It leaves out the secondary-unit, date, retail, profit, origprice,
        /// origdiscount and discount columns.
        /// </summary>
        public List<string> getColsModel1()
        {
            return new List<string>() {
                "code",
                "idwarehouse",
                "idinventory",
                "idunit",
                "quantity",
                "latestsaleorigtaxprice",
                "origdiscountprice",
                "taxrate",
                "origtaxprice",
                "origdiscountamount",
                "origtaxamount",
                "existingquantity",
                "existingcompositionquantity",
                "compositionquantity",
                "discountrate",
                "origtax",
                "discountprice",
                "taxprice",
                "discountamount",
                "tax",
                "taxamount",
                "ispresent",
                "ismanualcost",
                "costprice",
                "costamount",
                "availablequantity",
                "availablecompositionquantity",
                "pricestrategytypename",
                "pricestrategyschemenames",
                "promotionvouchercodes",
                "taxflag",
                "pricestrategytypeid",
                "promotionvoucherids",
                "ismemberintegral",
                "ispromotionpresent",
                "pricestrategyschemeids",
                "modifyfieldsforpromotion",
                "promotionpresentvouchercode",
                "promotionsinglevouchercode",
                "promotionsinglegroupid",
                "promotionpresentgroupid",
                "promotionsinglevoucherts",
                "promotionpresentvoucherts"};
        }


        /// <summary>
        /// 获取列信息
        /// </summary>
        /// <returns>列信息</returns>
        public virtual List<string> getCols()
        {
            // Defines both the cols list sent with the draft and the order of values in every row
            // from getRowValue, so rows[i][j] belongs to cols[j]. Adding a name here adds a value
            // to every row, read from the TPlusCols property of that name.
            return new List<string>() { "code", "idwarehouse", "idinventory", "idunit",
                "quantity", "latestsaleorigtaxprice", "origdiscountprice", "taxrate", "origtaxprice", "origdiscountamount", "origtaxamount", "existingquantity", "existingcompositionquantity", 
                "unitexchangerate", "idunit2", "quantity2", "compositionquantity", "productiondate", "expirydate", "retailprice", "latestcost", "singleinvgrossprofit", "grossprofit", "grossprofitrate", 
                "origprice", "discountrate", "origtax", "origdiscount", "discountprice", "taxprice", "discountamount", "tax", "taxamount", "discount", "deliverydate", "ispresent", "ismanualcost", 
                "costprice", "costamount", "availablequantity", "availablecompositionquantity", "pricestrategytypename", "pricestrategyschemenames", "promotionvouchercodes", "taxflag", "lastmodifiedfield", 
                "promotionvoucherids", "ismemberintegral", "ispromotionpresent", "pricestrategyschemeids", "modifyfieldsforpromotion", "promotionsinglevouchercode", "promotionsinglevoucherts" };

        }

        /// <summary>
        /// 获取T+行值
        /// </summary>
        /// <param name="colrowModel">T+明细表实体</param>
        /// <param name="col">列集合</param>
        /// <returns>T+行数据</returns>
        public List<Object> getRowValue(TPlusCols colrowModel, List<string> col)
        {
            // Reads each named property of colrowModel through ReflectionHelper, one value per
            // column in the same order. Example: cols "code","quantity" on a row with quantity 2
            // give "0000", 2.
            List<object> rows = new List<object>();
            var count = col.Count;
            for (int i = 0; i < count; i++)
            {
                rows.Add(ReflectionHelper.GetPropertyValue(colrowModel, col[i]));
            }
            return rows;
        }

        /// <summary>
        /// 获取订单行数据
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="cfg">配置对象</param>
        /// <param name="erpcfg">erp类别</param>
        /// <param name="index">订单对象</param>
        /// <param name="cols">T+行对象</param>
        /// <param name="error">错误信息</param>
        /// <returns>T+行数据</returns>
        public List<List<object>> getRows(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, List<string> cols, ref string error)
        {
            // For each order item, the shop SKU and owner are mapped to an ERP inventory id, the
            // inventory row is loaded and a TPlusCols row is filled. The first unmapped or missing
            // item sets error and returns null, dropping rows already built. A delivery-fee row
            // from getDlyFeeRows is added last when one is returned.
            var ptypeTaobaoYouJiu = SyncFactory.GetProduct(cfg.shopID.ToString());
            List<List<object>> li = new List<List<object>>();
            TPlusCols colRow;
            foreach (OrderDetailResult item in index.orderItems)
            {
                string ptypeID = ptypeTaobaoYouJiu.GetPtypeTypeIDBySkuID(db, cfg.shopID, item.skuId, item.skuOwnerID);
                // An empty id and the values "-1" and "-2" are all treated as no mapping for this
                // SKU.
                if (string.IsNullOrEmpty(ptypeID) || ptypeID == "-1" || ptypeID == "-2")
                {
                    error = "商品：【" + item.skuName + "】未设置商品对应关系";
                    return null;
                }
                var ptype = JalveVanOrderIndexHelper.getPtype(db, ptypeID);
                if (ptype == null)
                {
                    error = "商品：【" + item.skuName + "】在erp系统中不存在";
                    return null;
                }

                // Stock and ATPQuantity are rounded to whole numbers with "f0" and parsed back for
                // existingquantity and availablequantity. The rounded ATP text plus the unit name
                // forms availablecompositionquantity. Example: ATPQuantity 12.6 with unit pcs
                // gives 13 and "13pcs".
                string quantityText = ptype["Quantity"].ToDecimalIfNull().ToString("f0");
                string atpQuantityText = ptype["ATPQuantity"].ToDecimalIfNull().ToString("f0");
                var PUnitName = ptype["unit_name"].ToString();

                var latestsaleorigtaxprice = item.price.ToDecimalIfNull();
                var total = item.total.ToDecimalIfNull();
                var latestcost = item.cost.ToDecimalIfNull();
                var quantity = item.qty.ToDecimalIfNull();
                // Prices come from item.price, cost from item.cost, and all amount fields from
                // item.total, while taxrate and tax stay 0. Example: price 10, cost 6, quantity 3
                // give singleinvgrossprofit 4, grossprofit 12 and costamount 18.
                // origdiscountamount, origtaxamount, discountamount and taxamount all equal
                // item.total.
                colRow = new TPlusCols()
                {
                    //序号
                    code = "0000",
                    //仓库
                    idwarehouse = erpcfg.KTypeId.ToInt32IfNull(),
                    //存货
                    idinventory = ptypeID.ToInt32IfNull(),
                    //计量单位
                    idunit = ptype["Unit_id"].ToInt32IfNull(),
                    //数量
                    quantity = quantity,
                    //最新零售含税价
                    latestsaleorigtaxprice = latestsaleorigtaxprice,
                    //原币含税单价
                    origdiscountprice = latestsaleorigtaxprice,
                    //税率
                    taxrate = 0,
                    //原币无折扣税单价
                    origtaxprice = latestsaleorigtaxprice,
                    //原币无折扣额
                    origdiscountamount = item.total.ToDecimalIfNull(),
                    //原币无折扣税额
                    origtaxamount = item.total.ToDecimalIfNull(),
                    //现存量
                    existingquantity = quantityText.ToDecimalIfNull(),
                    //换算率描述.现存量
                    existingcompositionquantity = "",
                    //辅计量单位的换算率
                    unitexchangerate = 0,
                    //辅计量单位
                    idunit2 = 0,
                    //数量（辅计量）
                    quantity2 = "",
                    //换算率描述.数量
                    compositionquantity = "",
                    //生产日期
                    productiondate = "0001-01-01",
                    //失效日期
                    expirydate = "0001-01-01",
                    //零售价
                    retailprice = latestsaleorigtaxprice,
                    //最新成本价
                    latestcost = latestcost,
                    //未税毛利
                    singleinvgrossprofit = latestsaleorigtaxprice - latestcost,
                    //毛利
                    grossprofit = quantity * (latestsaleorigtaxprice - latestcost),
                    //毛利率
                    grossprofitrate = 0,
                    //原始无税单价
                    origprice = latestsaleorigtaxprice,
                    //折扣
                    discountrate = latestsaleorigtaxprice,
                    //原税无折扣率
                    origtax = 0,
                    //无折扣额（原币）
                    origdiscount = 0,
                    //原币折扣单价
                    discountprice = latestsaleorigtaxprice,
                    //原币含税单价
                    taxprice = latestsaleorigtaxprice,
                    //折扣额
                    discountamount = total,
                    //折扣后税额=无折扣额*税率
                    tax = 0,
                    //折扣后金额
                    taxamount = total,
                    //促销优惠（原币）
                    discount = 0,
                    //交货日期
                    deliverydate = "0001-01-01",
                    //赠品
                    ispresent = false,
                    //手工调整成本价标志
                    ismanualcost = false,
                    //成本单价
                    costprice = latestcost,
                    //成本金额
                    costamount = latestcost * quantity,
                    //现存量
                    availablequantity = atpQuantityText.ToDecimalIfNull(),
                    //换算率描述
                    availablecompositionquantity = atpQuantityText + PUnitName,
                    //----------------------
                    //折扣方案类型名称 
                    pricestrategytypename = "",
                    //折扣方案名称（多个折扣方案用分号分隔）
                    pricestrategyschemenames = "",
                    //单据脚打折促销代码
                    promotionvouchercodes = "",
                    //升级折扣属性 
                    taxflag = true,
                    //最后一只变更字段
                    lastmodifiedfield = "",
                    //记录单据脚打折促销ID 
                    promotionvoucherids = "",
                    //标记行是否会员积分  
                    ismemberintegral = false,
                    //是否促销赠品行(存储行的促销行是否赠品)
                    ispromotionpresent = false,
                    //存储折扣方案ID,保存时重算需要用到 
                    pricestrategyschemeids = "",
                    //促销升级修改字段
                    modifyfieldsforpromotion = "PromotionPresentVoucherID",
                    //单据脚单品促销单号
                    promotionsinglevouchercode = "",
                    //单据脚单品促销单号时间戳
                    promotionsinglevoucherts = "",
                };
                // Only the properties named in cols are read, in that order, so extra TPlusCols
                // fields set above are left out of the row.
                var row = getRowValue(colRow, cols);
                li.Add(row);
            }
            // The fee row is added after every product row, and only when getDlyFeeRows returns
            // one.
            var lix = getDlyFeeRows(db, cfg, erpcfg, index, cols);
            if (lix != null)
            {
                li.Add(lix);
            }
            return li;
        }

        /// <summary>
        /// Returns null when dlyFee is zero or negative, or when no inventory row exists for
        /// cfg.extCfg.dlyFeePrec, which serves as the fee's inventory id here. The row has quantity
        /// 1 and cost 0, so profit equals the fee. Example: dlyFee 8 gives prices 8, grossprofit 8
        /// and costamount 0. addOrderDetailDlyFee loads its inventory row by erpcfg.DlyFeePTypeId
        /// instead.
        /// </summary>
        public List<object> getDlyFeeRows(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, List<string> cols)
        {
            var dlyFee = index.dlyFee.ToDecimalIfNull();
            if (dlyFee <= 0)
                return null;

            var ptypeId = cfg.extCfg.dlyFeePrec;
            var ptype = JalveVanOrderIndexHelper.getPtype(db, ptypeId);
            if (ptype == null)
                return null;
            var latestsaleorigtaxprice = dlyFee;
            int num = 1;
            var total = dlyFee;
            decimal latestcost = 0;
            var colRow = new TPlusCols()
            {
                //序号
                code = "0000",
                //仓库
                idwarehouse = erpcfg.KTypeId.ToInt32IfNull(),
                //存货
                idinventory = ptypeId.ToInt32IfNull(),
                //计量单位
                idunit = ptype["Unit_id"].ToInt32IfNull(),
                //数量
                quantity = decimal.One,
                //最新零售含税价
                latestsaleorigtaxprice = dlyFee,
                //原币含税单价
                origdiscountprice = latestsaleorigtaxprice,
                //税率
                taxrate = 0,
                //原币无折扣税单价
                origtaxprice = latestsaleorigtaxprice,
                //原币无折扣额
                origdiscountamount = dlyFee,
                //原币无折扣税额
                origtaxamount = dlyFee,
                //现存量
                existingquantity = decimal.One,
                //换算率描述.现存量
                existingcompositionquantity = "",
                //辅计量单位的换算率
                unitexchangerate = 0,
                //辅计量单位
                idunit2 = 0,
                //数量（辅计量）
                quantity2 = "",
                //换算率描述.数量
                compositionquantity = "",
                //生产日期
                productiondate = "0001-01-01",
                //失效日期
                expirydate = "0001-01-01",
                //零售价
                retailprice = latestsaleorigtaxprice,
                //最新成本价
                latestcost = latestcost,
                //未税毛利
                singleinvgrossprofit = latestsaleorigtaxprice - latestcost,
                //毛利
                grossprofit = num * (latestsaleorigtaxprice - latestcost),
                //毛利率
                grossprofitrate = 0,
                //原始无税单价
                origprice = latestsaleorigtaxprice,
                //折扣
                discountrate = latestsaleorigtaxprice,
                //原税无折扣率
                origtax = 0,
                //无折扣额（原币）
                origdiscount = 0,
                //原币折扣单价
                discountprice = latestsaleorigtaxprice,
                //原币含税单价
                taxprice = latestsaleorigtaxprice,
                //折扣额
                discountamount = total,
                //折扣后税额=无折扣额*税率
                tax = 0,
                //折扣后金额
                taxamount = total,
                //促销优惠（原币）
                discount = 0,
                //交货日期
                deliverydate = "0001-01-01",
                //赠品
                ispresent = false,
                //手工调整成本价标志
                ismanualcost = false,
                //成本单价
                costprice = latestcost,
                //成本金额
                costamount = latestcost * num,
                //现存量
                availablequantity = 0,
                //换算率描述
                availablecompositionquantity = "",
                //----------------------
                //折扣方案类型名称 
                pricestrategytypename = "",
                //折扣方案名称（多个折扣方案用分号分隔）
                pricestrategyschemenames = "",
                //单据脚打折促销代码
                promotionvouchercodes = "",
                //升级折扣属性 
                taxflag = true,
                //最后一只变更字段
                lastmodifiedfield = "",
                //记录单据脚打折促销ID 
                promotionvoucherids = "",
                //标记行是否会员积分  
                ismemberintegral = false,
                //是否促销赠品行(存储行的促销行是否赠品)
                ispromotionpresent = false,
                //存储折扣方案ID,保存时重算需要用到 
                pricestrategyschemeids = "",
                //促销升级修改字段
                modifyfieldsforpromotion = "PromotionPresentVoucherID",
                //单据脚单品促销单号
                promotionsinglevouchercode = "",
                //单据脚单品促销单号时间戳
                promotionsinglevoucherts = "",
            };
            var row = getRowValue(colRow, cols);
            return row;
        }
        /// <summary>
        /// 订单导入第一步(订单备份)
        /// </summary>
        /// <param name="cfg">配置对象</param>
        /// <param name="index">订单对象</param>
        /// <returns>是否操作成功</returns>
        public virtual int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index,ref string errorMsg, string ErpOrderNo = "")
        {
            // Draft path. A voucher whose ExternalCode equals orderCode returns -1. Otherwise an
            // OrderJSON is built with fixed header references and rows from getRows. A row error
            // returns 0 with errorMsg set. Otherwise the serialized JSON is inserted into
            // eap_voucherdraft, giving 1 when ExecSQL succeeds and 0 when it does not.
            string orderCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                orderCode = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }

            //记录存在
            DataTable dt = ExistsBill(db, orderCode, "");
            if (dt != null && dt.Rows.Count != 0)
            {
                return -1;
            }

            string remark = OrderImportUtil.GetCommentStr(index, cfg, 255);

            string exchangeName = "366ec:";
            if (index.buyerMemo.Contains("积分换购"))
                exchangeName += "【积分换购】";

            OrderJSON odjson = new OrderJSON();
            odjson.data = new Data();

            odjson.__type = "";
            odjson.type = "";

            // Header __type comes from YYDllInfo, so an override of that property changes the
            // draft without touching this method.
            odjson.data.__type = YYDllInfo;

            odjson.data.id = null;
            odjson.data.idvoucherstate = "181";
            odjson.data.voucherdate = null;

            // Each reference field is set twice, as an id string on the header and as a nested
            // object carrying the same Id with a Code and Name. Both must change together.
            odjson.data.idissaleout = "305";
            odjson.data.issaleout = new Issaleout();
            odjson.data.issaleout.Id = "305";
            odjson.data.issaleout.Code = "00";
            odjson.data.issaleout.Name = "未出库";

            odjson.data.iddepartment = erpcfg.DTypeId.ToInt32IfNull();

            odjson.data.idwarehouse = erpcfg.KTypeId;
            odjson.data.idiscancel = "428";

            odjson.data.iscancel = new Iscancel();
            odjson.data.iscancel.Id = "428";
            odjson.data.iscancel.Code = "NoSettle";
            odjson.data.iscancel.Name = "未结清";

            odjson.data.ismodifiedcode = false;

            // This replaces the null voucherdate set above with the order's creation day formatted
            // as yyyy-MM-dd.
            odjson.data.voucherdate = index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd");

            odjson.data.code = orderCode;
            odjson.data.idbusinesstype = 65;

            odjson.data.idinvoicetype = "281";
            odjson.data.invoicetype = new Invoicetype();
            odjson.data.invoicetype.Id = "281";
            odjson.data.invoicetype.Code = "01";
            odjson.data.invoicetype.Name = "专用发票";

            odjson.data.saleinvoiceno = "";

            // The settle customer is always the same as the customer, both from erpcfg.BTypeId
            // parsed to an integer.
            odjson.data.idcustomer = erpcfg.BTypeId.ToInt32IfNull();
            odjson.data.idsettlecustomer = odjson.data.idcustomer;

            odjson.data.mobilephone = "";
            odjson.data.memberaddress = "";

            odjson.data.idcollaborateupvouchertype = null;
            odjson.data.idcollaborateupvoucher = null;

            odjson.data.idcurrency = 4;
            odjson.data.exchangerate = 1;
            odjson.data.deliverydate = "0001-01-01";

            odjson.data.address = "";
            odjson.data.linkman = "";
            odjson.data.contactphone = "";
            odjson.data.idrdstyle = 17;
            odjson.data.discountrate = 1;

            odjson.data.origprereceiveamount = 0;
            odjson.data.origsettleamount = 0;
            odjson.data.iscounteractdelivery = false;

            odjson.data.ispricetrace = true;

            odjson.data.isautogenerateinvoice = false;
            odjson.data.isseparatebywarehouse = false;

            odjson.data.iddatasource = "1531";
            odjson.data.datasource = new Datasource();
            odjson.data.datasource.Id = "1531";
            odjson.data.datasource.Code = "02";
            odjson.data.datasource.Name = "线下业务";

            odjson.data.datasource.ExternalVoucherCode = orderCode;

            odjson.data.sourcevouchercode = "";
            odjson.data.sourcevoucherdate = "0001-01-01";
            odjson.data.isautogeneratesaleout = false;

            //强制修改销售价标志 
            odjson.data.isnomodify = "";
            odjson.data.isnoarapbookkeeping = false;

            odjson.data.collaboratevouchercode = "";
            odjson.data.memo = orderCode;
            odjson.data.maker = erpcfg.EtypeInfo?.EFullName;
            odjson.data.reviser = "";
            odjson.data.auditor = "";
            odjson.data.auditeddate = "0001-01-01";
            odjson.data.printcount = 0;
            odjson.data.idmarketingorgan = 1;
            odjson.data.idrecivetype = "7";

            odjson.data.recivetype = new Recivetype();
            odjson.data.recivetype.Id = "7";
            odjson.data.recivetype.Code = "05";
            odjson.data.recivetype.Name = "其它";

            // All four header amounts equal finalFee. The detail rows carry item totals, so the
            // header total is not computed from the rows.
            odjson.data.origamount = index.finalFee.ToDecimalIfNull();
            odjson.data.origtaxamount = index.finalFee.ToDecimalIfNull();
            odjson.data.amount = index.finalFee.ToDecimalIfNull();
            odjson.data.taxamount = odjson.data.amount;
            odjson.data.name = null;
            odjson.data.status = "1";

            odjson.data.saledeliverydetails = new Saledeliverydetails();
            odjson.data.saledeliverydetails.__type = saledeliverydetailsDllInfo;
            odjson.data.saledeliverydetails.type = "";
            // cols has to be assigned before getRows, because each row is read property by
            // property against this same list.
            odjson.data.saledeliverydetails.cols = getCols();

            odjson.data.saledeliverydetails.rows = getRows(db, cfg, erpcfg, index, odjson.data.saledeliverydetails.cols,ref errorMsg);
            // A null row list or a non-empty errorMsg returns 0 before anything is written to the
            // database.
            if(odjson.data.saledeliverydetails.rows == null || !string.IsNullOrEmpty(errorMsg))
            {
                return 0;
            }

            // This line is reached only when errorMsg is null or empty, and it normalizes it to
            // "".
            errorMsg = "";

            string sql = masterBillDftSql;

            // The names match the placeholders in masterBillDftSql. Json carries the serialized
            // OrderJSON, Code the order number, and UserId erpcfg.ETypeId.
            db.AddInParam("DraftType", 0);
            db.AddInParam("VoucherName", "SaleDelivery");
            db.AddInParam("Json", odjson.GetJsonByObj());
            db.AddInParam("Name", "SaleDeliveryDTO");
            db.AddInParam("CreatedTime", DateTime.Now);
            db.AddInParam("Code", orderCode);
            db.AddInParam("UserId", erpcfg.ETypeId);
            db.AddInParam("IsHandMade", 1);

            if (db.ExecSQL(sql))
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// 通过日志订单导入(修复操作)
        /// </summary>
        /// <param name="cfg">配置对象</param>
        /// <param name="logId">日志ID</param>
        /// <returns>是否操作成功</returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            // Repeats an import recorded in a log row: the log is loaded, the order is fetched
            // again from the shop API by orderID, and addErpOrder runs with JobbatchId 0. Both "1"
            // and "" count as success, after which the log state is set to 1. The method itself
            // returns "0" for success and a message for each failure, and only the first returned
            // order is imported.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            RALDALINOrderLog loginfo = logDal.GetModel(db, logId, cfg.shopID);
            if (loginfo == null)
            {
                return "日志不存在";
            }
            RaldalinServiceAPI raldalinService = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["orderID"] = loginfo.OrderId;
            var r = raldalinService.OrderGetAll(param);
            if (r == null || r.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }
            string rs = addErpOrder(cfg, 0, r.result.orders[0]);
            if (rs != "1" && rs != "")
            {
                return "导入失败";
            }
            logDal.UpdateState(db, logId, 1, loginfo.OrderId, cfg.shopID.ToString());
            return "0";
        }


        /// <summary>
        /// Single-order import: the ERP number is computed here and passed in, so addErpOrder does
        /// not derive it again. Counters follow the same "1", "" and other mapping as ImportOrder,
        /// and an exception sets failCount 1 with its message. No callEvent is raised here.
        /// </summary>
        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            ImportOrderResult r = new ImportOrderResult();
            try
            {
                IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                string ErpOrderNo = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                string err = addErpOrder(cfg, 0, order, ErpOrderNo);
                if (err == "1")
                    r.successCount++;
                else if (err == "")
                    r.existCount++;
                else
                    r.failCount++;
            }
            catch (Exception e)
            {
                r.failCount = 1;
                r.message = e.Message;
            }
            return r;
        }

        /// <summary>
        /// Imports each returned order in turn, counting only "1" as success; every other result,
        /// including error text, counts as failure. The counts are written to the job batch, and
        /// "1" is returned whatever the per-order outcomes. Example: 5 returns with 3 successes
        /// record 3 and 2. A null or empty list returns a message and updates no batch.
        /// </summary>
        public override string ImportReturnedOrder(RaldalinConfig raldalinConfig,int JobbatchId, List<returnedOrderListResult> returnedOrders)
        {
            if (returnedOrders == null || returnedOrders.Count == 0)
                return "退货单列表为空信息为空";
            int count = 0;
            int i = 0;
            int n = returnedOrders.Count;
            for (i = 0; i < n; i++)
            {
                string err = addErpReturnedOrder(raldalinConfig, JobbatchId, returnedOrders[i]);
                if (err == "1")
                {
                    count++;
                }
            }
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            var returnedDal = new RaldalinReturnedOrderDal();
            returnedDal.UpdateJobBatch(db, JobbatchId, count, returnedOrders.Count - count, raldalinConfig.shopID);
            return "1";
        }

        /// <summary>
        /// Runs inside a transaction begun on the shop database, which is committed only after the
        /// returned-order record and the success log are written. Each other exit writes a log row
        /// with its own level: 2, 3, 4, 5, 6, or 7 for an exception.
        /// </summary>
        private string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            IConfig ibass = SyncFactory.GetConfig(raldalinConfig.shopID.ToString());
            int maxBillNumberLength = RaldalinConfigHelper.GetMaxBillNumberLength(raldalinConfig.ExtInfo);
            string ErpOrderNo = "";
            // ErpOrderNo starts empty, so the number always comes from getTH_ErpNumber. It is then
            // blanked when longer than the configured maximum.
            if (ErpOrderNo == "")
                ErpOrderNo = OrderImportUtil.getTH_ErpNumber(returnedOrder.returnedOrderID, raldalinConfig.shopID);

            if (ErpOrderNo.Length > maxBillNumberLength)
                ErpOrderNo = "";

            var returnedDal = new RaldalinReturnedOrderDal();
            try
            {
                db.BeginTransaction();
                RaldalinConfigErp erpcfg = ibass.GetErpType(db, raldalinConfig);
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2);
                    return "0";
                }

                // Unlike addErpOrder, the customer is looked up by the return's userID without
                // checking a user type.
                var Btype = ibass.GetErpBtypeByEcShopUserId(db, raldalinConfig.shopID, returnedOrder.userID);//用第一层级的
                //订单导入获取层级对应信息赋值
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, Btype, raldalinConfig, returnedOrder);

                if (erpcfg.BtypeInfo != null)
                    erpcfg.BTypeId = erpcfg.BtypeInfo.BUserCode;

                // The creation time is normalized to yyyy-MM-dd, with DateTime.Now given as the
                // fallback, before AddReturnOrderIndexByAPI formats it again as VoucherDate.
                returnedOrder.createTime = returnedOrder.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                // KTypeId is replaced by the warehouse user code, or by null when KtypeInfo is
                // null, and becomes the header Warehouse.Code.
                erpcfg.KTypeId = erpcfg.KtypeInfo?.KUserCode;

                string error = "";
                int rsRows = 0;
                string extendCode;
                rsRows = AddReturnOrderIndexByAPI(db, raldalinConfig, erpcfg, returnedOrder, ref error, out extendCode, ErpOrderNo);
                // For returns, an existing voucher is a failure: it is logged at level 3 and gives
                // "0", whereas an order in the same state gives "".
                if (rsRows == -1)
                {
                    db.RollbackTransaction();
                    returnedDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", 3);
                    return "0";
                }

                // The API error text itself is returned, so ImportReturnedOrder counts it as a
                // failure because it is not "1".
                if (!string.IsNullOrEmpty(error))
                {
                    db.RollbackTransaction();
                    returnedDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + error, 5);
                    return error;
                }

                //添加错误信息到ErpImportLog中
                if (rsRows < 1)
                {
                    db.RollbackTransaction();
                    returnedDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,主表操作错误", 4);
                    return "0";
                }
                DataTable dt = ExistsBill(db, extendCode, "");
                if (dt == null || dt.Rows.Count != 1)
                {
                    returnedDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,ERP未生成相应退货单," + error, 5);
                    return "0";
                }
                ErpOrderNo = dt.Rows[0]["code"].ToString();
                if (!returnedDal.AddReturned(db, raldalinConfig.shopID, returnedOrder, ErpOrderNo))
                {
                    db.RollbackTransaction();
                    returnedDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6);
                    return "0";
                }
                returnedDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", 1);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                returnedDal.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + e.Message, 7);
            }
            return "0";
        }
        /// <summary>
        /// Builds a create request with business type code "16". ExternalCode is always the
        /// getTH_ErpNumber value, while Code is ErpOrderNo and may be empty. It returns -1 when
        /// ExternalCode already exists, 0 with errorMsg for an unmapped or missing item or a
        /// RestException from the call, and 1 when the call returns. The header warehouse takes its
        /// ID from cfg.Krec and its code from erpcfg.KTypeId.
        /// </summary>
        public virtual int AddReturnOrderIndexByAPI(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult returnedOrder, ref string errorMsg, out string extendCode, string ErpOrderNo = "")
        {
            string orderCode = ErpOrderNo;
            extendCode = OrderImportUtil.getTH_ErpNumber(returnedOrder.returnedOrderID, cfg.shopID);

            //记录存在
            DataTable dt = ExistsBill(db, extendCode, "");
            if (dt != null && dt.Rows.Count != 0)
            {
                return -1;
            }

            var param = new BaseParam<SaleDeliveryCreateParam>
            {
                dto = new SaleDeliveryCreateParam()
                {
                    VoucherDate = returnedOrder.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"),
                    ExternalCode = extendCode,
                    Code = orderCode,
                    BusinessType = new BusiTypeDTO
                    {
                        Code = "16"
                    },
                    InvoiceType = JalveVanOrderTaxHelper.getInvoiceType(cfg, "02"),
                    Address = "",
                    ContactPhone ="",
                    Memo = returnedOrder.description,
                    LinkMan = "",

                    Customer = new CodeReferenceDTO()
                    {
                        Code = erpcfg.BTypeId
                    },
                    OrigAllowances = 0,//总优惠可为整单优惠换算
                    SaleDeliveryDetails = new List<SaleDeliveryDetailsParam>(),
                    
                    Clerk = new CodeDTO()
                    {
                        Code = erpcfg.EtypeInfo?.EUserCode
                    },

                    IsPriceTrace = true,

                    Warehouse = new WarehouseDTO()
                    {
                        ID = cfg.Krec,
                        Code = erpcfg.KTypeId
                    }
                }
            };
            if (!string.IsNullOrEmpty(erpcfg.DtypeInfo?.DUserCode))
            {
                param.dto.Department = new CodeDTO()
                {
                    Code = erpcfg.DtypeInfo?.DUserCode
                };
            }

            //获取编码转换后对应的商品erp编码
            List<JalveVanErpEntityRates> list1 = JalveVanOrderIndexHelper.GetErpPidAndTaxRate(db, cfg.shopID.ToString(), erpcfg.BTypeId, returnedOrder);
            // Inventory rows for all mapped type 1 keys are loaded in one query, then matched per
            // item in memory by getPtype.
            var li = JalveVanOrderIndexHelper.getPtype(db, list1.Where(n => n.type == 1).Select(n => n.keyId).ToList(), cfg);
            foreach (var item in returnedOrder.returnedItems)
            {
                // A null skuOwnerID is compared as "0", so mapping rows must store "0" for SKUs
                // without an owner.
                string ownerId = item.skuOwnerID ?? "0";
                string kery = list1.FirstOrDefault(N => N.ecKeyId1 == item.skuId && N.ecKeyId2 == ownerId && N.type == 1)?.keyId ?? "";
                if (string.IsNullOrEmpty(kery) || kery == "-1" || kery == "-2")
                {
                    errorMsg = "商品：【" + item.skuName + "】未设置商品对应关系";
                    return 0;
                }
                var ptype = JalveVanOrderIndexHelper.getPtype(li, kery);
                if (ptype == null)
                {
                    errorMsg = "商品：【" + item.skuName + "】在erp系统中不存在";
                    return 0;
                }

                // getPtypeUnit picks the inventory code, the unit name and whether the larger unit
                // applies, from the return's max-unit flag and rate; the rate defaults to 1.
                JalveVanOrderIndexHelper.getPtypeUnit(ptype, item.returnedMaxUnit, cfg, item.returnedUnitRate.ToDecimalIfNull(1), out string pUnitType, out string pUnitName, out bool isMaxUnit);
                // Quantity and amount are negated so the sale-delivery voucher records a return.
                // When isMaxUnit is true returnedQty is used, otherwise returnedMaxQty. An item
                // with returnedPrice 0 is flagged as present. Example: returnedQty 2 and
                // returnedTotal 30 give -2 and -30.
                var dal = new SaleDeliveryDetailsParam()
                {
                    Inventory = new CodeReferenceDTO()
                    {
                        Code = pUnitType
                    },
                    Unit = new UnitParam()
                    {
                        Name = pUnitName
                    },
                    Quantity = -(isMaxUnit ? item.returnedQty.ToDecimalIfNull() : item.returnedMaxQty.ToDecimalIfNull()),
                    OrigTaxAmount = -(item.returnedTotal.ToDecimalIfNull()),
                    IsPresent = item.returnedPrice.ToDecimalIfNull() == 0,
                    Warehouse = JalveVanOrderIndexHelper.GetErpWarehouseCode(cfg, list1, item.warehouseId, erpcfg.KtypeInfo.KUserCode),
                };

                param.dto.SaleDeliveryDetails.Add(dal);
            }

            // The SDK is obtained outside the try, so login errors reach addErpReturnedOrder's
            // catch. Only a RestException from Call is handled here, preferring the response body
            // over the message.
            JalveVanSDK sdk = GetYYSDK(db, cfg);
            try
            {
                sdk.Call<string>("saleDelivery/Create", param.GetJsonByObj());
                return 1;
            }
            catch (RestException e)
            {
                if (e.ResponseBody != null)
                {
                    errorMsg = e.ResponseBody;
                }
                else
                {
                    errorMsg = e.Message;
                }

                return 0;
            }
        }
        
        /// <summary>
        /// Lists unsynced returned orders of the shop whose erpReturnedOrderID matches an
        /// ST_RDRecord sourceVoucherCode with voucherState 189. returnStorageID maps that record's
        /// warehouse back to the shop storage id, or 0 when no mapping row exists.
        /// </summary>
        public override List<RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            var db =  DataBaseHelper.GetDB(cfg.shopID.ToString());
            string sql = @"select a.ID,returnedOrderID,erpReturnedOrderID,issync,
                            isnull((select ecshopStorageID from raldalin_sys_data..RaldalinStorageRelations where shopId=@shopID 
                            and ErpStorageID=b.idwarehouse),0) as returnStorageID    
                            from raldalin_sys_data..RaldalinNewReturnedOrder a 
                            left join ST_RDRecord b on a.erpReturnedOrderID=b.sourceVoucherCode
                            where a.issync=0 and b.voucherState=189 and a.shopId=@shopID";
            db.AddInParam("shopID", cfg.shopID.ToString());
            DataTable dt = db.GetDataTable(sql);
            return dt.ToEntitiyList<RaldalinReturnedOrder>();
        }


        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // The ids are turned into the IN list text by ToJoinSqlString. Only orders whose
            // erpOrderNo equals an SA_SaleDelivery code are returned.
            string strwhere = orderIds.ToJoinSqlString();

            string sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from {0}RaldalinNewOrder a 
                            join SA_SaleDelivery l on a.erpOrderNo = l.code
                            where  a.orderID in ({1}) and a.shopID='{2}';", RaldalinConfig.SchemePrefix, strwhere, shopId);

            var dbUser = db.GetDataTable(sql);
            return dbUser.ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// Union of two repair sets from RaldalinOriginalOrder. The first holds orders in state
        /// WAIT_SELLER_SEND_GOODS that have neither a draft in eap_voucherdraft (matched on code)
        /// nor a voucher in SA_SaleDelivery (matched on ExternalCode). The second holds
        /// TRADE_CLOSED orders that still have a draft while isCancel and issync are 0. Placeholder
        /// {n} takes the n-th of the thirteen format arguments, so the list must stay aligned when
        /// the SQL changes.
        /// </summary>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            //错误修复
            string sql = string.Format(@"
             select userCode,orderID,OriginalInfo from {0}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={1}  and raldalin.OrderState='WAIT_SELLER_SEND_GOODS'
             and NOT exists(
                 select a.orderID
                 from  {2}RaldalinNewOrder a 
                 left join eap_voucherdraft b on a.erpOrderNo=b.code and  a.shopId={3} 
                 where a.shopId={4}  and a.orderID=raldalin.orderID and a.erpOrderNo=b.code
                 )
                 
             and NOT exists(
                 select a.orderID
                 from  {5}RaldalinNewOrder a 
                 left join SA_SaleDelivery b on a.erpOrderNo=b.ExternalCode and  a.shopId={6} 
                 where a.shopId={7}  and a.orderID=raldalin.orderID and a.erpOrderNo=b.ExternalCode
                 ) 
             
             union all
             select userCode,orderID,OriginalInfo from {8}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={9}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  {10}RaldalinNewOrder a 
             left join eap_voucherdraft b on a.erpOrderNo=b.code and a.shopId={11}
             where a.shopId={12} and a.orderID=raldalin.orderID and a.erpOrderNo=b.code
             and a.isCancel=0 and a.issync=0
             )", RaldalinConfig.SchemePrefix, shopId, RaldalinConfig.SchemePrefix, shopId, shopId, RaldalinConfig.SchemePrefix, shopId, shopId, RaldalinConfig.SchemePrefix, shopId, RaldalinConfig.SchemePrefix, shopId, shopId);

            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// Always returns an empty list.
        /// </summary>
        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            return new List<RaldalinNewOrder>();
        }  

        /// <summary>
        /// 订单导入第一步(订单备份)
        /// </summary>
        /// <param name="cfg">配置对象</param>
        /// <param name="index">订单对象</param>
        /// <returns>是否操作成功</returns>
        public virtual int addOrderIndexByAPI(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, ref string errorMsg,out string extendCode, string ErpOrderNo = "")
        {
            // Builds a create request with business type code "15". Contact details come from the
            // order, and the memo is the comment text from GetCommentStr with limit 255.
            // OrigAllowances adds pmtFee and couponFaceValue, each read as 0 when absent, so 5 and
            // 10 give 15. Return values match AddReturnOrderIndexByAPI: -1 when the external code
            // exists, 0 with errorMsg, or 1.
            errorMsg = "";
            string orderCode = ErpOrderNo;
            extendCode = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);

            //记录存在
            DataTable dt = ExistsBill(db, extendCode, "");
            if (dt != null && dt.Rows.Count != 0)
            {
                return -1;
            }

            var param = new BaseParam<SaleDeliveryCreateParam>
            {
                dto = new SaleDeliveryCreateParam()
                {
                    VoucherDate = index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"),
                    ExternalCode = extendCode,
                    Code = orderCode,
                    BusinessType = new BusiTypeDTO
                    {
                        Code = "15"
                    },
                    InvoiceType = JalveVanOrderTaxHelper.getInvoiceType(cfg, "02"),
                    Address = index.addAddr,
                    ContactPhone = index.addMobile,
                    Memo = OrderImportUtil.GetCommentStr(index, cfg, 255),
                    LinkMan = index.addName,

                    Customer = new CodeReferenceDTO()
                    {
                        Code = erpcfg.BTypeId
                    },
                    OrigAllowances = index.pmtFee.ToDecimal(0) + index.couponFaceValue.ToDecimal(0),   //总优惠可为整单优惠换算
                    SaleDeliveryDetails = new List<SaleDeliveryDetailsParam>(),

                    Warehouse = new WarehouseDTO()
                    {
                        Code = erpcfg.KtypeInfo.KUserCode
                    },

                    Clerk = new CodeDTO()
                    {
                        Code = erpcfg.EtypeInfo?.EUserCode
                    },

                    IsPriceTrace = true
                }
            };
            if (!string.IsNullOrEmpty(erpcfg.DtypeInfo?.DUserCode))
            {
                param.dto.Department = new CodeDTO()
                {
                    Code = erpcfg.DtypeInfo?.DUserCode
                };
            }

            // The shop's WMS may adjust the request header before details are added. Any exception
            // from it is caught and ignored, so the import goes on.
            ToAnNto(db, cfg, index, param);

            //获取编码转换后对应的商品erp编码
            List<JalveVanErpEntityRates> list2 = JalveVanOrderIndexHelper.GetErpPidAndTaxRate(db, cfg.shopID.ToString(), erpcfg.BTypeId, index);
            // Inventory rows for every mapped type 1 key are loaded once. Each item then matches
            // its mapping row by SKU and owner, and that row also feeds the tax rate lookup.
            var ptypeList = JalveVanOrderIndexHelper.getPtype(db, list2.Where(n => n.type == 1).Select(n => n.keyId).ToList(), cfg);
            foreach (var item in index.orderItems)
            {
                string ownerId = item.skuOwnerID ?? "0";
                var pType = list2.FirstOrDefault(N => N.ecKeyId1 == item.skuId && N.ecKeyId2 == ownerId && N.type == 1);
                string kery = pType?.keyId ?? "";
                if (string.IsNullOrEmpty(kery) || kery == "-1" || kery == "-2")
                {
                    errorMsg = "商品：【" + item.skuName + "】未设置商品对应关系或ERP系统中不存在";
                    return 0;
                }
                var ptype = JalveVanOrderIndexHelper.getPtype(ptypeList, kery);
                if (ptype == null)
                {
                    errorMsg = "商品：【" + item.skuName + "】在erp系统中不存在";
                    return 0;
                }

                JalveVanOrderIndexHelper.getPtypeUnit(ptype, item.maxUnit, cfg, item.maxUnitRate.ToDecimalIfNull(1), out string pUnitType, out string pUnitName, out bool isMaxUnit);

                // The tax rate is resolved from the mapping rows for this product and customer.
                // GetBackTaxHelper then turns the line total and price into TaxedMoney, which
                // becomes OrigTaxAmount.
                var taxRate = JalveVanOrderIndexHelper.getProductTaxRate(list2, pType, erpcfg.BTypeId);

                var tax = JalveVanOrderTaxHelper.GetBackTaxHelper(cfg, taxRate, item.total.ToDecimalIfNull(), item.price.ToDecimalIfNull());

                // Quantity uses qty when isMaxUnit is true and maxQty otherwise. A productType of
                // "1" marks the line as present.
                var dal = new SaleDeliveryDetailsParam()
                {
                    Inventory = new CodeReferenceDTO()
                    {
                        Code = pUnitType
                    },
                    Unit = new UnitParam()
                    {
                        Name = pUnitName
                    },
                    Quantity = isMaxUnit ? item.qty.ToDecimalIfNull() : item.maxQty.ToDecimalIfNull(),
                    OrigTaxAmount = tax.TaxedMoney,
                    IsPresent = item.productType == "1",
                };
                // The barcode is sent only when the inventory row has one, so a DBNull column
                // leaves InventoryBarCode unset.
                if (ptype["barCode"] != DBNull.Value)
                {
                    dal.InventoryBarCode = ptype["barCode"].ToStringIfNull("");
                }
                GetLatestPrice(taxRate, ptype, dal);
                dal.Warehouse = JalveVanOrderIndexHelper.GetErpWarehouseCode(cfg, list2, item.StorageId, erpcfg.KtypeInfo.KUserCode);
                param.dto.SaleDeliveryDetails.Add(dal);
            }

            // The delivery fee line is added after every product line, and only when
            // addOrderDetailDlyFee returns one.
            var dlyFeeDetail = addOrderDetailDlyFee(db, cfg, erpcfg, index);
            if(dlyFeeDetail != null)
            {
                param.dto.SaleDeliveryDetails.Add(dlyFeeDetail);
            }

            // Same call and error handling as the return path: the SDK is obtained outside the
            // try, and a RestException yields 0 with the response body or message.
            JalveVanSDK sdk = GetYYSDK(db, cfg);
            try
            {
                sdk.Call<string>("saleDelivery/Create", param.GetJsonByObj());
                return 1;
            }
            catch (RestException e)
            {
                if (e.ResponseBody != null)
                {
                    errorMsg = e.ResponseBody;
                }
                else
                {
                    errorMsg = e.Message;
                }

                return 0;
            }
        }
        /// <summary>
        /// Copies LatestSalePrice and LatestPPrice when they are not DBNull. With a non-zero tax
        /// rate, the purchase price is multiplied by one plus the rate, so 100 at 0.13 becomes 113.
        /// If LatestPPrice was DBNull, the nullable product stays null.
        /// </summary>
        protected void GetLatestPrice(decimal? taxRate, DataRow dr, SaleDeliveryDetailsParam orderDetail)
        {
            int num = 1;
            if (dr["LatestSalePrice"] != DBNull.Value)
            {
                orderDetail.LatestSaleOrigTaxPrice = new decimal?(dr["LatestSalePrice"].ToDecimalIfNull());
            }
            if (dr["LatestPPrice"] != DBNull.Value)
            {
                orderDetail.LatestPOrigTaxPrice = new decimal?(dr["LatestPPrice"].ToDecimalIfNull());
            }
            if (taxRate.HasValue && taxRate.Value != 0)
            {
                orderDetail.LatestPOrigTaxPrice *= num + taxRate.Value;
            }

        }
        private void ToAnNto(IDataBase db, RaldalinConfig cfg, OrderIndexResult index, BaseParam<SaleDeliveryCreateParam> param)
        {
            try
            {
                IWMS wms = SyncFactory.GetWMS(cfg.shopID.ToString());
                // "SaleDelivery15" tells the WMS hook which voucher and business type the request
                // is for.
                wms.SetOrderAnNto(db, index, param, cfg, "SaleDelivery15");
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Returns null when extCfg is missing, dlyFeePrec is empty, the fee is zero or negative,
        /// or no inventory row exists for erpcfg.DlyFeePTypeId. Otherwise it returns one line of
        /// quantity 1, with the fee as its taxed amount and the code and unit name of that
        /// inventory row.
        /// </summary>
        public virtual SaleDeliveryDetailsParam addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index)
        {
            var dlyFee = index.dlyFee.ToDecimalIfNull();
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
                return null;

            var ptype = JalveVanOrderIndexHelper.getPtype(db, erpcfg.DlyFeePTypeId);
            if (ptype == null)
                return null;

            var dal = new SaleDeliveryDetailsParam()
            {
                Inventory = new CodeReferenceDTO()
                {
                    Code = ptype["Code"].ToString()
                },
                Unit = new UnitParam()
                {
                    Name = ptype["Unit_Name"].ToString()
                },
                Quantity = 1,
                OrigTaxAmount = dlyFee,
                IsPresent = false
            };
            return dal;
        }

        /// <summary>
        /// Returns the cached SDK when one exists. Otherwise the URL, user and password are found
        /// in ExtInfo by case-insensitive keyword. The account number comes from ExtInfo when
        /// present and non-empty, or else from GetAccountNumber. LoginDate is today as yyyy-MM-dd.
        /// </summary>
        public JalveVanSDK GetYYSDK(IDataBase db, RaldalinConfig cfg)
        {
            if(_sdk!=null)
            {
                return _sdk;
            }
            string url = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusAPIUrl".ToLower()).KeyValue;
            string user = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusUser".ToLower()).KeyValue;
            string psw = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusPsw".ToLower()).KeyValue;

            string acc = cfg.ExtInfo.Find(x => x.KeyWord.ToLower() == "TPlusAccountNumber".ToLower())?.KeyValue;
            if(acc.IsNullOrEmpty())
                acc = GetAccountNumber(db, cfg.shopID.ToString());
            JalveVanSDK sdk = new JalveVanSDK(url, new Credentials()
            {
                UserName = user,
                Password = psw,
                AccountNumber = acc,
                LoginDate = DateTime.Now.ToString("yyyy-MM-dd")
            });
            try
            {
                sdk.GetToken();
            }
            catch(RestException e)
            {
                // Only error code EXSM0004 triggers a re-login; any other RestException from
                // GetToken is rethrown, so the SDK is not cached.
                if (e.Code == "EXSM0004")
                {
                    sdk.ReLogin();
                }
                else
                {
                    throw;
                }
            }
            _sdk = sdk;
            return _sdk;
        }

        /// <summary>
        /// 根据连接字符串获取账套号
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="shopId">配置对象</param>
        /// <returns>账套号</returns>
        public string GetAccountNumber(IDataBase db, string shopId)
        {
            // The shop's dbname app setting is matched against DsName in the EAP_Account table of
            // the system database named by getSysDbName, and cAcc_Num of the first row is
            // returned.
            string dsname = WebConfigHelper.GetappSettings(shopId, "dbname");
            //组合系统库名
            string SystemDbName = JalveVanOrderIndexHelper.getSysDbName(db, shopId);
            db.AddInParam("dsname", dsname);
            string sql = @" 
            select  a.cAcc_Num,DsName
            from " + SystemDbName + ".dbo.EAP_Account a where  DsName=@dsname  ";


            return db.GetDataTable(sql).Rows[0]["cAcc_Num"].ToString();
        }


        /// <summary>
        /// Voucher dates are compared as yyyy-MM-dd text, so both start and end are taken at the
        /// day level.
        /// </summary>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Counts are grouped by month as yyyy-MM text, and vouchers linked to RaldalinNewOrder rows
            // are excluded.
            string sql = string.Format(@"select CONVERT(varchar(7),voucherdate, 23) as [date],count(1) as [count] 
                            from SA_SaleDelivery a
                            where 1=1 
                            and voucherdate >= '{0:yyyy-MM-dd}' and voucherdate <= '{1:yyyy-MM-dd}'
                            and not exists (select 1 from {2}RaldalinNewOrder where a.code=erpOrderNo)
                            group by CONVERT(varchar(7),voucherdate, 23);", start, end, RaldalinConfig.SchemePrefix);

            // CONVERT style 23 gives yyyy-mm-dd and varchar(7) keeps the year-month part, which
            // becomes the key. Grouping on that same expression yields one row per month, so the
            // dictionary keys are unique.
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull());
        }
    }
}
