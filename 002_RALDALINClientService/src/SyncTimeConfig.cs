/*
 * Decides, per shop, whether each kind of sync job is due to run. It reads an interval setting for
 * the shop and keeps last-run times in static concurrent dictionaries keyed by shop id. initTime
 * must run before any property is read, because it is the only place those dictionaries are
 * created, and calling it again wipes every shop's timers. A caller builds one instance per shop
 * with a time snapshot and a first-run flag, then reads the bool properties. Each read is a
 * check-and-set: when it answers true it records the snapshot as the new last-run time, and the
 * whole step runs under one static lock.
 */
using System;
using System.Collections.Concurrent;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Service
{
    /// <summary>
    /// Instances hold only the shop, the snapshot and the flag, while the schedules live in static
    /// fields. Any number of short-lived instances for the same shop therefore share one timer per
    /// job, and nothing is ever removed from a dictionary except by initTime.
    /// </summary>
    public class SyncTimeConfig
    {
        /// <summary>
        /// Snapshot that every getter compares against and writes back when a job is due. It is
        /// fixed at construction, so all properties read through one instance judge against the
        /// same moment.
        /// </summary>
        private DateTime now;
        /// <summary>
        /// Key into every timer dictionary, and, as text, the first argument of each settings
        /// lookup.
        /// </summary>
        private int shopId = 0;
        /// <summary>
        /// When true, every getter answers true after reading its setting, without seeding or
        /// moving its timer. The one exception is isSyncPriceTraceFull with a setting of -1, which
        /// still answers false.
        /// </summary>
        private bool first = false;
        //订单最后同步时间
        static ConcurrentDictionary<int, DateTime> orderTime;
        //订单最后全量同步时间
        static ConcurrentDictionary<int, DateTime> orderFullTime;
        //订单最后删除时间
        static ConcurrentDictionary<int, DateTime> orderDeleteTime;
        //订单取消最后同步时间
        static ConcurrentDictionary<int, DateTime> orderCancel;
        //进货单最后同步时间
        static ConcurrentDictionary<int, DateTime> buyTime;
        //进货单最后全同步时间
        static ConcurrentDictionary<int, DateTime> buyFullTime;
        //退单最后同步时间
        static ConcurrentDictionary<int, DateTime> ReturnTime;
        //商品 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncProductDic;
        //商品 最后同步所有商品
        static ConcurrentDictionary<int, DateTime> isSyncUpdateProductDic;
        //删除商品 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncDeleteProductDic;
        //  同步商品成本价 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncProductBasePriceDic;
        //  同步商品批发价 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncProductPriceDic;
        //  同步价格跟踪 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncPriceTraceDic;
        //  全量同步价格跟踪 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncPriceTraceFullDic;
        // 同步库存 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncStorageDic;
        //  同步库存最后同步所有类型
        static ConcurrentDictionary<int, DateTime> isSyncUpdateStorageDic;
        //  同步库存最后删除时间
        static ConcurrentDictionary<int, DateTime> isSyncDeleteStorageDic;
        //  同步库存布控限制  最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncStockDic;
        //  同步顾客 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncCustomerDic;
        //  同步顾客最后同步所有类型
        static ConcurrentDictionary<int, DateTime> isSyncUpdateCustomerDic;
        //  同步顾客最后删除时间
        static ConcurrentDictionary<int, DateTime> isSyncDeleteCustomerDic;
        //  同步顾客最后下单时间 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncCustomerOrderLastTimeDic;
        //  同步供应商 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncSupplierDic;
        //  同步供应商最后同步所有类型
        static ConcurrentDictionary<int, DateTime> isSyncUpdateSupplierDic;
        //  同步供应商最后删除时间
        static ConcurrentDictionary<int, DateTime> isSyncDeleteSupplierDic;
        //  同步店员姓名 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncEmployeeDic;
        //  同步店员最后同步所有类型
        static ConcurrentDictionary<int, DateTime> isSyncUpdateEmployeeDic;
        //  同步店员最后删除时间
        static ConcurrentDictionary<int, DateTime> isSyncDeleteEmployeeDic;
        //  同步销售单回到 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncOrderCallBackDic;
        //  退单回到 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncReturnedOrderCallBackDic;
        //  同步知客对应的支付方式为已支付 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncOrderPayStateDic;
        //  同步知客对应的订单状态为已知客作废 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncOrderStopDic;
        //  支付订单 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncPay;
        //  支付退单 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncRefund;
        //  上传销售单 最后同步时间
        static ConcurrentDictionary<int, DateTime> isUploadSaleBill;
        //  上传采购单 最后同步时间
        static ConcurrentDictionary<int, DateTime> isUploadBuyBill;
        //  会员上传 最后同步时间
        static ConcurrentDictionary<int, DateTime> isSyncMember;
        //  移仓单同步 最后同步时间
        static ConcurrentDictionary<int, DateTime> moveBillTime;
        //  换货单最后同步时间
        static ConcurrentDictionary<int, DateTime> buyReturnTime;
        //  获取支付情况的时机
        static ConcurrentDictionary<int, DateTime> paymentTime;
        //  会员积分兑换表 最后同步时间
        static ConcurrentDictionary<int, DateTime> noticeConsumeTime;

        /// <summary>
        /// One lock shared by initTime and every getter on every instance. It makes the settings
        /// read, ContainsKey, seed, compare and write act as one step, so two threads checking the
        /// same job for the same shop cannot both get true for one interval. A slow settings lookup
        /// holds it and delays all other checks meanwhile, and because it is public, outside code
        /// that takes it blocks them too.
        /// </summary>
        public static object lockObj = new object();

        /// <summary>
        /// 初始化时间
        /// </summary>
        public static void initTime()
        {
            // Taken so a reset cannot land while a getter is halfway through its check-and-set on
            // one of these fields.
            lock (lockObj)
            {
                // Each call swaps in fresh empty dictionaries and drops every shop's last-run
                // times. After that, the next ordinary check of each job only seeds its timer and
                // normally answers false, unless its interval is zero or less.
                orderTime = new ConcurrentDictionary<int, DateTime>();
                orderFullTime = new ConcurrentDictionary<int, DateTime>();
                orderDeleteTime = new ConcurrentDictionary<int, DateTime>();
                orderCancel = new ConcurrentDictionary<int, DateTime>();
                buyTime = new ConcurrentDictionary<int, DateTime>();
                buyFullTime = new ConcurrentDictionary<int, DateTime>();
                ReturnTime = new ConcurrentDictionary<int, DateTime>();

                // The product, price, storage, customer, supplier and employee timers are reset in
                // the same step as the order timers, so none of them keeps a value across a call.
                isSyncProductDic = new ConcurrentDictionary<int, DateTime>();
                isSyncUpdateProductDic = new ConcurrentDictionary<int, DateTime>();
                isSyncDeleteProductDic = new ConcurrentDictionary<int, DateTime>();
                isSyncProductBasePriceDic = new ConcurrentDictionary<int, DateTime>();
                isSyncProductPriceDic = new ConcurrentDictionary<int, DateTime>();
                isSyncPriceTraceDic = new ConcurrentDictionary<int, DateTime>();
                isSyncPriceTraceFullDic = new ConcurrentDictionary<int, DateTime>();
                isSyncStorageDic = new ConcurrentDictionary<int, DateTime>();
                isSyncUpdateStorageDic = new ConcurrentDictionary<int, DateTime>();
                isSyncDeleteStorageDic = new ConcurrentDictionary<int, DateTime>();
                isSyncStockDic = new ConcurrentDictionary<int, DateTime>();
                isSyncCustomerDic = new ConcurrentDictionary<int, DateTime>();
                isSyncUpdateCustomerDic = new ConcurrentDictionary<int, DateTime>();
                isSyncDeleteCustomerDic = new ConcurrentDictionary<int, DateTime>();
                isSyncCustomerOrderLastTimeDic = new ConcurrentDictionary<int, DateTime>();
                isSyncSupplierDic = new ConcurrentDictionary<int, DateTime>();
                isSyncUpdateSupplierDic = new ConcurrentDictionary<int, DateTime>();
                isSyncDeleteSupplierDic = new ConcurrentDictionary<int, DateTime>();
                isSyncEmployeeDic = new ConcurrentDictionary<int, DateTime>();
                isSyncUpdateEmployeeDic = new ConcurrentDictionary<int, DateTime>();
                isSyncDeleteEmployeeDic = new ConcurrentDictionary<int, DateTime>();
                isSyncOrderCallBackDic = new ConcurrentDictionary<int, DateTime>();
                isSyncReturnedOrderCallBackDic = new ConcurrentDictionary<int, DateTime>();
                isSyncOrderPayStateDic = new ConcurrentDictionary<int, DateTime>();
                isSyncOrderStopDic = new ConcurrentDictionary<int, DateTime>();
                // isSyncPay backs Pay and isSyncRefund backs Refund. These are separate from
                // paymentTime, which backs Payment.
                isSyncPay = new ConcurrentDictionary<int, DateTime>();
                isSyncRefund = new ConcurrentDictionary<int, DateTime>();
                isUploadSaleBill = new ConcurrentDictionary<int, DateTime>();
                isUploadBuyBill = new ConcurrentDictionary<int, DateTime>();
                isSyncMember = new ConcurrentDictionary<int, DateTime>();
                // These four back MoveBill, BuyReturn, Payment and IsNoticeConsume, in that order.
                moveBillTime = new ConcurrentDictionary<int, DateTime>();
                buyReturnTime = new ConcurrentDictionary<int, DateTime>();
                paymentTime = new ConcurrentDictionary<int, DateTime>();
                noticeConsumeTime = new ConcurrentDictionary<int, DateTime>();
            }
        }

        /// <summary>
        /// 按店铺判断各项同步是否到期
        /// </summary>
        public SyncTimeConfig(DateTime _t, int _shopId, bool _first)
        {
            // No timer is touched here; scheduling happens only when a property is read. An
            // explicit time makes every check compare against that moment rather than the clock.
            now = _t;
            shopId = _shopId;
            first = _first;
        }

        /// <summary>
        /// Uses the clock at construction as the snapshot. An instance kept alive for a long time
        /// keeps judging against that early moment, so its later reads lag behind real time.
        /// </summary>
        public SyncTimeConfig(int _shopId, bool first) :
            this(DateTime.Now, _shopId, first)
        {

        }

        /// <summary>
        /// 订单最后同步时间
        /// </summary>
        public bool Order
        {
            // Answers whether the order sync is due for this shop, and the read itself moves the
            // timer forward when it answers true. Reading it twice on one instance with a positive
            // interval gives true, then false, because the stored time then equals the snapshot.
            get
            {
                lock (lockObj)
                {
                    // Interval in minutes from the shop's t_order setting, with 5 handed to
                    // ToInt32IfNull as its fallback.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "t_order").ToInt32IfNull(5);
                    // A zero or negative interval means run on every check, and a first-run
                    // instance always runs. Neither case records a time, so the timer still starts
                    // from the first ordinary check.
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!orderTime.ContainsKey(shopId))
                    {
                        // The first ordinary check for this shop seeds with the live clock rather
                        // than the snapshot. It therefore normally answers false, and the job
                        // first becomes due a full interval later.
                        orderTime[shopId] = DateTime.Now;
                    }
                    // Worked case with x = 5: a last run at 10:00 and a snapshot of 10:05 gives
                    // 10:05 >= 10:05, which is true. A snapshot of 10:04 gives false and leaves
                    // the timer alone.
                    var ar = now >= orderTime[shopId].AddMinutes(x);
                    if (ar)
                    {
                        // The snapshot, not the clock, becomes the new last-run time. A check made
                        // at 10:07 when 10:05 was due moves the next due time to 10:12, so the
                        // schedule drifts with when checks happen.
                        orderTime[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        /// 订单全量同步时间
        /// 两个小时一次
        /// </summary>
        public bool OrderFull
        {
            get
            {
                lock (lockObj)
                {
                    // The interval is fixed at 2 hours instead of coming from settings, so only
                    // the first flag can force this job.
                    int x = 2;
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!orderFullTime.ContainsKey(shopId))
                    {
                        // Same seeding as Order: the first ordinary check starts the two-hour
                        // clock and normally answers false.
                        orderFullTime[shopId] = DateTime.Now;
                    }
                    // Counts in hours, not minutes. With a last full run at 08:00, snapshots from
                    // 10:00 on answer true and store themselves.
                    var ar = now >= orderFullTime[shopId].AddHours(x);
                    if (ar)
                    {
                        orderFullTime[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        /// 订单已删除时间
        /// 二十四小时一次
        /// </summary>
        public bool OrderDelete
        {
            get
            {
                lock (lockObj)
                {
                    // Fixed 24-hour interval with no setting. After a run at 03:00, a snapshot of
                    // 03:00 the next day is the earliest that answers true.
                    int x = 24;
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!orderDeleteTime.ContainsKey(shopId))
                    {
                        orderDeleteTime[shopId] = DateTime.Now;
                    }
                    var ar = now >= orderDeleteTime[shopId].AddHours(x);
                    if (ar)
                    {
                        // Storing the snapshot means a check at 03:20 pushes the next due time to
                        // 03:20 the following day.
                        orderDeleteTime[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        /// 进货单全量同步时间
        /// 每三小时一次
        /// </summary>
        public bool buyFull
        {
            get
            {
                lock (lockObj)
                {
                    // Fixed 3-hour interval, measured in hours like OrderFull and OrderDelete. Of
                    // the remaining getters, only isSyncPriceTraceFull also counts in hours; the
                    // rest count in minutes.
                    int x = 3;
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!buyFullTime.ContainsKey(shopId))
                    {
                        buyFullTime[shopId] = DateTime.Now;
                    }
                    // Uses buyFullTime, separate from the Buy timer, so the full and the ordinary
                    // purchase checks can both answer true on one instance.
                    var ar = now >= buyFullTime[shopId].AddHours(x);
                    if (ar)
                    {
                        buyFullTime[shopId] = now;
                    }
                    return ar;
                }
            }
        }
        /// <summary>
        /// 同步支付状态的订单
        /// </summary>
        public bool Pay
        {
            get
            {
                lock (lockObj)
                {
                    // Minutes from the t_pay setting, with 10 as the fallback. It has its own
                    // isSyncPay timer, so it runs independently of Payment, which reads t_payment.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "t_pay").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncPay.ContainsKey(shopId))
                    {
                        // Seeded with the live clock on the first ordinary check, like every timer
                        // here.
                        isSyncPay[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncPay[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncPay[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        /// 同步支付状态的退单
        /// </summary>
        public bool Refund
        {
            get
            {
                lock (lockObj)
                {
                    // Minutes from t_Refund, with 10 as the fallback, tracked in isSyncRefund. A
                    // Pay check that answers true leaves the refund schedule untouched.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "t_Refund").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncRefund.ContainsKey(shopId))
                    {
                        isSyncRefund[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncRefund[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncRefund[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        /// 上传销售单的配置
        /// </summary>
        public bool UploadSaleBill
        {
            get
            {
                lock (lockObj)
                {
                    // Minutes from t_UploadSaleBill, with 10 as the fallback. A setting of 0 or
                    // any negative value makes the upload run on every check.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "t_UploadSaleBill").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isUploadSaleBill.ContainsKey(shopId))
                    {
                        isUploadSaleBill[shopId] = DateTime.Now;
                    }
                    // The sale-bill timer is compared and, when due, overwritten inside the same
                    // lock, so concurrent checks for one shop see one true per interval.
                    var ar = now >= isUploadSaleBill[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isUploadSaleBill[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        /// 上传会员的配置
        /// </summary>
        public bool IsSyncMember
        {
            get
            {
                lock (lockObj)
                {
                    // Minutes from t_IsSyncMember, with 10 as the fallback. Example: a setting of
                    // 15 with a last run at 09:00 means snapshots from 09:15 onward answer true
                    // and reset the timer to that snapshot.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "t_IsSyncMember").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncMember.ContainsKey(shopId))
                    {
                        isSyncMember[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncMember[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncMember[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        /// 上传采购单的配置
        /// </summary>
        public bool UploadBuyBill
        {
            get
            {
                lock (lockObj)
                {
                    // Minutes from t_UploadBuyBill, with 10 as the fallback, kept in
                    // isUploadBuyBill apart from the sale-bill upload timer.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "t_UploadBuyBill").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isUploadBuyBill.ContainsKey(shopId))
                    {
                        isUploadBuyBill[shopId] = DateTime.Now;
                    }
                    var ar = now >= isUploadBuyBill[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isUploadBuyBill[shopId] = now;
                    }
                    return ar;
                }
            }
        }


        /// <summary>
        /// 订单取消最后同步时间
        /// </summary>
        public bool OrderCancel
        {
            get
            {
                lock (lockObj)
                {
                    // Minutes from t_order_cancel, with 5 as the fallback. It is separate from
                    // t_order and orderTime, so the two can be set and run at different intervals.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "t_order_cancel").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!orderCancel.ContainsKey(shopId))
                    {
                        orderCancel[shopId] = DateTime.Now;
                    }
                    var ar = now >= orderCancel[shopId].AddMinutes(x);
                    if (ar)
                    {
                        orderCancel[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        /// 退单最后同步时间
        /// </summary>
        public bool ReturnedOrder
        {
            get
            {
                lock (lockObj)
                {
                    // Minutes from t_returnedorder, with 10 as the fallback, stored in ReturnTime.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "t_returnedorder").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!ReturnTime.ContainsKey(shopId))
                    {
                        ReturnTime[shopId] = DateTime.Now;
                    }
                    var ar = now >= ReturnTime[shopId].AddMinutes(x);
                    if (ar)
                    {
                        ReturnTime[shopId] = now;
                    }
                    return ar;
                }
            }
        }
        /// <summary>
        /// 进货单同步时间
        /// </summary>
        public bool Buy
        {
            get
            {
                lock (lockObj)
                {
                    // Minutes from t_buy, with 10 as the fallback. It is independent of buyFull's
                    // fixed 3-hour timer.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "t_buy").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!buyTime.ContainsKey(shopId))
                    {
                        buyTime[shopId] = DateTime.Now;
                    }
                    var ar = now >= buyTime[shopId].AddMinutes(x);
                    if (ar)
                    {
                        buyTime[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        /// 移仓单同步间隔
        /// </summary>
        public bool MoveBill
        {
            get
            {
                lock (lockObj)
                {
                    // Minutes from t_moveBill, with 10 as the fallback, stored in moveBillTime.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "t_moveBill").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!moveBillTime.ContainsKey(shopId))
                    {
                        moveBillTime[shopId] = DateTime.Now;
                    }
                    var ar = now >= moveBillTime[shopId].AddMinutes(x);
                    if (ar)
                    {
                        moveBillTime[shopId] = now;
                    }
                    return ar;
                }
            }
        }


        /// <summary>
        /// 换货单间隔
        /// </summary>
        public bool BuyReturn
        {
            get
            {
                lock (lockObj)
                {
                    // Minutes from t_buyReturn, with 10 as the fallback, stored in buyReturnTime.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "t_buyReturn").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!buyReturnTime.ContainsKey(shopId))
                    {
                        buyReturnTime[shopId] = DateTime.Now;
                    }
                    var ar = now >= buyReturnTime[shopId].AddMinutes(x);
                    if (ar)
                    {
                        buyReturnTime[shopId] = now;
                    }
                    return ar;
                }
            }
        }


        /// <summary>
        /// 商品 最后同步时间
        /// </summary>
        public bool isSyncProduct
        {
            get
            {
                lock (lockObj)
                {
                    // From here through isSyncOrderStopOutStorage, and again for IsNoticeConsume,
                    // the setting key is the property's own name. This one falls back to 5
                    // minutes.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncProduct").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncProductDic.ContainsKey(shopId))
                    {
                        // The dictionary gains one entry per shop on its first ordinary check, and
                        // the entry stays until initTime replaces the dictionary.
                        isSyncProductDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncProductDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncProductDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        /// 商品 最后同步所有商品
        /// </summary>
        public bool isSyncUpdateProduct
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 5 minutes, with its own dictionary, so on one instance this and
                    // isSyncProduct can both answer true or differ.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncUpdateProduct").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncUpdateProductDic.ContainsKey(shopId))
                    {
                        isSyncUpdateProductDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncUpdateProductDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncUpdateProductDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        /// 删除商品 最后同步时间
        /// </summary>
        public bool isSyncDeleteProduct
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 5 minutes, tracked apart from the product add and update timers.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncDeleteProduct").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncDeleteProductDic.ContainsKey(shopId))
                    {
                        isSyncDeleteProductDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncDeleteProductDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncDeleteProductDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  同步商品成本价 最后同步时间
        /// </summary>
        public bool isSyncProductBasePrice
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 5 minutes for the cost-price job.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncProductBasePrice").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncProductBasePriceDic.ContainsKey(shopId))
                    {
                        isSyncProductBasePriceDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncProductBasePriceDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncProductBasePriceDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  同步商品批发价 最后同步时间
        /// </summary>
        public bool isSyncProductPrice
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 5 minutes for the wholesale-price job, independent of the
                    // cost-price timer.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncProductPrice").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncProductPriceDic.ContainsKey(shopId))
                    {
                        isSyncProductPriceDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncProductPriceDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncProductPriceDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }


        /// <summary>
        ///  同步价格跟踪 最后同步时间
        /// </summary>
        public bool isSyncPriceTrace
        {
            get
            {
                lock (lockObj)
                {
                    // Counts minutes, with a fallback of 5, whereas isSyncPriceTraceFull below
                    // reads its own setting as hours.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncPriceTrace").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncPriceTraceDic.ContainsKey(shopId))
                    {
                        isSyncPriceTraceDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncPriceTraceDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncPriceTraceDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  全量同步价格跟踪 最后同步时间
        /// </summary>
        public bool isSyncPriceTraceFull
        {
            get
            {
                lock (lockObj)
                {
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncPriceTraceFull").ToInt32IfNull(5);
                    //-1为不同步
                    if (x == -1)
                    {
                        // The disable value is checked before first, so even a first-run instance
                        // answers false for this job.
                        return false;
                    }
                    // Only 0 and values below -1 reach this branch and force a run at any hour.
                    // The first flag also forces true here, which skips the hour window below.
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    // When the snapshot's hour is above 7, as at 08:00 or 23:30, the answer is
                    // false and the timer is neither seeded nor moved. Ordinary runs therefore
                    // fall only in hours 0 through 7.
                    if (now.Hour > 7)
                    {
                        return false;
                    }
                    if (!isSyncPriceTraceFullDic.ContainsKey(shopId))
                    {
                        // Seeding happens only inside that window, and with the live clock.
                        isSyncPriceTraceFullDic[shopId] = DateTime.Now;
                    }
                    // Here x counts hours. With the fallback 5 and a last run at 02:00, a snapshot
                    // of 07:00 is due but 06:59 is not, and anything from 08:00 waits for the next
                    // night's window.
                    var ar = now >= isSyncPriceTraceFullDic[shopId].AddHours(x);
                    if (ar)
                    {
                        // The stored time is the snapshot, so a run at 07:30 makes the earliest
                        // next run 12:30. That falls outside the window, and the job next runs
                        // once the snapshot's hour drops back to 7 or below.
                        isSyncPriceTraceFullDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        /// 同步库存 最后同步时间
        /// </summary>
        public bool isSyncStorage
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 10 minutes for the stock-level job.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncStorage").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncStorageDic.ContainsKey(shopId))
                    {
                        isSyncStorageDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncStorageDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncStorageDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  同步库存最后同步所有类型
        /// </summary>
        public bool isSyncUpdateStorage
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 10 minutes, with a timer separate from isSyncStorage.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncUpdateStorage").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncUpdateStorageDic.ContainsKey(shopId))
                    {
                        isSyncUpdateStorageDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncUpdateStorageDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncUpdateStorageDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  同步库存最后删除时间
        /// </summary>
        public bool isSyncDeleteStorage
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 10 minutes for storage deletions.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncDeleteStorage").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncDeleteStorageDic.ContainsKey(shopId))
                    {
                        isSyncDeleteStorageDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncDeleteStorageDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncDeleteStorageDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        /// 同步库存布控限制  最后同步时间
        /// </summary>
        public bool isSyncStock
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 3 minutes, the shortest default among the minute-based jobs.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncStock").ToInt32IfNull(3);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncStockDic.ContainsKey(shopId))
                    {
                        isSyncStockDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncStockDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncStockDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }


        /// <summary>
        ///  同步顾客 最后同步时间
        /// </summary>
        public bool isSyncCustomer
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 5 minutes for customers.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncCustomer").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncCustomerDic.ContainsKey(shopId))
                    {
                        isSyncCustomerDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncCustomerDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncCustomerDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  同步顾客最后同步所有类型
        /// </summary>
        public bool isSyncUpdateCustomer
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 5 minutes, with a timer separate from isSyncCustomer.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncUpdateCustomer").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncUpdateCustomerDic.ContainsKey(shopId))
                    {
                        isSyncUpdateCustomerDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncUpdateCustomerDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncUpdateCustomerDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  同步顾客最后删除时间
        /// </summary>
        public bool isSyncDeleteCustomer
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 5 minutes for customer deletions.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncDeleteCustomer").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncDeleteCustomerDic.ContainsKey(shopId))
                    {
                        isSyncDeleteCustomerDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncDeleteCustomerDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncDeleteCustomerDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }


        /// <summary>
        ///  同步顾客最后下单时间 最后同步时间
        /// </summary>
        public bool isSyncCustomerOrderLastTime
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 60 minutes, the longest default among the minute-based jobs. With
                    // no setting and a last run at 14:00, the first true comes at 15:00.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncCustomerOrderLastTime").ToInt32IfNull(60);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncCustomerOrderLastTimeDic.ContainsKey(shopId))
                    {
                        isSyncCustomerOrderLastTimeDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncCustomerOrderLastTimeDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncCustomerOrderLastTimeDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  同步供应商 最后同步时间
        /// </summary>
        public bool isSyncSupplier
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 10 minutes for suppliers.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncSupplier").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncSupplierDic.ContainsKey(shopId))
                    {
                        isSyncSupplierDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncSupplierDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncSupplierDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  同步供应商最后同步所有类型
        /// </summary>
        public bool isSyncUpdateSupplier
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 10 minutes, with a timer separate from isSyncSupplier.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncUpdateSupplier").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncUpdateSupplierDic.ContainsKey(shopId))
                    {
                        isSyncUpdateSupplierDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncUpdateSupplierDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncUpdateSupplierDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }


        /// <summary>
        ///  同步供应商最后删除时间
        /// </summary>
        public bool isSyncDeleteSupplier
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 10 minutes for supplier deletions.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncDeleteSupplier").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncDeleteSupplierDic.ContainsKey(shopId))
                    {
                        isSyncDeleteSupplierDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncDeleteSupplierDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncDeleteSupplierDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  同步店员姓名 最后同步时间
        /// </summary>
        public bool isSyncEmployee
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 5 minutes for employees.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncEmployee").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncEmployeeDic.ContainsKey(shopId))
                    {
                        isSyncEmployeeDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncEmployeeDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncEmployeeDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  同步店员最后同步所有类型
        /// </summary>
        public bool isSyncUpdateEmployee
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 5 minutes, with a timer separate from isSyncEmployee.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncUpdateEmployee").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncUpdateEmployeeDic.ContainsKey(shopId))
                    {
                        isSyncUpdateEmployeeDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncUpdateEmployeeDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncUpdateEmployeeDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }


        /// <summary>
        ///  同步店员最后删除时间
        /// </summary>
        public bool isSyncDeleteEmployee
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 5 minutes for employee deletions.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncDeleteEmployee").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncDeleteEmployeeDic.ContainsKey(shopId))
                    {
                        isSyncDeleteEmployeeDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncDeleteEmployeeDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncDeleteEmployeeDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }


        /// <summary>
        ///  同步销售单回到 最后同步时间
        /// </summary>
        public bool isSyncOrderCallBack
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 5 minutes, stored in isSyncOrderCallBackDic.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncOrderCallBack").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncOrderCallBackDic.ContainsKey(shopId))
                    {
                        isSyncOrderCallBackDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncOrderCallBackDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncOrderCallBackDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  退单回到 最后同步时间
        /// </summary>
        public bool isSyncReturnedOrderCallBack
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 5 minutes, with a timer separate from the sale-order callback.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncReturnedOrderCallBack").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncReturnedOrderCallBackDic.ContainsKey(shopId))
                    {
                        isSyncReturnedOrderCallBackDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncReturnedOrderCallBackDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncReturnedOrderCallBackDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  同步知客对应的支付方式为已支付 最后同步时间
        /// </summary>
        public bool isSyncOrderPayState
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 5 minutes, stored in isSyncOrderPayStateDic.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncOrderPayState").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncOrderPayStateDic.ContainsKey(shopId))
                    {
                        isSyncOrderPayStateDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncOrderPayStateDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncOrderPayStateDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  同步知客对应的订单状态为已知客作废 最后同步时间
        /// </summary>
        public bool isSyncOrderStopOutStorage
        {
            get
            {
                lock (lockObj)
                {
                    // The setting key matches the property name, but the timer lives in
                    // isSyncOrderStopDic. Renaming either one must keep the two paired.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "isSyncOrderStopOutStorage").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!isSyncOrderStopDic.ContainsKey(shopId))
                    {
                        isSyncOrderStopDic[shopId] = DateTime.Now;
                    }
                    var ar = now >= isSyncOrderStopDic[shopId].AddMinutes(x);
                    if (ar)
                    {
                        isSyncOrderStopDic[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  获取支付情况的时机
        /// </summary>
        public bool Payment
        {
            get
            {
                lock (lockObj)
                {
                    // Minutes from t_payment, with 10 as the fallback, stored in paymentTime and
                    // independent of Pay.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "t_payment").ToInt32IfNull(10);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!paymentTime.ContainsKey(shopId))
                    {
                        paymentTime[shopId] = DateTime.Now;
                    }
                    var ar = now >= paymentTime[shopId].AddMinutes(x);
                    if (ar)
                    {
                        paymentTime[shopId] = now;
                    }
                    return ar;
                }
            }
        }

        /// <summary>
        ///  会员积分兑换表 最后同步时间
        /// </summary>
        public bool IsNoticeConsume
        {
            get
            {
                lock (lockObj)
                {
                    // Fallback 5 minutes. It follows the same seed, compare and write-back steps
                    // as every minute-based getter above.
                    int x = WebConfigHelper.GetappSettings(shopId.ToString(), "IsNoticeConsume").ToInt32IfNull(5);
                    if (x <= 0 || first)
                    {
                        return true;
                    }
                    if (!noticeConsumeTime.ContainsKey(shopId))
                    {
                        noticeConsumeTime[shopId] = DateTime.Now;
                    }
                    var ar = now >= noticeConsumeTime[shopId].AddMinutes(x);
                    if (ar)
                    {
                        // As elsewhere, only a true answer moves the timer, so a run of false
                        // answers never delays the due time.
                        noticeConsumeTime[shopId] = now;
                    }
                    return ar;
                }
            }
        }
    }
}
