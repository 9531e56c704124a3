/*
 * Keeps one static dictionary per kind of sync or upload job, each mapping a shop id to a boolean
 * that records whether that job is marked as running for that shop. Every flag has a getter and a
 * setter. The getter returns false for a shop id that was never written and otherwise returns the
 * last value stored. The setter inserts or overwrites the value for that shop. Every pair except
 * the order-stop pair takes the one shared lock object, so their reads and writes are serialized
 * against each other, while the order-stop pair uses its own lock. Entries are only added or
 * overwritten, never removed, and all state is static, so it lasts for the life of the process and
 * is shared by every caller.
 */
using System.Collections.Concurrent;

namespace RALDALIN.Client.Business.Sync.WinServiceWork
{
    /// <summary>
    /// All members are static, so the flags are process-wide: every caller anywhere in the process
    /// reads and writes the same dictionaries.
    /// </summary>
    public class SyncTag
    {
        /// <summary>
        /// Shared lock taken by every getter and setter except the order-stop pair. Holding it
        /// across a getter's key check and read means no setter that uses this lock can run between
        /// those two steps.
        /// </summary>
        private static object obj = new object();

       /// <summary>
        /// 存储盘点是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncStorageing = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Worked case: with nothing set, getSyncAllStorageState(7) returns false. After
        /// setSyncAllStorageState(true, 7) it returns true, while getSyncAllStorageState(8) still
        /// returns false because each shop id is its own key.
        /// </summary>
        public static bool getSyncAllStorageState(int shopId)
        {
            lock (obj)
            {
                // A shop id that has never been written has no entry, and the indexer below would
                // throw KeyNotFoundException for it; this check turns that case into a plain
                // false.
                if (!isSyncStorageing.ContainsKey(shopId))
                {
                    // False is the default for every flag in this class, so a caller cannot tell a
                    // shop that was never set from one explicitly set to false.
                    return false;
                }
                // The key is known to be present here, and since the setters take the same lock
                // and nothing in this class removes entries, the read cannot fail.
                return isSyncStorageing[shopId];
            }
        }

        /// <summary>
        /// Any int is accepted as a key, including zero or a negative id. Repeated calls with the
        /// same id keep a single entry that holds the latest value.
        /// </summary>
        public static void setSyncAllStorageState(bool bl,int shopId)
        {
            lock (obj)
            {
                // Indexer assignment inserts when the key is absent and replaces the value when it
                // is present, so the call never fails on an existing shop id.
                isSyncStorageing[shopId]= bl;
            }
        }
 
        /// <summary>
        /// 存储调拨入库是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncStock = new ConcurrentDictionary<int, bool>();


        /// <summary>
        /// Returns false until setSyncStockState has stored a value for this exact shop id, and
        /// after that returns whatever was stored last.
        /// </summary>
        public static bool getSyncStockState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncStock.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncStock[shopId];
            }
        }

        /// <summary>
        /// Writing false keeps the entry. Later reads return false through the stored value rather
        /// than through the missing-key branch.
        /// </summary>
        public static void setSyncStockState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncStock[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储商品新增是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncProductAdd = new ConcurrentDictionary<int, bool>();


        /// <summary>
        /// Reads only isSyncProductAdd. The product update, delete and status flags below live in
        /// separate dictionaries, so one of them being true says nothing about the others.
        /// </summary>
        public static bool getSyncProductAddState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncProductAdd.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncProductAdd[shopId];
            }
        }

        /// <summary>
        /// Argument order is value first and shop id second in every setter here. Because the two
        /// types differ, a call with them swapped will not compile.
        /// </summary>
        public static void setSyncProductAddState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncProductAdd[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储商品更新是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncProductUpdate = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// 获取商品更新状态
        /// </summary>
        public static bool getSyncProductUpdateState(int shopId)
        {
            // This takes the same obj lock as nearly every other flag, so while it is held,
            // getters and setters for all those flags wait. Only a dictionary lookup happens
            // inside it.
            lock (obj)
            {
                if (!isSyncProductUpdate.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncProductUpdate[shopId];
            }
        }

        /// <summary>
        /// 存储商品更新状态
        /// </summary>
        public static void setSyncProductUpdateState(bool bl, int shopId)
        {
            // Under the same lock as the getter, so a concurrent getSyncProductUpdateState for
            // this shop sees either the value before this write or the value after it.
            lock (obj)
            {
                isSyncProductUpdate[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储商品删除是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncProductDelete = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// 获取商品删除状态
        /// </summary>
        public static bool getSyncProductDeleteState(int shopId)
        {
            // For a shop id never written, the ContainsKey branch returns false before the indexer
            // is reached.
            lock (obj)
            {
                if (!isSyncProductDelete.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncProductDelete[shopId];
            }
        }

        /// <summary>
        /// 存储商品删除状态
        /// </summary>
        public static void setSyncProductDeleteState(bool bl, int shopId)
        {
            // Last writer wins. If two threads call this for the same shop with different values,
            // the value from whichever call took the lock second remains.
            lock (obj)
            {
                isSyncProductDelete[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储商品发布/下架是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncProductStatus = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// 获取商品发布/下架状态
        /// </summary>
        public static bool getSyncProductStatusState(int shopId)
        {
            // Worked case: after setSyncProductStatusState(true, 3) and then
            // setSyncProductStatusState(false, 3), this returns false for shop 3 through the
            // stored entry.
            lock (obj)
            {
                if (!isSyncProductStatus.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncProductStatus[shopId];
            }
        }

        /// <summary>
        /// 存储商品发布/下架状态
        /// </summary>
        public static void setSyncProductStatusState(bool bl, int shopId)
        {
            // Overwrites any earlier value for this shop; other shops' entries in
            // isSyncProductStatus are untouched.
            lock (obj)
            {
                isSyncProductStatus[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储会员添加是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncCustomer = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Same check-then-read steps as the other getters, applied to isSyncCustomer; an unknown
        /// shop gives false.
        /// </summary>
        public static bool getSyncCustomerState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncCustomer.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncCustomer[shopId];
            }
        }

        /// <summary>
        /// Stores the value for this shop only; the customer update and delete flags are
        /// independent dictionaries and are not changed.
        /// </summary>
        public static void setSyncCustomerState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncCustomer[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储会员更新是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncCustomerUpdate = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Reads isSyncCustomerUpdate, declared directly above; false for a shop never passed to
        /// setSyncCustomerUpdateState.
        /// </summary>
        public static bool getSyncCustomerUpdateState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncCustomerUpdate.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncCustomerUpdate[shopId];
            }
        }

        /// <summary>
        /// Inserts or replaces the entry under obj, so it is ordered with every other getter and
        /// setter that uses that lock.
        /// </summary>
        public static void setSyncCustomerUpdateState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncCustomerUpdate[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储会员删除是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncCustomerDelete = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// For shop ids never set, the result is false rather than an exception from the indexer.
        /// </summary>
        public static bool getSyncCustomerDeleteState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncCustomerDelete.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncCustomerDelete[shopId];
            }
        }

        /// <summary>
        /// Stores the value as given; nothing here compares it with the previous one, so writing
        /// true twice is allowed and leaves true.
        /// </summary>
        public static void setSyncCustomerDeleteState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncCustomerDelete[shopId] = bl;
            }
        }

        /// <summary>
        /// 记录是否同步会员最后一次单据时间 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncCustomerOrderLastTime = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Has no State suffix, unlike most getters, but follows the same rule: false for an
        /// unknown shop, otherwise the stored value.
        /// </summary>
        public static bool getSyncCustomerOrderLastTime(int shopId)
        {
            lock (obj)
            {
                if (!isSyncCustomerOrderLastTime.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncCustomerOrderLastTime[shopId];
            }
        }

        /// <summary>
        /// Pairs with getSyncCustomerOrderLastTime; the value written here is what that getter
        /// returns for the same shop id.
        /// </summary>
        public static void setSyncCustomerOrderLastTime(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncCustomerOrderLastTime[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储会员积分等是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncMember = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Reads isSyncMember under obj; returns false when the shop has no entry yet.
        /// </summary>
        public static bool getSyncMemberState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncMember.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncMember[shopId];
            }
        }

        /// <summary>
        /// Creates the shop's entry on first call; from then on the getter takes the indexer path
        /// rather than the missing-key path.
        /// </summary>
        public static void setSyncMemberState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncMember[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储订单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncOrder = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Reads isSyncOrder, which is a different dictionary from isSyncOrderState and
        /// isSyncOrderPayState further down, even though the names are close.
        /// </summary>
        public static bool getSyncOrderState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncOrder.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncOrder[shopId];
            }
        }

        /// <summary>
        /// Writes isSyncOrder only; the order-state, pay-state and order-stop flags are set through
        /// their own setters.
        /// </summary>
        public static void setSyncOrderState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncOrder[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储拉取历史订单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncExtractOrder = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Returns false for an unknown shop, otherwise the last stored value of
        /// isSyncExtractOrder.
        /// </summary>
        public static bool getSyncExtractOrderState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncExtractOrder.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncExtractOrder[shopId];
            }
        }

        /// <summary>
        /// Overwrites this shop's entry in isSyncExtractOrder under the shared lock.
        /// </summary>
        public static void setSyncExtractOrderState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncExtractOrder[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储是否足量拉取订单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isfullSyncExtractOrder = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Reads isfullSyncExtractOrder, whose name is spelled differently from this method; the
        /// logic matches the other getters even though the brace placement differs.
        /// </summary>
        public static bool getSyncFullExtractOrderState(int shopId)
        {
            lock (obj){
                // A missing shop id falls through to false here, before any indexer read.
                if (!isfullSyncExtractOrder.ContainsKey(shopId))
                {
                    return false;
                }
                return isfullSyncExtractOrder[shopId];
            }
        }

        /// <summary>
        /// The only writer of isfullSyncExtractOrder in this class.
        /// </summary>
        public static void setSyncFullExtractOrderState(bool bl, int shopId)
        {
            lock (obj)
            {
                isfullSyncExtractOrder[shopId] = bl;
            }
        }
        /// <summary>
        /// 存储拉取历史调拨单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncExtractStock = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Reads isSyncExtractStock; a shop that has never been written reads as false.
        /// </summary>
        public static bool getSyncExtractStockState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncExtractStock.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncExtractStock[shopId];
            }
        }

        /// <summary>
        /// The parameter is named isRunning rather than bl, but it is stored exactly as the other
        /// setters store their value.
        /// </summary>
        public static void setSyncExtractStockState(bool isRunning, int shopId)
        {
            lock (obj)
            {
                isSyncExtractStock[shopId] = isRunning;
            }
        }

        /// <summary>
        /// 存储是否足量拉取历史调拨单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncFullExtractStock = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// False until setSyncFullExtractStockState has written a value for this shop.
        /// </summary>
        public static bool getSyncFullExtractStockState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncFullExtractStock.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncFullExtractStock[shopId];
            }
        }

        /// <summary>
        /// Independent of setSyncExtractStockState: setting one of these leaves the other's
        /// dictionary unchanged.
        /// </summary>
        public static void setSyncFullExtractStockState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncFullExtractStock[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储取消拉取历史订单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncExtractGetDelOrder = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Returns the stored flag from isSyncExtractGetDelOrder, or false when the shop is absent.
        /// </summary>
        public static bool getSyncExtractGetDelOrderState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncExtractGetDelOrder.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncExtractGetDelOrder[shopId];
            }
        }

        /// <summary>
        /// Insert-or-replace write for this shop under obj.
        /// </summary>
        public static void setSyncExtractGetDelOrderState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncExtractGetDelOrder[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储取消拉取历史调拨单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncExtractGetDelStock = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Same pattern applied to isSyncExtractGetDelStock; an unknown shop gives false.
        /// </summary>
        public static bool getSyncExtractGetDelStockState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncExtractGetDelStock.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncExtractGetDelStock[shopId];
            }
        }

        /// <summary>
        /// Overwrites this shop's value; an entry is added on the first call for the shop.
        /// </summary>
        public static void setSyncExtractGetDelStockState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncExtractGetDelStock[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储核对数据是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncCheckData = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Has no State suffix but behaves like the others: false for an unknown shop, otherwise
        /// the stored value.
        /// </summary>
        public static bool getSyncCheckData(int shopId)
        {
            lock (obj)
            {
                if (!isSyncCheckData.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncCheckData[shopId];
            }
        }

        /// <summary>
        /// Writes isSyncCheckData for this shop under the shared lock.
        /// </summary>
        public static void setSyncCheckData(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncCheckData[shopId] = bl;
            }
        }


        /// <summary>
        /// 存储回写快递单号是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncWriteBackLogisticsNumber = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Reads isSyncWriteBackLogisticsNumber; the default is false when the shop has no entry.
        /// </summary>
        public static bool getSyncWriteBackLogisticsNumberState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncWriteBackLogisticsNumber.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncWriteBackLogisticsNumber[shopId];
            }
        }

        /// <summary>
        /// Insert-or-replace under obj, so it is ordered against the matching getter.
        /// </summary>
        public static void setSyncWriteBackLogisticsNumberState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncWriteBackLogisticsNumber[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储拉取更新入库单状态是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncExtractUpInStock = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Returns false for a shop never set through setSyncExtractUpInStockState.
        /// </summary>
        public static bool getSyncExtractUpInStockState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncExtractUpInStock.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncExtractUpInStock[shopId];
            }
        }

        /// <summary>
        /// Stores the value for this shop; there is no count kept, so a true written twice is
        /// cleared by a single false.
        /// </summary>
        public static void setSyncExtractUpInStockState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncExtractUpInStock[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储拉取更新入库取消单状态是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncExtractCancelUpInStock = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Reads isSyncExtractCancelUpInStock, which is separate from isSyncExtractUpInStock above.
        /// </summary>
        public static bool getSyncExtractCancelUpInStockState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncExtractCancelUpInStock.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncExtractCancelUpInStock[shopId];
            }
        }

        /// <summary>
        /// Updates only the cancel flag; the in-stock flag keeps its own value.
        /// </summary>
        public static void setSyncExtractCancelUpInStockState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncExtractCancelUpInStock[shopId] = bl;
            }
        }


        /// <summary>
        /// 存储拉取更新出库单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncExtractUpOutStock = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// False for an unknown shop, else the last value written to isSyncExtractUpOutStock.
        /// </summary>
        public static bool getSyncExtractUpOutStockState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncExtractUpOutStock.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncExtractUpOutStock[shopId];
            }
        }

        /// <summary>
        /// Adds or overwrites this shop's entry under obj.
        /// </summary>
        public static void setSyncExtractUpOutStockState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncExtractUpOutStock[shopId] = bl;
            }
        }


        /// <summary>
        /// 存储拉取更新出库取消单状态是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncExtractCancelUpOutStock = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Reads isSyncExtractCancelUpOutStock; a missing key gives false.
        /// </summary>
        public static bool getSyncExtractCancelUpOutStockState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncExtractCancelUpOutStock.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncExtractCancelUpOutStock[shopId];
            }
        }

        /// <summary>
        /// Writes the out-stock cancel flag for this shop only.
        /// </summary>
        public static void setSyncExtractCancelUpOutStockState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncExtractCancelUpOutStock[shopId] = bl;
            }
        }

        /// <summary>
        /// 历史订单拉取结束状态 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncFullOrder = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Reads isSyncFullOrder, which is a different dictionary from isfullSyncExtractOrder
        /// behind getSyncFullExtractOrderState; the two are set independently.
        /// </summary>
        public static bool getSyncFullOrderInfo(int shopId)
        {
            lock (obj)
            {
                if (!isSyncFullOrder.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncFullOrder[shopId];
            }
        }

        /// <summary>
        /// Stores the value into isSyncFullOrder for this shop.
        /// </summary>
        public static void setSyncFullOrderInfo(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncFullOrder[shopId] = bl;
            }
        }



        /// <summary>
        /// 是否同步老的历史订单
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncDeleteOldOrder = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Reads isSyncDeleteOldOrder; with nothing stored for the shop, the result is false.
        /// </summary>
        public static bool getSyncDeleteOldOrder(int shopId)
        {
            lock (obj)
            {
                if (!isSyncDeleteOldOrder.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncDeleteOldOrder[shopId];
            }
        }

        /// <summary>
        /// Insert-or-replace for this shop; the other order flags are untouched.
        /// </summary>
        public static void setSyncDeleteOldOrder(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncDeleteOldOrder[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储从EC获取数据是否在进删除商品中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncGetEcDeleteProduct = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Returns false until setSyncGetEcDeleteProduct writes a value for this shop id.
        /// </summary>
        public static bool getSyncGetEcDeleteProduct(int shopId)
        {
            lock (obj)
            {
                if (!isSyncGetEcDeleteProduct.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncGetEcDeleteProduct[shopId];
            }
        }

        /// <summary>
        /// Writes isSyncGetEcDeleteProduct under the shared lock.
        /// </summary>
        public static void setSyncGetEcDeleteProduct(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncGetEcDeleteProduct[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储从EC获取数据是否在会员删除中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncGetEcDeleteCustomer = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Same missing-key-means-false rule, applied to isSyncGetEcDeleteCustomer.
        /// </summary>
        public static bool getSyncGetEcDeleteCustomer(int shopId)
        {
            lock (obj)
            {
                if (!isSyncGetEcDeleteCustomer.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncGetEcDeleteCustomer[shopId];
            }
        }

        /// <summary>
        /// Overwrites this shop's value in isSyncGetEcDeleteCustomer.
        /// </summary>
        public static void setSyncGetEcDeleteCustomer(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncGetEcDeleteCustomer[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储从EC获取数据是否在库存更新中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncGetEcDeleteStorage = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Reads isSyncGetEcDeleteStorage for this shop, or returns false when it is absent.
        /// </summary>
        public static bool getSyncGetEcDeleteStorage(int shopId)
        {
            lock (obj)
            {
                if (!isSyncGetEcDeleteStorage.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncGetEcDeleteStorage[shopId];
            }
        }

        /// <summary>
        /// Stores the value for this shop; the first call creates the entry.
        /// </summary>
        public static void setSyncGetEcDeleteStorage(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncGetEcDeleteStorage[shopId] = bl;
            }
        }

        /// <summary>
        /// 同步订单发货状态是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncOrderState = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// State appears twice in the name because the flag itself is isSyncOrderState; this reads
        /// that dictionary, not isSyncOrder.
        /// </summary>
        public static bool getSyncOrderStateState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncOrderState.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncOrderState[shopId];
            }
        }

        /// <summary>
        /// Writes isSyncOrderState; it does not touch isSyncOrderPayState or the order-stop flag.
        /// </summary>
        public static void setSyncOrderStateState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncOrderState[shopId] = bl;
            }
        }

        /// <summary>
        /// 同步订单付款状态是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncOrderPayState = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Reads isSyncOrderPayState; an unknown shop gives false.
        /// </summary>
        public static bool getSyncOrderPayStateState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncOrderPayState.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncOrderPayState[shopId];
            }
        }

        /// <summary>
        /// Insert-or-replace for this shop under obj.
        /// </summary>
        public static void setSyncOrderPayStateState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncOrderPayState[shopId] = bl;
            }
        }

        /// <summary>
        /// 同步订单状态中状态是否允许中，2014/12/30新增，是否已发货，是否已付款，是否异常订单
        /// </summary>
        private static object syncOrderStopObj = new object();
        /// <summary>
        /// Guarded only by syncOrderStopObj, not by obj, so this flag's reads and writes are not
        /// serialized with any other flag's.
        /// </summary>
        private static ConcurrentDictionary<int, bool> SyncOrderStopTagDic = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Behaves like the other getters, but it does the presence check and the read in one
        /// TryGetValue call instead of ContainsKey followed by the indexer.
        /// </summary>
        public static bool getSyncOrderStopState(int shopId)
        {
            lock (syncOrderStopObj)
            {
                bool isStop = false;
                // On a miss, TryGetValue sets the out value to default(bool), which is false, so
                // an unknown shop reads as not stopped, just as in the other getters.
                SyncOrderStopTagDic.TryGetValue(shopId, out isStop);
                return isStop;
            }
        }

        /// <summary>
        /// Takes syncOrderStopObj, so it never waits for a caller holding obj, and callers holding
        /// obj never wait for it.
        /// </summary>
        public static void setSyncOrderStopState(bool bl, int shopId)
        {
            lock (syncOrderStopObj)
            {
                SyncOrderStopTagDic[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储供应商添加是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncSupplier = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Returns false for a shop never set, otherwise the last value in isSyncSupplier.
        /// </summary>
        public static bool getSyncSupplierState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncSupplier.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncSupplier[shopId];
            }
        }

        /// <summary>
        /// Writes isSyncSupplier for this shop under the shared lock.
        /// </summary>
        public static void setSyncSupplierState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncSupplier[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储采购单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncBuyBill = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Reads isSyncBuyBill; this is separate from isSyncBuyBillFull, read by
        /// getSyncBuyFullBillState.
        /// </summary>
        public static bool getSyncBuyBillState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncBuyBill.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncBuyBill[shopId];
            }
        }

        /// <summary>
        /// Sets only the plain buy-bill flag; the full variant is unchanged.
        /// </summary>
        public static void setSyncBuyBillState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncBuyBill[shopId] = bl;
            }
        }


        /// <summary>
        /// 存储采购单是否在进行中(全量同步首次使用) true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncBuyBillFull = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// The method name puts Full before Bill, while the field it reads is isSyncBuyBillFull;
        /// the behavior matches the other getters.
        /// </summary>
        public static bool getSyncBuyFullBillState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncBuyBillFull.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncBuyBillFull[shopId];
            }
        }

        /// <summary>
        /// The only writer of isSyncBuyBillFull in this class.
        /// </summary>
        public static void setSyncBuyFullBillState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncBuyBillFull[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储退回单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncReturnedBill = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// False for an unknown shop, else the stored value in isSyncReturnedBill.
        /// </summary>
        public static bool getSyncReturnedBillState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncReturnedBill.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncReturnedBill[shopId];
            }
        }

        /// <summary>
        /// Insert-or-replace for this shop; the callback flag below is a separate dictionary.
        /// </summary>
        public static void setSyncReturnedBillState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncReturnedBill[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储退回单回调是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncReturnedBillCallback = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Reads isSyncReturnedBillCallback; the method name writes CallBack with a capital B,
        /// unlike the field.
        /// </summary>
        public static bool getSyncReturnedBillCallBackState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncReturnedBillCallback.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncReturnedBillCallback[shopId];
            }
        }

        /// <summary>
        /// Stores the callback flag for this shop under obj.
        /// </summary>
        public static void setSyncReturnedBillCallBackState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncReturnedBillCallback[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储变价单是否在进行中(增量获取) true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncPriceTrack = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Reads isSyncPriceTrack. The setter that pairs with it is setisSyncPriceTrackState, which
        /// has an extra "is" in its name.
        /// </summary>
        public static bool getSyncPriceTrackState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncPriceTrack.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncPriceTrack[shopId];
            }
        }

        /// <summary>
        /// Writes the flag that getSyncPriceTrackState reads, despite the different name pattern.
        /// </summary>
        public static void setisSyncPriceTrackState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncPriceTrack[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储变价是否在进行中（全量拉取，仅进程启动时执行一次且执行完就销毁此标志位） true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncPriceTrackFull = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Returns false both before the flag is ever set and after false has been stored.
        /// </summary>
        public static bool getSyncPriceTrackFullState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncPriceTrackFull.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncPriceTrackFull[shopId];
            }
        }

        /// <summary>
        /// Pairs with getSyncPriceTrackFullState. Storing false leaves the entry in place, because
        /// no member of this class removes keys.
        /// </summary>
        public static void setIsSyncPriceTrackFullState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncPriceTrackFull[shopId] = bl;
            }
        }

        /// <summary>
        /// 删除在价格同步结束执行，删除超过1个月的变价单 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncDeletePriceTrack = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Reads isSyncDeletePriceTrack; an unknown shop gives false.
        /// </summary>
        public static bool getSyncDeletePriceTrackState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncDeletePriceTrack.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncDeletePriceTrack[shopId];
            }
        }

        /// <summary>
        /// Overwrites this shop's value in isSyncDeletePriceTrack under obj.
        /// </summary>
        public static void setSyncDeletePriceTrackState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncDeletePriceTrack[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储基础价格信息是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncBasePrice = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// False until setSyncBasePriceState has stored a value for this shop.
        /// </summary>
        public static bool getSyncBasePriceState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncBasePrice.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncBasePrice[shopId];
            }
        }

        /// <summary>
        /// Insert-or-replace write for the base-price flag of this shop.
        /// </summary>
        public static void setSyncBasePriceState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncBasePrice[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储核价信息是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncPrePrice = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Reads isSyncPrePrice, which is independent of the base-price flag above.
        /// </summary>
        public static bool getSyncPrePriceState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncPrePrice.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncPrePrice[shopId];
            }
        }

        /// <summary>
        /// Stores the value for this shop; the first call creates the entry.
        /// </summary>
        public static void setSyncPrePriceState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncPrePrice[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储A单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncABill = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Reads isSyncABill; with no entry for the shop, the result is false.
        /// </summary>
        public static bool getSyncABillState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncABill.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncABill[shopId];
            }
        }

        /// <summary>
        /// Writes isSyncABill for this shop under the shared lock.
        /// </summary>
        public static void setSyncABillState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncABill[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储退供单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncRefundBill = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Returns false for an unknown shop, else the value in isSyncRefundBill.
        /// </summary>
        public static bool getSyncRefundBillState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncRefundBill.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncRefundBill[shopId];
            }
        }

        /// <summary>
        /// Overwrites this shop's refund-bill flag.
        /// </summary>
        public static void setSyncRefundBillState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncRefundBill[shopId] = bl;
            }
        }


        /// <summary>
        /// 存储零售单退回是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncOrderCancel = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Reads isSyncOrderCancel, which is separate from the other order dictionaries in this
        /// class.
        /// </summary>
        public static bool getSyncOrderCancelState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncOrderCancel.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncOrderCancel[shopId];
            }
        }

        /// <summary>
        /// Insert-or-replace for this shop under obj.
        /// </summary>
        public static void setSyncOrderCancelState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncOrderCancel[shopId] = bl;
            }
        }

        /// <summary>
        /// 上传单据是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isUploadSaleBill = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Returns false until setUploadSaleBillState has written a value for this shop.
        /// </summary>
        public static bool getUploadSaleBillState(int shopId)
        {
            lock (obj)
            {
                if (!isUploadSaleBill.ContainsKey(shopId))
                {
                    return false;
                }
                return isUploadSaleBill[shopId];
            }
        }

        /// <summary>
        /// Stores the upload flag for this shop; the first call creates the entry.
        /// </summary>
        public static void setUploadSaleBillState(bool bl, int shopId)
        {
            lock (obj)
            {
                isUploadSaleBill[shopId] = bl;
            }
        }


        /// <summary>
        /// 存储调拨单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncMoveBill = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Reads isSyncMoveBill; an unknown shop gives false.
        /// </summary>
        public static bool getSyncMoveBillState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncMoveBill.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncMoveBill[shopId];
            }
        }

        /// <summary>
        /// Writes isSyncMoveBill for this shop under the shared lock.
        /// </summary>
        public static void setSyncMoveBillState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncMoveBill[shopId] = bl;
            }
        }


        /// <summary>
        /// 存储消费通知是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncNoticeConsume = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// False for a shop never set, otherwise the last value in isSyncNoticeConsume.
        /// </summary>
        public static bool getSyncNoticeConsumeState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncNoticeConsume.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncNoticeConsume[shopId];
            }
        }

        /// <summary>
        /// Overwrites this shop's value; only the last write is kept.
        /// </summary>
        public static void setSyncNoticeConsumeState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncNoticeConsume[shopId] = bl;
            }
        }

        /// <summary>
        /// 上传采购单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isUploadBuyBill = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Starts with a capital G, unlike most getters here, but keeps the same
        /// missing-key-means-false rule.
        /// </summary>
        public static bool GetUploadBuyBillState(int shopId)
        {
            lock (obj)
            {
                if (!isUploadBuyBill.ContainsKey(shopId))
                {
                    return false;
                }
                return isUploadBuyBill[shopId];
            }
        }

        /// <summary>
        /// Pairs with GetUploadBuyBillState and writes isUploadBuyBill, which is separate from
        /// isSyncBuyBill.
        /// </summary>
        public static void SetUploadBuyBillState(bool bl, int shopId)
        {
            lock (obj)
            {
                isUploadBuyBill[shopId] = bl;
            }
        }



        /// <summary>
        /// 存储采购退货单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncBuyReturn = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Reads isSyncBuyReturn for this shop, or returns false when it is absent.
        /// </summary>
        public static bool getSyncBuyReturnState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncBuyReturn.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncBuyReturn[shopId];
            }
        }

        /// <summary>
        /// Insert-or-replace of the buy-return flag under obj.
        /// </summary>
        public static void setSyncBuyReturnState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncBuyReturn[shopId] = bl;
            }
        }


        /// <summary>
        /// 上传商品分类是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isUploadProductCatalog = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Starts with a capital G like GetUploadBuyBillState; returns false for an unknown shop.
        /// </summary>
        public static bool GetUploadProductCatalogState(int shopId)
        {
            lock (obj)
            {
                if (!isUploadProductCatalog.ContainsKey(shopId))
                {
                    return false;
                }
                return isUploadProductCatalog[shopId];
            }
        }

        /// <summary>
        /// Writes isUploadProductCatalog for this shop under the shared lock.
        /// </summary>
        public static void SetUploadProductCatalogState(bool bl, int shopId)
        {
            lock (obj)
            {
                isUploadProductCatalog[shopId] = bl;
            }
        }

        /// <summary>
        /// 存储付款单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncPaymentBill = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Reads isSyncPaymentBill; with no entry for the shop, the result is false.
        /// </summary>
        public static bool getSyncPaymentBillState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncPaymentBill.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncPaymentBill[shopId];
            }
        }

        /// <summary>
        /// Overwrites this shop's payment-bill flag.
        /// </summary>
        public static void setSyncPaymentBillState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncPaymentBill[shopId] = bl;
            }
        }


        /// <summary>
        /// 存储收款单是否在进行中 true:是 false:否
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncCollectionBill = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// False until setSyncCollectionBillState has written a value for this shop id.
        /// </summary>
        public static bool getSyncCollectionBillState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncCollectionBill.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncCollectionBill[shopId];
            }
        }

        /// <summary>
        /// Stores the collection-bill flag for this shop; the first call creates the entry.
        /// </summary>
        public static void setSyncCollectionBillState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncCollectionBill[shopId] = bl;
            }
        }

        /// <summary>
        /// Per-shop flag with no doc comment; getSyncUpdateEcOrderState reads it and
        /// setSyncUpdateEcOrderState writes it, under the same obj lock as most other flags.
        /// </summary>
        private static ConcurrentDictionary<int, bool> isSyncUpdateEcOrder = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// A missing shop id reads as false, the same as every other flag here.
        /// </summary>
        public static bool getSyncUpdateEcOrderState(int shopId)
        {
            lock (obj)
            {
                if (!isSyncUpdateEcOrder.ContainsKey(shopId))
                {
                    return false;
                }
                return isSyncUpdateEcOrder[shopId];
            }
        }

        /// <summary>
        /// Insert-or-replace for this shop; as elsewhere in this class, no method removes the entry
        /// afterwards.
        /// </summary>
        public static void setSyncUpdateEcOrderState(bool bl, int shopId)
        {
            lock (obj)
            {
                isSyncUpdateEcOrder[shopId] = bl;
            }
        }
    }
}
