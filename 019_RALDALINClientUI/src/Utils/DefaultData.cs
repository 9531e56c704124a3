/*
 * Supplies the option lists for the client UI's drop-down boxes, keyed by EnumIdentification
 * member names, plus upload order types and a list of shop-type codes. DefaultData.DropDownData
 * and QFDefaultData.DropDownData each build a fresh dictionary on every read.
 * GetDropDownBoxDataList and the two-argument GetDropDownBoxData choose between them by comparing
 * the ERP type string with QuanFang. Three option lists and the upload order types are read from
 * RaldalinModuleXMLHelper.Instance() at each access, so they follow whatever that helper currently
 * returns. QFDefaultData hides the base static members with new rather than overriding them, so
 * the class named in the call decides which set is used.
 */
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Models.Guide;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.UI.Utils
{
    /// <summary>
    /// Holds no state: every property below builds new lists on each read, so a caller can change
    /// what it receives without affecting later reads.
    /// </summary>
    public class DefaultData
    {
        #region 默认数据

        /// <summary>
        /// 下拉列表
        /// </summary>
        public static Dictionary<string, List<DropDownBoxData>> DropDownData
        {
            // Each read runs all ten Add calls and three XML helper lookups, so a caller that
            // needs one list through GetDropDownBoxData(key) still pays for the whole dictionary.
            get
            {
                // Dictionary.Add throws ArgumentException on a repeated key, so each entry added
                // below must use a distinct EnumIdentification member; the key is the member name
                // from ToString, e.g. "DateBatchDefault".
                Dictionary<string, List<DropDownBoxData>> dropDownData = new Dictionary<string, List<DropDownBoxData>>();

                // Key holds the AutoDownLoadCustomerEnum member name, which is what a selection
                // stores; Value is the label shown and Descript the explanation. Entries run in
                // the priority order their Descript states: mobile number high, customer name
                // medium, code low.
                dropDownData.Add(EnumIdentification.AutoDownLoadCustomerType.ToString(), new List<DropDownBoxData>()
                {
                    new DropDownBoxData(){ Key = AutoDownLoadCustomerEnum.Mobile.ToString() , Value = "手机号" ,Descript ="将手机号相同的项进行对应(优先级高)"},
                    new DropDownBoxData(){Key = AutoDownLoadCustomerEnum.CustomerName.ToString() , Value = "客户名称", Descript="将客户名称相同的项进行对应(优先级中)"},
                    new DropDownBoxData(){ Key=AutoDownLoadCustomerEnum.Code.ToString() , Value="编号", Descript ="将编号相同的项进行对应(优先级低)" }
                });
                // Reuses the property below, so this list comes from the XML helper with an empty
                // Descript rather than from fixed text.
                dropDownData.Add(EnumIdentification.ErpDownLoadOrderType.ToString(), ErpDownLoadOrderType);
                // Batch-filling choices; the first entry, NotInputBatch, is the option that reads
                // no batch information.
                dropDownData.Add(EnumIdentification.DateBatchDefault.ToString(), new List<DropDownBoxData>()
                {
                    new DropDownBoxData(){Key = BillGoodsBatchTypeEnum.NotInputBatch.ToString() , Value="不填入批次" , Descript="不自动读取批次信息"},
                    new DropDownBoxData(){Key = BillGoodsBatchTypeEnum.BatchWithEarliestArrivalTime.ToString() , Value="最早入库的批号/批次信息" , Descript="自动读取最早入库的批次信息"},
                    new DropDownBoxData(){Key = BillGoodsBatchTypeEnum.BatchWithGreatestInventory.ToString() , Value="库存数量最多的批号/批次信息" , Descript="自动读取库存数量最多的批次信息"},
                    new DropDownBoxData(){Key = BillGoodsBatchTypeEnum.BatchWithNewestValidity.ToString() , Value="效期最近的批号/批次信息" , Descript="自动读取效期最近的批次信息"}
                });
                // Here and in the following lists, Value comes from
                // EnumHelper.GetMemberDescription for the same member whose name becomes Key, so
                // label and stored key stay tied to one enum member; Descript is separate fixed
                // text.
                dropDownData.Add(EnumIdentification.ExcelSummaryInformationType.ToString(), new List<DropDownBoxData>() 
                {
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.BuyerMemo.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.BuyerMemo) ,Descript="买家备注"},
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.TransFee.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.TransFee) , Descript="运费信息"},
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.DeliverType.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.DeliverType) , Descript="快递公司"},
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.ReceiverAddr.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.ReceiverAddr),Descript="收货地址"},
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.ConsigneeType.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.ConsigneeType) , Descript="支付方式"},
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.GuestUID.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.GuestUID) , Descript="网店用户"},
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.Contact.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.Contact) , Descript="联系人"},
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.IsCashDelivery.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.IsCashDelivery) , Descript="下单方式"}
                });
                // QFDefaultData.DropDownData has no entry for this key, so a QuanFang lookup of it
                // yields null.
                dropDownData.Add(EnumIdentification.ExcelRowSummaryInformationType.ToString(), new List<DropDownBoxData>() 
                {
                    new DropDownBoxData(){Key = RowSummaryInformationTypeEnum.GoodsID.ToString() , Value=EnumHelper.GetMemberDescription<RowSummaryInformationTypeEnum>(RowSummaryInformationTypeEnum.GoodsID) , Descript="货品编号"},
                    new DropDownBoxData(){Key = RowSummaryInformationTypeEnum.SkuName.ToString() , Value=EnumHelper.GetMemberDescription<RowSummaryInformationTypeEnum>(RowSummaryInformationTypeEnum.SkuName),Descript="货品名称"},
                    new DropDownBoxData(){Key = RowSummaryInformationTypeEnum.GoodsStd.ToString() , Value=EnumHelper.GetMemberDescription<RowSummaryInformationTypeEnum>(RowSummaryInformationTypeEnum.GoodsStd) , Descript="货品规格"},
                    new DropDownBoxData(){Key = RowSummaryInformationTypeEnum.BuyerMemo.ToString() , Value=EnumHelper.GetMemberDescription<RowSummaryInformationTypeEnum>(RowSummaryInformationTypeEnum.BuyerMemo) , Descript="买家备注"},
                    new DropDownBoxData(){Key = RowSummaryInformationTypeEnum.SaleProm.ToString() , Value=EnumHelper.GetMemberDescription<RowSummaryInformationTypeEnum>(RowSummaryInformationTypeEnum.SaleProm),Descript="优惠活动名称"},
                    new DropDownBoxData(){Key = RowSummaryInformationTypeEnum.BillRebate.ToString() , Value=EnumHelper.GetMemberDescription<RowSummaryInformationTypeEnum>(RowSummaryInformationTypeEnum.BillRebate) , Descript="单据行优惠|折扣信息"}
                });
                // Actual stock or virtual stock; absent from the QuanFang set.
                dropDownData.Add(EnumIdentification.StockSyncType.ToString(), new List<DropDownBoxData>() 
                {
                    new DropDownBoxData(){Key = StockSyncTypeEnum.ActualStock.ToString() , Value=EnumHelper.GetMemberDescription<StockSyncTypeEnum>(StockSyncTypeEnum.ActualStock) , Descript="实际库存"},
                    new DropDownBoxData(){Key = StockSyncTypeEnum.VirtualStock.ToString() , Value=EnumHelper.GetMemberDescription<StockSyncTypeEnum>(StockSyncTypeEnum.VirtualStock) , Descript="虚拟库存"}
                });
                // Base and auxiliary units, or base unit only; absent from the QuanFang set.
                dropDownData.Add(EnumIdentification.PriceSyncType.ToString(), new List<DropDownBoxData>() 
                {
                    new DropDownBoxData(){Key = PriceSyncTypeEnum.BaseAndAuxiliaryUnit.ToString() , Value=EnumHelper.GetMemberDescription<PriceSyncTypeEnum>(PriceSyncTypeEnum.BaseAndAuxiliaryUnit) , Descript="基础和辅助单位"},
                    new DropDownBoxData(){Key = PriceSyncTypeEnum.BaseUnit.ToString() , Value=EnumHelper.GetMemberDescription<PriceSyncTypeEnum>(PriceSyncTypeEnum.BaseUnit) , Descript="基础单位"}
                });
                dropDownData.Add(EnumIdentification.ErpPriceSyncType.ToString(), ErpPriceTrackSyncType);
                dropDownData.Add(EnumIdentification.ErpPriceSyncSourceType.ToString(), PriceTrackSyncSourceList);
                // The key string is the member name "PriceSourse" as spelled, so lookups must use
                // that exact text.
                dropDownData.Add(EnumIdentification.PriceSourse.ToString(), new List<DropDownBoxData>() 
                {
                    new DropDownBoxData(){Key = PriceSourseEnum.PriceBaseInfo.ToString() , Value = EnumHelper.GetMemberDescription<PriceSourseEnum>(PriceSourseEnum.PriceBaseInfo) , Descript="物价信息"},
                    new DropDownBoxData(){Key = PriceSourseEnum.PriceBranchInfo.ToString() , Value=EnumHelper.GetMemberDescription<PriceSourseEnum>(PriceSourseEnum.PriceBranchInfo) , Descript="分支机构物价信息"}
                });
                return dropDownData;
            }
        }

        /// <summary>
        /// 获取下拉列表
        /// </summary>
        public static Dictionary<string, List<DropDownBoxData>> GetDropDownBoxDataList(string erpType)
        {
            // Only an erpType that ToEnum maps to QuanFang selects the QuanFang set; every other
            // result, including the Default fallback passed to ToEnum, gets the base dictionary.
            // Example: for QuanFang the result has five keys and no StockSyncType entry.
            if (erpType.ToEnum(EnumErpType.Default) == EnumErpType.QuanFang)
                return QFDefaultData.DropDownData;
            else
                return DropDownData;
        }

        /// <summary>
        /// Option list read from RaldalinModuleXMLHelper under the ErpDownLoadOrderType name; each
        /// key/value pair becomes one DropDownBoxData with an empty Descript, in the order the
        /// helper returns them.
        /// </summary>
        public static List<DropDownBoxData> ErpDownLoadOrderType
        {
            get
            {
                // GetKayAndValueList is called on every read, so the result is a new list
                // reflecting the helper's current data each time.
                return RaldalinModuleXMLHelper.Instance().GetKayAndValueList(EnumIdentification.ErpDownLoadOrderType.ToString()).Select(x => new DropDownBoxData()
                {
                    Key = x.Key,
                    Value = x.Value,
                    Descript = ""
                }).ToList();
            }
        }

        /// <summary>
        /// erp价格同步类型数据
        /// </summary>
        public static List<DropDownBoxData> ErpPriceTrackSyncType
        {
            get
            {
                // Same projection as ErpDownLoadOrderType under the ErpPriceSyncType name;
                // DropDownData stores this list under that key.
                return RaldalinModuleXMLHelper.Instance().GetKayAndValueList(EnumIdentification.ErpPriceSyncType.ToString()).Select(x => new DropDownBoxData()
                {
                    Key = x.Key,
                    Value = x.Value,
                    Descript = ""
                }).ToList();
            }
        }

        /// <summary>
        /// erp价格同步来源数据
        /// </summary>
        public static List<DropDownBoxData> PriceTrackSyncSourceList
        {
            get
            {
                // Same projection under ErpPriceSyncSourceType; DropDownData stores it under that
                // key, so both routes give equal content.
                return RaldalinModuleXMLHelper.Instance().GetKayAndValueList(EnumIdentification.ErpPriceSyncSourceType.ToString()).Select(x => new DropDownBoxData()
                {
                    Key = x.Key,
                    Value = x.Value,
                    Descript = ""
                }).ToList();
            }
        }

        /// <summary>
        /// 获取下拉列表数据
        /// </summary>
        public static List<DropDownBoxData> GetDropDownBoxData(string key)
        {
            // Builds the whole base dictionary and then scans it. When no key matches,
            // FirstOrDefault yields a default KeyValuePair whose Value is null, so an unknown key,
            // such as "SkuNameFormat" here, returns null instead of throwing.
            return DropDownData.Where(item => item.Key == key).FirstOrDefault().Value;
        }

        /// <summary>
        /// 获取下拉列表数据
        /// </summary>
        public static List<DropDownBoxData> GetDropDownBoxData(string erpType, string key)
        {
            // Same lookup with the ERP choice of GetDropDownBoxDataList: for QuanFang a key only
            // in the base set, such as "PriceSourse", returns null, and for other ERP types
            // "SkuNameFormat" returns null.
            if (erpType.ToEnum(EnumErpType.Default) == EnumErpType.QuanFang)
                return QFDefaultData.DropDownData.Where(item => item.Key == key).FirstOrDefault().Value;
            else
                return DropDownData.Where(item => item.Key == key).FirstOrDefault().Value;
        }

        #endregion

        #region 单据上传类型

        /// <summary>
        /// 查询订单上传类型
        /// 可通过参数进行模糊查询
        /// </summary>
        /// <param name="orderType">若传入空，则为查询列表中的全部数据</param>
        public static List<UpLoadOrderType> GetUpLoadOrderType(string orderType = "")
        {
            // Reads the property once, so the XML helper is queried a single time per call.
            List<UpLoadOrderType> erpUpLoadOrderTytype = ErpUpLoadOrderType;
            // A null or empty list is passed straight back, so callers can get null here and must
            // check for it.
            if (erpUpLoadOrderTytype == null || erpUpLoadOrderTytype.Count == 0)
            {
                return erpUpLoadOrderTytype;
            }

            if (orderType.IsNullOrWhiteSpace())
            {
                return erpUpLoadOrderTytype;
            }
            else
            {
                // Keeps entries whose OrderType equals orderType by exact, case-sensitive string
                // comparison; e.g. "Sale" matches neither "sale" nor "SaleReturn". The result is a
                // new list, possibly empty.
                return erpUpLoadOrderTytype.Where(p => p.OrderType == orderType).ToList();
            }
        }

        /// <summary>
        /// erp上传数据
        /// </summary>
        public static List<UpLoadOrderType> ErpUpLoadOrderType
        {
            get
            {
                // Delegates fully to the XML helper on every read; nothing is cached here.
                return RaldalinModuleXMLHelper.Instance().GetUpLoadOrderType();
            }
        }

        /// <summary>
        /// 禁用登录的平台类型
        /// </summary>
        public static List<int> DisableLoginEcshopType
        {
            get
            {
                // Twelve EnumShopType members cast to int, so callers compare against the integer
                // shop type rather than the enum value; a new list is built on each read.
                return new List<int>() { 
			        (int)EnumShopType.EcShopDefault,
                    (int)EnumShopType.XiaNiTuanGou,
                    (int)EnumShopType.BaiduHuabei,
                    (int)EnumShopType.ShijiguoKuaimai,
                    (int)EnumShopType.GuangYueYuMeiRen,
                    (int)EnumShopType.ICBC,
                    (int)EnumShopType.YeeeAutoDeliver,
                    (int)EnumShopType.Rong360,
                    (int)EnumShopType.JDWLZGZT,
                    (int)EnumShopType.JDGX,
                    (int)EnumShopType.TopSection,
                    (int)EnumShopType.JM_Sf
                };
            }
        }

        #endregion
    }

    /// <summary>
    /// Variant set used when the ERP type is QuanFang. Its members hide the base ones with new, so
    /// DefaultData.GetDropDownBoxData(key) still reads the base set; only calls naming
    /// QFDefaultData reach these members.
    /// </summary>
    public class QFDefaultData : DefaultData
    {
        #region 默认数据

        /// <summary>
        /// 下拉列表
        /// </summary>
        public new static Dictionary<string, List<DropDownBoxData>> DropDownData
        {
            get
            {
                // Five entries: four keys with the same contents as the base set, plus
                // SkuNameFormat, which the base set lacks.
                Dictionary<string, List<DropDownBoxData>> dropDownData = new Dictionary<string, List<DropDownBoxData>>();

                dropDownData.Add(EnumIdentification.AutoDownLoadCustomerType.ToString(), new List<DropDownBoxData>()
                {
                    new DropDownBoxData(){ Key = AutoDownLoadCustomerEnum.Mobile.ToString() , Value = "手机号" ,Descript ="将手机号相同的项进行对应(优先级高)"},
                    new DropDownBoxData(){Key = AutoDownLoadCustomerEnum.CustomerName.ToString() , Value = "客户名称", Descript="将客户名称相同的项进行对应(优先级中)"},
                    new DropDownBoxData(){ Key=AutoDownLoadCustomerEnum.Code.ToString() , Value="编号", Descript ="将编号相同的项进行对应(优先级低)" }
                });
                // Uses the inherited XML-backed list, so QuanFang and other ERP types get the same
                // download order types.
                dropDownData.Add(EnumIdentification.ErpDownLoadOrderType.ToString(), DefaultData.ErpDownLoadOrderType);
                dropDownData.Add(EnumIdentification.DateBatchDefault.ToString(), new List<DropDownBoxData>()
                {
                    new DropDownBoxData(){Key = BillGoodsBatchTypeEnum.NotInputBatch.ToString() , Value="不填入批次" , Descript="不自动读取批次信息"},
                    new DropDownBoxData(){Key = BillGoodsBatchTypeEnum.BatchWithEarliestArrivalTime.ToString() , Value="最早入库的批号/批次信息" , Descript="自动读取最早入库的批次信息"},
                    new DropDownBoxData(){Key = BillGoodsBatchTypeEnum.BatchWithGreatestInventory.ToString() , Value="库存数量最多的批号/批次信息" , Descript="自动读取库存数量最多的批次信息"},
                    new DropDownBoxData(){Key = BillGoodsBatchTypeEnum.BatchWithNewestValidity.ToString() , Value="效期最近的批号/批次信息" , Descript="自动读取效期最近的批次信息"}
                });
                dropDownData.Add(EnumIdentification.ExcelSummaryInformationType.ToString(), new List<DropDownBoxData>() 
                {
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.BuyerMemo.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.BuyerMemo) ,Descript="买家备注"},
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.TransFee.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.TransFee) , Descript="运费信息"},
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.DeliverType.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.DeliverType) , Descript="快递公司"},
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.ReceiverAddr.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.ReceiverAddr),Descript="收货地址"},
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.ConsigneeType.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.ConsigneeType) , Descript="支付方式"},
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.GuestUID.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.GuestUID) , Descript="网店用户"},
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.Contact.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.Contact) , Descript="联系人"},
                    new DropDownBoxData(){Key = SummaryInformationTypeEnum.IsCashDelivery.ToString() , Value=EnumHelper.GetMemberDescription<SummaryInformationTypeEnum>(SummaryInformationTypeEnum.IsCashDelivery) , Descript="下单方式"}
                });
                // Only this set has product-name format choices: name alone, or name plus
                // manufacturer.
                dropDownData.Add(EnumIdentification.SkuNameFormat.ToString(), new List<DropDownBoxData>() 
                {
                    new DropDownBoxData(){Key = ProductNameFormatEnum.Name.ToString() , Value=EnumHelper.GetMemberDescription<ProductNameFormatEnum>(ProductNameFormatEnum.Name) ,Descript="名称"},
                    new DropDownBoxData(){Key = ProductNameFormatEnum.NameAndFacturer.ToString() , Value=EnumHelper.GetMemberDescription<ProductNameFormatEnum>(ProductNameFormatEnum.NameAndFacturer) , Descript="名称+厂家"}
                });
                return dropDownData;
            }
        }

        /// <summary>
        /// 获取下拉列表数据
        /// </summary>
        public new static List<DropDownBoxData> GetDropDownBoxData(string key)
        {
            // Within QFDefaultData the name DropDownData resolves to the hiding property above, so
            // this searches the five-entry QuanFang set; an absent key returns null as in the base
            // method.
            return DropDownData.Where(item => item.Key == key).FirstOrDefault().Value;
        }

        #endregion
    }
}
