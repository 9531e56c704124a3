/*
 * Imports e-shop sales orders and returns into an ERP database as draft bills, and reads back
 * which imported orders and returns are cancelled, unsynced or in need of repair. A sales import
 * runs addErpOrder inside one database transaction. It writes a header row through addOrderIndex
 * into MasterBillDft, writes goods lines through addOrderDetail and a freight line through
 * addOrderDetailDlyFee into ListsaleDFT, then records the order relation and commits. Returns
 * follow the same header, lines, record and commit sequence through addErpReturnedOrder. Every
 * write stages its values with AddInParam on the shared db object just before the statement that
 * uses them, so the order of lookups and parameter calls matters. The query methods join the
 * tracking tables in raldalin_sys_data with MasterBillDft for draft bills and MasterBill for
 * posted bills.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Logs;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1
{
    /// <summary>
    /// Overrides the base order operations for this ERP's bill tables: MasterBillDft holds draft
    /// bills, MasterBill holds posted bills and ListsaleDFT holds bill lines.
    /// </summary>
    public class Order : Interface.IOrder
    {
        /// <summary>
        /// BillType value that marks sales bills; it is written into new headers and used as a
        /// filter in the draft and posted bill queries.
        /// </summary>
        public const int SalebillType = 1;
        /// <summary>
        /// BillType value that addReturnedOrderIndex writes for return bills;
        /// SyncReturnedOrderStatus filters on the literal 4, so the two must stay equal.
        /// </summary>
        public const int backBillType = 4;

        /// <summary>
        /// Returns true when no matching bill exists or the draft was deleted, and false only when
        /// P_DelBillDft returns a negative value. When only a posted MasterBill row matches,
        /// nothing is deleted and the method still returns true.
        /// </summary>
        public override bool delErpOrder(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // One batch returns two result sets, the first matched against draft bills and the
            // second against posted bills. Both cover only non-cancelled orders of this shop with
            // a sales bill of the same number. "raldalin_sys_data.." is a SQL Server three-part
            // name with the default schema.
            string checkSql = string.Format(@"select a.orderID,a.erpOrderNo,issync,b.s_ID
                            from {0}RaldalinNewOrder a
                            left join MasterBillDft b on a.erpOrderNo = b.BillSN
                            where a.isCancel = 0  and a.shopId = '{1}' and b.s_ID is not null and a.orderID=@a_orderID and b.BillType=@BillType;
                            select a.orderID,a.erpOrderNo,issync,b.s_ID
                            from {2}RaldalinNewOrder a
                            left join MasterBill b on a.erpOrderNo = b.BillSN
                            where a.isCancel = 0  and a.shopId = '{3}' and b.s_ID is not null and a.orderID = @a_orderID and b.BillType=@BillType
                            ", "raldalin_sys_data..", cfg.shopID, "raldalin_sys_data..", cfg.shopID);//通过商城订单号查询
            // Both statements in the batch share these two parameters.
            db.AddInParam("a_orderID", order.orderID);
            db.AddInParam("BillType", Order.SalebillType.ToString());
            DataSet mulTable = db.GetDataSet(checkSql);
            // Only the first row of each result set is used, so a second bill with the same number
            // would be ignored.
            var arr_MasterBill = mulTable.Tables[0].Rows.Count > 0 ? mulTable.Tables[0].Rows[0] : null;
            var arr_MasterBill_RALDALIN = mulTable.Tables[1].Rows.Count > 0 ? mulTable.Tables[1].Rows[0] : null;
            // When neither table has the bill, the order counts as already removed.
            if (arr_MasterBill == null && arr_MasterBill_RALDALIN == null)
                return true;
            // Only the draft bill is deleted, identified by its s_id.
            if (arr_MasterBill != null)
            {
                checkSql = "P_DelBillDft";
                db.AddInParam("s_id", arr_MasterBill["s_id"].ToString());
                // The procedure's return value is read after ExecProc; a negative value is treated
                // as failure.
                db.AddReturnParam();
                db.ExecProc(checkSql);
                int ret = db.GetReturnValue<int>();
                if (ret < 0) { 
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Paged list of this shop's cancelled orders, with the most recently updated first. The
        /// initial out values only satisfy the compiler, because GetResultToTable must assign both.
        /// </summary>
        public override List<RaldalinNewOrder> GetCancelList(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            rowCount = 1;
            pageCount = 1;
            // The left join to MasterBillDft lets the Erpdraft column see whether a draft bill
            // exists.
            db.AddSelect(@"raldalin_sys_data..RaldalinNewOrder a 
                            left join MasterBillDft b on a.erpOrderNo = b.BillSN", "");
            // Erpdraft is 0 when a draft bill exists. Otherwise it is '1' when MasterBill has a
            // bill with that number, and null when neither has one. Example: an order posted but
            // no longer in drafts gets 1.
            db.ColumnNames = @"a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,isnull((case when b.s_id is null then null else 0 end),ISNULL((select '1' as erpDraft from MasterBill where BillSN=a.erpOrderNo),null))  as Erpdraft ";
            // isCancel = 1 limits the list to cancelled orders.
            db.AddInWhere(@"a.isCancel", "1");
            db.AddInWhere(@"a.shopId", cfg.shopID.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "a.updateTime desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// Same query as the overload above, driven by a QueryPageParam and wrapped with its paging
        /// totals. A null query, or a shopId of 0 or less, throws ArgumentNullException.
        /// </summary>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(Infrastructure.DataBase.IDataBase db, QueryPageParam query)
        {
            if (query == null || query.shopId <= 0)
                throw new ArgumentNullException("query");
            db.AddSelect(@"raldalin_sys_data..RaldalinNewOrder a 
                            left join MasterBillDft b on a.erpOrderNo = b.BillSN", "");
            db.ColumnNames = @"a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,isnull((case when b.s_id is null then null else 0 end),ISNULL((select '1' as erpDraft from MasterBill where BillSN=a.erpOrderNo),null))  as Erpdraft ";
            db.AddInWhere(@"a.isCancel", "1");
            db.AddInWhere(@"a.shopId", query.shopId.ToString());
            // A blank keyword adds no filter; otherwise the keyword is applied to a.orderID.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                db.AddInWhere(@"a.orderID", query.keyword);
            }

            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";
            int rowCount = 0, pageCount = 0;
            var retValue = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>>()
            {
                data = retValue,
                pageCount = pageCount,
                pageSize = query.pageSize,
                rowCount = rowCount
            };
        }

        /// <summary>
        /// Returns the qty and itemID of every stored item line for one order of this shop,
        /// filtered by order ID and shop.
        /// </summary>
        public override System.Data.DataTable GetEshopOrderDetailItem(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            string sql = @"
                        select  c.qty,c.itemID
                        from raldalin_sys_data..RaldalinNewOrderItems c 
                        where orderID=@orderId  and shopId=@shopID
                        ";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);

            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Lists non-cancelled orders of this shop that have a draft bill of type 1. The draft's
        /// s_ID is returned as vchcode.
        /// </summary>
        public override System.Data.DataTable GetSyncOrderCancelAllList(Infrastructure.DataBase.IDataBase db, Model.RaldalinConfig cfg)
        {
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,issync,
                        case b.s_ID when null then (select 0 as erpDraft from MasterBill where BillSN=a.erpOrderNo and billtype=1) else 1 end as draft,b.s_ID as vchcode
                        from {0}RaldalinNewOrder a
                        left join MasterBillDft b on a.erpOrderNo = b.BillSN
                        where  a.isCancel = 0 and b.billtype=1   and a.shopId = '{1}'",
                    "raldalin_sys_data..",
                    cfg.shopID
                    );
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Picks orders that are not yet synced and not cancelled and that have a posted sales
        /// bill. Orders are skipped once faileCount reaches 6 or while NextSyncTime is still in the
        /// future. storageID is the s_FullID of the bill's SIn_ID warehouse, and the newest rows
        /// come first.
        /// </summary>
        public override List< RaldalinNewOrder> GetUnSyncList(Infrastructure.DataBase.IDataBase db, int shopId)
        {
            // The current local time is formatted as text so it can be compared inside the SQL
            // literal against NextSyncTime.
            var nowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var selSql = string.Format( @" select orderID,erpOrderNo,issync,
                            (select s_FullID from StorHouse where s_ID=b.SIn_ID) as storageID
                            from  {0}RaldalinNewOrder a 
                            left join MasterBill b on a.erpOrderNo=b.BillSN 
                            where a.issync=0  and a.isCancel=0   and b.BillType={1} and a.shopId={2}
                            and a.faileCount<6 and a.NextSyncTime<='{3}' 
                            order by id desc", "raldalin_sys_data..",
                            Order.SalebillType,
                            shopId,
                            nowTime
                    );
            return db.GetEntityList<RaldalinNewOrder>(selSql);
        }

        /// <summary>
        /// Imports each order separately and tallies the results. A null or empty list returns a
        /// result with zero counts.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId
            , List<OrderIndexResult> orders)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            if (orders == null || orders.Count == 0)
                return result;

            for (int i = 0, len = orders.Count; i < len; i++)
            {
                // addErpOrder is handed to Utils.MutexHelper.GetMutexExec with the order ID as the
                // key, together with the arguments of its three-parameter overload.
                var tempFunc = new global::RALDALIN.Client.Business.Sync.Utils.MutexHelperAction(addErpOrder);
                string res = Utils.MutexHelper.GetMutexExec(orders[i].orderID, tempFunc, cfg, JobbatchId, orders[i]);
                // Maps the result string to a counter: "1" is success, an empty string is an
                // already existing bill, and anything else is a failure. Example: results "1", ""
                // and "0" give one of each.
                switch (res)
                {
                    case "1": result.successCount += 1; break;
                    case "": result.existCount += 1; break;
                    default: result.failCount += 1; break;
                }
                // callEvent receives true for imported and already existing orders and false only
                // for failures.
                bool isTrue = (res == "1" || res == "");
                this.callEvent(cfg, orders[i], isTrue);
    
            }
            return result;
        }

        /// <summary>
        /// Cuts a comment to at most length bytes in Encoding.Default and returns it unchanged when
        /// it already fits. Otherwise it decodes the first length bytes and drops the last
        /// character, since the cut may split a multi-byte character. Example: if each CJK
        /// character takes two bytes, "ab" plus two such characters is 6 bytes; with length 3 the
        /// decoded text is "ab" plus a broken character, and the result is "ab". A cut that lands
        /// on a character boundary also loses its last character.
        /// </summary>
        public virtual string SubOrderCommentLength(string comment, int length)
        {
            var retComment = (Encoding.Default.GetByteCount(comment) > length) ? Encoding.Default.GetString(Encoding.Default.GetBytes(comment), 0, length) : comment;
            if (Encoding.Default.GetByteCount(comment) <= length)
            {
                return retComment;
            }
            return retComment.Substring(0, retComment.Length - 1);

        }

        /// <summary>
        /// The next draft bill id is MAX(s_ID) in MasterBillDft plus one, with 0 used when no row
        /// comes back. Example: a maximum of 57 gives "58". The header insert uses this id, and so
        /// does every line's Bill_ID.
        /// </summary>
        public virtual string getS_ID(Infrastructure.DataBase.IDataBase db)
        {
            string sGetMaxS_ID = @"select MAX(s_ID) as mxId from MasterBillDft";
            DataRow dt = db.GetDataRow(sGetMaxS_ID);
            return ((dt != null ? dt["mxId"].ToString().ToInt32IfNull(0) : 0) + 1).ToString();
        }
        /// <summary>
        /// The next line id is MAX(list_ID) in ListsaleDFT plus one. Callers fetch it before each
        /// line insert, so each line sees the row written just before it in the same transaction.
        /// </summary>
        public virtual string getList_ID(Infrastructure.DataBase.IDataBase db)
        {
            string s = @"select MAX(list_ID) as list_id from ListsaleDFT";
            DataRow dt = db.GetDataRow(s);
            return ((dt != null ? dt["list_id"].ToString() : "0").ToInt32() + 1).ToString();
        }

        /// <summary>
        /// Three-argument form used by ImportOrder and ImportOrderByLog. The empty ErpOrderNo makes
        /// addOrderIndex derive the bill number from the order ID.
        /// </summary>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            return addErpOrder(cfg, JobbatchId, order, "");
        }

        /// <summary>
        /// 保存商城订单到erp中
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            // All writes share one transaction on the shop's database, and every early exit rolls
            // back first. Failures log a message and return "0". An already existing bill number
            // returns "" without logging. Only a full success commits and returns "1".
            global::RALDALIN.Client.Business.Sync.RALDALIN.RALDALINOrderLogDal log = new global::RALDALIN.Client.Business.Sync.RALDALIN.RALDALINOrderLogDal();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                db.BeginTransaction();
                // A null ERP configuration means the basic ERP mapping has not been set up, so
                // nothing can be written.
                var erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);

                if (erpCfg == null)
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)LogState.Failed, "0");
                    return "0";
                }

                // The buyer-to-unit lookup runs only for userType "2". When it returns a non-empty
                // BtypeID, its Brec replaces the configured default unit.
                var erpBtypeInfo = order.userType == "2" ? SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID) : null;
                string BTypeId = erpBtypeInfo == null || string.IsNullOrEmpty(erpBtypeInfo.BtypeID) ? erpCfg.BTypeId : erpBtypeInfo.Brec.ToString();
                // erpCfg.BTypeId is overwritten so that addOrderIndex uses the chosen unit for
                // Unit_ID and UnitsYSYF, and GetCostPrice uses it for i_unit.
                erpCfg.BTypeId = BTypeId;
                // addOrderIndex returns -1 when a draft or posted bill with the same number
                // already exists, 0 when the header insert fails, and otherwise the new s_ID.
                int indexId = addOrderIndex(db, cfg, erpCfg, order,ErpOrderNo);
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }

                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)LogState.Failed, "0");
                    return "0";
                }

                // The order's createTime is passed as the bill date used by the cost price lookup
                // for each line.
                var detailRet = addOrderDetail(db, cfg, erpCfg, indexId, order.orderItems,order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(detailRet))
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, JobbatchId, order, detailRet, (int)LogState.Failed, "0");
                    return "0";
                }

                //保存快递费用
                detailRet = addOrderDetailDlyFee(db, cfg, erpCfg, indexId, order,order.createTime.ToDateTimeIfNull());
                // An empty string from either detail step means success; any other text is the
                // error message that gets logged.
                if (!string.IsNullOrEmpty(detailRet))
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, JobbatchId, order, detailRet, (int)LogState.Failed, "0");
                    return "0";
                }

                // The order-to-bill relation is written inside the same transaction, so a failure
                // here also removes the header and lines.
                if (!new global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinOrderDal().addRelation(db, cfg.shopID, order,ErpOrderNo))
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)LogState.Failed, "0");
                    return "0";
                }
                // The success log entry is written before CommitTransaction, passing the same db
                // object.
                log.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", (int)LogState.Success, ErpOrderNo, db);
                db.CommitTransaction();

                //设置制单人为 导入人(单据切换后，制单人为webapi)
                var billNo = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                // ETypeId is converted to an int, and 0 is used when it cannot be converted.
                this.SetOperBiLL(db, billNo, erpCfg.ETypeId.ToInt32IfNull(0), indexId);

                return "1";
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                log.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + e.Message, (int)LogState.Err, "0");
            }
            return "0";
        }

        /// <summary>
        /// Sets the operator on a saved bill. The operator id is the s_ID of the Users row whose
        /// Emp_ID matches, or 1 when there is no such row or its value is null.
        /// </summary>
        public virtual void SetOperBiLL(Infrastructure.DataBase.IDataBase db, string billNo, int empId, int billId)
        {
            var operId = 1;

            var userInfo = db.GetDataRow("select s_ID,Emp_ID from Users where Emp_ID=" + empId);
            operId = userInfo != null ? userInfo["s_ID"].ToInt32IfNull(1) : operId;
            // Calls p_SetOperBiLL with the local output variables in this batch. Only billNo is
            // sent as a parameter; the three numbers are formatted into the text. The output
            // values are never read, so nothing the procedure reports reaches the caller.
            string sql = String.Format(@"declare @p6 int
                        set @p6 = 0
                        declare @p7 varchar(100)
                        set @p7 = @billNo
                        declare @p8 int set @p8 = -1
                        declare @p9 int set @p9 = -1
                        declare @p10 int set @p10 = 0
                        declare @p11 int set @p11 = 0
                        declare @p12 varchar(200) set @p12 = '单据保存成功！'
                        exec p_SetOperBiLL; 1 '',51,{1},{2},{3},@p6 output, @p7 output,@p8 output, @p9 output,@p10 output, @p11 output,@p12 output;
                        ", billNo, operId, empId, billId);
            db.AddInParam("billNo", billNo);
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Shared line insert for sales and freight lines. Every @ name in it must be added with
        /// AddInParam before ExecSQL. The columns commented out inside the SQL need no values.
        /// </summary>
        public string detailSql
        {
            get
            {
                return @"insert into ListsaleDFT
                      (List_ID, Bill_ID, Stor_ID, Prod_ID, Prod_Number, Prod_ProdDw, Prod_Price, Prod_Money, Discount, DisPrice, DisMoney,
                        DisMoney0, Tax, TaxPrice, TaxMoney, TaxMoney0,/* SerNumber, OutFactoryDate, DZYH_Date,*/ Prod_Order, pDW_Ratio, pDW_Num,
                    CostPrice,CostMoney, InorOut, ZS_Syb, MutilCode, Retail_Price,/* ZeroSyb,*/ Promotion, UseVIPSyb, DWRatio, ProdQuantity, DWRatio1,
                        Assistant1, DWRatio2, Assistant2, BigNum, MidNum, LetNum, Free1, Free2, EndFullLifeDate)
                        values
                     (@List_ID,@Bill_ID,@Stor_ID,@Prod_ID,@Prod_Number,@Prod_ProdDw,@Prod_Price,@Prod_Money,@Discount,@DisPrice,@DisMoney,
                    @DisMoney0,@Tax,@TaxPrice,@TaxMoney,@TaxMoney0,/* @SerNumber,@OutFactoryDate,@DZYH_Date,*/ @Prod_Order,@pDW_Ratio,@pDW_Num,
                    @CostPrice,@CostMoney,@InorOut,@ZS_Syb,@MutilCode,@Retail_Price,/*@ZeroSyb,*/@Promotion,@UseVIPSyb,@DWRatio,@ProdQuantity,@DWRatio1,
                    @Assistant1,@DWRatio2,@Assistant2,@BigNum,@MidNum,@LetNum,@Free1,@Free2,@EndFullLifeDate)";
            }
        }

        /// <summary>
        /// Returns the product's ProdDw. Callers write it as Prod_ProdDw and also pass it to
        /// GetCostPrice as i_dwdm.
        /// </summary>
        public string GetProdDw(Infrastructure.DataBase.IDataBase db, string s_ID)
        {
            string sSql = "select ProdDw from Product where S_id=@prodId";
            db.AddInParam("prodId", s_ID);
            return db.GetString(sSql);
        }


        /// <summary>
        /// Inserts one ListsaleDFT line per order item and returns "" on success, or an error
        /// message at the first item that fails. Lines already inserted stay in the open
        /// transaction until the caller rolls it back.
        /// </summary>
        public virtual string addOrderDetail(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg,
            int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            var cDal = new global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            string sSql = this.detailSql;
            for (int i = 0, len = details.Count; i < len; i++)
            {
                // Maps the e-shop SKU to an ERP product id. An empty result, "-1" or "-2" all
                // count as an unmapped product.
                string prec = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (String.IsNullOrEmpty(prec) || prec == "-1" || prec=="-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                // An item with productType "1" is a gift: its price and money columns are written
                // as zero and ZS_Syb is set to 1.
                var isGift = details[i].productType == "1";
                var list_id = getList_ID(db);
                string punitId = GetProdDw(db, prec);
                // The list price comes from the product's PrePrice6. The order price is used when
                // there is no product row or the stored value is 0 or less. Example: PrePrice6 "0"
                // with an order price "40" gives "40".
                var price = details[i].price;
                price = GetPrice(db, prec, price);//取商品资料
                price = price.ToDecimalIfNull(0) <= 0 ? details[i].price : price;
                // GetCostPrice ends with ClearParam, so every insert parameter for this line is
                // added after it.
                decimal costPrice = GetCostPrice(db, erpcfg, prec, punitId, BillDate);
                db.AddInParam("List_ID", list_id);
                db.AddInParam("Bill_ID", indexId);
                db.AddInParam("Stor_ID", erpcfg.KTypeId);
                db.AddInParam("Prod_ID", prec);
                db.AddInParam("Prod_Number", details[i].qty);
                db.AddInParam("Prod_ProdDw", punitId);
                db.AddInParam("Prod_Price", isGift ? "0" : price);
                // Prod_Money is the list price times the quantity. Example: price 50 and qty 2
                // give 100, or 0 for a gift.
                var moeny = price.ToDecimalIfNull(0) * details[i].qty.ToDecimalIfNull(0);
                db.AddInParam("Prod_Money", isGift ? 0 : moeny);    //折后金额 = 成交价*数量
                // Discount is the deal price as a percentage of the list price, and stays "100"
                // when the list price is empty or zero. Example: deal 40 against list 50 gives 80.
                var cDiscount = "100";
                if (!String.IsNullOrEmpty(price) && price.ToDecimalIfNull(0) != 0)
                {
                    cDiscount = (details[i].price.ToDecimalIfNull(0) / price.ToDecimalIfNull(0) * 100.00M).ToString();

                }
                db.AddInParam("Discount", cDiscount);
                // The Dis* and Tax* columns carry the order's own deal price and line total, with
                // tax fixed at zero.
                db.AddInParam("DisPrice", isGift ? "0" : details[i].price);
                db.AddInParam("DisMoney", isGift ? "0" : details[i].total);
                db.AddInParam("DisMoney0", 0);
                db.AddInParam("Tax", "0");
                db.AddInParam("TaxPrice", isGift ? "0" : details[i].price);
                db.AddInParam("TaxMoney", isGift ? "0" : details[i].total);
                db.AddInParam("TaxMoney0", "0");
                db.AddInParam("pDW_Ratio", 1);
                db.AddInParam("pDW_Num", details[i].qty);
                //erp开单时会自动更新成当前商品成本
                db.AddInParam("CostPrice", costPrice);
                db.AddInParam("CostMoney", costPrice * details[i].qty.ToDecimalIfNull(0));
                //入库数量
                db.AddInParam("InorOut", 1);
                db.AddInParam("ZS_Syb", isGift ? 1 : 0);
                db.AddInParam("MutilCode", "");
                db.AddInParam("Retail_Price", isGift ? "0" : price);
                db.AddInParam("Promotion", "");
                db.AddInParam("UseVIPSyb", 1);
                db.AddInParam("DWRatio", "");
                db.AddInParam("ProdQuantity", "");
                db.AddInParam("DWRatio1", null);
                db.AddInParam("Assistant1", null);
                db.AddInParam("DWRatio2", null);
                db.AddInParam("Assistant2", null);
                db.AddInParam("BigNum", 1);
                db.AddInParam("MidNum", 0);
                db.AddInParam("LetNum", 0);
                db.AddInParam("Free1", -1);
                db.AddInParam("Free2", -1);
                db.AddInParam("EndFullLifeDate", null);
                // Prod_Order is the item's 1-based position in the order.
                db.AddInParam("Prod_Order", i + 1);
                // Any failed insert stops the loop and returns a message naming the item.
                if (!db.ExecSQL(sSql))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the product's PrePrice6 as text. The given price is returned only when no
        /// product row exists.
        /// </summary>
        private string GetPrice(Infrastructure.DataBase.IDataBase db, string s_ID, string price)
        {
            db.AddInParam("s_ID", s_ID);
            DataRow row = db.GetDataRow(@"SELECT PrePrice6 FROM product WHERE s_ID=@s_ID");
            if (row != null)
                return row[0].ToString();
            else
                return price;
        }

        /// <summary>
        /// 获取商品成本价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpCfg"></param>
        /// <param name="prec"></param>
        /// <param name="punitId"></param>
        /// <param name="billTime"></param>
        /// <returns></returns>
        private decimal GetCostPrice(Infrastructure.DataBase.IDataBase db, RaldalinConfigErp erpCfg, string prec, string punitId, DateTime billTime)
        {
            // Runs P_GetPrice with bill class 1, the product, the current BTypeId as unit, the
            // ProdDw unit, warehouse, employee and bill date. The outputs are read back as strings
            // of up to 1000 characters.
            db.AddInParam("i_billclassId", 1);
            db.AddInParam("i_Prodid", prec.ToInt32IfNullOrEmpty(0));
            db.AddInParam("i_unit", erpCfg.BTypeId.ToInt32IfNullOrEmpty(0));
            db.AddInParam("i_dwdm", punitId.ToInt32IfNullOrEmpty(0));
            db.AddInParam("i_StockID", erpCfg.KTypeId);
            db.AddInParam("i_Empid", erpCfg.ETypeId);
            db.AddInParam("i_DefalutPrice", 0);
            db.AddInParam("i_VipID", -1);
            db.AddInParam("FirstWeek", "");
            db.AddInParam("I_billdate", billTime);
            db.AddOutParam("o_Price", System.Data.DbType.String, 1000);
            db.AddOutParam("o_Dis", System.Data.DbType.String, 1000);
            db.AddOutParam("o_DisPrice", System.Data.DbType.String, 1000);
            db.AddOutParam("o_Tax", System.Data.DbType.String, 1000);
            db.AddOutParam("o_Specical", System.Data.DbType.String, 1000);
            db.AddOutParam("O_CostPrice", System.Data.DbType.String, 1000);
            db.ExecProc("P_GetPrice");
            string price = db.GetOutParamValue<string>("o_Price");
            string dis = db.GetOutParamValue<string>("o_Dis");
            string disPrice = db.GetOutParamValue<string>("o_DisPrice");
            string tax = db.GetOutParamValue<string>("o_Tax");
            string special = db.GetOutParamValue<string>("o_Specical");
            string costPrice = db.GetOutParamValue<string>("O_CostPrice");
            // Parameters are cleared so they are not sent with the next statement on the shared db
            // object.
            db.ClearParam();
            // The result falls back to 0 when O_CostPrice cannot be converted.
            return costPrice.ToDecimalIfNull(0);
        }

        /// <summary>
        /// 保存快递费用
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual string addOrderDetailDlyFee(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg
            , int indexId, OrderIndexResult index,DateTime BillDate)
        {
            // Adds the delivery fee as one extra line on product cfg.extCfg.dlyFeePrec. The method
            // returns "" and writes nothing when extCfg is missing, no fee product is set, or the
            // fee is 0 or less. Example: dlyFee "12.5" gives qty 1 with price, money and tax money
            // all 12.5.
            decimal d_dlyFee = index.dlyFee.ToDecimalIfNull(0);
            if (cfg.extCfg == null || String.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || d_dlyFee <= 0)
            {
                return "";
            }
            // Fetched after the goods lines were inserted, so the id follows theirs.
            var list_id = getList_ID(db);
            string punitId = GetProdDw(db, cfg.extCfg.dlyFeePrec);
            db.AddInParam("List_ID", list_id);
            db.AddInParam("Bill_ID", indexId);
            db.AddInParam("Stor_ID", erpcfg.KTypeId);
            db.AddInParam("Prod_ID", cfg.extCfg.dlyFeePrec);
            db.AddInParam("Prod_Number", 1);
            db.AddInParam("Prod_ProdDw", punitId);
            db.AddInParam("Prod_Price", d_dlyFee);
            db.AddInParam("Prod_Money", d_dlyFee);
            db.AddInParam("Discount", 100);
            db.AddInParam("DisPrice", d_dlyFee);
            db.AddInParam("DisMoney", d_dlyFee);
            db.AddInParam("DisMoney0", 0);
            db.AddInParam("Tax", "0");
            db.AddInParam("TaxPrice", d_dlyFee);
            db.AddInParam("TaxMoney", d_dlyFee);
            db.AddInParam("TaxMoney0", "0");
            db.AddInParam("pDW_Ratio", 1);
            db.AddInParam("pDW_Num", 1);
            //erp开单时会自动更新成当前商品成本
            db.AddInParam("CostPrice", 0);
            db.AddInParam("CostMoney", 0);
            db.AddInParam("InorOut", 1);
            db.AddInParam("ZS_Syb", 0);
            db.AddInParam("MutilCode", "");
            db.AddInParam("Retail_Price", d_dlyFee);
            db.AddInParam("Promotion", "");
            db.AddInParam("UseVIPSyb", 1);
            db.AddInParam("DWRatio", "");
            db.AddInParam("ProdQuantity", "");
            db.AddInParam("DWRatio1", null);
            db.AddInParam("Assistant1", null);
            db.AddInParam("DWRatio2", null);
            db.AddInParam("Assistant2", null);
            db.AddInParam("BigNum", 1);
            db.AddInParam("MidNum", 0);
            db.AddInParam("LetNum", 0);
            db.AddInParam("Free1", -1);
            db.AddInParam("Free2", -1);
            db.AddInParam("EndFullLifeDate", null);
            // The freight line always has Prod_Order 1, whatever the goods lines used.
            db.AddInParam("Prod_Order", 1);
            string sSql = this.detailSql;
            if (!db.ExecSQL(sSql))
            {
                return "导入订单明细运费失败";
            }
            return "";
        }

        /// <summary>
        /// Returns every draft or posted bill numbered either billCode or billCode with a leading
        /// "-". Example: "X1" also matches "-X1". Callers treat any row as a duplicate.
        /// </summary>
        public virtual System.Data.DataTable ExistsBill(Infrastructure.DataBase.IDataBase db, string billCode, string billType)
        {
            string existsBill = @"
            select BillSN from  MasterBillDft where BillSN=@billcode or  BillSN=@billcode2
            union all
            select BillSN from MasterBill where BillSN=@billcode or  BillSN=@billcode2";
            db.AddInParam("billcode", billCode);
            db.AddInParam("billcode2", "-" + billCode);
            return db.GetDataTable(existsBill);
        }

        /// <summary>
        /// Header insert for a sales bill; addOrderIndex supplies the values for each named
        /// parameter.
        /// </summary>
        public string masterBillDftSql
        {
            get
            {
                return @"insert into MasterBillDft
                      (s_ID, Stor_Syb, s_Syb, BillType, BillDate, BillSN, Abst, Remark, Unit_ID,
                       Area_ID, Emp_ID, Dept_ID, SIn_ID, Oper_ID, OperDate, Audit_ID, AuditDate, SumNumber,
                        DateLimit, YH_Money, YSYF_Money, YSYF_Remain, SumMoney, SumDisMoney, SumTaxMoney,
                         InvoiceTypeNO, InvoiceTypeMoney, BillState, UnitsYSYF, Track, InvoiceType, IntegralAll,
                          Yh_Discount, Billtime,LoginDate) values (
                     @s_ID, @Stor_Syb, @s_Syb, @BillType, @BillDate, @BillSN, @Abst, @Remark, @Unit_ID,
                       @Area_ID, @Emp_ID, @Dept_ID, @SIn_ID, @Oper_ID, @OperDate, @Audit_ID, @AuditDate, @SumNumber,
                        @DateLimit, @YH_Money, @YSYF_Money,@YSYF_Remain, @SumMoney, @SumDisMoney, @SumTaxMoney,
                         @InvoiceTypeNO, @InvoiceTypeMoney, @BillState, @UnitsYSYF, @Track, @InvoiceType, @IntegralAll,
                          @Yh_Discount, @Billtime,@LoginDate)
                ";
            }
        }

        /// <summary>
        /// Returns the unit's AReceive. Both header builders write it as UnitsYSYF.
        /// </summary>
        public decimal getUnitsYSYF(Infrastructure.DataBase.IDataBase db, string unitId)
        {
            string sSql = "select AReceive from Units where s_ID=@unitId";
            db.AddInParam("unitId", unitId);
            return db.GetDecimal(sSql);
        }

        /// <summary>
        /// Returns -1 for an existing bill number, the new s_ID after a successful insert, and 0
        /// when the insert fails.
        /// </summary>
        public virtual int addOrderIndex(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index,string ErpOrderNo="")
        {
            // A caller-supplied number, as in wave imports, takes priority; otherwise the number
            // is derived from the order ID and shop.
            string BillSN = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
                BillSN = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            var exists = ExistsBill(db, BillSN, "");
            if (exists != null && exists.Rows.Count != 0)
            {
                return -1;
            }
            string mstersql = this.masterBillDftSql;
            // The remark text is built with a 255 limit. A buyer memo containing the
            // points-exchange phrase gets a bracketed marker appended after that.
            string Comment = OrderImportUtil.GetCommentStr(index, cfg, 255);//销售，商城备注可能有400字符，限定255个字符，防止erp表字段超标，
            if (index.buyerMemo != null && index.buyerMemo.Contains("积分换购"))
            {
                Comment += "【积分换购】";
            }
            // The id is fetched before any parameters are added. It becomes the returned header id
            // that every line uses as Bill_ID.
            var s_ID = getS_ID(db);
            decimal unitYsyf = getUnitsYSYF(db, erpcfg.BTypeId);
            string Abst = "";

            db.AddInParam("s_ID", s_ID);
            db.AddInParam("Stor_Syb", "0");
            db.AddInParam("s_Syb", "0");
            db.AddInParam("BillType", Order.SalebillType);
            // Bill, operation, audit and limit dates all come from the order's createTime, falling
            // back to today. Billtime and LoginDate use the current clock.
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("BillSN", BillSN);
            db.AddInParam("Abst", Abst);
            db.AddInParam("Remark", Comment);
            db.AddInParam("Unit_ID", erpcfg.BTypeId);
            db.AddInParam("Area_ID", null);
            db.AddInParam("Emp_ID", erpcfg.ETypeId);
            // Dept_ID is "-1" when the ERP config has no DTypeId or has "-1"; otherwise it is
            // cfg.Drec.
            var dtExistFlag = string.IsNullOrEmpty(erpcfg.DTypeId) || erpcfg.DTypeId == "-1";
            db.AddInParam("Dept_ID", dtExistFlag ? "-1" : cfg.Drec);
            db.AddInParam("SIn_ID", erpcfg.KTypeId);
            db.AddInParam("Oper_ID", cfg.Erec);
            db.AddInParam("OperDate", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Audit_ID", erpcfg.ETypeId);
            db.AddInParam("AuditDate", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("SumNumber", index.itemsQty);
            db.AddInParam("DateLimit", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            // The discount amount is pmtFee plus couponFaceValue, and the gross amount is the paid
            // amount plus that discount. Example: finalFee 90, pmtFee 5 and coupon 5 give YH_Money
            // 10 and SumMoney 100, while YSYF_Money stays 90.
            var d_YH_Money = (index.pmtFee.ToDecimalIfNull(0) + index.couponFaceValue.ToDecimalIfNull(0));
            var d_SumMoney = index.finalFee.ToDecimalIfNull(0) + d_YH_Money;
            db.AddInParam("YH_Money", d_YH_Money);//销售单-currentPayment+优惠
            db.AddInParam("YSYF_Money", index.finalFee);//销售单-currentPayment
            db.AddInParam("YSYF_Remain", index.finalFee);//销售单-currentPayment
            db.AddInParam("SumMoney", d_SumMoney);//销售单-currentPayment+ 优惠 
            db.AddInParam("SumDisMoney", d_SumMoney);//销售单-currentPayment+ 优惠
            db.AddInParam("SumTaxMoney", d_SumMoney);//销售单currentPayment+优惠
            db.AddInParam("InvoiceTypeNO", null);
            db.AddInParam("InvoiceTypeMoney", null);
            db.AddInParam("BillState", 1);
            db.AddInParam("UnitsYSYF", unitYsyf);
            db.AddInParam("Track", 1);
            db.AddInParam("InvoiceType", "无");
            db.AddInParam("IntegralAll", 0);
            db.AddInParam("Yh_Discount", 100);
            db.AddInParam("Billtime", DateTime.Now.ToString("HH:mm:ss"));
            db.AddInParam("TeamNo", 0);
            db.AddInParam("DZSign", 0);
            db.AddInParam("LoginDate", DateTime.Now.ToString("yyyy-MM-dd"));

            // The s_ID text is converted to an int for the caller, and 0 is used if it cannot be
            // converted.
            if (db.ExecSQL(mstersql))
            {
                return s_ID.ToInt(0);
            }
            return 0;
        }

        /// <summary>
        /// Re-runs a logged order import. The method loads the log entry, fetches the order again
        /// through the service API by order ID and imports it with job batch 0. Unlike addErpOrder,
        /// "0" means success here, and it is returned after the log is marked successful.
        /// </summary>
        public override string ImportOrderByLog(Model.RaldalinConfig cfg, int logId)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            global::RALDALIN.Client.Business.Sync.RALDALIN.RALDALINOrderLogDal log = new global::RALDALIN.Client.Business.Sync.RALDALIN.RALDALINOrderLogDal();
            var model = log.GetModel(db, logId, cfg.shopID);
            if (model == null)
            {
                return "日志不存在";
            }
            var raldalinApi = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["orderID"] = model.OrderId;
            var orderResult = raldalinApi.OrderGetAll(param);
            // No order in the API result means the e-shop order no longer exists.
            if (orderResult == null || orderResult.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }
            var retValue = addErpOrder(cfg, 0, orderResult.result.orders[0]);
            // An already existing bill counts as success, so its log entry is also marked
            // successful.
            if (retValue != "1" && retValue != "")
            {
                return "导入失败";
            }
            log.UpdateState(db, logId, (int)LogState.Success, model.OrderId, cfg.shopID.ToString());
            return "0";
        }


        /// <summary>
        /// 波次导入单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            // Imports one order under a bill number built from "orderID_count", where count comes
            // from RaldalinOrderDal.Count for this shop and order. Example: order "A1" with count
            // 2 uses getErpNumber("A1_2", shopID).
            var result = new ImportOrderResult();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            int count = new global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinOrderDal().Count(db, cfg.shopID, order.orderID);
            var erpBillNo = OrderImportUtil.getErpNumber(string.Format("{0}_{1}", order.orderID, count), cfg.shopID);
            var res = addErpOrder(cfg, 0, order, erpBillNo);
            ImportOrderResult orderResult = new ImportOrderResult();
            // Maps the result string to a counter the same way ImportOrder does.
            switch (res)
            {
                case "1": orderResult.successCount += 1; break;
                case "": orderResult.existCount += 1; break;
                default: orderResult.failCount += 1; break;
            }
            return orderResult;
        }
        #region 售后


        #region 导入售后单
        /// <summary>
        /// 将售后单导入到erp中
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <param name="returnedOrders"></param>
        /// <returns></returns>
        public override string ImportReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, List<returnedOrderListResult> returnedOrders)
        {
            // Imports each return in turn and reports the number imported and failed to
            // UpdateJobBatch. Example: 5 returns with 3 imported record 3 and 2. An empty list
            // returns a message instead of "1".
            if (returnedOrders == null || returnedOrders.Count == 0)
                return "退货单列表为空信息为空";


            int result = 0;
            for (int i = 0, len = returnedOrders.Count; i < len; i++)
            {
                if (addErpReturnedOrder(raldalinConfig, JobbatchId, returnedOrders[i]) == "1")
                {
                    result++;
                }
            }
            var db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinReturnedOrderDal raldalinReturnedOrderDal = new global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinReturnedOrderDal();
            raldalinReturnedOrderDal.UpdateJobBatch(db, JobbatchId, result, returnedOrders.Count - result, raldalinConfig.shopID);
            return "1";
        }

        /// <summary>
        /// 将售后单导入到erp中
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <param name="returnedOrder"></param>
        /// <returns>返回1表示成功，0表示失败</returns>
        string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            // Follows the same transaction pattern as addErpOrder. Distinct failures are logged
            // with state codes 3 to 7, and a duplicate return number counts as a failure with "0".
            var db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            try
            {
                db.BeginTransaction();
                global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinReturnedOrderDal l_log = new global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinReturnedOrderDal();
                var erpCfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(db, raldalinConfig);
                if (erpCfg == null)
                {
                    db.RollbackTransaction();
                    l_log.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)LogState.Failed, "", null);
                    return "0";
                }
                // The buyer-to-unit lookup runs for every return, without the userType check used
                // for sales.
                var erpBtypeInfo = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpBtypeByEcShopUserId(db, raldalinConfig.shopID, returnedOrder.userID);
                string BTypeId = erpBtypeInfo == null || string.IsNullOrEmpty(erpBtypeInfo.Brec.ToString()) ? erpCfg.BTypeId : erpBtypeInfo.Brec.ToString();
                erpCfg.BTypeId = BTypeId;
                // createTime is rewritten in place as a yyyy-MM-dd date, today when it cannot be
                // read, so the header and line dates agree.
                returnedOrder.createTime = returnedOrder.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");     //退货日期等于订单创建日期
                int indexId = addReturnedOrderIndex(db, raldalinConfig, erpCfg, returnedOrder);
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    l_log.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", 3, "", null);
                    return "0";
                }

                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    l_log.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,主表操作错误", 4, "", null);
                    return "0";
                }
                var OrderTime = returnedOrder.createTime.ToDateTimeIfNull(DateTime.Now);
                var detailRet = addReturnedOrderDetail(db, raldalinConfig, erpCfg, indexId, returnedOrder.returnedItems, OrderTime);
                if (!string.IsNullOrEmpty(detailRet))
                {
                    db.RollbackTransaction();
                    l_log.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误,"+detailRet, 5, "", null);
                    return "0";
                }
                // The return record is written in the same transaction, so a failure removes the
                // header and lines as well.
                if (!new global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinReturnedOrderDal().AddReturned(db, raldalinConfig.shopID, returnedOrder, ""))
                {
                    db.RollbackTransaction();
                    l_log.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6, "", null);
                    return "0";
                }
                l_log.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", (int)LogState.Success, "", null);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinReturnedOrderDal l_log = new global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinReturnedOrderDal();
                l_log.AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + e.Message, 7, "", null);

            }
            return "0";

        }
        /// <summary>
        /// 添加退货单主表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        int addReturnedOrderIndex(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            // Uses the same columns as masterBillDftSql but is filled with BillType 4 and a number
            // from getTH_ErpNumber.
            string strMBSql = @"insert into MasterBillDft
                      (s_ID, Stor_Syb, s_Syb, BillType, BillDate, BillSN, Abst, Remark, Unit_ID,
                       Area_ID, Emp_ID, Dept_ID, SIn_ID, Oper_ID, OperDate, Audit_ID, AuditDate, SumNumber,
                        DateLimit, YH_Money, YSYF_Money, YSYF_Remain, SumMoney, SumDisMoney, SumTaxMoney,
                         InvoiceTypeNO, InvoiceTypeMoney, BillState, UnitsYSYF, Track, InvoiceType, IntegralAll,
                          Yh_Discount, Billtime,LoginDate) values (
                     @s_ID, @Stor_Syb, @s_Syb, @BillType, @BillDate, @BillSN, @Abst, @Remark, @Unit_ID,
                       @Area_ID, @Emp_ID, @Dept_ID, @SIn_ID, @Oper_ID, @OperDate, @Audit_ID, @AuditDate, @SumNumber,
                        @DateLimit, @YH_Money, @YSYF_Money,@YSYF_Remain, @SumMoney, @SumDisMoney, @SumTaxMoney,
                         @InvoiceTypeNO, @InvoiceTypeMoney, @BillState, @UnitsYSYF, @Track, @InvoiceType, @IntegralAll,
                          @Yh_Discount, @Billtime,@LoginDate
                                                 );";
            string erpNumber = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            var exists = ExistsBill(db, erpNumber, Order.backBillType.ToString());
            if (exists != null && exists.Rows.Count != 0)
            {
                return -1;
            }
            string s_ID = getS_ID(db);
            // The total refund is the sum of the item returnedTotal values. Example: 30 and 20
            // give 50, which fills YSYF_Money, YSYF_Remain and all three sum columns, while
            // YH_Money is 0.
            decimal Z_YSYF_Money = index.returnedItems.Sum(i => i.returnedTotal.ToDecimalIfNull(0));//退货单所有商品应退金额

            decimal unitYsyf = getUnitsYSYF(db, erpcfg.BTypeId);
            db.AddInParam("s_ID", s_ID);
            db.AddInParam("Stor_Syb", "0");
            db.AddInParam("s_Syb", "0");
            db.AddInParam("BillType", Order.backBillType);
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("BillSN", erpNumber);
            db.AddInParam("Abst", "");
            // The remark is built with a 255 limit and then cut to 250 bytes by
            // SubOrderCommentLength.
            string Comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Remark", SubOrderCommentLength(Comment, 250));
            db.AddInParam("Unit_ID", erpcfg.BTypeId);
            db.AddInParam("Area_ID", null);
            db.AddInParam("Emp_ID", erpcfg.ETypeId);
            // Dept_ID is null when there is no DTypeId; sales headers use "-1" here.
            db.AddInParam("Dept_ID", string.IsNullOrEmpty(erpcfg.DTypeId) ? null : cfg.Drec);
            db.AddInParam("SIn_ID", erpcfg.KTypeId);
            db.AddInParam("Oper_ID", cfg.Erec);
            db.AddInParam("OperDate", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Audit_ID", erpcfg.ETypeId);
            db.AddInParam("AuditDate", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            // SumNumber is the total of all returned quantities.
            db.AddInParam("SumNumber", index.returnedItems.Sum(x => x.returnedQty.ToDecimal()));
            db.AddInParam("DateLimit", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("YH_Money", 0);//销售单-currentPayment+优惠
            db.AddInParam("YSYF_Money", Z_YSYF_Money);//销售单-currentPayment
            db.AddInParam("YSYF_Remain", Z_YSYF_Money);//销售单-currentPayment
            db.AddInParam("SumMoney", Z_YSYF_Money);//销售单-currentPayment+ 优惠 
            db.AddInParam("SumDisMoney", Z_YSYF_Money);//销售单-currentPayment+ 优惠
            db.AddInParam("SumTaxMoney", Z_YSYF_Money);//销售单currentPayment+优惠
            db.AddInParam("InvoiceTypeNO", null);
            db.AddInParam("InvoiceTypeMoney", null);
            db.AddInParam("BillState", 1);
            db.AddInParam("UnitsYSYF", unitYsyf);
            db.AddInParam("Track", 1);
            db.AddInParam("InvoiceType", "无");
            db.AddInParam("IntegralAll", 0);
            db.AddInParam("Yh_Discount", 100);
            db.AddInParam("Billtime", DateTime.Now.ToString("HH:mm:ss"));
            db.AddInParam("LoginDate", DateTime.Now.ToString("yyyy-MM-dd"));

            if (db.ExecSQL(strMBSql))
            {
                return s_ID.ToInt(0);
            }
            return 0;
        }

        /// <summary>
        /// 添加退货单详情
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <returns>返回空字符为操作正常执行失败原因</returns>
        string addReturnedOrderDetail(Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg
                                 , int indexId, List<returnedItemsResult> details,DateTime BillDate)
        {
            // Inserts return lines with the same column list as detailSql, taking prices and
            // totals straight from the returned items. No product price lookup and no cost price
            // lookup is made, so cost is written as 0.
            string strListsql = @"insert into ListsaleDFT
                      (List_ID, Bill_ID, Stor_ID, Prod_ID, Prod_Number, Prod_ProdDw, Prod_Price, Prod_Money, Discount, DisPrice, DisMoney, DisMoney0, Tax, TaxPrice, TaxMoney, TaxMoney0,/* SerNumber, OutFactoryDate, DZYH_Date, */ Prod_Order, pDW_Ratio, pDW_Num, CostPrice, CostMoney, InorOut, ZS_Syb, MutilCode, Retail_Price,/* ZeroSyb,*/ Promotion, UseVIPSyb, DWRatio, ProdQuantity, DWRatio1, Assistant1, DWRatio2, Assistant2, BigNum, MidNum, LetNum, Free1, Free2, EndFullLifeDate)
                        values
                     (@List_ID,@Bill_ID,@Stor_ID,@Prod_ID,@Prod_Number,@Prod_ProdDw,@Prod_Price,@Prod_Money,@Discount,@DisPrice,@DisMoney,@DisMoney0,@Tax,@TaxPrice,@TaxMoney,@TaxMoney0,/* @SerNumber,@OutFactoryDate,@DZYH_Date,*/ @Prod_Order,@pDW_Ratio,@pDW_Num,@CostPrice,@CostMoney,@InorOut,@ZS_Syb,@MutilCode,@Retail_Price,/*@ZeroSyb,*/@Promotion,@UseVIPSyb,@DWRatio,@ProdQuantity,@DWRatio1,@Assistant1,@DWRatio2,@Assistant2,@BigNum,@MidNum,@LetNum,@Free1,@Free2,@EndFullLifeDate)";

            for (int i = 0, len = details.Count; i < len; i++)
            {
                string prec = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                // Unmapped SKUs are detected the same way as in addOrderDetail.
                if (String.IsNullOrEmpty(prec) || prec == "-1" || prec == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }

                var list_id = getList_ID(db);
                string punitId = GetProdDw(db, prec);
               

                db.AddInParam("List_ID", list_id);
                db.AddInParam("Bill_ID", indexId);
                db.AddInParam("Stor_ID", erpcfg.KTypeId);
                db.AddInParam("Prod_ID", prec);
                db.AddInParam("Prod_Number", details[i].returnedQty);
                db.AddInParam("Prod_ProdDw", punitId);
                db.AddInParam("Prod_Price", details[i].returnedPrice);
                db.AddInParam("Prod_Money", details[i].returnedTotal);    //折后金额 = 成交价*数量
                db.AddInParam("Discount", 100);
                db.AddInParam("DisPrice", details[i].returnedPrice);
                db.AddInParam("DisMoney", details[i].returnedTotal);
                db.AddInParam("DisMoney0", 0);
                db.AddInParam("Tax", "0");
                db.AddInParam("TaxPrice", details[i].returnedPrice);
                db.AddInParam("TaxMoney", details[i].returnedTotal);
                db.AddInParam("TaxMoney0", "0");
                db.AddInParam("pDW_Ratio", 1);
                db.AddInParam("pDW_Num", details[i].returnedQty);
                //erp开单时会自动更新成当前商品成本
                db.AddInParam("CostPrice", "0");
                db.AddInParam("CostMoney", "0");
                //出库数量
                db.AddInParam("InorOut", 2);
                // A line with a returned price of zero is flagged with ZS_Syb 1, the same flag
                // sales gift lines get.
                db.AddInParam("ZS_Syb", details[i].returnedPrice.ToDecimal() == 0 ? 1 : 0);
                db.AddInParam("MutilCode", "");
                db.AddInParam("Retail_Price", details[i].returnedPrice);
                db.AddInParam("Promotion", "");
                db.AddInParam("UseVIPSyb", 1);
                db.AddInParam("DWRatio", "");
                db.AddInParam("ProdQuantity", "");
                db.AddInParam("DWRatio1", null);
                db.AddInParam("Assistant1", null);
                db.AddInParam("DWRatio2", null);
                db.AddInParam("Assistant2", null);
                db.AddInParam("BigNum", 1);
                db.AddInParam("MidNum", 0);
                db.AddInParam("LetNum", 0);
                db.AddInParam("Free1", -1);
                db.AddInParam("Free2", -1);
                db.AddInParam("EndFullLifeDate", null);
                // Prod_Order numbers the lines from 1 in list order.
                db.AddInParam("Prod_Order", i + 1);

                if (!db.ExecSQL(strListsql))
                {
                    return "导入退货单明细失败【" + details[i].skuName + "】";
                }

            }
            return "";
        }

        /// <summary>
        /// 查询erp中已生成正式单据且未同步的退货单
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override List<Model.RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            // Lists this shop's unsynced returns whose number now exists as a posted type 4 bill
            // in MasterBill. returnStorageID is the e-shop storage mapped to the bill's warehouse,
            // or 0 when there is no mapping.
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            List<Model.RaldalinReturnedOrder> list = new List<RaldalinReturnedOrder>();
            string sql = @"select a.ID,returnedOrderID,erpReturnedOrderID,issync,
                            isnull((select ecshopStorageID from raldalin_sys_data..RaldalinStorageRelations where shopId=a.shopId 
                            and ErpStorageID=b.SIn_ID),0) as returnStorageID    
                            from  raldalin_sys_data..RaldalinNewReturnedOrder a 
                            left join MasterBill b on a.erpReturnedOrderID=b.BillSN
                            where a.issync=0 and b.BillType=4 and a.shopId=@shopID";
            db.AddInParam("shopID", cfg.shopID.ToString());
            var dt = db.GetDataTable(sql);
            return dt.ToEntitiyList<RaldalinReturnedOrder>();

        }
        #endregion

        #endregion

        /// <summary>
        /// Always returns an empty list, whatever the IDs passed in.
        /// </summary>
        public override List<RaldalinNewOrder> GetExistsOrder(Infrastructure.DataBase.IDataBase db, int shopId, List<string> orderIds)
        {
            return new List<RaldalinNewOrder>();
        }

        /// <summary>
        /// Returns two groups of original orders for this shop. The first is orders waiting for
        /// shipment with no tracking row linked to a draft or posted bill. The second is closed
        /// orders that still have a non-cancelled, unsynced tracking row linked to a draft bill.
        /// </summary>
        public override List<RaldalinNewOrder> GetRepairList(Infrastructure.DataBase.IDataBase db, int shopId)
        {
            // The placeholders alternate between the database prefix and shopId, {0} to {12}, so
            // the argument list below must keep exactly that order.
            string sql = string.Format(@"
             select userCode,orderID,OriginalInfo from {0}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={1}  and raldalin.OrderState='WAIT_SELLER_SEND_GOODS'
             and NOT exists(
             select a.orderID
             from  {2}RaldalinNewOrder a 
             left join MasterBillDFt b on a.erpOrderNo=b.BillSN  and  a.shopId={3} 
             where a.shopId={4}  and a.orderID=raldalin.orderID and a.erpOrderNo=b.BillSN
             union all
             select a.orderID
             from  {5}RaldalinNewOrder a 
             left join MasterBill b on a.erpOrderNo=b.BillSN  and  a.shopId={6} 
             where a.shopId={7}  and a.orderID=raldalin.orderID and a.erpOrderNo=b.BillSN
             )
             union all
             select userCode,orderID,OriginalInfo from {8}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={9}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  {10}RaldalinNewOrder a 
             left join MasterBillDFt b on a.erpOrderNo=b.BillSN  and a.shopId={11}
             where a.shopId={12}  and a.orderID=raldalin.orderID and a.erpOrderNo=b.BillSN
             and a.isCancel=0 and a.issync=0
             )",
            "raldalin_sys_data..", shopId, "raldalin_sys_data..", shopId, shopId,
           "raldalin_sys_data..", shopId, shopId, "raldalin_sys_data..", shopId,
          "raldalin_sys_data..", shopId, shopId);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// Always returns an empty list.
        /// </summary>
        public override List<RaldalinNewOrder> GetRepairSaleOrderList(Infrastructure.DataBase.IDataBase db, int shopId)
        {
            return new List<RaldalinNewOrder>();
        }



        /// <summary>
        /// Returns counts keyed by "yyyy-MM"; months without any bills have no key.
        /// </summary>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(Infrastructure.DataBase.IDataBase db, DateTime start, DateTime end)
        {
            // Draft sales bills are grouped by year-month, using the first 7 characters of the
            // style 23 date. Both end dates are inclusive. Bills whose number appears in
            // RaldalinNewOrder are excluded.
            string strsql = String.Format(@"select CONVERT(varchar(7),BillDate, 23) as [date],count(1) as [count] 
                            from MasterBillDft a
                            where BillType={0} 
                            and BillDate >= '{1}' and BillDate <= '{2}'
                            and not exists (select 1 from {3}RaldalinNewOrder where a.BillSN=erpOrderNo)
                            group by CONVERT(varchar(7),BillDate, 23);",
           Order.SalebillType, start.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"), "raldalin_sys_data..");
            // Keys are unique because the SQL groups by the same expression; a null count becomes
            // 0.
            return db.GetDataTable(strsql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));

        }
    }
}
