/*
 * Imports mall orders into the ERP as voucher-type "8" sales orders, removes them again and reads
 * back what is needed for callbacks. ImportOrder runs AddErpOrder once per order through
 * MutexHelper, and counts the string codes it returns: "1" means imported, "" means already
 * present, anything else means failed. AddErpOrder opens a transaction and calls AddOrderIndex to
 * create the header through a stored procedure. It then calls AddOrderDetail, which writes line
 * and colour/size rows and calls a second procedure, and commits only when every step passes.
 * ImportOrderByLog re-runs one logged order, delErpOrder deletes an imported bill, and
 * GetEshopOrderDetailItem and GetUnSyncList query bills whose shipment state still has to be
 * written back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88
{
    /// <summary>
    /// 自定义1-功能类
    /// </summary>
    public class OrderM2 : IOrderM2
    {
        /// <summary>
        /// Voucher type used as the VchType of the bills this class writes and reads; several
        /// methods use the literal "8" directly instead, so any change has to be made in both
        /// places.
        /// </summary>
        public const string DlyNdxOrder = "8";
        /// <summary>
        /// Returns counts only: an empty or null list gives a result with every count at zero and
        /// makes no callEvent calls.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            var resultM = new ImportOrderResult()
            {
                successCount = 0,
                failCount = 0
            };
            if (orders == null || orders.Count == 0)
            {
                return resultM;
            }
            MutexHelperAction mutuxAction;

            // Orders are processed one at a time; one order's failure only raises failCount and
            // does not stop the loop.
            for (int i = 0, length = orders.Count; i < length; i++)
            {

                // A fresh clone is made for every order, and that clone, not cfg, is what the
                // import and callEvent receive.
                var syncCfg = (RaldalinConfig)cfg.Clone();

                mutuxAction = new MutexHelperAction(AddErpOrder);
                // The order ID is passed as the key together with the action and its arguments,
                // and the string that comes back is read with AddErpOrder's return codes.
                var issucess = MutexHelper.GetMutexExec(orders[i].orderID, mutuxAction, syncCfg, JobbatchId, orders[i]);


                switch (issucess)
                {
                    case "1":
                        resultM.successCount++;
                        break;
                    // An empty string is AddErpOrder's "bill already exists" code, so it is
                    // counted apart from success and failure.
                    case "":
                        resultM.existCount++;
                        break;
                    default:
                        resultM.failCount++;
                        break;
                }

                // The callback treats "already exists" as success too, so an order imported by an
                // earlier run is still reported as done.
                var issucesssend = (issucess == "1" || issucess == "");
                callEvent(syncCfg, orders[i], issucesssend);

            }
            return resultM;

        }

        /// <summary>
        /// Returns "0" on success and a message otherwise, which is the reverse of AddErpOrder's
        /// convention where "1" is success.
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var raldalinOrderLogDal = new RALDALINOrderLogDal();
            var logInfo = raldalinOrderLogDal.GetModel(db, logId, cfg.shopID);
            if (logInfo == null)
            {
                return "日志不存在";
            }
            var raldalinApi = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var dic = new Dictionary<string, string>();
            dic["orderID"] = logInfo.OrderId;
            // The mall is queried again by order ID so that the import uses the current order
            // data, not what was logged.
            CoreAPIResult<OrdersListResult> resultlist = raldalinApi.OrderGetAll(dic);


            if (resultlist == null || resultlist.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }

            // JobbatchId 0 is passed because this run does not belong to a batch job; only the
            // first returned order is imported.
            var Message = AddErpOrder(cfg, 0, resultlist.result.orders[0]);

            // "1" (imported) and "" (already exists) both count as success, and only then is the
            // log entry set to state 1.
            if (Message != "1" && Message!="")
            {
                return "同步失败";
            }
            raldalinOrderLogDal.UpdateState(db, logId, 1, logInfo.OrderId, cfg.shopID.ToString());
            return "0";
        }
        /// <summary>
        /// 导入订单至ERP
        /// </summary>
        /// <returns></returns>
        public virtual string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // Returns "1" when imported, "" when a bill with the same number already exists, and
            // "0" on any failure; every "0" path writes a failure or exception log entry first.
            var raldalinOrderLogDal = new RALDALINOrderLogDal();
            var erpdb = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                //获取流程得到配储配置
                var erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(erpdb, cfg);

                // With no ERP configuration the order can still count as handled. If a bill with
                // the generated number is already present, "" is returned instead of a failure.
                if (erpcfg == null)
                {
                    var code = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    DataTable dt = ExistsBill(erpdb, code, DlyNdxOrder);
                    if (dt != null && dt.Rows.Count != 0)
                    {
                        return "";
                    }

                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)OrderLogStateEnums.Faile, "0", null);
                    return "0";
                }

                //客户信息
                var info = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(erpdb, cfg, order);


                // The customer's own BtypeID wins when it is found and non-empty; otherwise the
                // configured default is kept. The result is written back into erpcfg so that
                // header and lines use it.
                var busType = info == null || string.IsNullOrEmpty(info.BtypeID) ? erpcfg.BTypeId : info.BtypeID;
                erpcfg.BTypeId = busType;
                //获取订单拦截转换配置
                erpcfg = OrderImportUtil.GetOrderErpCfg(erpdb, erpcfg, info, cfg, order);
                // The transaction starts only after the configuration lookups. The period read,
                // header, lines, relation row and success log all fall inside it.
                erpdb.BeginTransaction();
                //销售期初
                var period = GetPeriod(erpdb);



                //添加销售单
                int lastIndex = this.AddOrderIndex(erpdb, cfg, erpcfg, order, period);
                // -1 is AddOrderIndex's duplicate-number signal. It is rolled back and reported as
                // "already exists" without writing a failure log.
                if (lastIndex == -1)
                {
                    erpdb.RollbackTransaction();
                    return "";
                }
                // Any other value below 1 means the header procedure returned no usable vchcode.
                if (lastIndex < 1)
                {

                    erpdb.RollbackTransaction();

                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)OrderLogStateEnums.Faile, "0", null);
                    return "0";
                }

                // The header's vchcode (lastIndex) becomes the parent key of every line. An empty
                // return string means all lines and the stock update succeeded.
                var merg = AddOrderDetail(erpdb, cfg, erpcfg, lastIndex, period, order.orderItems, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(merg))
                {
                    erpdb.RollbackTransaction();

                    // Failure logs pass null instead of erpdb and are written after the rollback;
                    // only the success log below passes erpdb and is written before the commit.
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, merg, (int)OrderLogStateEnums.Faile, "0", null);
                    return "0";
                }
                if (!new RaldalinOrderDal().addRelation(erpdb, cfg, order))
                {
                    erpdb.RollbackTransaction();
                    raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)OrderLogStateEnums.Faile, "0", null);
                    return "0";
                }
                // The success log is written with erpdb before CommitTransaction, so it is
                // committed or rolled back together with the order.
                raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", (int)OrderLogStateEnums.Sucess, "", erpdb);

                erpdb.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception in the steps above rolls back the whole order, and the method
                // falls through to return "0" after the finally block.
                erpdb.RollbackTransaction();
                raldalinOrderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, (int)OrderLogStateEnums.Exception, "0", null);
            }
            finally
            {
                // Runs on every path, including the early returns inside try, so the transaction
                // is always released.
                erpdb.DestroyTransaction();
            }
            return "0";
        }

        /// <summary>
        /// 新增销售订单主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <param name="period"></param>
        /// <returns></returns>
        public virtual int AddOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string period, string ErpOrderNo = "")
        {
            // A non-empty ErpOrderNo is used as the bill number as given; otherwise the number is
            // derived from the mall order ID and shop.
            var code = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                code = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            //判断单号是否重复 重复单据报错

            var ExistsBillRow = ExistsBill(db,  code, "8");
            // A bill with this number and voucher type already exists, so -1 is returned before
            // any insert; AddErpOrder reads -1 as "already imported".
            if (ExistsBillRow != null && ExistsBillRow.Rows.Count != 0)
            {
                return -1;
            }

            //调用存储过程插入主表信息


            db.AddInParam("vchcode", 0);

            // The bill date comes from the mall order's creation time, while ToDate below is the
            // import date.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("Number", code);
            db.AddInParam("VchType", "8");
            // Summary and buyer memo are cut to at most 255 characters before they are passed to
            // the procedure.
            db.AddInParam("Summary", OrderImportUtil.GetCommentStr(index, cfg, 255));
            db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(index.buyerMemo, 255));
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ifcheck", "0");
            db.AddInParam("checke", "");
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("ToDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("DtypeId", erpcfg.DTypeId??"");
            db.AddInParam("BranchId", erpcfg.STypeId);
            db.AddInParam("BranchId2", "");
            db.AddInParam("SiteId", 0);
            db.AddInParam("ifaudit", 2);
            db.AddInParam("LinkMan", index.addName ?? "");
            db.AddInParam("LinkManTel", index.addMobile ?? "");
            // The return parameter has to be added before ExecProc so that GetReturnValue can read
            // the new vchcode afterwards.
            db.AddReturnParam();
            db.ExecProc("FZInsertOrderBill");
            int lastIndex = db.GetReturnValue<int>();
            // The parameter list is cleared once the return value has been read.
            db.ClearParam();

            return lastIndex;
        }          



        public virtual string detailSql
        {
            get
            {
                return @"insert into [bakdlyOrder] (  
                            [vchcode],      
                            [atypeid],      
                            [btypeid],      
                            [etypeid],      
                            [ktypeid],   
                            [ptypeid],      
                            [qty],          
                            [discount],     
                            [discountprice],   
                            [costtotal],    
                            [costprice],    
                            [price],   
                            [total],        
                            [taxprice],     
                            [taxtotal],     
                            [comment],   
                            [date],         
                            [period],       
                            [tax_total],    
                            [tax],   
                            [discounttotal],
                            [costmode],     
                            [vchtype],      
                            [unit],     
                            [colorid],   
                            [bargainTotal],    
                            [ifSupply],  
                            [convert],
                            [BranchId],
                            [PackCode],
                            [PackRate],
                            [PackQty],
                            BillType,   
                            CustValue1,
                            CustValue2,
                            CustValue3,
                            CustValue4,
                            CustValue5,
                            CustValue6,
                            RetailPrice,
                            UnitRate,
                            SingleUnit
                     ) values (   
                            @vchcode,      
                            @atypeid,      
                            @btypeid,      
                            @etypeid,      
                            @ktypeid,   
                            @ptypeid,      
                            @qty,          
                            @discount,     
                            @discountprice,   
                            @costtotal,    
                            @costprice,    
                            @price,   
                            @total,        
                            @taxprice,     
                            @taxtotal,     
                            @comment,   
                            @date,         
                            @period,       
                            @tax_total,    
                            @tax,   
                            @discounttotal,
                            @costmode,     
                            @vchtype,      
                            @unit,     
                            @colorid,   
                            @bargainTotal,    
                            @ifSupply,  
                            @convert,
                            @BranchId,
                            @PackCode,
                            @PackRate,
                            @PackQty,
                            @BillType,   
                            @CustValue1,
                            @CustValue2,
                            @CustValue3,
                            @CustValue4,
                            @CustValue5,
                            @CustValue6,
                            @RetailPrice,
                            @UnitRate,
                            @SingleUnit
                            ); select @@IDENTITY;
                       ";
            }
        }

        /// <summary>
        /// Inserts one colour/size row under a line, linked through DlyOrder to the identity
        /// returned by detailSql.
        /// </summary>
        public virtual string colorSizeSql
        {
            get
            {
                return @"insert into [bakdlyOrderDetaiL] (  
                                    [DlyOrder],      
                                    [SizeId],      
                                    [ColorID],      
                                    [Qty],   
                                    [Total],         
                                    [TaxTotal],    
                                    [Tax_Total],    
                                    [BargainTotal],   
                                    [Convert],      
                                    [DiscountTotal], 
                                    [CostTotal]
                          ) values ( 
                                    @DlyOrder,      
                                    @SizeId,      
                                    @ColorID,      
                                    @Qty,   
                                    @Total,         
                                    @TaxTotal,    
                                    @Tax_Total,    
                                    @BargainTotal,   
                                    @Convert,      
                                    @DiscountTotal, 
                                    @CostTotal
                          );";
            }

        }

        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected virtual List<FZOrderDetail> GetPtypeInfo(IDataBase db, RaldalinConfig cfg, List<OrderDetailResult> details, out string msg)
        {
            // Returns null and sets msg as soon as any SKU has no product mapping; on success msg
            // stays empty.
            var list = new List<FZOrderDetail>();
            msg = "";
            for (int i = 0, length = details.Count; i < length; i++)
            {
                var dr = new Product().GetPtypeBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (dr == null)
                {
                    msg = "商品：【" + details[i].skuName + "】未设置商品对应关系";
                    return null;
                }
                var tempModel = details[i].Copy<FZOrderDetail>();
                tempModel.PtypeId = dr["typeId"].ToString();
                // The bill type is read from the vchtype table for each item instead of being
                // fixed.
                tempModel.BillType = db.GetInt32("Select top 1 billtype from vchtype where VchType=8");
                tempModel.ColorId = dr["ErpColorId"].ToString();
                tempModel.SizeId = dr["ErpSizeId"].ToString();
                list.Add(tempModel);
            }

            return list;

        }
        /// <summary>
        /// Returns an empty string on success or an error message on the first failure. Rows
        /// inserted before a failure are undone by the caller's rollback, not by this method.
        /// </summary>
        public virtual string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string period, List<OrderDetailResult> details,DateTime BillDate)
        {
            var sql = detailSql;
            var colorsizesql = colorSizeSql;
            // Order items are grouped; each group becomes one line row in bakdlyOrder plus one
            // colour/size row per item in the group.
            var ptypeinfoList = OrderFZHelper.GetDetailGouyp(db,cfg.shopID, details);
            if (ptypeinfoList == null || ptypeinfoList.Count == 0)
            {
                return "获取商品信息错误";
            }

            //获取订单所需的仓库信息
            var KTypelist = OrderImportUtil.GetKTypeList(db, cfg, details);
            OrderFZHelper.OrderDetailResultGouyp ptypeinfo = null;
            foreach (var ptype in ptypeinfoList)
            {
                // Finds the first group with the same product number, colour, price and product
                // type as the current group. That group's first item supplies the values for the
                // line row.
                ptypeinfo = ptypeinfoList.Where(p => p.ErpProductNo == ptype.ErpProductNo && p.ErpColorId == ptype.ErpColorId && p.price == ptype.price && p.productType == ptype.productType).FirstOrDefault();

                var itemModel = ptypeinfo.Detail.First();
                if (itemModel.Ptypeid.IsNullOrWhiteSpace())
                {
                    return "商品：【" + itemModel.skuName + "】未设置商品对应关系";
                }

                //获取仓库编码 无记录则插入
                string kType = OrderImportUtil.GetKType(cfg, erpcfg, KTypelist, itemModel.StorageId);

                //税率
                decimal TaxRate = decimal.Zero / 100;

                var unTaxprice = itemModel.price.ToDecimal() * (1 + TaxRate);

                var taxtotal = itemModel.price.ToDecimal() * (TaxRate);
                var tax_total = itemModel.total.ToDecimal() * (1 + TaxRate);
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", kType);
                db.AddInParam("ptypeid", itemModel.Ptypeid);
                db.AddInParam("qty", itemModel.qty);
                db.AddInParam("discount", 100);
                db.AddInParam("discountprice", itemModel.price);
                db.AddInParam("costtotal", 0);
                db.AddInParam("costprice", 0);
                db.AddInParam("price", itemModel.price);
                db.AddInParam("total", itemModel.total);
                db.AddInParam("tax", TaxRate.ToString("0.00"));
                db.AddInParam("taxprice", unTaxprice);
                db.AddInParam("taxtotal", taxtotal);
                db.AddInParam("tax_total", tax_total);
                db.AddInParam("comment", itemModel.buyerMemo);


                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("period", 0);
                // The discounted total, bargain total and total all carry the item total
                // unchanged, and cost fields are written as 0.
                db.AddInParam("discounttotal", itemModel.total);
                db.AddInParam("costmode", 0);
                db.AddInParam("vchtype", "8");
                db.AddInParam("unit", 0);
                db.AddInParam("colorid", itemModel.ErpColorId);
                db.AddInParam("bargainTotal", itemModel.total);
                db.AddInParam("ifSupply", 0);
                db.AddInParam("convert", 0);
                db.AddInParam("BranchId", erpcfg.STypeId);
                db.AddInParam("PackCode", "");
                db.AddInParam("PackRate", 0);
                db.AddInParam("PackQty", 0);

                db.AddInParam("BillType", 2);
                db.AddInParam("CustValue1", "");
                db.AddInParam("CustValue2", "");
                db.AddInParam("CustValue3", "");
                db.AddInParam("CustValue4", "");
                db.AddInParam("CustValue5", "");
                db.AddInParam("CustValue6", "");
                db.AddInParam("RetailPrice", itemModel.price);//吊牌价
                db.AddInParam("UnitRate", 0);//单据计算单位:0无/1基本单位/2第二单位
                db.AddInParam("SingleUnit", 0);//最小单位数转换 例：1套=20件 转成件赋值20

                // The identity returned by the insert becomes the parent key of the colour/size
                // rows; 0 or no value is treated as a failed insert.
                var dlyOrder = db.ExecSQLReturnObj(sql).ToInt32IfNull(0);

                if (dlyOrder <= 0)
                {
                    return "导入订单明细失败【" + itemModel.skuName + "】";
                }
                //插入颜色尺码
                foreach (var item in ptypeinfo.Detail)
                {
                    db.AddInParam("DlyOrder", dlyOrder);
                    db.AddInParam("SizeId", item.ErpSizeId);
                    db.AddInParam("ColorID", item.ErpColorId);
                    db.AddInParam("Qty", item.qty);
                    db.AddInParam("Total", item.total);
                    db.AddInParam("TaxTotal", item.price.ToDecimal() * TaxRate);
                    db.AddInParam("Tax_Total", item.total.ToDecimal() * (1 + TaxRate));
                    db.AddInParam("BargainTotal", item.total);
                    db.AddInParam("convert", 0);
                    db.AddInParam("discounttotal", item.total);
                    db.AddInParam("costtotal", 0);
                    if (!db.ExecSQL(colorsizesql))
                    {
                        return "导入颜色尺码明细失败【" + item.skuName + "】";
                    }
                }
            }

            // After all lines are written, FZModifyVirtualGoods is called once for the whole bill,
            // and a negative return value fails the import.
            db.AddInParam("cmode", "DlyOrder");
            db.AddInParam("vchtypeList",  "8");
            db.AddInParam("vchcode", indexId);
            db.AddInParam("type", 1);
            db.AddInParam("branchid", "");
            db.AddInParam("savemode", 2);
            db.AddReturnParam();
            db.ExecProc("FZModifyVirtualGoods");
            if (db.GetReturnValue<int>() < 0)
            {
                return string.Format("虚拟库存增加失败vchcode={0}", indexId);
            }

            // Sets each line's qty of this bill to the sum of its colour/size rows; for example,
            // rows with qty 2 and 3 give the line qty 5.
            if (db.ExecSQL(string.Format("update bakdlyorder set qty=b.qty from bakdlyorder a,(select dlyorder, sum(qty) as qty from bakdlyorderdetail group by dlyorder) b where a.dlyorder=b.dlyorder and a.vchcode={0}", indexId)) == false)
            {
                return string.Format("库存更新失败vchcode={0}", indexId);
            }
            return "";
        }



        /// <summary>
        /// 判断单据是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode,string billType)
        {
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            var sql = "select number from DlyNdxOrder where number=@billcode and VchType=@BillType";
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// 获取销售订单期初
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual string GetPeriod(IDataBase db)
        {
            // Falls back to "0" when sysdata has no period row.
            var sql = "select top 1 SubValue from sysdata where SubName='period'";
            var dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }
            return dt.Rows[0]["SubValue"].ToString();
        }

        /// <summary>
        /// Returns true when no non-cancelled mall order for this shop is linked to a type-"8"
        /// bill, so an order that was never imported counts as deleted.
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            var sql = @"select a.orderID,a.erpOrderNo,issync,b.vchcode
                            from RaldalinNewOrder a
                            inner join DlyNdxOrder b on a.erpOrderNo = b.Number
                            where a.isCancel=0 and b.Vchtype=@Vchtype and a.shopId=@ShopId and a.orderID=@orderID";
            db.AddInParam("ShopId", cfg.shopID);
            db.AddInParam("orderID", order.orderID);
            db.AddInParam("Vchtype", "8");
            var row = db.GetDataRow(sql);
            if (row == null)
            {
                //不存在直接回写成功
                return true;
            }
            // FZDeleteDly is given the line table name and the bill's vchcode; a negative return
            // value reports the delete as failed.
            db.AddInParam("dbname", "bakdlyorder");
            db.AddInParam("vchcode", row["vchcode"].ToString());
            db.AddReturnParam();

            db.ExecProc("FZDeleteDly");

            if (db.GetReturnValue<int>() < 0)
            {
                return false;
            }
            return true;
        }

        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Selects colour/size rows of the given bill that have been transferred
            // (TransferNumber>0) and have no callback recorded yet. Only SKUs whose mall item
            // still has erpQty below qty are included.
            var sql = @"select 
                                a.PtypeId,
                                ad.Qty as Qty,--这里直接全部发货
                                p.rec as Pid,
                                q.EcShopSkuID,
                                0 AS IsGift,
                                q.OwnerID,
                                ad.SizeID,
                                ad.ColorID,
                                bill.Number as ErpOrderId
                            from bakdlyOrder a
                            inner join bakdlyOrderDetaiL ad on a.DlyOrder=ad.DlyOrder
                            inner JOIN DlyNdxOrder bill on  a.vchcode=bill.vchcode 
                            inner join ptype p on  a.PtypeId=p.typeid
                            inner join RaldalinProductRelationsDetail q on p.rec=q.ErpProductID and ad.ColorId=q.ErpColorId and ad.SizeID=q.ErpSizeId
                            where q.shopID=@shopID
                            and  q.EcShopSkuID in(select goodsID from RaldalinNewOrderItems where orderID=@orderId and erpQty<qty and shopID=@shopID)
                            and bill.vchtype=8 and bill.TransferNumber>0
                            and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo=bill.number)
                            and bill.Number=@erpBillcode";
            // A second statement in the same batch, so GetDataSet returns two tables: ERP rows in
            // Tables[0] and outstanding mall items in Tables[1].
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";

            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            //这里加入单号查询防止多表连接的时候出现重复
            db.AddInParam("erpBillcode", erpOrder);
            var dst = db.GetDataSet(sql);
            var orderParam = new OrderCallBackParam { ErpDt = dst.Tables[0], ecdt = dst.Tables[1]};
            // A copy of the ERP table is taken before GetOrderItems runs, and that copy, not the
            // table GetOrderItems received, is what the returned ErpDt holds.
            var ErpDt = dst.Tables[0].Copy();
            orderParam.ecdt = OrderCallBackUtil.GetOrderItems(orderParam);
            orderParam.ErpDt = ErpDt;
            return orderParam;
        }

        /// <summary>
        /// Lists orders waiting for write-back, newest first. An order qualifies when issync is 0
        /// or 2, its bill has TransferNumber above 0 and has no callback row yet, faileCount is
        /// below 6 and NextSyncTime is not later than now.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // The current time goes into the SQL as text in the same "yyyy-MM-dd HH:mm:ss" form
            // that is compared with NextSyncTime.
            var orderby = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var getsql = string.Format(@"select orderID,erpOrderNo,issync,b.ktypeid as storageID,a.AssignId,a.parentOrderId
                            from  RaldalinNewOrder a 
                            inner join DlyNdxOrder b on a.erpOrderNo=b.Number 
                            where (a.issync=0 or a.issync=2)  
                            and a.shopId={0} and b.vchtype={1} and TransferNumber>0 --订单只要调用过就全部回写
                            and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo=b.number)
                            and a.faileCount<6 and a.NextSyncTime<='{2}' 
                            order by id desc", shopId, DlyNdxOrder, orderby);
            return db.GetEntityList<RaldalinNewOrder>(getsql);
        }
    }
}
