/*
 * Creates the version-specific ERP handler for a shop by reflection. Each GetX method passes a
 * ClassName to GetInstance, which reads the shop's Version setting, maps it, and instantiates the
 * class of that name under the matching version namespace in this assembly. A version therefore
 * needs only a class with the right namespace and name, even one that just inherits another
 * version. GetNoticeServer and GetNoticeDB choose notice helpers from the ErpType setting instead.
 * GetCancelBill keeps only the successful up-in orders for which an ERP bill is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.SDK.HH;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    public partial class SyncFactory
    {
        /// <summary>
        /// The type name is built from the mapped version and the enum member's name. For example,
        /// a mapped version of YouJia.T1195 with ClassName.Config gives
        /// RALDALIN.Client.Business.Sync.ERP.Version.YouJia.T1195.Config. The class needs a public
        /// parameterless constructor, and the cast throws InvalidCastException if it does not
        /// implement T.
        /// </summary>
        private static T GetInstance<T>(ClassName name, string shopID)
        {
            string version = WebConfigHelper.GetappSettings(shopID, "Version");
            version = SyncFactoryHelper.GetVersionMapper(name, version);
            string typeName = string.Format("RALDALIN.Client.Business.Sync.ERP.Version.{0}", version);
            typeName = typeName + "." + name.ToString();
            Type type = Assembly.GetExecutingAssembly().GetType(typeName);
            if (type == null)
            {
                // A missing class is reported as CustomReportException naming both the version and
                // the class.
                throw new CustomReportException(string.Format("{0}版本未实现{1}", version, name));
            }
            return (T)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Does the same lookup as GetInstance, but takes the version directly instead of reading
        /// it from the shop's settings. With no null check, an unknown type name reaches
        /// Activator.CreateInstance as null, which throws ArgumentNullException rather than
        /// CustomReportException.
        /// </summary>
        private static T GetInstanceByVersion<T>(ClassName name, string version)
        {
            version = SyncFactoryHelper.GetVersionMapper(name, version);
            string typeName = string.Format("RALDALIN.Client.Business.Sync.ERP.Version.{0}", version);
            typeName = typeName + "." + name.ToString();
            return (T)Activator.CreateInstance(Assembly.GetExecutingAssembly().GetType(typeName));
        }

        public static IProduct GetProduct(string shopID)
        {
            var product = GetInstance<IProduct>(ClassName.Product, shopID);
            // Unlike the other getters here, this one stores the shop ID on the handler, converted
            // by ToInt32IfNullOrEmpty with 0 as its fallback argument.
            product.CurrentShopId = shopID.ToInt32IfNullOrEmpty(0);
            return product;
        }

        public static IProduct2 GetProduct2(string shopID)
        {
            return GetInstance<IProduct2>(ClassName.Product2, shopID);
        }

        public static IConfig GetConfig(string shopID)
        {
            return GetInstance<IConfig>(ClassName.Config, shopID);
        }

        public static IMultiConfig GetMultiConfig(string shopID)
        {
            return GetInstance<IMultiConfig>(ClassName.MultiConfig, shopID);
        }

        public static IConfig GetConfigByVersion(string version)
        {
            return GetInstanceByVersion<IConfig>(ClassName.Config, version);
        }

        public static IExtractProduct GetExtractProduct(string shopId)
        {
            return GetInstance<IExtractProduct>(ClassName.ExtractProduct, shopId);
        }

        public static IOrder GetOrder(string shopID)
        {
            return GetInstance<IOrder>(ClassName.Order, shopID);
        }

        public static IOrderM2 GetOrderM2(string shopID)
        {
            return GetInstance<IOrderM2>(ClassName.OrderM2, shopID);
        }

        public static IOrderM3 GetOrderM3(string shopID)
        {
            return GetInstance<IOrderM3>(ClassName.OrderM3, shopID);
        }

        public static IOrderM4 GetOrderM4(string shopID)
        {
            return GetInstance<IOrderM4>(ClassName.OrderM4, shopID);
        }

        public static IOrderM5 GetOrderM5(string shopID)
        {
            return GetInstance<IOrderM5>(ClassName.OrderM5, shopID);
        }

        public static IExtractOrder GetExtractOrder(string shopID)
        {
            return GetInstance<IExtractOrder>(ClassName.ExtractOrder, shopID);
        }

        public static IBuy GetBuy(string shopID)
        {
            return GetInstance<IBuy>(ClassName.Buy, shopID);
        }

        public static IPrice GetPrice(string shopID)
        {
            return GetInstance<IPrice>(ClassName.Price, shopID);
        }

        public static IPrice2 GetPrice2(string shopID)
        {
            return GetInstance<IPrice2>(ClassName.Price2, shopID);
        }

        public static IPrice3 GetPrice3(string shopID)
        {
            return GetInstance<IPrice3>(ClassName.Price3, shopID);
        }

        public static IStock GetStock(string shopID)
        {
            return GetInstance<IStock>(ClassName.Stock, shopID);
        }

        public static ISType GetSType(string shopID)
        {
            return GetInstance<ISType>(ClassName.SType, shopID);
        }

        public static IWLZ GetWLZ(string shopID)
        {
            return GetInstance<IWLZ>(ClassName.WLZ, shopID);
        }

        public static ICustomer GetCustomer(string shopID)
        {
            return GetInstance<ICustomer>(ClassName.Customer, shopID);
        }

        public static ICustomer2 GetCustomer2(string shopID)
        {
            return GetInstance<ICustomer2>(ClassName.Customer2, shopID);
        }

        public static IAType GetAtype(string shopID)
        {
            return GetInstance<IAType>(ClassName.AType, shopID);
        }

        public static IABill GetABill(string shopID)
        {
            return GetInstance<IABill>(ClassName.ABill, shopID);
        }

        public static IRefundBill GetRefundBill(string shopID)
        {
            return GetInstance<IRefundBill>(ClassName.RefundBill, shopID);
        }

        public static IMoveBill GetMoveBill(string shopID)
        {
            return GetInstance<IMoveBill>(ClassName.MoveBill, shopID);
        }

        public static IBuyReturn GetBuyReturn(string shopID)
        {
            return GetInstance<IBuyReturn>(ClassName.BuyReturn, shopID);
        }

        public static IUploadBuyBill GetUploadBuyBill(string shopID)
        {
            return GetInstance<IUploadBuyBill>(ClassName.UploadBuyBill, shopID);
        }

        public static IUploadSaleBill GetUploadSaleBill(string shopID)
        {
            return GetInstance<IUploadSaleBill>(ClassName.UploadSaleBill, shopID);
        }

        public static IMember GetMember(string shopID)
        {
            return GetInstance<IMember>(ClassName.Member, shopID);
        }

        public static IMember2 GetMember2(string shopID)
        {
            return GetInstance<IMember2>(ClassName.Member2, shopID);
        }

        public static IWMS GetWMS(string shopID)
        {
            return GetInstance<IWMS>(ClassName.WMS, shopID);
        }

        public static IReport GetReport(string shopID)
        {
            return GetInstance<IReport>(ClassName.Report, shopID);
        }

        public static IExtractStock GetExtractStock(string shopID)
        {
            return GetInstance<IExtractStock>(ClassName.ExtractStock, shopID);
        }

        public static IUpInOrder GetUpInOrder(string shopID)
        {
            return GetInstance<IUpInOrder>(ClassName.UpInOrder, shopID);
        }

        public static IUpOutOrder GetUpOutOrder(string shopID)
        {
            return GetInstance<IUpOutOrder>(ClassName.UpOutOrder, shopID);
        }

        public static IWmsBillCode GetRaldalinWmsBillCode(string shopID)
        {
            return GetInstance<IWmsBillCode>(ClassName.WmsBillCode, shopID);
        }

        /// <summary>
        /// Takes a page of successful up-in orders from RaldalinUpInOrderDal and keeps only those
        /// that have an ERP bill with the same ErpOrderId, ErpOrderNo and ErpOrderType. It is an
        /// instance method, unlike the static getters.
        /// </summary>
        public virtual PageResult<List<RaldalinUpInOrder>> GetCancelBill(IDataBase db, QueryPageParam param)
        {
            // The empty page keeps the requested pageSize with zero counts. It is returned when
            // the list call gives null or no rows.
            var emptyResult = new PageResult<List<RaldalinUpInOrder>>() { pageSize = param.pageSize, pageCount = 0, rowCount = 0 };
            var dal = new RaldalinUpInOrderDal();
            var result = dal.GetSuccessList(db, param);
            if (result == null || result.rowCount == 0)
            {
                return emptyResult;
            }
            var erpBills = GetErpBillNo(db, result.data);
            // Walks backwards so that RemoveAt does not shift the entries still to be visited.
            // rowCount and pageCount stay as the DAL returned them, so they can exceed data.Count
            // after removals.
            for (int i = result.data.Count - 1; i > -1; i--)
            {
                var order = result.data[i];
                // All three keys must agree; an order whose ERP bill differs in any one of them is
                // dropped.
                var match = erpBills.Where(p => p.ErpOrderId == order.ErpOrderId
                    && p.ErpOrderNo == order.ErpOrderNo
                    && p.ErpOrderType == order.ErpOrderType).FirstOrDefault();
                if (match == null)
                {
                    result.data.RemoveAt(i);
                }
            }
            return result;
        }

        /// <summary>
        /// ERP bills of the orders, as the up-in order handler of their shop finds them.
        /// </summary>
        private List<RaldalinUpInOrder> GetErpBillNo(IDataBase db, List<RaldalinUpInOrder> list)
        {
            // An empty list is returned as is, without creating a handler.
            if (list.Count == 0)
            {
                return list;
            }
            // The first order's ShopId picks the handler for the whole list, so the list is
            // expected to come from a single shop.
            return GetUpInOrder(list[0].ShopId.ToString()).GetErpBillNo(db, list);
        }

        public static IPayment GetPayment(string shopID)
        {
            return GetInstance<IPayment>(ClassName.Payment, shopID);
        }

        /// <summary>
        /// Several ERP type names share one notice server: the fx variants map to IxsaVan, the HH
        /// variants to HH, and GM to CM. Any other value is used as it is.
        /// </summary>
        public static NoticeServer GetNoticeServer(string shopID)
        {
            string erpType = WebConfigHelper.GetappSettings(shopID, "ErpType");
            // For example, ixsaVanV3 becomes IxsaVan, and the lookup is then for
            // RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils.IxsaVanNoticeServer.
            switch (erpType)
            {
                case "ixsaVanA8":
                case "ixsaVanV3":
                case "ixsaVanV1":
                    erpType = "IxsaVan";
                    break;
                case "HHErp":
                case "SymeVia":
                    erpType = "HH";
                    break;
                case "GM":
                    erpType = "CM";
                    break;
            }
            string typeName = string.Format("RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils.{0}NoticeServer", erpType);
            Type type = Assembly.GetExecutingAssembly().GetType(typeName);
            // Returns null instead of throwing when no such class exists, so callers must check
            // for null.
            if (type == null)
            {
                return null;
            }
            return (NoticeServer)Activator.CreateInstance(type);
        }

        public static NoticeSQLiteHelper GetNoticeDB(string shopID)
        {
            // Here the default is HHSQLiteHelper, so any ErpType not listed, including HHErp and
            // SymeVia, uses the HH store. GM shares the CM store, as it shares the CM notice
            // server above.
            switch (WebConfigHelper.GetappSettings(shopID, "ErpType"))
            {
                case "ixsaVanA8":
                case "ixsaVanV3":
                case "ixsaVanV1":
                    return new IxsaVanSQLiteHelper();
                case "CM":
                case "GM":
                    return new RENMETRALiteHelper();
                default:
                    return new HHSQLiteHelper();
            }
        }

        /// <summary>
        /// GetInstance uses member names verbatim as the class name it looks up. Renaming a member
        /// therefore changes which class every version must provide.
        /// </summary>
        public enum ClassName
        {
            Product,
            Product2,
            Config,
            MultiConfig,
            AType,
            ABill,
            RefundBill,
            Order,
            Buy,
            Price,
            Price2,
            Price3,
            Stock,
            WLZ,
            OrderM2,
            SType,
            Customer,
            Customer2,
            Member,
            Member2,
            UploadBuyBill,
            UploadSaleBill,
            OrderM3,
            OrderM4,
            OrderM5,
            WMS,
            Report,
            ExtractOrder,
            ExtractStock,
            UpInOrder,
            UpOutOrder,
            WmsBillCode,
            ExtractProduct,
            ShareLog,
            MoveBill,
            BuyReturn,
            Payment
        }
    }
}
