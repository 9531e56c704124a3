/*
 * Reads outbound bills and their details from an ERP database, rewrites owner names, and builds
 * upload orders for the community side, paged by QueryPageParam. Helpers fill receiver, delivery,
 * address and custom-field data on each bill, either from the stored original order JSON or from
 * configured DataRow columns. Other helpers decide whether a bill may be uploaded from its
 * configured number, remark and warehouse rules, and compare pushed records with fresh ERP data to
 * report changes. PushAgain re-pushes selected bills. The ERP queries are virtual hooks whose base
 * bodies return empty results or throw NotImplementedException, and the config carried in
 * QueryPageParam.cfg or RaldalinConfig steers every step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract partial class IUpOutOrder
    {

        #region 上载类

        #region 单据多单

        /// <summary>
        /// 销售出库单据多单 读取ERP 回传社区
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinUpOutOrder>> GetToUpPageList(IDataBase db, QueryPageParam pageParam)
        {
            // The page starts empty, with the requested pageSize and zero counts. Every early
            // return below hands back exactly this object, with data left null.
            PageResult<List<RaldalinUpOutOrder>> pageData = new PageResult<List<RaldalinUpOutOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            #region 配置

            // GetBillIndex fills this through its out parameter. It is the total number of
            // matching bills across all pages, not the size of this page, and it drives pageCount
            // at the end.
            int rowCount = 0;

            // Only enabled bill configs with OrderType 2 take part. A null UpOrderBillConfig gives
            // null through the ?. operator, and the check below treats that the same as an empty
            // list.
            List<RaldalinUpOrderBillConfig> listConfig = pageParam.cfg.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == 2).ToList();

            if (listConfig == null || listConfig.Count == 0)
            {

                // With no usable type-2 config the ERP is never queried.
                return pageData;
            }

            #endregion

            #region 获取单据

            // The index rows are read first. Details are fetched afterwards against this list, so
            // the index decides which bills a page contains.
            List<UploadOutStock> billIndexList = GetBillIndex(db, pageParam, out rowCount);

            if (billIndexList == null || billIndexList.Count == 0)
            {
                // A null or empty index gives an empty page with rowCount 0, even if GetBillIndex
                // set rowCount to a larger number.
                return pageData;
            }

            //过滤掉已删除的单据，避免找不到数据
            billIndexList = billIndexList.Where(p => !p.ErpOrderNo.ToLower().Contains("-delete")).ToList();
            #region 获取单据明细

            // The details of all order types are gathered into one list, which SetOwnerName and
            // GetUpOutOrder later split by bill.
            List<RaldalinUploadStockOutDetail> detailsList = new List<RaldalinUploadStockOutDetail>();
            // The distinct ERP order types of the filtered bills. Example: bills of types "A",
            // "A", "B" give "A" and "B", so GetBillDetail runs twice. The query is deferred and is
            // enumerated again by ToList further down over the same list, so it yields the same
            // types.
            var typeList = billIndexList.Select(p => p.ErpOrderType).Distinct();//获取所有的单据类型
            foreach (var type in typeList)
            {
                // The whole bill list is passed with one type at a time. Any narrowing to that
                // type's bills happens inside GetBillDetail, and each call's rows are appended.
                detailsList.AddRange(GetBillDetail(db, pageParam, listConfig, billIndexList, type));
            }

            if (detailsList == null || detailsList.Count == 0)
            {
                // When no detail rows come back, the page is returned empty and rowCount stays 0,
                // even though index rows were found.
                return pageData;
            }
            #endregion

            #endregion

            // Owner names must be rewritten before GetUpOutOrder runs, so that the built orders
            // carry the mapped names rather than the ERP ones.
            SetOwnerName(pageParam, billIndexList, detailsList);
            #region 解析出库单数据
            // Bills, details and the distinct type list go to GetUpOutOrder, which turns them into
            // the upload orders for this page.
            List<RaldalinUpOutOrder> listData = GetUpOutOrder(db, pageParam, listConfig, billIndexList, detailsList, typeList.ToList());

            #endregion
            pageData.data = listData;
            pageData.rowCount = rowCount;
            // A pageSize of 0 puts everything on one page, so pageCount is 1. Otherwise
            // pageHelper.getPageCount derives the count from the total rowCount and pageSize.
            pageData.pageCount = pageData.pageSize == 0 ? 1 : pageHelper.getPageCount(pageData.rowCount, pageData.pageSize);
            return pageData;
        }


        /// <summary>
        /// Rewrites RaldalinOFullName on every bill and detail, using two ExtInfo entries:
        /// BillOwnerBaseInfo holds a JSON list of owner relations, and BillOwnerSetType picks the
        /// mapping mode. If either entry is missing or empty, the names stay as the ERP gave them.
        /// </summary>
        public virtual void SetOwnerName(QueryPageParam pageParam,List<UploadOutStock> billIndexList, List<RaldalinUploadStockOutDetail> detailsList)
        {
            // List.Find returns null when no entry has the keyword, and that case is handled by
            // the check that follows.
            RaldalinExtConfig raldalinEm1 = pageParam.cfg.ExtInfo.Find(x =>
                x.KeyWord == EnumIdentification.BillOwnerBaseInfo.ToString());
            if (raldalinEm1 == null || raldalinEm1.KeyValue.IsNullOrEmpty())
            {
                return;
            }

            RaldalinExtConfig raldalinEm2 = pageParam.cfg.ExtInfo.Find(x =>
                x.KeyWord == EnumIdentification.BillOwnerSetType.ToString());
            if (raldalinEm2 == null || raldalinEm2.KeyValue.IsNullOrEmpty())
            {
                return;
            }

            // The relation list maps an ErpOwnerName to an EcOwnerName. Both mapping modes below
            // read its first entry as the default.
            var SetValues = raldalinEm1.KeyValue.ParseFormJson<List<RaldalinOwnerRelations>>();
            // The stored text is converted to EnumOwnerRelationsType. Only Unified and Association
            // change any names.
            var type = raldalinEm2.KeyValue.ToEnum<EnumOwnerRelationsType>();
            switch (type)
            {
                // Unified mode gives every bill and detail the first relation's EcOwnerName,
                // whatever owner it had before.
                case EnumOwnerRelationsType.Unified:
                    foreach (var item in billIndexList)
                    {
                        item.RaldalinOFullName = SetValues[0].EcOwnerName;
                    }

                    foreach (var item in detailsList)
                    {
                        item.RaldalinOFullName = SetValues[0].EcOwnerName;
                    }

                    break;

                // Association mode looks up each current owner name, with null treated as "",
                // among the ErpOwnerName values, and List.Find takes the first match. Example:
                // relations A→X and B→Y. Owner "B" becomes "Y", and owner "C" has no match, so it
                // falls back to the first relation and becomes "X".
                case EnumOwnerRelationsType.Association:

                    foreach (var item in billIndexList)
                    {
                        var owner = SetValues.Find(o => o.ErpOwnerName == (item.RaldalinOFullName ?? ""));
                        if (owner != null)
                        {
                            item.RaldalinOFullName = owner.EcOwnerName;
                        }
                        else
                        {
                            //如果找不到 就用第一个
                            item.RaldalinOFullName = SetValues[0].EcOwnerName;
                        }

                    }

                    // Details are mapped by the same rule, each on its own owner name, so a detail
                    // can end up with a different owner than its bill.
                    foreach (var item in detailsList)
                    {
                        var owner = SetValues.Find(o => o.ErpOwnerName == (item.RaldalinOFullName ?? ""));
                        if (owner != null)
                        {
                            item.RaldalinOFullName = owner.EcOwnerName;
                        }
                        else
                        {
                            //如果找不到 就用第一个
                            item.RaldalinOFullName = SetValues[0].EcOwnerName;
                        }
                    }

                    break;

                // The remaining modes leave the owner names untouched.
                case EnumOwnerRelationsType.CurrentAccount:
                    break;
                case EnumOwnerRelationsType.CurrentWarehouse:
                    break;
                case EnumOwnerRelationsType.OwnerLabel:
                    break;
                default:
                    break;
            }


        }
        /// <summary>
        /// 销售出库单据多单 读取单据数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public virtual List<UploadOutStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            // The out parameter has to be assigned. GetToUpPageList reads a null list as "no
            // bills" and uses rowCount as the total for paging.
            rowCount = 0;
            return null;
        }

        /// <summary>
        /// 销售出库单据多单 读取单据明细数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="listConfig"></param>
        /// <param name="billIndexList"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public virtual List<RaldalinUploadStockOutDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList, string orderType)
        {
            // GetToUpPageList calls this once per distinct ERP order type and passes the full bill
            // list each time. The rows returned are appended to one shared detail list.
            return null;
        }


        /// <summary>
        /// 封装单据数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="listConfig"></param>
        /// <param name="billIndexList"></param>
        /// <param name="detailsList"></param>
        /// <param name="erpOrderType"></param>
        /// <returns></returns>
        public virtual List<RaldalinUpOutOrder> GetUpOutOrder(IDataBase db, QueryPageParam pageParam,
            List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList,
            List<RaldalinUploadStockOutDetail> detailsList, List<string> erpOrderType)
        {
            // The result becomes the page data in GetToUpPageList. PushAgain also uses it, and
            // GetBllDetailIsUpdates hashes the OriginalInfo of the first order returned for a
            // single bill.
            return null;
        }
        #endregion

        /// <summary>
        /// Picks the purchase sync path from the shop's UploadSaleBillType ext config: the integer
        /// value 1 chooses SynsBuyOrderBill, and any other value, including a missing or empty
        /// config read as 0, chooses SynsDlyNdxBuyBill.
        /// </summary>
        public string SynsBuyPageList(IDataBase db, QueryOrderBillParam param)
        {
            RaldalinDal raldalinDal = new RaldalinDal();
            var extConfig = raldalinDal.GetRaldalinExtConfig(db, param.ShopId, EnumIdentification.UploadSaleBillType.ToString());
            // Example: with no config row, orderType is 0, so the call goes to SynsDlyNdxBuyBill.
            int orderType = (extConfig != null && !string.IsNullOrEmpty(extConfig.KeyValue))
                ? (int)extConfig.KeyValue.ToEnum<UploadSaleBillTypeEnum>()
                : 0;
            //上传单据类型
            if (orderType == 1)
            {
                return SynsBuyOrderBill(db, param);
            }
            else
            {
                return SynsDlyNdxBuyBill(db, param);
            }

        }

        #region 方法

        /// <summary>
        /// Fills one upload bill in a fixed order: receiver defaults from the ERP customer,
        /// coordinates from the stored order, overrides from the bill config through
        /// SetOrderFromErp, and then fallbacks for warehouse, customer and product driven by ext
        /// config. Later steps overwrite what earlier steps set.
        /// </summary>
        public virtual void SetUplodOrder(RaldalinConfig cfg, UploadOutStock order, RaldalinNewOrder newOrder, RaldalinUpOrderBillConfig billConfig, DataRow row)
        {
            //发货人信息
            order.ReceiverName = order.ErpUserContacts.IsNullOrEmpty() ? order.ErpUserName : order.ErpUserContacts;
            // Receiver defaults come from the ERP customer fields. The name before this line
            // prefers the contact and falls back to the customer name.
            order.ReceiverMobile = order.ErpUserTel;
            order.ReceiverDetailAddr = order.ErpUserAddress;

            if (newOrder != null)
            {
                // The stored original order is JSON. If parsing gives null, the ?. and ??
                // operators leave both coordinates as empty strings.
                var orderInfo = newOrder.OriginalInfo.ParseFormJson<OrderIndexResult>();
                //经度和纬度
                order.Longitude = orderInfo?.longitude ?? "";
                order.Latitude = orderInfo?.latitude ?? "";
            }

            //单据配置控制
            if (billConfig != null && !billConfig.Condition.IsNullOrWhiteSpace())
            {
                //earp: UploadSaleBillInterface
                //取ERP的配送方式名称和代收货款 配送方式自定义
                //earp：UpLoadBillSale
                //取ERP的配送方式,代收款,联系人名称，手机，固定电话，地址 配送方式是自定义3
                UpOrderSetup orderSetup = billConfig.Condition.ParseFormJson<UpOrderSetup>();
                // The Condition JSON maps upload fields to ERP columns. SetOrderFromErp may
                // replace the receiver values set above.
                SetOrderFromErp(order, orderSetup, row, newOrder);
            }

            //ERP配置控制
            List<RaldalinExtConfig> extConfigs = cfg.ExtInfo;
            // Without any ext config the method stops here, so the warehouse, customer and product
            // fallbacks are skipped and details do not get ErpOrderNo copied in.
            if (extConfigs == null || extConfigs.Count == 0)
            {
                return;
            }

            // Each flag is read from its ExtInfo key, with the name of the enum's default member
            // passed as the fallback value.
            bool WarehouseErpCode =
              IUpBillHelper.GetUploadBaseInfoConfig(extConfigs, EnumIdentification.UpOrderWarehouse,
                  default(UpOrderWarehouse).ToString());
            // When the warehouse flag is on and any mapped warehouse field is empty, the ERP
            // warehouse number and name are copied in.
            getWareHouseInfo(order, WarehouseErpCode);
            bool OrderCustomerErpCode =
                IUpBillHelper.GetUploadBaseInfoConfig(extConfigs, EnumIdentification.UpOrderCustomer,
                    default(UpOrderCustomer).ToString());
            getCustomerInfo(order, OrderCustomerErpCode);
            bool OrderProductErpCode =
                IUpBillHelper.GetUploadBaseInfoConfig(extConfigs, EnumIdentification.UpOrderProduct,
                    default(UpOrderProduct).ToString());
            // The same warehouse flag governs both the header and the detail lines, so the two are
            // always filled by one rule.
            getDetailWareHouseAndPtypeInfo(order, WarehouseErpCode, OrderProductErpCode);


        }

        /// <summary>
        /// Warehouse_Id is never set here. Only the number and name are copied from the ERP values,
        /// and only when the flag is on and at least one of the three mapped fields is empty.
        /// </summary>
        private void getWareHouseInfo(UploadOutStock order, bool WarehouseErpCode)
        {
            if (WarehouseErpCode)
            {
                if (order.Warehouse_Id.IsNullOrEmpty() || order.Warehouse_No.IsNullOrEmpty() || order.Warehouse_Name.IsNullOrEmpty())
                {
                    order.Warehouse_No = order.WarehouseNo;
                    order.Warehouse_Name = order.WarehouseName;
                }
            }
        }

        /// <summary>
        /// Mirrors the warehouse rule for the customer: when the flag is on and any of User_Id,
        /// User_No or User_Name is empty, the ERP code and name are copied into number and name,
        /// and User_Id is left as it was.
        /// </summary>
        private void getCustomerInfo(UploadOutStock order, bool OrderCustomerErpCode)
        {
            if (OrderCustomerErpCode)
            {
                if (order.User_Id.IsNullOrEmpty() || order.User_No.IsNullOrEmpty() || order.User_Name.IsNullOrEmpty())
                {
                    order.User_No = order.ErpUserCode;
                    order.User_Name = order.ErpUserName;
                }
            }
        }
        /// <summary>
        /// Walks order.Detail, which must be set before the call, and copies the bill's ErpOrderNo
        /// into every line.
        /// </summary>
        private void getDetailWareHouseAndPtypeInfo(UploadOutStock order, bool WarehouseErpCode, bool OrderProductErpCode)
        {
            order.Detail.ForEach(p =>
            {
                p.ErpOrderNo = order.ErpOrderNo;

                //earp:UpDlyNdxSell 使用配置的仓库编号找不到仓库档案时，使用默认仓库
                if (WarehouseErpCode)
                {
                    if (p.Warehouse_Id.IsNullOrEmpty() || p.Warehouse_No.IsNullOrEmpty() || p.Warehouse_Name.IsNullOrEmpty())
                    {
                        // An empty line warehouse falls back to the bill's warehouse. Example: a
                        // line with no WarehouseNo on a bill with WarehouseNo "W1" gets "W1" in
                        // both WarehouseNo and Warehouse_No.
                        p.WarehouseNo = p.WarehouseNo.IsNullOrEmpty() ? order.WarehouseNo : p.WarehouseNo;
                        p.WarehouseName = p.WarehouseName.IsNullOrEmpty() ? order.WarehouseName : p.WarehouseName;
                        p.Warehouse_No = p.WarehouseNo;
                        p.Warehouse_Name = p.WarehouseName;
                    }
                }

                if (OrderProductErpCode)
                {
                    if (p.Product_Id.IsNullOrEmpty() || p.ProductSku_Id.IsNullOrEmpty() || p.Product_No.IsNullOrEmpty() || p.Product_Name.IsNullOrEmpty())
                    {
                        // When product mapping is on and any product id, sku, number or name is
                        // empty, the ERP product number and name are used as the upload number and
                        // name.
                        p.Product_No = p.ErpProductNo;
                        p.Product_Name = p.ErpProductName;
                    }
                }

            });
        }



        /// <summary>
        /// 取ERP的配送方式名称和代收货款
        /// </summary>
        /// <param name="order"></param>
        /// <param name="orderSetup"></param>
        /// <param name="row"></param>
        /// <param name="newOrder"></param>
        public virtual void SetOrderFromErp(UploadOutStock order, UpOrderSetup orderSetup, DataRow row, RaldalinNewOrder newOrder)
        {
            //通过易境通订单进来
            if (newOrder != null)
            {
                // When a stored original order exists, its JSON supplies the delivery mode,
                // collection money, receiver and address. The DataRow mapping is used only when
                // there is no stored order.
                var orderInfo = newOrder.OriginalInfo.ParseFormJson<OrderIndexResult>();
                //取ERP配送方式
                order.MoveMode = orderInfo.MoveMode.IsNullOrEmpty() ? orderInfo.dlyCorpName : orderInfo.MoveMode;
                //代收款
                order.CollectionMoney = orderInfo.CollectionMoney;
                // Name and mobile are always replaced from the stored order, even when the stored
                // values are empty.
                order.ReceiverName = orderInfo.addName;
                order.ReceiverMobile = orderInfo.addMobile;
                // If province, city or district is missing, only the raw addAddr is kept as the
                // detail address.
                if (orderInfo.addProvince.IsNullOrEmpty() || orderInfo.addCity.IsNullOrEmpty() || orderInfo.addDistrict.IsNullOrEmpty())
                {
                    order.ReceiverDetailAddr = orderInfo.addAddr;
                }
                else
                {
                    // Otherwise the parts are joined in province, city, district, street, address
                    // order with no separator; for example "P"+"C"+"D"+"S"+"No.5" gives
                    // "PCDSNo.5". Passing orderInfo makes the stored parts win over the parsed
                    // ones.
                    string contactsAdd = orderInfo.addProvince + orderInfo.addCity + orderInfo.addDistrict + orderInfo.addStreet + orderInfo.addAddr;
                    GetAddressResolution(order, contactsAdd, orderInfo);
                }
            }
            else if (row != null)
            {
                //取ERP配送方式
                if (!orderSetup.MoveMode.IsNullOrWhiteSpace())
                {
                    // The mapped name must be a column of the row's table, or the DataRow indexer
                    // throws. A DBNull value turns into an empty string through ToString.
                    order.MoveMode = row[orderSetup.MoveMode].ToString();
                    // A value that is only whitespace is stored as an empty string.
                    order.MoveMode = (order.MoveMode.IsNullOrWhiteSpace()) ? "" : order.MoveMode;
                }
                //代收款
                if ((!orderSetup.CollectionMoney.IsNullOrWhiteSpace()) && order.CollectionMoney.IsNullOrEmpty())
                {
                    // Collection money is taken from the row only when it is still empty. The
                    // other mapped fields below overwrite unconditionally.
                    order.CollectionMoney = row[orderSetup.CollectionMoney].ToString();
                }
                //联系人名称
                if (!orderSetup.ContactsName.IsNullOrWhiteSpace())
                {
                    order.ReceiverName = row[orderSetup.ContactsName].ToString();
                    // A blank column value falls back to the ERP contact, and then to the customer
                    // name, the same rule SetUplodOrder uses.
                    order.ReceiverName = (order.ReceiverName.IsNullOrWhiteSpace()) ? (order.ErpUserContacts.IsNullOrEmpty() ? order.ErpUserName : order.ErpUserContacts) : order.ReceiverName;
                }
                //取ERP联系人手机
                if (!orderSetup.ContactsMobile.IsNullOrWhiteSpace())
                {
                    order.ReceiverMobile = row[orderSetup.ContactsMobile].ToString();
                    // A blank mobile column falls back to the ERP customer phone.
                    order.ReceiverMobile = (order.ReceiverMobile.IsNullOrWhiteSpace()) ? order.ErpUserTel : order.ReceiverMobile;
                }
                //地址
                if (!orderSetup.ContactsAdd.IsNullOrWhiteSpace())
                {
                    string contactsAdd = row[orderSetup.ContactsAdd].ToString();
                    // A blank address column falls back to the ERP customer address before it is
                    // split into parts.
                    contactsAdd = (contactsAdd.IsNullOrWhiteSpace()) ? order.ErpUserAddress : contactsAdd;
                    //调用地址解析方法 将省市区拆分出来
                    GetAddressResolution(order, contactsAdd);
                }
            }
            // Each WMSCustomFields entry pairs a target key with a source name. A fresh dictionary
            // replaces any earlier one, so only the fields resolved here remain.
            if (orderSetup.WMSCustomFields != null && orderSetup.WMSCustomFields.Count > 0)
            {
                order.WMSCustomFields = new Dictionary<string, string>();
                string value = "";
                OrderIndexResult orderInfo = null;
                if (newOrder != null)
                {
                    // The stored order is parsed once for all entries. It stays null when there is
                    // no stored order, and the cases below check for that before reading it.
                    orderInfo = newOrder.OriginalInfo.ParseFormJson<OrderIndexResult>();
                }
                foreach (var item in orderSetup.WMSCustomFields)
                {
                    // A key already added is skipped, so the first mapping for a key wins. Entries
                    // with a blank source name are ignored.
                    if (!order.WMSCustomFields.ContainsKey(item.Key) && !item.Value.IsNullOrWhiteSpace())
                    {
                        value = "";
                        // Named sources resolve as follows: BillDate comes from the stored
                        // createTime or BillCreateTime, PayTime and PayStatus only when a stored
                        // order exists, and Preferential and PaymentMoney from the bill totals.
                        // Any other name is read from the row when that column exists.
                        switch (item.Value)
                        {
                            case ("BillDate"):
                                if (orderInfo != null)
                                {
                                    value = orderInfo.createTime;
                                }
                                else
                                {
                                    value = order.BillCreateTime.ToString();
                                }
                                break;
                            case ("PayTime"):
                                if (newOrder == null) { break; }
                                value = orderInfo.payedDateTime;
                                break;
                            case ("PayStatus"):
                                if (newOrder == null) { break; }
                                // Example: payStatus "0" with payName "Cash" gives "未支付(Cash)".
                                // Any other status gives "已支付(...)" with the pay name inside the
                                // brackets.
                                value = orderInfo.payStatus == "0" ? "未支付" : "已支付";
                                value = value + "(" + orderInfo.payName + ")";
                                break;
                            case ("Preferential"):
                                value = order.OrderPreferentialTotal.ToString();
                                break;
                            case ("PaymentMoney"):
                                value = order.PaymentMoney.ToString();
                                break;
                            case ("Explain"):
                            case ("Comment"):
                                // "Explain" and "Comment" are both resolved through
                                // GetErpRemarkOrExplain, which picks the bill field for each name.
                                value = GetErpRemarkOrExplain(item.Value, order);
                                break;
                            default:
                                if (row != null)
                                {
                                    if (row.Table.Columns.Contains(item.Value))
                                    {
                                        value = row[item.Value].ToString();
                                    }
                                }
                                break;
                        }
                        // Only non-empty values are added, so a source that yields nothing leaves
                        // its key out of the dictionary.
                        if (!value.IsNullOrEmpty())
                        {
                            order.WMSCustomFields.Add(item.Key, value);
                        }
                    }
                }
            }
            //上三个都获取不到信息就调用地址解析方法 将省市区拆分出来
            if (order.ReceiverProvinceName.IsNullOrEmpty() || order.ReceiverCityName.IsNullOrEmpty() || order.ReceiverDistrictName.IsNullOrEmpty() || order.ReceiverDetailAddr.IsNullOrEmpty())
            {
                // If any address part is still empty and a stored order exists, all parts,
                // including the detail address, are replaced from it, and the method returns
                // without parsing.
                if (newOrder != null)
                {
                    var orderInfo = newOrder.OriginalInfo.ParseFormJson<OrderIndexResult>();
                    order.ReceiverProvinceName = orderInfo.addProvince;
                    order.ReceiverCityName = orderInfo.addCity;
                    order.ReceiverDistrictName = orderInfo.addDistrict;
                    order.ReceiverTownName = orderInfo.addStreet;
                    order.ReceiverDetailAddr = orderInfo.addAddr;
                    return;
                }
            }

            // Without a stored order, missing parts are filled by splitting the detail address.
            // Nothing happens when the detail address itself is empty.
            if (order.ReceiverProvinceName.IsNullOrEmpty() || order.ReceiverCityName.IsNullOrEmpty() || order.ReceiverDistrictName.IsNullOrEmpty() || order.ReceiverDetailAddr.IsNullOrEmpty())
            {
                if (!order.ReceiverDetailAddr.IsNullOrEmpty())
                {
                    GetAddressResolution(order, order.ReceiverDetailAddr);
                }
            }
        }

        /// <summary>
        /// Maps a field name to bill text: "Explain" returns Comment, "Comment" returns Remark, and
        /// an empty or any other name returns an empty string.
        /// </summary>
        public virtual string GetErpRemarkOrExplain(string fieldValue, UploadOutStock uploadOutStock)
        {
            if (fieldValue.IsNullOrEmpty())
            {
                return string.Empty;
            }
            if (fieldValue == "Explain")
            {
                return uploadOutStock.Comment;
            }
            else if (fieldValue == "Comment")
            {
                return uploadOutStock.Remark;
            }
            return string.Empty;
        }

        /// <summary>
        /// Fills the receiver address parts from one address string. Blank input changes nothing.
        /// </summary>
        private void GetAddressResolution(UploadOutStock order, string contactsAdd, OrderIndexResult orderIndex = null)
        {
            if (contactsAdd.IsNullOrWhiteSpace())
            {
                return;
            }
            //如果通过易境通订单做关键字过来要优先判断地址解析
            if (orderIndex != null)
            {
                // Stored parts are written first, so the parsed parts below only fill fields that
                // the stored order left empty.
                order.ReceiverProvinceName = orderIndex.addProvince;
                order.ReceiverCityName = orderIndex.addCity;
                order.ReceiverDistrictName = orderIndex.addDistrict;
                order.ReceiverTownName = orderIndex.addStreet;
                order.ReceiverDetailAddr = orderIndex.addAddr;
            }
            order.ReceiverDetailAddr = contactsAdd.Copy<string>();
            // AddressResolution returns the parts joined by '|'. Only results with at least four
            // parts are used, and the first three are province, city and district.
            contactsAdd = contactsAdd.AddressResolution();
            string[] contactsAddArr = contactsAdd.Split('|');
            if (contactsAddArr.Length > 3)
            {
                // Each parsed part is applied only where the field is still empty, so values
                // already set are kept.
                order.ReceiverProvinceName = order.ReceiverProvinceName.IsNullOrEmpty() ? contactsAddArr[0] : order.ReceiverProvinceName;
                order.ReceiverCityName = order.ReceiverCityName.IsNullOrEmpty() ? contactsAddArr[1] : order.ReceiverCityName;
                order.ReceiverDistrictName = order.ReceiverDistrictName.IsNullOrEmpty() ? contactsAddArr[2] : order.ReceiverDistrictName;
                // Five or more parts carry town in [3] and detail in [4]. Example: "P|C|D|T|No.5"
                // fills an empty town with "T". Exactly four parts put the detail address in [3].
                if (contactsAddArr.Length > 4)
                {
                    order.ReceiverTownName = order.ReceiverTownName.IsNullOrEmpty() ? contactsAddArr[3] : order.ReceiverTownName;
                    order.ReceiverDetailAddr = order.ReceiverDetailAddr.IsNullOrEmpty() ? contactsAddArr[4] : order.ReceiverDetailAddr;
                }
                else
                {
                    order.ReceiverDetailAddr = order.ReceiverDetailAddr.IsNullOrEmpty() ? contactsAddArr[3] : order.ReceiverDetailAddr;
                }
            }
        }

        /// <summary>
        /// 通过易境通订单的参数上载订单
        /// </summary>
        /// <param name="order">单据</param>
        /// <param name="originalInfo">易境通订单</param>
        public virtual void SetOrderFromEc(UploadOutStock order, string originalInfo)
        {
            // Copies the delivery mode, collection money, receiver, address parts and pay name
            // straight from the stored order JSON. A blank delivery mode becomes "配送".
            OrderIndexResult orderInfo = originalInfo.ParseFormJson<OrderIndexResult>();
            order.MoveMode = orderInfo.MoveMode.IsNullOrWhiteSpace() ? "配送" : orderInfo.MoveMode;
            order.CollectionMoney = orderInfo.CollectionMoney;
            order.ReceiverProvinceName = orderInfo.addProvince;
            order.ReceiverCityName = orderInfo.addCity;
            order.ReceiverDistrictName = orderInfo.addDistrict;
            order.ReceiverTownName = orderInfo.addStreet;
            order.ReceiverDetailAddr = orderInfo.addAddr;
            order.ReceiverName = orderInfo.addName;
            order.ReceiverMobile = orderInfo.addMobile;
            order.ReceiverTel = orderInfo.addTel;
            order.PayName = orderInfo.payName;
            // orderItems must be non-null here. Gift types are matched by position, not by key.
            var count = orderInfo.orderItems.Count;
            for (int i = 0; i < order.Detail.Count; i++)
            {
                //商品赠品
                if (count > i)
                {
                    var productEc = orderInfo.orderItems[i];
                    if (productEc != null)
                    {
                        // Line i gets the gift type only when item i has the same product number,
                        // productType "1" and a non-blank GiftType. Example: with 3 lines and 2
                        // items, line index 2 is left unchanged.
                        if (order.Detail[i].Product_No == productEc.productNo && productEc.productType == "1")
                        {
                            if (!productEc.GiftType.IsNullOrWhiteSpace())
                            {
                                order.Detail[i].GiftType = productEc.GiftType;
                            }
                        }
                    }
                }
            }
        }
        #region 判断单据是否允许上载

        /// <summary>
        /// 根据配置取单据信息 判断单据是否允许上载
        /// </summary>
        /// <param name="wms"></param>
        /// <param name="cfg"></param>
        /// <param name="outStock"></param>
        /// <param name="upAllowWarehouse"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual bool IsUploadByBill(IWMS wms, RaldalinConfig cfg, UploadOutStock outStock, string upAllowWarehouse, out string message)
        {
            // Looks up the enabled type-2 config whose OrderCode equals the bill's ERP order type.
            // Without such a config, the number and remark rules are skipped and only the
            // warehouse filter applies.
            message = string.Empty;
            //获取单据取单配置
            var model = cfg.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == 2 && p.OrderCode == outStock.ErpOrderType).FirstOrDefault();
            if (model != null)
            {
                // BillCode and BillRemark are dictionaries keyed by the EnumERPParm names IsCheck,
                // Type and Value. A rule applies only when IsCheck reads as true and both Type and
                // Value are present.
                var upOrderSetup = model.Condition.ParseFormJson<UpOrderSetup>();

                #region 单据编号

                if (upOrderSetup?.BillCode != null && upOrderSetup.BillCode.Count > 0)
                {
                    if (upOrderSetup.BillCode.ContainsKey(EnumERPParm.IsCheck.ToString()) && upOrderSetup.BillCode[EnumERPParm.IsCheck.ToString()].ToBoolean())
                    {
                        if (upOrderSetup.BillCode.ContainsKey(EnumERPParm.Type.ToString()) && upOrderSetup.BillCode.ContainsKey(EnumERPParm.Value.ToString()))
                        {
                            // Type "1" requires the bill number to contain Value, and type "2"
                            // forbids it. Example: with Value "XS", type "1" rejects "CK001" with
                            // "单据编号不包含【XS】,不能上载", and type "2" rejects "XS001".
                            if (upOrderSetup.BillCode[EnumERPParm.Type.ToString()] == "1" && !outStock.ErpOrderNo.Contains(upOrderSetup.BillCode[EnumERPParm.Value.ToString()]))
                            {
                                // The message adds "不" only for type 1, so it reads "does not
                                // contain" for the type-1 case and "contains" for the type-2 case.
                                message = "单据编号" + (upOrderSetup.BillCode[EnumERPParm.Type.ToString()] == "1" ? "不" : "") + "包含【" + upOrderSetup.BillCode[EnumERPParm.Value.ToString()] + "】,不能上载";
                                return false;
                            }
                            else if (upOrderSetup.BillCode[EnumERPParm.Type.ToString()] == "2" && outStock.ErpOrderNo.Contains(upOrderSetup.BillCode[EnumERPParm.Value.ToString()]))
                            {
                                message = "单据编号" + (upOrderSetup.BillCode[EnumERPParm.Type.ToString()] == "1" ? "不" : "") + "包含【" + upOrderSetup.BillCode[EnumERPParm.Value.ToString()] + "】,不能上载";
                                return false;
                            }
                        }
                    }
                }

                #endregion

                #region 单据备注

                if (upOrderSetup?.BillRemark != null && upOrderSetup.BillRemark.Count > 0)
                {
                    if (upOrderSetup.BillRemark.ContainsKey(EnumERPParm.IsCheck.ToString()) && upOrderSetup.BillRemark[EnumERPParm.IsCheck.ToString()].ToBoolean())
                    {
                        if (upOrderSetup.BillRemark.ContainsKey(EnumERPParm.Type.ToString()) && upOrderSetup.BillRemark.ContainsKey(EnumERPParm.Value.ToString()))
                        {
                            // The remark rule repeats the bill-number rule against Remark with the
                            // same type 1 and type 2 meanings.
                            if (upOrderSetup.BillRemark[EnumERPParm.Type.ToString()] == "1" && !outStock.Remark.Contains(upOrderSetup.BillRemark[EnumERPParm.Value.ToString()]))
                            {
                                message = "单据备注" + (upOrderSetup.BillRemark[EnumERPParm.Type.ToString()] == "1" ? "不" : "") + "包含【" + upOrderSetup.BillRemark[EnumERPParm.Value.ToString()] + "】,不能上载";
                                return false;
                            }
                            else if (upOrderSetup.BillRemark[EnumERPParm.Type.ToString()] == "2" && outStock.Remark.Contains(upOrderSetup.BillRemark[EnumERPParm.Value.ToString()]))
                            {
                                message = "单据备注" + (upOrderSetup.BillRemark[EnumERPParm.Type.ToString()] == "1" ? "不" : "") + "包含【" + upOrderSetup.BillRemark[EnumERPParm.Value.ToString()] + "】,不能上载";
                                return false;
                            }
                        }
                    }
                }
                #endregion
            }
            // An empty allow list means no warehouse restriction.
            if (upAllowWarehouse.IsNullOrEmpty())
            {
                return true;
            }
            //仓库过滤
            List<string> warehouseList = upAllowWarehouse.Split(',').ToList();

            // A blank header warehouse id passes. A non-blank one must be in the list, or the bill
            // is rejected with its warehouse name.
            if (!warehouseList.Where(p => p == outStock.WarehouseId).Any() && (!outStock.WarehouseId.IsNullOrWhiteSpace()))
            {
                message = "单据仓库:" + outStock.WarehouseName + ",不允许上载";
                return false;
            }
            foreach (var item in outStock.Detail)
            {
                // Lines are checked in order, and the first line with a non-blank warehouse
                // outside the list stops the check and names its product.
                if (!warehouseList.Where(p => p == item.WarehouseId).Any() && (!item.WarehouseId.IsNullOrWhiteSpace()))
                {
                    message = "商品:[" + item.ErpProductName + "] 属于:[" + item.WarehouseName + "],不允许上载";
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// 根据配置取单据信息 判断单据仓库是否允许上载
        /// </summary>
        /// <param name="upAllowWarehouse"></param>
        /// <param name="outStock"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual bool IsUploadByStock(string upAllowWarehouse, UploadOutStock outStock, out string message)
        {
            // Applies the same warehouse allow-list check as IsUploadByBill, without the
            // bill-config number and remark rules.
            message = string.Empty;

            if (upAllowWarehouse.IsNullOrEmpty())
            {
                return true;
            }
            //仓库过滤
            List<string> warehouseList = upAllowWarehouse.Split(',').ToList();

            if (!warehouseList.Where(p => p == outStock.WarehouseId).Any() && (!outStock.WarehouseId.IsNullOrWhiteSpace()))
            {
                message = "单据仓库:" + outStock.WarehouseName + ",不允许上载";
                return false;
            }
            foreach (var item in outStock.Detail)
            {
                if (!warehouseList.Where(p => p == item.WarehouseId).Any() && (!item.WarehouseId.IsNullOrWhiteSpace()))
                {
                    message = "商品:[" + item.ErpProductName + "] 属于:[" + item.WarehouseName + "],不允许上载";
                    return false;
                }
            }
            return true;
        }
        #endregion

        #endregion

        #region 取消单据
        /// <summary>
        /// Loads earlier successful uploads and drops those still found in the ERP by number and
        /// type, so the page keeps only bills the ERP no longer has. The page and row counts are
        /// copied from the loaded result before any lines are removed.
        /// </summary>
        [Obsolete("此类已废弃 使用新的调用存储过程方法")]
        public virtual PageResult<List<RaldalinUpOutOrder>> GetCancelBill(IDataBase db, QueryPageParam param)
        {
            PageResult<List<RaldalinUpOutOrder>> pageData = new PageResult<List<RaldalinUpOutOrder>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            RaldalinUpOutOrderDal dal = new RaldalinUpOutOrderDal();
            var data = dal.GetSuccessList(db, param);

            if (data == null || data.rowCount == 0)
            {
                return pageData;
            }

            List<RaldalinUpOutOrder> erpBillList = GetErpBillNo(db, data.data);
            // The loop runs backwards so that RemoveAt does not shift entries that have not been
            // visited yet.
            for (int i = data.data.Count - 1; i > -1; i--)
            {
                // A record is removed only when an ERP match has both the same number and the same
                // order type.
                if (erpBillList.Where(p => p.ErpOrderNo == data.data[i].ErpOrderNo && p.ErpOrderType == data.data[i].ErpOrderType).FirstOrDefault() != null)
                {
                    data.data.RemoveAt(i);
                }
            }
            pageData.data = data.data;
            pageData.pageCount = data.pageCount;
            pageData.rowCount = data.rowCount;
            return pageData;
        }

        /// <summary>
        /// 查找已推送成功的单据的ERP编号是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public virtual List<RaldalinUpOutOrder> GetErpBillNo(IDataBase db, List<RaldalinUpOutOrder> list)
        {
            //过滤掉已经不存在订单
            List<RaldalinUpOutOrder> erpBillList = new List<RaldalinUpOutOrder>();
            //查询出已经记账的单据 采购退货单
            DataTable billInfos = new DataTable();
            // Bills of type "151" are queried on their own, and all other types are queried
            // together. The returned tables are merged, and each row is mapped back to the first
            // input record whose number equals the row's "Number".
            RaldalinUpOutOrder billInfo = null;
            //采购退货单
            var list151 = list.Where(p => p.ErpOrderType == 151.ToString()).ToList();
            // Only distinct numbers are sent for type "151", with orderType 151.
            if (list151 != null && list151.Count > 0)
            {
                var billNos = list151.Select(p => p.ErpOrderNo).Distinct().ToList();
                billInfos = GetErpBill(db, billNos, 151);
            }

            #region 采购单
            //采购单验证
            List<string> billNoList = new List<string>();
            // The same variable is reused to hold every bill whose type is not "151".
            list151 = list.Where(p => p.ErpOrderType != 151.ToString()).ToList();
            if (list151 != null && list151.Count > 0)
            {
                billNoList.AddRange(list151.Select(p => p.ErpOrderNo).Distinct().ToList());
            }

            if (billNoList.Count != 0)
            {
                // The other types are queried together with orderType 0.
                var billInfos2 = GetErpBill(db, billNoList, 0);
                if (billInfos2 != null && billInfos2.Rows.Count > 0)
                {
                    // billInfos may still be the empty DataTable created above. DataTable.Merge
                    // adds the missing columns as well as the rows, so the merged table can be
                    // read by the "Number" column.
                    billInfos.Merge(billInfos2);
                }
            }

            #endregion

            if (billInfos != null && billInfos.Rows.Count > 0)
            {
                DataRow[] dataRows = billInfos.Select();
                for (int i = 0; i < dataRows.Length; i++)
                {
                    DataRow banner = dataRows[i];
                    // Rows are matched on the number only, so a type-151 row can match a record of
                    // another type that has the same number.
                    billInfo = list.FirstOrDefault(p => p.ErpOrderNo == banner["Number"].ToString());
                    if (billInfo != null)
                    {
                        erpBillList.Add(billInfo);
                    }

                }
            }
            return erpBillList;
        }

        public virtual DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            // GetErpBillNo merges the returned tables and reads a "Number" column from their rows.
            // With this empty table it finds no rows and returns an empty list.
            return new DataTable();
        }
        #endregion

        #region 查询上载进度


        /// <summary>
        /// 从货通查询上载进度
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual DataTable GetOverviewInfo(IDataBase db,int shopId)
        {
            // The DAL is chosen per shop through FactoryQCTDB, and the query runs on the given
            // database.
            return FactoryQCTDB.GetRaldalinUpOutOrderDal(shopId).GetOverviewInfo(db, shopId);
        }
        #endregion

        #region 修改单据

        public virtual List<RaldalinUpOutOrder> GetCancelBill(IDataBase db,int shopId, DateTime bgeinTime, string erpBillCode = "", string upOrderType = "")
        {
            // Optional filters default to empty strings and are passed unchanged to the DAL.
            return new RaldalinUpOutOrderDal().GetCancelBill(db, shopId, bgeinTime, erpBillCode, upOrderType);
        }
        #endregion

        #region 是否修改订单
        /// <summary>
        /// 基础方法
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="paramUps"></param>
        /// <param name="filterData"></param>
        public virtual List<ResultIsUpdate> GetIsUpdateBill(IDataBase db, int shopId, List<ParamUpIsUpdate> paramUps, List<string> filterData)
        {
            // Maps OMS return codes to ERP codes, loads the successful upload records and lets
            // GetIsUpdateErpBill compare them with the ERP. If that comparison yields nothing,
            // every loaded record is reported as a new bill.
            if (paramUps == null || paramUps.Count == 0)
            {
                return null;
            }

            // The caller's paramUps entries are changed in place, so the caller sees the mapped
            // ERP codes afterwards. Any other code is left as it is.
            paramUps.ForEach(x =>
            {
                if (x.orderTypeCode == EnumUpOrderType.OMSTuiCang.ToString())
                {
                    x.orderTypeCode = EnumUpOrderType.ErpSale.ToString();
                }
                else if (x.orderTypeCode == EnumUpOrderType.OMSTuiCaiGou.ToString())
                {
                    x.orderTypeCode = EnumUpOrderType.ErpBuy.ToString();
                }
                else if (x.orderTypeCode == EnumUpOrderType.OMSTuiReservoir.ToString())
                {
                    x.orderTypeCode = EnumUpOrderType.ErpReservoir.ToString();
                }

            });

            //获取成功的单据数据
            var outOrders = FactoryQCTDB.GetRaldalinUpOutOrderDal(shopId).GetSuccessList(db, shopId, paramUps);
            List<ResultIsUpdate> resultIsUpdates = new List<ResultIsUpdate>();
            // Finding no successful upload records is an error with code -3, not an empty result.
            if (outOrders == null || outOrders.Count == 0)
            {
                throw new WMSException(-3, "获取上载单据信息出错");
            }


            List<EnumUpFilterCriteria> filter = new List<EnumUpFilterCriteria>();

            if (filterData != null && filterData.Count > 0)
            {
                foreach (var item in filterData)
                {
                    // Filter names are converted to EnumUpFilterCriteria in their given order. A
                    // null or empty list leaves the filter empty.
                    filter.Add(item.ToEnum<EnumUpFilterCriteria>());
                }
            }

            foreach (var item in outOrders)
            {
                // ErpOrderId is cleared on each loaded record before the records go to
                // GetIsUpdateErpBill.
                item.ErpOrderId = "";
            }

            resultIsUpdates = GetIsUpdateErpBill(db, shopId, outOrders, filter);
            //查不到
            if (resultIsUpdates == null || resultIsUpdates.Count == 0)
            {
                //新增操作
                resultIsUpdates = new List<ResultIsUpdate>();
                foreach (var item in outOrders)
                {
                    // Each loaded record becomes a GetNewBill result that keeps its stored number,
                    // type and data version.
                    ResultIsUpdate resultIsUpdate = new ResultIsUpdate()
                    {
                        thirdOrderNo = item.ThirdOrderNo,
                        erpBillNo = item.ErpOrderNo,
                        orderTypeCode = item.ErpOrderType,
                        dataVersion = item.DataVersion,
                        orderChanged = EnumErpOrderStatus.GetNewBill.ToString(),
                    };
                    //新增所有的

                    resultIsUpdates.Add(resultIsUpdate);
                }
            }
            return resultIsUpdates;

        }

        /// <summary>
        /// 判断单据是否需要请求明细 已经判断 当前方法移动到单据上载 重写公共代码
        /// </summary>
        /// <param name="resultIsUpdates">返回结果</param>
        /// <param name="RaldalinUpOutOrders">查询出来的成功单据不完整</param>
        /// <param name="selectBill">查询出来的成功单据完整</param>
        /// <param name="enumUpFilters">筛选</param>
        /// <returns>需要获取明细的单据</returns>
        public virtual List<UploadOutStock> GetBllIndexIsUpdates(List<ResultIsUpdate> resultIsUpdates, List<RaldalinUpOutOrder> RaldalinUpOutOrders, List<UploadOutStock> selectBill, List<EnumUpFilterCriteria> enumUpFilters)
        {
            // Adds one result per stored record to the caller's resultIsUpdates and returns only
            // the ERP bills that still look unchanged, so that their details can be checked next.
            List<UploadOutStock> getDetailBill = new List<UploadOutStock>();

            //ERP存在的单据
            foreach (var item in RaldalinUpOutOrders)
            {
                //如果已经存在就需要判断单据是否没修改
                ResultIsUpdate resultIsUpdate = new ResultIsUpdate()
                {
                    thirdOrderNo = item.ThirdOrderNo,
                    erpBillNo = item.ErpOrderNo,
                    orderTypeCode = item.ErpOrderType,
                    dataVersion = item.DataVersion,
                    orderChanged = EnumErpOrderStatus.NotUpdate.ToString(),
                };
                // The fresh ERP bill is matched by number only. When none is found, the record is
                // reported as cancelled and skipped.
                var erpNew = selectBill.Where(p => p.ErpOrderNo == item.ErpOrderNo).FirstOrDefault();
                if (erpNew == null)
                {
                    //如果ERP没查出数据，那么单据被抛弃
                    resultIsUpdate.orderChanged = EnumErpOrderStatus.CancleBill.ToString();
                    resultIsUpdates.Add(resultIsUpdate);
                    continue;
                }
                // Any ERP state other than "F" marks a state change. Example: state "D" with
                // unchanged header fields ends as BillStateChange and is not returned.
                if (erpNew.ErpOrderState != "F")
                {
                    resultIsUpdate.orderChanged = EnumErpOrderStatus.BillStateChange.ToString();
                }

                //解析之前插入的单据 和新查出来的单据比较
                var oldOrder = item.OriginalInfo.ParseFormJson<UploadOutStock>();

                // Header comparisons run only for the chosen filters. Each one that differs sets
                // UpdateBill, which also overrides a state change.
                if (enumUpFilters != null && enumUpFilters.Count > 0)
                {
                    //仓库是否发生变更
                    if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.Warehouse).Any())
                    {
                        if (oldOrder.WarehouseNo != erpNew.WarehouseNo)
                        {
                            resultIsUpdate.orderChanged = EnumErpOrderStatus.UpdateBill.ToString();
                        }
                    }

                    //客户是否修改
                    if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.Customer).Any())
                    {
                        if (oldOrder.ErpUserCode != erpNew.ErpUserCode)
                        {
                            resultIsUpdate.orderChanged = EnumErpOrderStatus.UpdateBill.ToString();
                        }
                    }

                    //税价合计是否修改
                    if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.TaxTotal).Any())
                    {
                        if (oldOrder.OrderTaxTotal != erpNew.OrderTaxTotal)
                        {
                            resultIsUpdate.orderChanged = EnumErpOrderStatus.UpdateBill.ToString();
                        }
                    }
                }

                // Only bills that are still NotUpdate need their details compared, so only these
                // are returned.
                if (resultIsUpdate.orderChanged == EnumErpOrderStatus.NotUpdate.ToString())
                {
                    getDetailBill.Add(erpNew);
                }
                resultIsUpdates.Add(resultIsUpdate);
            }
            return getDetailBill;
        }

        /// <summary>
        /// 判断单据明细是否需要更新 需要重写GetErpBillDetail 方法
        /// </summary>
        /// <param name="resultIsUpdates"></param>
        /// <param name="RaldalinUpOutOrders"></param>
        /// <param name="defaultList"></param>
        /// <param name="detailsList">改过的明细 要单独查出来</param>
        /// <param name="enumUpFilters"></param>
        public virtual void GetBllDetailIsUpdates(List<ResultIsUpdate> resultIsUpdates, List<RaldalinUpOutOrder> RaldalinUpOutOrders, List<UploadOutStock> defaultList, List<RaldalinUploadStockOutDetail> detailsList, List<EnumUpFilterCriteria> enumUpFilters)
        {
            // The database and config are loaded once for the shop of the first bill and used for
            // every bill, so defaultList must be non-empty.
            int shopId = defaultList[0].ShopId;

            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal ds = new RaldalinDal();
            RaldalinConfig cfg = ds.GetRaldalinConfig(db, shopId.ToString());
            foreach (var item in defaultList)
            {
                // Details are matched to a bill by ERP order id and type. A bill without detail
                // lines throws with code -3.
                var details = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType).ToList();

                if (details == null || !details.Any())
                {
                    throw new WMSException(-3, "[" + item.ErpOrderNo + "]单据未找到明细数据");
                }
                // The bill's Detail is replaced with the fresh lines, and these lines are what
                // gets compared below.
                item.Detail = new List<RaldalinUploadStockOutDetail>();
                item.Detail.AddRange(details);
                // The stored record is matched by number, and its OriginalInfo is the upload order
                // saved at push time.
                var oldOrder = RaldalinUpOutOrders.Where(p => p.ErpOrderNo == item.ErpOrderNo).FirstOrDefault();
                //单据主表结构 社区保存的
                var outOrder = oldOrder.OriginalInfo.ParseFormJson<UploadOutStock>();
                // The result entry for this bill was added by GetBllIndexIsUpdates and is updated
                // in place here.
                var resultUpdate = resultIsUpdates.Where(p => p.erpBillNo == item.ErpOrderNo).FirstOrDefault();

                //查询单据明细
                //根据单据取ERP数据
                #region 重新获取ERP明细单据版本号

                if (enumUpFilters == null || enumUpFilters.Count == 0)
                {
                    //社区保存的版本号和ERP 查出的版本号不同 更新
                    QueryPageParam pageParam = new QueryPageParam
                    {
                        shopId = outOrder.ShopId,
                        pageIndex = 1,
                        pageSize = 10,
                        cfg = cfg
                    };

                    //查询新订单
                    var orders = GetUpOutOrder(db, pageParam, cfg.UpOrderBillConfig, new List<UploadOutStock>() { item }, item.Detail, new List<string>() { item.ErpOrderType });
                    if (orders == null || orders.Count == 0)
                    {
                        throw new WMSException(-3, "获取[" + item.ErpOrderNo + "]单据数据错误");
                    }

                    // With no filters, the bill's order is rebuilt and the MD5 of its OriginalInfo
                    // is compared with the stored DataVersion. A different hash sets UpdateBill
                    // and records the new version.
                    var dataMD5 = SignHelper.GetMD5(orders[0].OriginalInfo);
                    if (dataMD5 != oldOrder.DataVersion)
                    {
                        resultUpdate.orderChanged = EnumErpOrderStatus.UpdateBill.ToString();
                        resultUpdate.dataVersion = dataMD5;
                    }
                }
                else if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.Qty).Any() && item.Detail.Count != outOrder.Detail.Count)
                {
                    //品种数是否变更
                    resultUpdate.orderChanged = EnumErpOrderStatus.UpdateBill.ToString();
                }
                else
                {
                    //社区保存的版本号和ERP 查出的版本号不同 更新 
                    //循环单据明细
                    foreach (var detail in item.Detail)
                    {
                        // With filters, a Qty filter plus a different line count marks an update.
                        // Otherwise each fresh line is matched by ErpDetailId and ErpProductId: a
                        // missing old line marks an update, and a matched pair goes to
                        // FilterDetail.
                        var detailOld = outOrder.Detail.Where(p => p.ErpDetailId == detail.ErpDetailId && p.ErpProductId == detail.ErpProductId).FirstOrDefault();

                        if (detailOld == null)
                        {
                            //明细找不到 认为是新增了明细
                            resultUpdate.orderChanged = EnumErpOrderStatus.UpdateBill.ToString();
                        }
                        else
                        {
                            //社区保存的版本号和ERP 查出的版本号不同 更新
                            FilterDetail(resultUpdate, detail, detailOld, enumUpFilters);
                        }
                    }
                }


                #endregion
            }
        }

        /// <summary>
        /// 明细筛选
        /// </summary>
        /// <param name="isUpdate">返回值</param>
        /// <param name="newDetail">新单据明细</param>
        /// <param name="oldDetail">就单据明细</param>
        /// <param name="enumUpFilters"></param>
        public void FilterDetail(ResultIsUpdate isUpdate, RaldalinUploadStockOutDetail newDetail, RaldalinUploadStockOutDetail oldDetail, List<EnumUpFilterCriteria> enumUpFilters)
        {
            //数量是否变更
            if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.Qty).Any())
            {
                // Checks the chosen filters in fixed order, Qty, TaxTotal, WarehouseID, Unit,
                // GoodsKinds and BatchValidity, and stops at the first difference. It only ever
                // sets UpdateBill and never resets it. Example: Qty 5 vs 5 and TaxTotal 100 vs
                // 120, with both filters on, marks the bill at the TaxTotal step.
                if (newDetail.Qty != oldDetail.Qty)
                {
                    isUpdate.orderChanged = EnumErpOrderStatus.UpdateBill.ToString();
                    return;
                }
            }

            //商品税价合计变更
            if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.TaxTotal).Any())
            {
                if (newDetail.TaxTotal != oldDetail.TaxTotal)
                {
                    isUpdate.orderChanged = EnumErpOrderStatus.UpdateBill.ToString();
                    return;
                }
            }

            //仓库变更
            if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.WarehouseID).Any())
            {
                // The WarehouseID filter compares the lines' warehouse numbers.
                if (newDetail.WarehouseNo != oldDetail.WarehouseNo)
                {
                    isUpdate.orderChanged = EnumErpOrderStatus.UpdateBill.ToString();
                    return;
                }
            }

            //单位变更
            if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.Unit).Any())
            {
                if (newDetail.SaleUnitName != oldDetail.SaleUnitName)
                {
                    isUpdate.orderChanged = EnumErpOrderStatus.UpdateBill.ToString();
                    return;
                }
            }

            //商品种类变更
            if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.GoodsKinds).Any())
            {
                if (newDetail.ProductType != oldDetail.ProductType)
                {
                    isUpdate.orderChanged = EnumErpOrderStatus.UpdateBill.ToString();
                    return;
                }
            }

            //批次和生产日期和失效日期变更
            if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.BatchValidity).Any())
            {
                // A difference in batch, manufacture date or validity date is enough to mark the
                // bill.
                if (newDetail.BatchNumber != oldDetail.BatchNumber || newDetail.ManufactureDate != oldDetail.ManufactureDate || newDetail.ValidityDate != oldDetail.ValidityDate)
                {
                    isUpdate.orderChanged = EnumErpOrderStatus.UpdateBill.ToString();
                    return;
                }
            }
        }
        #endregion

        #region 日常领料
        /// <summary>
        /// Re-pushes the chosen bills: it reads their ERP headers and details again, rebuilds the
        /// upload orders and pushes them through SyncExtractUpOutStock, then reports one result per
        /// request entry.
        /// </summary>
        public virtual List<ResultPushOrder> PushAgain(IDataBase db, int shopId, List<ParamUpIsUpdate> paramUps, RaldalinConfig raldalinConfig)
        {
            if (paramUps == null || paramUps.Count == 0)
            {

                return null;
            }

            List<RaldalinUpOutOrder> raldalinUpOutOrders = new List<RaldalinUpOutOrder>();

            foreach (var item in paramUps)
            {
                // A null bill number or order id becomes "", so the header lookup never receives
                // null values.
                RaldalinUpOutOrder raldalinUpOutOrder = new RaldalinUpOutOrder()
                {
                    ErpOrderNo = item.erpBillNo == null ? "" : item.erpBillNo,
                    ErpOrderId = item.erpOrderId == null ? "" : item.erpOrderId
                };

                // The warehouse, purchase and reservoir OMS codes are mapped here as in
                // GetIsUpdateBill. Any other code is passed through unchanged.
                if (item.orderTypeCode == EnumUpOrderType.OMSTuiCang.ToString())
                {
                    raldalinUpOutOrder.ErpOrderType = EnumUpOrderType.ErpSale.ToString();
                }
                else if (item.orderTypeCode == EnumUpOrderType.OMSTuiCaiGou.ToString())
                {
                    raldalinUpOutOrder.ErpOrderType = EnumUpOrderType.ErpBuy.ToString();
                }
                else if (item.orderTypeCode == EnumUpOrderType.OMSTuiReservoir.ToString())
                {
                    raldalinUpOutOrder.ErpOrderType = EnumUpOrderType.ErpReservoir.ToString();
                }
                else
                {
                    raldalinUpOutOrder.ErpOrderType = item.orderTypeCode;
                }

                raldalinUpOutOrders.Add(raldalinUpOutOrder);
            }
            //获取单据数据
            var erpBill = GetErpBillIndex(db, shopId, raldalinUpOutOrders);

            //如果单据获取不到 单据被删了
            if (erpBill == null || erpBill.Count == 0)
            {
                // Finding no headers means the bills can no longer be read, and the request fails
                // with code -3.
                throw new WMSException(-3, "未获取到单据信息，请查询第三方单据状态，可能已被删除、红冲或记账。");
            }

            List<RaldalinUploadStockOutDetail> raldalinUploadStockOutDetails = new List<RaldalinUploadStockOutDetail>();
            //获取单据明细数据
            //不同类型的单据单据
            var orderTypes = erpBill.Select(p => p.ErpOrderType).Distinct().ToList();
            foreach (var orderType in orderTypes)
            {
                // Details are fetched only for types that have an enabled type-2 config, so bills
                // of other types contribute no lines.
                var config = raldalinConfig.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == 2 && p.OrderCode == orderType).FirstOrDefault();

                if (config != null)
                {
                    var erps = erpBill.Where(p => p.ErpOrderType == orderType);
                    var orderIds = erps?.Select(p => p.ErpOrderId).Distinct().ToList();

                    if (orderIds != null && orderIds.Count() > 0)
                    {
                        // The last argument is "1" when the config's OrderStatus is "1" and "2"
                        // for any other value, including null.
                        raldalinUploadStockOutDetails.AddRange(GetErpBillDetail(db, shopId, orderIds, orderType, config.OrderStatus == "1" ? "1" : "2"));
                    }
                }
            }
            if (raldalinUploadStockOutDetails == null || raldalinUploadStockOutDetails.Count == 0)
            {
                // If no type yields any lines, the push stops with code -3.
                throw new WMSException(-3, "未获取到单据明细信息，可能单据已被删除。");
            }


            //组成插入单据的参数
            QueryPageParam pageParam = new QueryPageParam
            {
                shopId = shopId,
                pageIndex = 1,
                pageSize = 10,
                cfg = raldalinConfig
            };


            //查询单据
            SetOwnerName(pageParam, erpBill, raldalinUploadStockOutDetails);
            // Owner names are set first, so the built orders carry the mapped names. Every
            // distinct type is passed, including types that were skipped for lack of config.
            var orders = GetUpOutOrder(db, pageParam, raldalinConfig.UpOrderBillConfig, erpBill, raldalinUploadStockOutDetails, orderTypes);

            // The ThirdOrderMD5 ext value is handed to PushOrder, and is an empty string when the
            // entry is missing or blank.
            var thirdOrderMD5 = raldalinConfig.ExtInfo.Find(x =>
                x.KeyWord == EnumIdentification.ThirdOrderMD5.ToString());

            string thirdOrderMD5Value = string.Empty;
            if (thirdOrderMD5 != null && !thirdOrderMD5.KeyValue.IsNullOrWhiteSpace())
            {
                thirdOrderMD5Value = thirdOrderMD5.KeyValue;
            }

            //插入数据中间表
            IUpOutOrder pass = SyncFactory.GetUpOutOrder("" + shopId);
            // PushOrder is given the IUpOutOrder that SyncFactory returns for this shop, not this
            // instance.
            SyncExtractUpOutStock upOutOrder = new SyncExtractUpOutStock(raldalinConfig);
            upOutOrder.PushOrder(raldalinConfig, db, pass, pageParam, orders, thirdOrderMD5Value);

            List<ResultPushOrder> resultPushOrders = new List<ResultPushOrder>();

            //不判断社区保存 ERP那边有重复的单号会不更新
            foreach (var param in paramUps)
            {
                // Each request entry is copied into a result and matched to a built order by ERP
                // number or order id.
                var result = param.Copy<ResultPushOrder>();
                var order = orders.Where(p => p.ErpOrderNo == param.erpBillNo || p.ErpOrderId == param.erpOrderId).FirstOrDefault();
                if (order != null)
                {
                    // IsSync 0 or 1 counts as success. Any other value is reported as a failure
                    // with the order's own message.
                    result.success = (order.IsSync == 0 || order.IsSync == 1);
                    result.dataVersion = order.DataVersion;
                    result.message = order.Message;
                }
                else
                {
                    // An entry with no built order fails with a message saying the bill was
                    // already pushed.
                    result.success = false;
                    result.dataVersion = "";
                    result.message = "单据已推送，请查询单据是否有更新，如已更新请忽略。";
                }

                resultPushOrders.Add(result);
            }

            return resultPushOrders;
        }
        #endregion

        #endregion
        /// <summary>
        /// 比对上载单据与ERP单据，返回有变化的单据
        /// </summary>
        public virtual List<ResultIsUpdate> GetIsUpdateErpBill(IDataBase db, int shopId, List<RaldalinUpOutOrder> raldalinUpOutOrders, List<EnumUpFilterCriteria> enumUpFilters)
        {
            // GetIsUpdateBill calls this. A null or empty result there makes every loaded record
            // be reported as a new bill.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 取ERP单据表头
        /// </summary>
        public virtual List<UploadOutStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpOutOrder> raldalinUpOutOrders)
        {
            // PushAgain calls this. A null or empty result there is read as deleted bills and
            // throws.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 取ERP单据明细
        /// </summary>
        public virtual List<RaldalinUploadStockOutDetail> GetErpBillDetail(IDataBase db, int shopId, List<string> orderIds, string orderType, string draft)
        {
            // PushAgain calls this once per configured type with distinct order ids, and draft is
            // "1" or "2" depending on the config's OrderStatus.
            throw new NotImplementedException();
        }
        public virtual string SynsDlyNdxBuyBill(IDataBase db, QueryOrderBillParam parm)
        {
            // SynsBuyPageList chooses this path whenever the upload sale bill type is anything
            // other than 1.
            throw new NotImplementedException();
        }
        public virtual string SynsBuyOrderBill(IDataBase db, QueryOrderBillParam parm)
        {
            // SynsBuyPageList chooses this path when the upload sale bill type converts to 1.
            throw new NotImplementedException();
        }
    }
}
