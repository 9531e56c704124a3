/*
 * Pulls inbound ERP documents that are due for upload, shapes them for the platform, and checks or
 * re-pushes documents already uploaded. GetToUpPageList runs a fixed pipeline: GetBillIndex pages
 * the headers, GetBillDetail loads lines per ERP order type, SetOwnerName rewrites owner names,
 * and GetUpInOrder assembles the upload orders. In this base class those hooks return null or
 * empty values, and several others throw NotImplementedException, so an ERP-specific subclass
 * supplies the actual queries. SetUplodOrder and SetOrderFromErp fill sender, warehouse, customer
 * and product fields from an ERP row, the ext config and the platform's stored original info.
 * IsUploadByBill and IsUploadByStock decide whether a document may be uploaded, while
 * GetIsUpdateBill and PushAgain compare already uploaded documents with fresh ERP data or resend
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract partial class IUpInOrder
    {
        /// <summary>
        /// 查询需要上载的单据
        /// </summary>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinUpInOrder>> GetToUpPageList(IDataBase db, QueryPageParam pageParam)
        {

            // The result starts as an empty page that keeps the caller's page size, so every early
            // return below yields zero rows and zero pages rather than null.
            PageResult<List<RaldalinUpInOrder>> result = new PageResult<List<RaldalinUpInOrder>>() { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };

            // Only bill configs that are enabled and have OrderType 1 take part. If the shop has
            // no bill configs at all, the null-conditional chain leaves listConfig null, and the
            // next line treats that the same as an empty list.
            List<RaldalinUpOrderBillConfig> listConfig = pageParam.cfg.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == 1)?.ToList();
            if (listConfig == null || listConfig.Count == 0) return result;

            int rowCount = 0;
            // GetBillIndex returns the page of headers and, through rowCount, the total match
            // count used for paging. The base version returns null, which ends the call here with
            // an empty page.
            List<UploadInStock> billIndexList = GetBillIndex(db, pageParam, out rowCount);
            if (billIndexList == null || billIndexList.Count == 0) return result;
            // Headers whose ERP order number contains "-delete", in any letter case, are dropped
            // before any lines are fetched. rowCount still holds the count reported by
            // GetBillIndex before this filter.
            billIndexList = billIndexList.Where(p => !p.ErpOrderNo.ToLower().Contains("-delete")).ToList();
            List<RaldalinUploadStockInDetail> detailsList = new List<RaldalinUploadStockInDetail>();
            // These are the distinct order types of the remaining headers, and lines are fetched
            // once per type. For example, a page holding two types makes two GetBillDetail calls.
            // The sequence is enumerated again when it is turned into a list for GetUpInOrder.
            IEnumerable<string> orderTypeList = billIndexList.Select(p => p.ErpOrderType).Distinct();

            foreach (var orderType in orderTypeList)
            {
                // AddRange does not accept null, so an override of GetBillDetail must return an
                // empty list for a type that has no lines.
                detailsList.AddRange(GetBillDetail(db, pageParam, listConfig, billIndexList, orderType));
            }
            // If no type yields any lines, there is nothing to upload, so the empty page is
            // returned even though headers were found.
            if (detailsList == null || detailsList.Count == 0) return result;

            // Owner names are rewritten on both headers and lines before assembly, so GetUpInOrder
            // works with the platform-side owner names.
            SetOwnerName(pageParam, billIndexList, detailsList);
            List<RaldalinUpInOrder> raldalinUpInOrders = GetUpInOrder(db, pageParam, listConfig, billIndexList, detailsList, orderTypeList.ToList());
            result.data = raldalinUpInOrders;
            result.rowCount = rowCount;
            // A page size of zero is treated as a single page holding every row. Otherwise
            // pageHelper computes the page count from the row count GetBillIndex reported.
            result.pageCount = result.pageSize == 0 ? 1 : pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }

        /// <summary>
        /// 上载时替换货主信息
        /// </summary>
        /// <param name="pageParam"></param>
        /// <param name="billIndexList"></param>
        /// <param name="detailsList"></param>
        public virtual void SetOwnerName(QueryPageParam pageParam, List<UploadInStock> billIndexList, List<RaldalinUploadStockInDetail> detailsList)
        {
            // Owner mapping needs two ext-config entries: the JSON list of relations and the
            // mapping mode. If either entry is missing or blank, the names stay as they were read
            // from the ERP.
            RaldalinExtConfig OwnerRelations = pageParam.cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.OwnerRelations.ToString());
            if (OwnerRelations == null || OwnerRelations.KeyValue.IsNullOrEmpty()) return;

            RaldalinExtConfig OwnerRelationsType = pageParam.cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.OwnerRelationsType.ToString());
            if (OwnerRelationsType == null || OwnerRelationsType.KeyValue.IsNullOrEmpty()) return;
            var ownerRelations = OwnerRelations.KeyValue.ParseFormJson<List<RaldalinOwnerRelations>>();
            // The mode string is converted with 0 as the fallback value. Any mode other than First
            // or Match reaches the default branch and changes nothing.
            var ownerRelationsType = OwnerRelationsType.KeyValue.ToEnum<EnumOwnerRelationsType>(0);
            switch (ownerRelationsType)
            {
                // In First mode the ERP owner is ignored, and the first relation's platform owner
                // name is written onto every header and every line.
                case EnumOwnerRelationsType.First:
                    foreach (var item in billIndexList)
                    {
                        item.RaldalinOFullName = ownerRelations[0].EcOwnerName;
                    }
                    foreach (var item in detailsList)
                    {
                        item.RaldalinOFullName = ownerRelations[0].EcOwnerName;
                    }
                    break;
                // In Match mode each record's current owner name, with null treated as empty, is
                // looked up among the relations' ERP names. A hit takes that relation's platform
                // name, and a miss falls back to the first relation. For example, relations
                // [{A→X}, {B→Y}] turn owner B into Y and owner C into X.
                case EnumOwnerRelationsType.Match:
                    foreach (var item in billIndexList)
                    {
                        var o = ownerRelations.Find(x => x.ErpOwnerName == (item.RaldalinOFullName ?? ""));
                        if (o != null)
                        {
                            item.RaldalinOFullName = o.EcOwnerName;
                        }
                        else
                        {
                            item.RaldalinOFullName = ownerRelations[0].EcOwnerName;
                        }
                    }
                    // Lines are mapped on their own owner name, independently of their header. A
                    // header and its lines can therefore end with different platform owners if
                    // their ERP owner names differ.
                    foreach (var item in detailsList)
                    {
                        var o = ownerRelations.Find(x => x.ErpOwnerName == (item.RaldalinOFullName ?? ""));
                        if (o != null)
                        {
                            item.RaldalinOFullName = o.EcOwnerName;
                        }
                        else
                        {
                            item.RaldalinOFullName = ownerRelations[0].EcOwnerName;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 查询符合的单据
        /// </summary>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual List<UploadInStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            // This base hook reports zero rows and returns null, which makes GetToUpPageList
            // return an empty page. A subclass overrides it with the real header query.
            rowCount = 0;
            return null;
        }

        /// <summary>
        /// 查询单据明细数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="listConfig"></param>
        /// <param name="billIndexList"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public virtual List<RaldalinUploadStockInDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, string orderType)
        {
            // This base hook returns null. Overrides return the lines for the given order type,
            // drawn from the supplied headers and configs.
            return null;
        }

        /// <summary>
        /// 组合订单
        /// </summary>
        /// <param name="pageParam"></param>
        /// <param name="listConfig"></param>
        /// <param name="detailsList"></param>
        /// <returns></returns>
        public virtual List<RaldalinUpInOrder> GetUpInOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, List<RaldalinUploadStockInDetail> detailsList, List<string> erpOrderType)
        {
            // This base hook returns null. Overrides combine headers and lines into upload orders,
            // and GetBllDetailIsUpdates and PushAgain reuse the same hook to rebuild orders for
            // comparison or resending.
            return null;
        }
        /// <summary>
        /// 同步销售开单列表  将erp销售开单单据信息同步到平台并返回同步单据下需要同步的数据
        /// </summary>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public string SynsBuyPageList(IDataBase db, QueryOrderBillParam param)
        {
            // The ext-config entry is read from the database through the DAL for the shop in the
            // parameter, rather than from a preloaded RaldalinConfig.
            RaldalinDal qdal = new RaldalinDal();
            //找是否开启销售开单生成销售采购
            RaldalinExtConfig crossBorderMailU = qdal.GetRaldalinExtConfig(db, param.ShopId, EnumIdentification.UploadSaleBillType.ToString());
            // Only the UploadSaleBillType value Purchase routes to SynsBuyOrderBill. A missing,
            // blank or unparseable value, or any other value, goes to SynsDlyNdxBuyBill.
            if (crossBorderMailU != null && !string.IsNullOrEmpty(crossBorderMailU.KeyValue) && crossBorderMailU.KeyValue.ToEnum<UploadSaleBillTypeEnum>(0) == UploadSaleBillTypeEnum.Purchase)
            {
                //销售开单生成销售采购
                return SynsBuyOrderBill(db, param);
            }
            else
            {
                // Both branches throw NotImplementedException in this base class, so a subclass
                // must override whichever path its shops use.
                return SynsDlyNdxBuyBill(db, param);
            }
           
        }

        /// <summary>
        /// 根据上传单据设置保存信息
        /// </summary>
        /// <param name="newOrder"></param>
        /// <param name="order"></param>
        public virtual void SetUplodOrder(RaldalinConfig cfg, UploadInStock order, RaldalinNewOrder newOrder, RaldalinUpOrderBillConfig billConfig, DataRow row)
        {
            // Sender defaults come from the ERP customer: its contact name if present, otherwise
            // its name, plus its phone and address. SetOrderFromErp may overwrite these when the
            // bill config has a condition.
            order.SenderName = order.ErpUserContacts.IsNullOrEmpty() ? order.ErpUserName : order.ErpUserContacts;
            order.SenderMobile = order.ErpUserTel;
            order.SenderDetailAddr = order.ErpUserAddress;
            if (billConfig != null && !billConfig.Condition.IsNullOrWhiteSpace())
            {
                // Condition holds JSON that is parsed into UpOrderSetup. UpOrderSetup names the
                // ERP row columns to read for contact data and lists the custom fields.
                UpOrderSetup upOrderSetup = billConfig.Condition.ParseFormJson<UpOrderSetup>();
                //补足手机号、省市信息
                SetOrderFromErp(order, upOrderSetup, row);
                //如果没找到联系信息 将订单的联系信息给上载
                if (order.SenderProvinceName.IsNullOrEmpty() || order.SenderProvinceName.IsNullOrEmpty() || order.SenderCityName.IsNullOrEmpty() || order.SenderDistrictName.IsNullOrEmpty() || order.SenderTownName.IsNullOrEmpty() || order.SenderDetailAddr.IsNullOrEmpty())
                {
                    // A null newOrder skips this fallback entirely, leaving the ERP-derived
                    // address as it is.
                    if (newOrder != null)
                    {
                        var RecordModel = newOrder.OriginalInfo.ParseFormJson<returnedOrderListResult>();
                        order.SenderProvinceName = RecordModel.SenderProvinceName.IsNullOrEmpty() ? order.SenderProvinceName : RecordModel.SenderProvinceName;
                        order.SenderCityName = RecordModel.SenderCityName.IsNullOrEmpty() ? order.SenderCityName : RecordModel.SenderCityName;
                        order.SenderDistrictName = RecordModel.SenderDistrictName.IsNullOrEmpty() ? order.SenderDistrictName : RecordModel.SenderDistrictName;
                        order.SenderTownName = RecordModel.SenderTownName.IsNullOrEmpty() ? order.SenderTownName : RecordModel.SenderTownName;
                        order.SenderDetailAddr = RecordModel.SenderDetailAddr.IsNullOrEmpty() ? order.SenderDetailAddr : RecordModel.SenderDetailAddr;
                    }
                }
            }

            // The warehouse, customer and product fallbacks depend on the ext config. With no ext
            // entries, the method stops after setting the sender fields.
            List<RaldalinExtConfig> exts = cfg.ExtInfo;
            //如果配置为空 退出方法
            if (exts == null || exts.Count == 0) return;

            //判断是否上载ERP编码仓库信息
            var WarehouseErpCode = IUpBillHelper.GetUploadBaseInfoConfig(exts, EnumIdentification.UpOrderWarehouse, UpOrderWarehouse.ErpCode.ToString());
            getWarehouseInfo(order, WarehouseErpCode);
            var OrderCustomerErpCode = IUpBillHelper.GetUploadBaseInfoConfig(exts, EnumIdentification.UpOrderCustomer, UpOrderCustomer.ErpCode.ToString());
            getCustomerInfo(order, OrderCustomerErpCode);
            var OrderProductErpCode = IUpBillHelper.GetUploadBaseInfoConfig(exts, EnumIdentification.UpOrderProduct, UpOrderProduct.ErpCode.ToString());
            // This line-level pass also copies the header's ERP order number onto every line,
            // whatever the flags are.
            getDetailWareHouseAndPtypeInfo(order, WarehouseErpCode, OrderProductErpCode);
        }
        //获取仓库信息
        private void getWarehouseInfo(UploadInStock order, bool WarehouseErpCode)
        {
            // When the flag is set and any of the platform warehouse id, number or name is blank,
            // the ERP warehouse code and name replace the number and name. The platform id itself
            // is left unchanged.
            if (!WarehouseErpCode) return;
            if (order.Warehouse_Id.IsNullOrEmpty() || order.Warehouse_No.IsNullOrEmpty() || order.Warehouse_Name.IsNullOrEmpty())
            {
                order.Warehouse_No = order.WarehouseNo;
                order.Warehouse_Name = order.WarehouseName;
            }
        }
        //获取客户信息

        private void getCustomerInfo(UploadInStock order, bool OrderCustomerErpCode)
        {
            // This follows the same rule for the customer: a blank platform id, number or name
            // makes the ERP customer code and name stand in, and the id is left unchanged.
            if (!OrderCustomerErpCode) return;
            if (order.User_Id.IsNullOrEmpty() || order.User_No.IsNullOrEmpty() || order.User_Name.IsNullOrEmpty())
            {
                order.User_No = order.ErpUserCode;
                order.User_Name = order.ErpUserName;
            }
        }
        //获取详细仓库信息和商品信息

        private void getDetailWareHouseAndPtypeInfo(UploadInStock order, bool WarehouseErpCode, bool OrderProductErpCode)
        {
            order.Detail.ForEach(p =>
            {
                // Each line is stamped with its header's ERP order number before any flag is
                // checked.
                p.ErpOrderNo = order.ErpOrderNo;
                if (WarehouseErpCode)
                {
                    if (p.Warehouse_Id.IsNullOrEmpty() || p.Warehouse_No.IsNullOrEmpty() || p.Warehouse_Name.IsNullOrEmpty())
                    {
                        // A line without its own ERP warehouse inherits the header's, and that
                        // value then becomes the line's platform warehouse number and name. For
                        // example, a line with an empty WarehouseNo under a header with
                        // WarehouseNo W01 ends with both WarehouseNo and Warehouse_No set to W01.
                        p.WarehouseNo = p.WarehouseNo.IsNullOrEmpty() ? order.WarehouseNo : p.WarehouseNo;
                        p.WarehouseName = p.WarehouseName.IsNullOrEmpty() ? order.WarehouseName : p.WarehouseName;
                        p.Warehouse_No = p.WarehouseNo;
                        p.Warehouse_Name = p.WarehouseName;
                    }
                }
                if (OrderProductErpCode)
                {
                    // The product fallback triggers if any of the four platform product fields is
                    // blank. It copies only the ERP product number and name, so the product and
                    // SKU ids stay blank.
                    if (p.Product_Id.IsNullOrEmpty() || p.ProductSku_Id.IsNullOrEmpty() || p.Product_No.IsNullOrEmpty() || p.Product_Name.IsNullOrEmpty())
                    {
                        p.Product_No = p.ErpProductNo;
                        p.Product_Name = p.ErpProductName;
                    }
                }
            }
            );
        }

        /// <summary>
        /// 收发货人取值
        /// </summary>
        /// <param name="order"></param>
        /// <param name="rptOrder"></param>
        public virtual void SetOrderFromErp(UploadInStock order, UpOrderSetup orderSetup, DataRow row)
        {
            // Without an ERP row, only the custom-field step at the end runs, and the sender and
            // address values set by the caller are left as they are.
            if (row != null)
            {
                // Each configured column is read from the row, and a blank column name in the
                // setup skips that read. MoveMode falls back to an empty string rather than null.
                if (!orderSetup.MoveMode.IsNullOrWhiteSpace())
                {
                    order.MoveMode = row[orderSetup.MoveMode].ToString();
                }
                order.MoveMode = order.MoveMode.IsNullOrWhiteSpace() ? "" : order.MoveMode;
                if (!orderSetup.ContactsName.IsNullOrWhiteSpace())
                {
                    order.SenderName = row[orderSetup.ContactsName].ToString();
                }
                // A blank sender name from the row falls back to the same
                // contact-then-customer-name rule that SetUplodOrder applies.
                order.SenderName = order.SenderName.IsNullOrWhiteSpace() ? (order.ErpUserContacts.IsNullOrEmpty() ? order.ErpUserName : order.ErpUserContacts) : order.SenderName;
                if (!orderSetup.ContactsMobile.IsNullOrWhiteSpace())
                {
                    order.SenderMobile = row[orderSetup.ContactsMobile].ToString();
                }
                // A blank mobile number from the row falls back to the ERP customer's phone.
                order.SenderMobile = order.SenderMobile.IsNullOrWhiteSpace() ? order.ErpUserTel : order.SenderMobile;
                string address = "";
                if (!orderSetup.ContactsAdd.IsNullOrWhiteSpace())
                {
                    address = row[orderSetup.ContactsAdd].ToString();
                }
                // The address comes from the configured row column, or else from the ERP customer
                // address. If both are blank, the address fields set earlier are kept.
                address = address.IsNullOrWhiteSpace() ? order.ErpUserAddress : address;
                if (!address.IsNullOrWhiteSpace())
                {
                    // The full address is stored as SenderDetailAddr first, so it remains in place
                    // when the parsed result has too few parts to split.
                    order.SenderDetailAddr = address.Copy<string>();
                    address = address.AddressResolution();//解析长地址段
                    // The AddressResolution output is split on '|'. Five or more parts give
                    // province, city, district, town and detail. Exactly four parts give province,
                    // city, district and detail, with the town untouched. Three or fewer parts
                    // leave only the unsplit address. For example, "P|C|D|T|Rest" sets the town to
                    // T and the detail to Rest.
                    string[] add = address.Split('|');
                    if (add.Length > 3)
                    {
                        order.SenderProvinceName = add[0];
                        order.SenderCityName = add[1];
                        order.SenderDistrictName = add[2];
                        if (add.Length > 4)
                        {
                            order.SenderTownName = add[3];
                            order.SenderDetailAddr = add[4];
                        }
                        else
                        {
                            order.SenderDetailAddr = add[3];
                        }
                    }
                }

            }

            //赋值扩展字段
            var configDic = orderSetup.WMSCustomFields;
            // Whenever the setup lists any custom fields, the order's dictionary is replaced with
            // a new one. With no configured fields, the existing dictionary is kept.
            if (configDic != null && configDic.Count > 0)
            {
                order.WMSCustomFields = new Dictionary<string, string>();
                foreach (var item in configDic)
                {
                    // The values Explain and Comment are special names rather than columns. They
                    // pull text from the order itself through GetErpRemarkOrExplain, and the field
                    // is added only when that text is non-empty.
                    if (item.Value == "Explain" || item.Value == "Comment")
                    {
                        string fieldValue = GetErpRemarkOrExplain(item.Value, order);
                        if (!fieldValue.IsNullOrEmpty())
                        {
                            order.WMSCustomFields.Add(item.Key, fieldValue);
                        }
                    }
                    else if (!order.WMSCustomFields.ContainsKey(item.Key) && !item.Value.IsNullOrWhiteSpace() && row != null && row.Table.Columns.Contains(item.Value))
                    {
                        order.WMSCustomFields.Add(item.Key, row[item.Value].ToString());
                    }
                }
            }
        }



        /// <summary>
        /// 获取备注或摘要值
        /// </summary>
        /// <param name="fieldValue"></param>
        /// <param name="uploadInStock"></param>
        /// <returns></returns>
        public virtual string GetErpRemarkOrExplain(string fieldValue, UploadInStock uploadOutStock)
        {
            // Explain returns the order's Comment and Comment returns its Remark. A null, empty or
            // any other name gives an empty string.
            if (fieldValue.IsNullOrEmpty()) return string.Empty;
            if (fieldValue == "Explain") return uploadOutStock.Comment;
            if (fieldValue == "Comment") return uploadOutStock.Remark;
            return string.Empty;
        }

        /// <summary>
        /// 收发货人取值
        /// </summary>
        /// <param name="order"></param>
        /// <param name="rptOrder"></param>
        public virtual void SetOrderFromEc(UploadInStock order, string originalInfo)
        {
            // Unlike SetOrderFromErp, this overwrites every sender field from the platform's
            // stored JSON, even with null or empty values, and has no fallback to ERP data.
            returnedOrderListResult rptOrder = originalInfo.ParseFormJson<returnedOrderListResult>();
            order.MoveMode = rptOrder.MoveMode;
            order.SenderProvinceName = rptOrder.SenderProvinceName;
            order.SenderCityName = rptOrder.SenderCityName;
            order.SenderDistrictName = rptOrder.SenderDistrictName;
            order.SenderTownName = rptOrder.SenderTownName;
            order.SenderDetailAddr = rptOrder.SenderDetailAddr;
            order.SenderName = rptOrder.SenderName;
            order.SenderMobile = rptOrder.SenderMobile;
            order.SenderTel = rptOrder.SenderTel;
        }

        /// <summary>
        /// 根据单据上载过滤条件判断是否允许该单据上载
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="inStock"></param>
        /// <returns></returns>
        public virtual bool IsUploadByBill(IWMS wms, RaldalinConfig cfg, UploadInStock inStock, string upAllowWarehouse, out string message)
        {
            message = string.Empty;
            // The bill rules come from the first enabled inbound config (OrderType 1) whose
            // OrderCode equals the document's ERP order type. With no such config, only the
            // warehouse check applies.
            RaldalinUpOrderBillConfig billConfig = cfg.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == 1 && p.OrderCode == inStock.ErpOrderType).FirstOrDefault();
            if (billConfig != null)
            {
                UpOrderSetup upOrderSetup = billConfig.Condition.ParseFormJson<UpOrderSetup>();
                // BillCode is a string map, and the rule is active only when it has IsCheck true
                // plus both Type and Value. Type 1 requires the ERP order number to contain Value,
                // and type 2 forbids it. For example, Type 2 with Value TEST rejects order TEST001
                // and accepts PO001.
                if (upOrderSetup?.BillCode != null && upOrderSetup.BillCode.Count > 0 && upOrderSetup.BillCode.ContainsKey("IsCheck") && upOrderSetup.BillCode["IsCheck"].ToBoolean(false) && upOrderSetup.BillCode.ContainsKey("Type") && upOrderSetup.BillCode.ContainsKey("Value"))
                {
                    if (upOrderSetup.BillCode["Type"] == "1" && !inStock.ErpOrderNo.Contains(upOrderSetup.BillCode["Value"]))
                    {
                        message = "单据编号不包含【" + upOrderSetup.BillCode["Value"] + "】,不能上载";
                        return false;
                    }
                    if (upOrderSetup.BillCode["Type"] == "2" && inStock.ErpOrderNo.Contains(upOrderSetup.BillCode["Value"]))
                    {
                        message = "单据编号包含【" + upOrderSetup.BillCode["Value"] + "】,不能上载";
                        return false;
                    }
                }
                // The remark rule works the same way against the document's Remark text. It is
                // reached only after the number rule has passed.
                if (upOrderSetup?.BillRemark != null && upOrderSetup.BillRemark.Count > 0 && upOrderSetup.BillRemark.ContainsKey("IsCheck") && upOrderSetup.BillRemark["IsCheck"].ToBoolean(false) && upOrderSetup.BillRemark.ContainsKey("Type") && upOrderSetup.BillRemark.ContainsKey("Value"))
                {
                    if (upOrderSetup.BillRemark["Type"] == "1" && !inStock.Remark.Contains(upOrderSetup.BillRemark["Value"]))
                    {
                        message = "单据备注不包含【" + upOrderSetup.BillRemark["Value"] + "】,不能上载";
                        return false;
                    }
                    if (upOrderSetup.BillRemark["Type"] == "2" && inStock.Remark.Contains(upOrderSetup.BillRemark["Value"]))
                    {
                        message = "单据备注包含【" + upOrderSetup.BillRemark["Value"] + "】,不能上载";
                        return false;
                    }
                }
            }
            // An empty allowed-warehouse setting means there is no warehouse restriction.
            if (upAllowWarehouse.IsNullOrEmpty())
            {
                return true;
            }
            // The allowed setting is a list of comma-separated ids, compared exactly and without
            // trimming. A blank warehouse id on the header or a line is let through. A non-blank
            // id that is not in the list rejects the whole document, and the message names the
            // first offending line. For example, the setting "W1,W2" rejects a line in W3 but
            // accepts one in W2.
            List<string> upWarehouseIds = upAllowWarehouse.Split(',').ToList();
            if (!upWarehouseIds.Where(p => p == inStock.WarehouseId).Any() && !inStock.WarehouseId.IsNullOrWhiteSpace())
            {
                message = "单据仓库:" + inStock.WarehouseName + ",不允许上载";
                return false;
            }
            foreach (var item in inStock.Detail)
            {
                if (!upWarehouseIds.Where(p => p == item.WarehouseId).Any() && !item.WarehouseId.IsNullOrWhiteSpace())
                {
                    message = "商品:[" + item.ErpProductName + "] 属于:[" + item.WarehouseName + "],不允许上载";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 根据入库单是否允许上载
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="inStock"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual bool IsUploadByStock(string upAllowWarehouse, UploadInStock intStock, out string message)
        {
            // This applies the same warehouse gate as the end of IsUploadByBill, without the
            // bill-number and remark rules.
            message = "";
            if (upAllowWarehouse.IsNullOrEmpty())
            {
                return true;
            }
            List<string> upWarehouseIds = upAllowWarehouse.Split(',').ToList();
            if (!upWarehouseIds.Where(p => p == intStock.WarehouseId).Any() && !intStock.WarehouseId.IsNullOrWhiteSpace())
            {
                message = "单据仓库:" + intStock.WarehouseName + ",不允许上载";
                return false;
            }
            foreach (var item in intStock.Detail)
            {
                if (!upWarehouseIds.Where(p => p == item.WarehouseId).Any() && !item.WarehouseId.IsNullOrWhiteSpace())
                {
                    message = "商品:[" + item.ErpProductName + "] 属于:[" + item.WarehouseName + "],不允许上载";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 获取打回单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        [Obsolete("此类已废弃 使用新的调用存储过程方法")]
        public virtual PageResult<List<RaldalinUpInOrder>> GetCancelBill(IDataBase db, QueryPageParam param)
        {
            PageResult<List<RaldalinUpInOrder>> result = new PageResult<List<RaldalinUpInOrder>>() { pageSize = param.pageSize, pageCount = 0, rowCount = 0 };
            RaldalinUpInOrderDal dal = new RaldalinUpInOrderDal();

            // The method starts from the DAL's page of successfully uploaded orders. If that page
            // is null or reports zero rows, it returns the empty page.
            PageResult<List<RaldalinUpInOrder>> orderList = dal.GetSuccessList(db, param);
            if (orderList == null || (orderList.rowCount == 0)) { return result; }
            //过滤掉已确认的单据
            orderList.data.RemoveAll(p => p.ErpOrderType == 30.ToString());
            //已阴冲退货单
            List<RaldalinUpInOrder> hasRedData = GetErpBillNo(db, orderList.data);
            //过滤已做负冲单据
            for (int i = orderList.data.Count - 1; i > -1; i--)
            {
                // The loop walks backwards so that RemoveAt does not shift the indexes still to be
                // visited. An order is dropped when GetErpBillNo returned a record with the same
                // number and type. The rowCount and pageCount copied below are the DAL's values
                // from before these removals.
                if (hasRedData.Where(p => p.ErpOrderNo == orderList.data[i].ErpOrderNo && p.ErpOrderType == orderList.data[i].ErpOrderType).FirstOrDefault() != null)
                {
                    orderList.data.RemoveAt(i);
                }
            }
            result.data = orderList.data;
            result.pageCount = orderList.pageCount;
            result.rowCount = orderList.rowCount;
            return result;
        }

        /// <summary>
        /// 根据单据获取已发负冲单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public virtual List<RaldalinUpInOrder> GetErpBillNo(IDataBase db, List<RaldalinUpInOrder> list)
        {
            List<RaldalinUpInOrder> result = new List<RaldalinUpInOrder>();
            // The table starts empty, so the Merge and row checks below still work when there are
            // no type-150 orders.
            DataTable table = new DataTable();
            RaldalinUpInOrder model = null;

            //获取ERP负冲单据数量
            List<RaldalinUpInOrder> hasParmList = list.Where(p => p.ErpOrderType == 150.ToString()).ToList();//mars=150 采购退货 先根据单据类型查询
            if (hasParmList != null && hasParmList.Count > 0)
            {
                //根据订单类型不同 查询不同表数据 先查询销售出库的信息 再查询其他出库的信息 避免 销售出库与其他出库存在排重是产生类型混乱的问题
                List<string> hasParm = hasParmList.Select(p => p.ErpOrderNo).Distinct().ToList();
                // Type-150 numbers are queried with orderType 150, and all other numbers with 0.
                // The two GetErpBill results are combined into one table.
                table = GetErpBill(db, hasParm, 150);
            }

            //获取其他单据
            List<string> otherParm = new List<string>();
            hasParmList = list.Where(p => p.ErpOrderType != 150.ToString()).ToList();//mars=150 采购退货
            if (hasParmList != null && hasParmList.Count > 0)
            {
                otherParm.AddRange(hasParmList.Select(p => p.ErpOrderNo).Distinct().ToList());
            }

            if (otherParm.Count > 0)
            {
                DataTable othertable = GetErpBill(db, otherParm, 0);
                // Merge appends the second result's rows. If the first table has no columns yet,
                // Merge also brings in the second table's schema.
                if (othertable != null && othertable.Rows.Count > 0) { table.Merge(othertable); }
            }
            //注:负冲单据中 只要单据编码查询出数量大于0的单据 全部为已推送负冲单据
            if (table != null && table.Rows.Count > 0)
            {
                DataRow[] rows = table.Select();
                foreach (DataRow row in rows)
                {
                    // Each returned row is matched, through its Number column, to the first input
                    // order with that ERP number, regardless of type. A number that appears in
                    // several rows adds the same order several times.
                    model = list.FirstOrDefault(p => p.ErpOrderNo == row["Number"].ToString()); //是销售退货存在bug 但是逻辑不能改 只能控制sql 负冲单据只能存销售出库退货
                    if (model != null) { result.Add(model); }
                }
            }
            return result;
        }

        /// <summary>
        /// 阴冲后 查询单据对应退货情况
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public virtual DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            // This base hook returns an empty table, so GetErpBillNo finds no matches unless a
            // subclass runs the ERP query for the given numbers and type.
            return new DataTable();
        }


        /// <summary>
        /// 推送负冲回退货销售降本
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="bgeinTime"></param>
        /// <param name="erpBillCode"></param>
        /// <returns></returns>

        public virtual List<RaldalinUpInOrder> GetCancelBill(IDataBase db, int shopId, DateTime bgeinTime, string erpBillCode = "", string upOrderType = "")
        {
            // The call goes straight to the DAL, with empty erpBillCode and upOrderType passed
            // through unchanged.
            return new RaldalinUpInOrderDal().GetCancelBill(db, shopId, bgeinTime, erpBillCode, upOrderType);
        }



        /// <summary>
        /// 16 订阅推送汇总概要信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual DataTable GetOverviewInfo(IDataBase db, int shopId)
        {
            // FactoryQCTDB picks the DAL by shop id.
            var dal = FactoryQCTDB.GetRaldalinUpInOrderDal(shopId);
            return dal.GetOverviewInfo(db, shopId);
        }

        /// <summary> 
        /// 17 订阅单据状态变化信息
        /// </summary>
        /// <returns> </returns>
        public virtual List<ResultIsUpdate> GetIsUpdateBill(IDataBase db, int shopId, List<ParamUpIsUpdate> paramUps, List<string> filterData)
        {
            // An empty request returns null rather than an empty list.
            if (paramUps == null || paramUps.Count == 0) return null;
            // Three incoming type codes are rewritten before the DAL lookup: OrherOut becomes
            // BorrowStockOut, MarchineryOut becomes SalesRejection, and Lllegal_Prodution_Rejected
            // becomes Lllegal_Prodution_CK. The caller's parameter objects are changed in place.
            paramUps.ForEach(x =>
            {
                if (x.orderTypeCode == EnumUpOrderType.OrherOut.ToString())
                {
                    x.orderTypeCode = EnumUpOrderType.BorrowStockOut.ToString();
                }
                else if (x.orderTypeCode == EnumUpOrderType.MarchineryOut.ToString())
                {
                    x.orderTypeCode = EnumUpOrderType.SalesRejection.ToString();
                }
                else if (x.orderTypeCode == EnumUpOrderType.Lllegal_Prodution_Rejected.ToString())
                {
                    x.orderTypeCode = EnumUpOrderType.Lllegal_Prodution_CK.ToString();
                }
            }
            );
            List<RaldalinUpInOrder> raldalinUpInOrders = FactoryQCTDB.GetRaldalinUpInOrderDal(shopId).GetSuccessList(db, shopId, paramUps);
            List<ResultIsUpdate> resultIsUpdates = new List<ResultIsUpdate>();
            // Finding none of the requested uploads raises error -3 rather than returning an empty
            // result.
            if (raldalinUpInOrders == null || raldalinUpInOrders.Count == 0) throw new WMSException(-3, "获取上载单据信息出错");
            List<EnumUpFilterCriteria> enumUpFilters = new List<EnumUpFilterCriteria>();
            if (filterData != null && filterData.Count > 0)
            {
                foreach (string s in filterData)
                {
                    // Each filter name is parsed into EnumUpFilterCriteria, and an unrecognised
                    // name becomes the enum's default value.
                    enumUpFilters.Add(s.ToEnum<EnumUpFilterCriteria>(default(EnumUpFilterCriteria)));
                }
            }
            // ErpOrderId is cleared on every loaded record, so GetIsUpdateErpBill receives all
            // records with an empty order id.
            foreach (RaldalinUpInOrder item in raldalinUpInOrders)
            {
                //保留字段 后续手机号上载 获取最新数据使用
                item.ErpOrderId = "";
            }

            //解析结果
            resultIsUpdates = GetIsUpdateErpBill(db, shopId, raldalinUpInOrders, enumUpFilters);
            // When the comparison returns nothing, every looked-up record is reported as NoChange
            // with its stored data version, so the caller gets one entry per record found.
            if (resultIsUpdates == null || resultIsUpdates.Count == 0)
            {
                resultIsUpdates = new List<ResultIsUpdate>();
                foreach (RaldalinUpInOrder item in raldalinUpInOrders)
                {
                    ResultIsUpdate add = new ResultIsUpdate();
                    add.thirdOrderNo = item.ThirdOrderNo;
                    add.erpBillNo = item.ErpOrderNo;
                    add.orderTypeCode = item.ErpOrderType;
                    add.dataVersion = item.DataVersion;
                    add.orderChanged = EnumErpOrderStatus.NoChange.ToString();
                    resultIsUpdates.Add(add);
                }
            }
            return resultIsUpdates;
        }


        /// <summary>
        /// 第17个接口 订阅单据状态变化信息 获取需要对比的单依赖配置文件、传入参数
        /// </summary>
        /// <param name="resultIsUpdates"></param>
        /// <param name="raldalinUpInOrders"></param>
        /// <param name="selectBill"></param>
        /// <param name="enumUpFilters"></param>
        /// <returns></returns>
        public virtual List<UploadInStock> GetBllIndexIsUpdates(List<ResultIsUpdate> resultIsUpdates, List<RaldalinUpInOrder> raldalinUpInOrders, List<UploadInStock> selectBill, List<EnumUpFilterCriteria> enumUpFilters)
        {
            // One ResultIsUpdate per uploaded record is added to the caller's list. The method
            // returns only the fresh ERP headers whose status stays HasUpdate, and
            // GetBllDetailIsUpdates then compares those line by line.
            List<UploadInStock> defaultList = new List<UploadInStock>();
            foreach (RaldalinUpInOrder item in raldalinUpInOrders)
            {
                ResultIsUpdate add = new ResultIsUpdate();
                add.thirdOrderNo = item.ThirdOrderNo;
                add.erpBillNo = item.ErpOrderNo;
                add.orderTypeCode = item.ErpOrderType;
                add.dataVersion = item.DataVersion;
                add.orderChanged = EnumErpOrderStatus.HasUpdate.ToString();
                // The fresh header is found by ERP order number. No match is reported as
                // HasDeleted, and the record gets no further checks.
                UploadInStock upload = selectBill.Where(p => p.ErpOrderNo == item.ErpOrderNo).FirstOrDefault();
                if (upload == null)
                {
                    add.orderChanged = EnumErpOrderStatus.HasDeleted.ToString();
                    resultIsUpdates.Add(add);
                    continue;
                }
                // Status order matters here. HasUpdate is the starting value, a state other than
                // "F" turns it into OrderInvalid, and any failing header filter then overwrites
                // that with Filter. For example, state "D" with a changed warehouse under the
                // WarehouseNo filter ends as Filter.
                if (upload.ErpOrderState != "F") { add.orderChanged = EnumErpOrderStatus.OrderInvalid.ToString(); }
                // The stored OriginalInfo JSON is parsed back into a header, which the configured
                // filters compare field by field with the fresh ERP header.
                UploadInStock erp = item.OriginalInfo.ParseFormJson<UploadInStock>();
                if (enumUpFilters != null && enumUpFilters.Count > 0)
                {
                    if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.WarehouseNo).Any() && erp.WarehouseNo != upload.WarehouseNo)
                    {
                        add.orderChanged = EnumErpOrderStatus.Filter.ToString();
                    }
                    if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.ErpUserCode).Any() && erp.ErpUserCode != upload.ErpUserCode)
                    {
                        add.orderChanged = EnumErpOrderStatus.Filter.ToString();
                    }

                    if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.OrderTaxTotal).Any() && erp.OrderTaxTotal != upload.OrderTaxTotal)
                    {
                        add.orderChanged = EnumErpOrderStatus.Filter.ToString();
                    }
                }
                // Only records still marked HasUpdate go on to the detail comparison.
                // OrderInvalid, Filter and HasDeleted entries are final.
                if (add.orderChanged == EnumErpOrderStatus.HasUpdate.ToString()) defaultList.Add(upload);

                resultIsUpdates.Add(add);
            }

            return defaultList;
        }

        /// <summary>
        /// 第17个接口 订阅单据状态变化信息 获取单据需要对比的明细数据依赖配置文件中的数据
        /// </summary>
        /// <param name="resultIsUpdates"></param>
        /// <param name="raldalinUpInOrders"></param>
        /// <param name="defaultList"></param>
        /// <param name="detailsList"></param>
        /// <param name="enumUpFilters"></param>
        public virtual void GetBllDetailIsUpdates(List<ResultIsUpdate> resultIsUpdates, List<RaldalinUpInOrder> raldalinUpInOrders, List<UploadInStock> defaultList, List<RaldalinUploadStockInDetail> detailsList, List<EnumUpFilterCriteria> enumUpFilters)
        {
            // The shop, its database and its config are all taken from the first header, so every
            // header in defaultList is treated as belonging to that shop.
            int shopId = defaultList[0].ShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal ds = new RaldalinDal();
            RaldalinConfig cfg = ds.GetRaldalinConfig(db, shopId.ToString());
            foreach (var item in defaultList)
            {
                // Fresh lines are matched to a header by ERP order id and type. A header with no
                // lines aborts the whole call with error -3.
                List<RaldalinUploadStockInDetail> listDetail = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType).ToList();
                if (listDetail == null || listDetail.Any() == false) throw new WMSException(-3, "[" + item.ErpOrderNo + "]单据未找到明细数据");
                item.Detail = new List<RaldalinUploadStockInDetail>();
                item.Detail.AddRange(listDetail);
                // The stored upload record and this header's result entry are both looked up by
                // ERP order number. The entry is the object created in GetBllIndexIsUpdates and is
                // changed in place.
                RaldalinUpInOrder model = raldalinUpInOrders.Where(p => p.ErpOrderNo == item.ErpOrderNo).FirstOrDefault();
                UploadInStock old = model.OriginalInfo.ParseFormJson<UploadInStock>();
                ResultIsUpdate up = resultIsUpdates.Where(p => p.erpBillNo == item.ErpOrderNo).FirstOrDefault();
                // With no filters, the order is rebuilt through GetUpInOrder, and the MD5 of its
                // OriginalInfo is compared with the stored DataVersion. A difference marks the
                // entry Filter and records the new hash, while matching hashes leave it HasUpdate.
                if (enumUpFilters == null || enumUpFilters.Count == 0)
                {
                    List<RaldalinUpInOrder> list = GetUpInOrder(db, new QueryPageParam() { shopId = old.ShopId, pageIndex = 1, pageSize = 10, cfg = cfg }, cfg.UpOrderBillConfig, new List<UploadInStock>() { item }, item.Detail, new List<string>() { item.ErpOrderType });
                    if (list == null || list.Count == 0)
                    {
                        throw new WMSException(-3, "获取[" + item.ErpOrderNo + "]单据数据错误");
                    }
                    else
                    {
                        string md5 = SignHelper.GetMD5(list[0].OriginalInfo);
                        if (md5 != model.DataVersion)
                        {
                            up.orderChanged = EnumErpOrderStatus.Filter.ToString();
                            up.dataVersion = md5;
                        }
                    }
                }
                else if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.Detail).Any() && item.Detail.Count != old.Detail.Count)
                {
                    // With the Detail filter, a change in line count alone marks Filter, and the
                    // per-line checks are skipped.
                    up.orderChanged = EnumErpOrderStatus.Filter.ToString();
                }
                else
                {
                    // Otherwise each fresh line is paired with the stored line that has the same
                    // detail id and product id. An unpaired line marks Filter, and a paired one is
                    // checked by FilterDetail.
                    foreach (var detail in item.Detail)
                    {
                        RaldalinUploadStockInDetail qd = old.Detail.Where(p => p.ErpDetailId == detail.ErpDetailId && p.ErpProductId == detail.ErpProductId).FirstOrDefault();
                        if (qd == null)
                        {
                            up.orderChanged = EnumErpOrderStatus.Filter.ToString();
                        }
                        else
                        {
                            FilterDetail(up, detail, qd, enumUpFilters);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Criteria are checked in a fixed order, stopping at the first one that is configured and
        /// differs. The method only ever sets Filter and never clears it, so a Filter set by an
        /// earlier line of the same order stays.
        /// </summary>
        public void FilterDetail(ResultIsUpdate isUpdate, RaldalinUploadStockInDetail newDetail, RaldalinUploadStockInDetail oldDetail, List<EnumUpFilterCriteria> enumUpFilters)
        {
            if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.Qty).Any() && newDetail.Qty != oldDetail.Qty)
            {
                isUpdate.orderChanged = EnumErpOrderStatus.Filter.ToString();
            }
            else if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.TaxTotal).Any() && newDetail.TaxTotal != oldDetail.TaxTotal)
            {
                isUpdate.orderChanged = EnumErpOrderStatus.Filter.ToString();
            }
            else if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.DetailWarehouseNo).Any() && newDetail.WarehouseNo != oldDetail.WarehouseNo)
            {
                isUpdate.orderChanged = EnumErpOrderStatus.Filter.ToString();
            }
            else if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.SaleUnitName).Any() && newDetail.SaleUnitName != oldDetail.SaleUnitName)
            {
                isUpdate.orderChanged = EnumErpOrderStatus.Filter.ToString();
            }
            else if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.ProductType).Any() && newDetail.ProductType != oldDetail.ProductType)
            {
                isUpdate.orderChanged = EnumErpOrderStatus.Filter.ToString();
            }
            else if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.BatchInfo).Any())
            {
                // Batch info counts as changed when the batch number, manufacture date or validity
                // date differs.
                if (newDetail.BatchNumber != oldDetail.BatchNumber || newDetail.ManufactureDate != oldDetail.ManufactureDate || newDetail.ValidityDate != oldDetail.ValidityDate)
                {
                    isUpdate.orderChanged = EnumErpOrderStatus.Filter.ToString();
                }
            }
            return;
        }

        /// <summary>
        /// 第18个接口 重新推送ERP缺失单据资料 处理推送
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="paramUps"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public virtual List<ResultPushOrder> PushAgain(IDataBase db, int shopId, List<ParamUpIsUpdate> paramUps, RaldalinConfig raldalinConfig)
        {
            // As in GetIsUpdateBill, an empty request returns null.
            if (paramUps == null || paramUps.Count == 0)
            {
                return null;
            }
            // Each request becomes a lookup record holding only number, id and type, with a null
            // number or id turned into an empty string.
            List<RaldalinUpInOrder> thereOrders = new List<RaldalinUpInOrder>();
            foreach (ParamUpIsUpdate item in paramUps)
            {
                RaldalinUpInOrder thereOrder = new RaldalinUpInOrder();
                thereOrder.ErpOrderNo = item.erpBillNo ?? "";
                thereOrder.ErpOrderId = item.erpOrderId ?? "";
                // The same type remapping as in GetIsUpdateBill.
                if (item.orderTypeCode == EnumUpOrderType.OrherOut.ToString())
                {
                    thereOrder.ErpOrderType = EnumUpOrderType.BorrowStockOut.ToString();
                }
                else if (item.orderTypeCode == EnumUpOrderType.MarchineryOut.ToString())
                {
                    thereOrder.ErpOrderType = EnumUpOrderType.SalesRejection.ToString();
                }
                else if (item.orderTypeCode == EnumUpOrderType.Lllegal_Prodution_Rejected.ToString())
                {
                    thereOrder.ErpOrderType = EnumUpOrderType.Lllegal_Prodution_CK.ToString();
                }
                else
                {
                    thereOrder.ErpOrderType = item.orderTypeCode;
                }
                thereOrders.Add(thereOrder);
            }
            // GetErpBillIndex is a subclass hook. If it finds no headers, the call fails with
            // error -3 before anything is pushed.
            List<UploadInStock> defaultList = GetErpBillIndex(db, shopId, thereOrders);
            if (defaultList == null || defaultList.Count == 0) throw new WMSException(-3, "未获取到单据信息，请查询第三方单据状态，可能已被删除、红冲或记账。");
            List<RaldalinUploadStockInDetail> detailsList = new List<RaldalinUploadStockInDetail>();
            List<string> orderType = defaultList.Select(p => p.ErpOrderType).Distinct().ToList();
            foreach (string item in orderType)
            {
                // Lines are loaded only for types that have an enabled inbound bill config. A type
                // without one contributes no lines, and if that leaves no lines at all, the call
                // fails with error -3.
                RaldalinUpOrderBillConfig listConfig = raldalinConfig.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == 1 && p.OrderCode == item).FirstOrDefault();
                if (listConfig != null)
                {
                    List<string> idList = defaultList.Where(p => p.ErpOrderType == item)?.Select(p => p.ErpOrderId).Distinct().ToList();
                    if (idList != null && idList.Count() > 0)
                    {
                        // The draft argument is "1" when the config's OrderStatus is "1", and "2"
                        // for any other value, including null.
                        detailsList.AddRange(GetErpBillDetail(db, shopId, idList, item, listConfig.OrderStatus == "1" ? "1" : "2"));
                    }
                }
            }
            if (detailsList == null || detailsList.Count == 0) throw new WMSException(-3, "未获取到单据明细信息，可能单据已被删除。");
            // This one-page parameter with page size 10 carries the shop and config through
            // SetOwnerName, GetUpInOrder and the push.
            QueryPageParam pageParam = new QueryPageParam() { shopId = shopId, pageIndex = 1, pageSize = 10, cfg = raldalinConfig };
            SetOwnerName(pageParam, defaultList, detailsList);
            List<RaldalinUpInOrder> orders = GetUpInOrder(db, pageParam, raldalinConfig.UpOrderBillConfig, defaultList, detailsList, orderType);
            // The SwitchSpecialChar ext setting, or an empty string when it is missing or blank,
            // is handed to the push as its config string.
            RaldalinExtConfig switchConfig = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.SwitchSpecialChar.ToString());
            string config = string.Empty;
            if (switchConfig != null && !switchConfig.KeyValue.IsNullOrWhiteSpace())
            {
                config = switchConfig.KeyValue;
            }
            // The push is given the IUpInOrder instance that SyncFactory returns for the shop,
            // along with the orders built by this instance.
            IUpInOrder up = SyncFactory.GetUpInOrder(shopId.ToString());
            // After PushOrder returns, the loop below reads IsSync, DataVersion and Message from
            // these same order objects.
            new SyncExtractUpInStock(raldalinConfig).PushOrder(raldalinConfig, db, up, pageParam, orders, config);
            List<ResultPushOrder> pushOrders = new List<ResultPushOrder>(); ;
            foreach (ParamUpIsUpdate param in paramUps)
            {
                ResultPushOrder add = param.Copy<ResultPushOrder>();
                // Each request is matched to a built order first by ERP number together with the
                // third-party number, and then by ERP order id alone.
                RaldalinUpInOrder have = orders.Where(p => p.ErpOrderNo == param.erpBillNo && p.ThirdOrderNo == param.thirdOrderNo).FirstOrDefault();
                if (have == null)
                {
                    have = orders.Where(p => p.ErpOrderId == param.erpOrderId).FirstOrDefault();
                }

                if (have != null)
                {
                    //IsSync 0未推送 1推送成功 2推送失败 3重复推送
                    add.success = have.IsSync == 0 || have.IsSync == 1 ? true : false;
                    add.dataVersion = have.DataVersion;
                    add.message = have.Message;
                }
                else
                {
                    // A request with no matching built order is reported as failed, with an empty
                    // data version.
                    add.success = false;
                    add.dataVersion = "";
                    add.message = "单据已推送,请查询单据是否有更新，如已更新请忽略。";
                }
                pushOrders.Add(add);
            }
            return pushOrders;
        }

        #region 消息写入日志

        /// <summary>
        /// 消息写入日志
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cfg"></param>
        /// <param name="ex"></param>
        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            // Each call writes one log entry captioned with the shop id, and adds the exception
            // trace when an exception is given.
            ILog log = LogHelper.GetLogger();
            log.Caption = "消费信息 shop:" + cfg.shopID;
            log.Content.AppendNewLine(msg);
            if (ex != null) { log.WriteTraceLog(ex); }
            log.WriteLog(LogType.log);
        }

        #endregion
        /// <summary>
        /// 比对上载单据与ERP单据，返回有变化的单据
        /// </summary>
        public virtual List<ResultIsUpdate> GetIsUpdateErpBill(IDataBase db, int shopId, List<RaldalinUpInOrder> raldalinUpInOrders, List<EnumUpFilterCriteria> enumUpFilters)
        {
            // GetIsUpdateBill calls this hook. A null or empty result makes that method report
            // every record as NoChange.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 取ERP单据表头
        /// </summary>
        public virtual List<UploadInStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpInOrder> raldalinUpInOrders)
        {
            // PushAgain calls this hook with lookup records that hold only the ERP number, id and
            // remapped type.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 取ERP单据明细
        /// </summary>
        public virtual List<RaldalinUploadStockInDetail> GetErpBillDetail(IDataBase db, int shopId, List<string> orderIds, string orderType, string draft)
        {
            // PushAgain calls this hook once per configured order type, with that type's distinct
            // ERP order ids and a draft flag of "1" or "2".
            throw new NotImplementedException();
        }
        public virtual string SynsDlyNdxBuyBill(IDataBase db, QueryOrderBillParam parm)
        {
            // SynsBuyPageList takes this path unless UploadSaleBillType is set to Purchase.
            throw new NotImplementedException();
        }
        public virtual string SynsBuyOrderBill(IDataBase db, QueryOrderBillParam parm)
        {
            // SynsBuyPageList takes this path only when UploadSaleBillType is set to Purchase.
            throw new NotImplementedException();
        }
    }
}
