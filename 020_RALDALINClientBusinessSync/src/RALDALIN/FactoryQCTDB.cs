/*
 * Picks, for each shop, where its sync data lives and which implementation classes serve it, and
 * builds those classes by reflection. GetDBSpaceName reads the shop's ERP type from ErpVersion and
 * its "dbname" setting. It turns them into an ERPVersionDBNameSpace: the class namespace, the
 * table prefix, the database names, the database type and whether a separate database must be
 * created. GetInstance uses only the namespace from that result to build a full type name, such as
 * "...RALDALIN.Independent.RaldalinOrderDal", and creates a new object of that type. initDataBase
 * uses the create flag and the database type to make the "raldalin_sys_data" database. Nothing is
 * stored between calls, so every factory call looks up the ERP type and the setting again.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using System.Reflection;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    /// <summary>
    /// Static-only factory with no fields, so its methods can be called in any order and no setup
    /// call is needed before the DAL getters.
    /// </summary>
    public class FactoryQCTDB
    {
        
        /// <summary>
        /// 根据店铺ID返回对应的系统数据库名称
        /// </summary>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public static string getDBName(int shopId)
        {
            // The name comes from GetDBSpaceName, so for the "Independent" and "IndependentMySql"
            // groups it is always "raldalin_sys_data". For every other ERP type it is the shop's
            // configured "dbname" setting.
            return GetDBSpaceName(shopId.ToString()).QCTDBName;
        }
         
      
        
        //初始化qct_sys_data数据库
        public static bool initDataBase(string connStr, int shopId)
        {
            // The flag is true only for the Independent and IndependentMySql groups of the switch
            // below. The multi-ERP override keeps it as it is, so a multi shop of those types
            // still gets its database created.
            ERPVersionDBNameSpace _nameSpace=GetDBSpaceName(shopId.ToString());
            // For every other ERP type nothing is created, and true is returned as if the step had
            // succeeded.
            if (!_nameSpace.IsCreateRALDALINDataBase)
                return true;
            // DBType is MySql only for IndependentMySQL and MYC8. Every other type that reaches
            // here keeps the SqlServer default. The fixed name passed below matches the QCTDBName
            // those groups set.
            if (_nameSpace.DBType == FactoryDBType.MySql)
                return DataBaseHelper.CreateMySqlDataBase(connStr, "raldalin_sys_data");
            else
                return DataBaseHelper.CreateDataBase(connStr, "raldalin_sys_data");
        }

       

        
        
        //根据不同ERP版本，返回不同的命名空间
        public static ERPVersionDBNameSpace GetDBSpaceName(string shopID)
        {
            // The shop ID is passed as a string. The int overloads elsewhere in this class convert
            // with ToString before calling here.
            EnumErpType erpType = Sync.Utils.ErpVersion.GetErpType(shopID);
            // The configured ERP database name is the default for both QCTDBName and ERPDBName.
            // Only the Independent groups replace QCTDBName.
            string erpdbName = WebConfigHelper.GetappSettings(shopID.ToString(), "dbname");
            return GetDBSpaceName(shopID, erpType,erpdbName);
        }

        
        
        /// <summary>
        /// 根据ERP版本 确定命名空间
        /// </summary>
        /// <param name="erpType"></param>
        /// <param name="erpdbName"></param>
        /// <returns></returns>
        public static ERPVersionDBNameSpace GetDBSpaceName(string shopID, EnumErpType erpType, string erpdbName)
        {
            // These defaults apply to any ERP type the switch does not list: namespace
            // "NormalERP", an empty prefix so table names are used unqualified, both database
            // names from the config, no database creation, and SQL Server.
            ERPVersionDBNameSpace _space = new ERPVersionDBNameSpace();
            _space.RALDALINClassNameSpace = "NormalERP";
            _space.QCTDBFullName = "";
            _space.QCTDBName = erpdbName;
            _space.ERPDBName = erpdbName;
            _space.IsCreateRALDALINDataBase = false;
            _space.DBType = FactoryDBType.SqlServer;
            // No default branch exists, so an unlisted type keeps every default set above. Cases
            // with no statements fall through to the next group. DataStage therefore joins the
            // Independent group.
            switch (erpType)
            {
                //如果是QCT Native版本，使用qct_sys_data数据库
                case EnumErpType.DataStage:
                // These types keep sync data in a separate "raldalin_sys_data" database on SQL
                // Server. The ".." prefix is the three-part database..table form, so the default
                // schema is used.
                case EnumErpType.SkuERP:
                case EnumErpType.BelvaLix:
                case EnumErpType.ERPPlus:
                case EnumErpType.ZhangMei:
                case EnumErpType.HuDunT3:
                case EnumErpType.BelvaLixV2:
                case EnumErpType.Kisdee:
                case EnumErpType.HuiTong:
                case EnumErpType.YYT:
                case EnumErpType.Ido8:
                case EnumErpType.FlyV:
                case EnumErpType.XiaoFeiQin:
                case EnumErpType.AlneRix:
                case EnumErpType.EurC8:
                case EnumErpType.JinXiuC8: 
                case EnumErpType.HuXinC8:
                case EnumErpType.FlyC8:
                case EnumErpType.JianMei:
                case EnumErpType.DuMei:
                case EnumErpType.DuMeiC8:
                case EnumErpType.MeiLite:
                case EnumErpType.JieEMallC8:
                case EnumErpType.QinYuanChunC8:
                    // From here on QCTDBName is the fixed sync database, while ERPDBName still
                    // holds the configured value. Sync tables and ERP tables are then addressed in
                    // two different databases.
                    _space.RALDALINClassNameSpace = "Independent";
                    _space.QCTDBFullName = "raldalin_sys_data..";
                    _space.QCTDBName = "raldalin_sys_data";
                    _space.IsCreateRALDALINDataBase = true;
                    break;
                // The EnumErpType.SkuERP value itself sits in the Independent group above. Only
                // WantDeMao and HuDunT10 use the "SkuERP" namespace.
                case EnumErpType.WantDeMao:
                case EnumErpType.HuDunT10:
                    _space.RALDALINClassNameSpace = "SkuERP";
                    break;
                // This group and the PostgreSQL, Oracle and Sqlite groups below change only the
                // namespace. DBType stays SqlServer, but their create flag stays false, so
                // initDataBase never reads it for them.
                case EnumErpType.Firebird:
                    _space.RALDALINClassNameSpace = "FireBird";
                    break;
                case EnumErpType.PostgreSQL:
                    _space.RALDALINClassNameSpace = "PostgreSQL";
                    break;
                case EnumErpType.IndependentMySQL:
                // MySQL has no schema level, so the prefix uses a single dot
                // ("raldalin_sys_data.table") instead of the SQL Server "..".
                case EnumErpType.MYC8:
                    // Same settings as the Independent group except the prefix and DBType.
                    // initDataBase then calls the MySQL helper for these two types.
                    _space.RALDALINClassNameSpace = "IndependentMySql";
                    _space.QCTDBFullName = "raldalin_sys_data.";
                    _space.QCTDBName = "raldalin_sys_data";
                    _space.DBType = FactoryDBType.MySql;
                    _space.IsCreateRALDALINDataBase = true;
                    break;
                case EnumErpType.WuMei:
                case EnumErpType.FuRain:
                case EnumErpType.PhoenixSoft:
                    _space.RALDALINClassNameSpace = "Oracle";
                    break;
                case EnumErpType.FlyJinDi:
                case EnumErpType.Excel:
                case EnumErpType.JiRun:
                    _space.RALDALINClassNameSpace = "Sqlite";
                    break;           
            }

            // Runs after the switch and replaces only the namespace. The prefix, database names,
            // DBType and create flag chosen above all remain. For example, an IndependentMySQL
            // shop with multi mode on gets "MultiERP" classes but still the "raldalin_sys_data."
            // prefix and MySQL database creation. A null or empty shopID is read as shop 0.
            if (MultiHelper.IsOpenMultiByShopId(shopID.ToInt32IfNullOrEmpty(0)))
            {
                _space.RALDALINClassNameSpace = "MultiERP";
            }

            return _space;
        }
        #region RaldalinDal
        /// <summary>
        /// Each getter below follows this pattern: it converts the int shopId to a string and asks
        /// GetInstance for a class with the same name as the interface. The result's concrete type
        /// depends on the shop's namespace.
        /// </summary>
        public static InterFace.RaldalinDal GetRaldalinDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinDal>("RaldalinDal", shopId.ToString());
        }
        #endregion
        #region RaldalinBuyDal
        public static InterFace.RaldalinBuyDal GetRaldalinBuyDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinBuyDal>("RaldalinBuyDal", shopId.ToString());
        }
        #endregion
        #region RALDALINBuyLogDal
        public static InterFace.RALDALINBuyLogDal GetRALDALINBuyLogDal(int shopId)
        {
            return GetInstance<InterFace.RALDALINBuyLogDal>("RALDALINBuyLogDal", shopId.ToString());
        }
        #endregion
        #region RaldalinBuyJobbatchDal
        public static InterFace.RaldalinBuyJobbatchDal GetRaldalinBuyJobbatchDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinBuyJobbatchDal>("RaldalinBuyJobbatchDal", shopId.ToString());
        }
        #endregion
        #region RaldalinOrderDal
        public static InterFace.RaldalinOrderDal GetRaldalinOrderDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinOrderDal>("RaldalinOrderDal", shopId.ToString());
        }
        #endregion
        #region RaldalinNewOrderItemsDal
        public static InterFace.RaldalinNewOrderItemsDal GetRaldalinNewOrderItemsDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinNewOrderItemsDal>("RaldalinNewOrderItemsDal", shopId.ToString());
        }
        #endregion
       
        #region RALDALINOrderLogDal
        /// <summary>
        /// The same object as GetRALDALINOrderLogDal below, reachable under a second name.
        /// </summary>
        public static InterFace.RALDALINOrderLogDal RALDALINOrderLogDal(int shopId)
        {
            // Resolves the same class name as GetRALDALINOrderLogDal, and each call of either
            // method builds a separate new instance.
            return GetInstance<InterFace.RALDALINOrderLogDal>("RALDALINOrderLogDal", shopId.ToString());
        }
        #endregion
        #region RaldalinOrderJobbatchDal
        public static InterFace.RaldalinOrderJobbatchDal GetRaldalinOrderJobbatchDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinOrderJobbatchDal>("RaldalinOrderJobbatchDal", shopId.ToString());
        }
        #endregion
        #region RaldalinOrderFullJobbatchDal
        public static InterFace.RaldalinOrderFullJobbatchDal GetRaldalinOrderFullJobbatchDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinOrderFullJobbatchDal>("RaldalinOrderFullJobbatchDal", shopId.ToString());
        }
        #endregion
        #region RaldalinExtractOrderJobbatchDal
        public static InterFace.RaldalinExtractOrderJobbatchDal GetRaldalinExtractOrderJobbatchDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinExtractOrderJobbatchDal>("RaldalinExtractOrderJobbatchDal", shopId.ToString());
        }
        #endregion
        #region RaldalinPriceTraceDal
        public static InterFace.RaldalinPriceTraceDal GetRaldalinPriceTraceDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinPriceTraceDal>("RaldalinPriceTraceDal", shopId.ToString());
        }
        #endregion
        #region RaldalinReturnedOrderDal
        public static InterFace.RaldalinReturnedOrderDal GetRaldalinReturnedOrderDall(int shopId)
        {
            return GetInstance<InterFace.RaldalinReturnedOrderDal>("RaldalinReturnedOrderDal", shopId.ToString());
        }
        #endregion
        #region RALDALINOrderLogDal
        public static InterFace.RALDALINOrderLogDal GetRALDALINOrderLogDal(int shopId)
        {
            return GetInstance<InterFace.RALDALINOrderLogDal>("RALDALINOrderLogDal", shopId.ToString());
        }
        #endregion
        #region RaldalinABillJobbatchDal
        public static InterFace.RaldalinABillJobbatchDal GetRaldalinABillJobbatchDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinABillJobbatchDal>("RaldalinABillJobbatchDal", shopId.ToString());
        }
        #endregion
        #region RaldalinRefundBillJobbatchDal
        public static InterFace.RaldalinRefundBillJobbatchDal GetRaldalinRefundBillJobbatchDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinRefundBillJobbatchDal>("RaldalinRefundBillJobbatchDal", shopId.ToString());
        }
        #endregion
        #region RaldalinABillDal
        public static InterFace.RaldalinABillDal GetRaldalinABillDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinABillDal>("RaldalinABillDal", shopId.ToString());
        }
        #endregion
        #region RaldalinRefundBillDal
        public static InterFace.RaldalinRefundBillDal GetRaldalinRefundBillDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinRefundBillDal>("RaldalinRefundBillDal", shopId.ToString());
        }

        #endregion
        #region RaldalinOtherBillDal
        public static InterFace.RaldalinOtherBillDal GetRaldalinOtherBillDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinOtherBillDal>("RaldalinOtherBillDal", shopId.ToString());
        }
        #endregion
        #region RaldalinOtherBillJobbatchDal
        public static InterFace.RaldalinOtherBillJobbatchDal GetRaldalinOtherBillJobbatchDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinOtherBillJobbatchDal>("RaldalinOtherBillJobbatchDal", shopId.ToString());
        }
        #endregion
        #region RaldalinOtherBillOriginDal
        public static InterFace.RaldalinOtherBillOriginDal GetRaldalinOtherBillOriginDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinOtherBillOriginDal>("RaldalinOtherBillOriginDal", shopId.ToString());
        }
        #endregion
        #region QCTABillLogDal
        public static InterFace.QCTABillLogDal GetQCTABillLogDal(int shopId)
        {
            return GetInstance<InterFace.QCTABillLogDal>("QCTABillLogDal", shopId.ToString());
        }
        #endregion
        #region RaldalinRefundBillLogDal
        public static InterFace.RaldalinRefundBillLogDal GetRaldalinRefundBillLogDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinRefundBillLogDal>("RaldalinRefundBillLogDal", shopId.ToString());
        }
        #endregion
        #region RaldalinProductSpecDal
        public static InterFace.RaldalinProductSpecDal GetRaldalinProductSpecDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinProductSpecDal>("RaldalinProductSpecDal", shopId.ToString());
        }
        #endregion
        #region RaldalinOriginalOrderDal
        public static InterFace.RaldalinOriginalOrderDal GetRaldalinOriginalOrderDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinOriginalOrderDal>("RaldalinOriginalOrderDal", shopId.ToString());
        }
        #endregion
        #region RaldalinExtractOrderDal
        public static InterFace.RaldalinExtractOrderDal GetRaldalinExtractOrderDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinExtractOrderDal>("RaldalinExtractOrderDal", shopId.ToString());
        }
        #endregion
        #region RaldalinExtractStockDal
        public static InterFace.RaldalinExtractStockDal GetRaldalinExtractStockDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinExtractStockDal>("RaldalinExtractStockDal", shopId.ToString());
        }
        #endregion
        #region RaldalinUploadBillDal
        public static InterFace.RaldalinUploadBillDal GetRaldalinUploadBillDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinUploadBillDal>("RaldalinUploadBillDal", shopId.ToString());
        }
        #endregion
        
        #region RaldalinVipCardDal
        public static InterFace.RaldalinVipCardDal GetRaldalinVipCardDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinVipCardDal>("RaldalinVipCardDal", shopId.ToString());
        }
        #endregion
        #region RaldalinReportDal
        public static InterFace.RaldalinReportDal GetRaldalinReportDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinReportDal>("RaldalinReportDal", shopId.ToString());
        }
        #endregion
        #region RaldalinProductCustomFieldLogDal
        public static InterFace.RaldalinProductCustomFieldLogDal GetRaldalinProductCustomFieldLogDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinProductCustomFieldLogDal>("RaldalinProductCustomFieldLogDal", shopId.ToString());
        }
        #endregion
        #region RaldalinCustomerScopeLogDal
        public static InterFace.RaldalinCustomerScopeLogDal GetRaldalinCustomerScopeLogDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinCustomerScopeLogDal>("RaldalinCustomerScopeLogDal", shopId.ToString());
        }
        #endregion
        #region RaldalinCustomerSalesManRelationUploadLogDal
        public static InterFace.RaldalinCustomerSalesManRelationUploadLogDal GetRaldalinCustomerSalesManRelationUploadLogDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinCustomerSalesManRelationUploadLogDal>("RaldalinCustomerSalesManRelationUploadLogDal", shopId.ToString());
        }
        #endregion
        #region RaldalinProductDefDefStorageLogDal
        public static InterFace.RaldalinProductDefDefStorageLogDal GetRaldalinProductDefDefStorageLogDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinProductDefDefStorageLogDal>("RaldalinProductDefDefStorageLogDal", shopId.ToString());
        }
        #endregion
        #region RaldalinOperationLogDal
        public static InterFace.RaldalinOperationLogDal GeRaldalinOperationLogDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinOperationLogDal>("RaldalinOperationLogDal", shopId.ToString());
        }
        #endregion
        #region RaldalinATypeDal
        public static InterFace.RaldalinATypeDal GeRaldalinAtypeDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinATypeDal>("RaldalinATypeDal", shopId.ToString());
        }
        #endregion
        #region RaldalinMultiDBInfoDal
        public static InterFace.RaldalinMultiDBInfoDal GetRaldalinMultiDBInfoDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinMultiDBInfoDal>("RaldalinMultiDBInfoDal", shopId.ToString());
        }
        #endregion
        #region RaldalinMultiProductRelationsDal
        public static InterFace.RaldalinMultiProductRelationsDal GetRaldalinMultiProductRelationsDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinMultiProductRelationsDal>("RaldalinMultiProductRelationsDal", shopId.ToString());
        }
        #endregion
        #region RaldalinMultiCustomerRelationsDal
        public static InterFace.RaldalinMultiCustomerRelationsDal GetRaldalinMultiCustomerRelationsDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinMultiCustomerRelationsDal>("RaldalinMultiCustomerRelationsDal", shopId.ToString());
        }
        #endregion
        #region RaldalinMultiNewOrderDal
        public static InterFace.RaldalinMultiNewOrderDal GetRaldalinMultiNewOrderDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinMultiNewOrderDal>("RaldalinMultiNewOrderDal", shopId.ToString());
        }
        #endregion
        #region RaldalinMultiNewOrderItemsDal
        public static InterFace.RaldalinMultiNewOrderItemsDal GetRaldalinMultiNewOrderItemsDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinMultiNewOrderItemsDal>("RaldalinMultiNewOrderItemsDal", shopId.ToString());
        }
        #endregion
        #region RaldalinMultiNewOrderSplitDal
        public static InterFace.RaldalinMultiNewOrderSplitDal GetRaldalinMultiNewOrderSplitDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinMultiNewOrderSplitDal>("RaldalinMultiNewOrderSplitDal", shopId.ToString());
        }
        #endregion
        #region RaldalinMultiNewOrderItemsSplitDal
        public static InterFace.RaldalinMultiNewOrderItemsSplitDal GetRaldalinMultiNewOrderItemsSplitDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinMultiNewOrderItemsSplitDal>("RaldalinMultiNewOrderItemsSplitDal", shopId.ToString());
        }
        #endregion
        #region RaldalinMultiStorageRelationsDal
        public static InterFace.RaldalinMultiStorageRelationsDal GetRaldalinMultiStorageRelationsDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinMultiStorageRelationsDal>("RaldalinMultiStorageRelationsDal", shopId.ToString());
        }
        #endregion
        #region 产品共享
        /// <summary>
        /// Unlike the int-based getters, this one takes the shop ID as a string and passes it
        /// through unchanged.
        /// </summary>
        public static InterFace.IRaldalinProductShareLogDal GetRaldalinProductShareLogDal(string shopId)
        {
            // Removing the leading "I" turns the interface name into the implementing class name,
            // for example "IRaldalinProductShareLogDal" becomes "RaldalinProductShareLogDal".
            return GetInstance<InterFace.IRaldalinProductShareLogDal>("IRaldalinProductShareLogDal".TrimStart('I'), shopId);
        }
        #endregion
        #region ERP补充
        /// <summary>
        /// TrimStart('I') gives "RaldalinExtractDataDal" as the class looked up in the shop's
        /// namespace.
        /// </summary>
        public static InterFace.IRaldalinExtractDataDal GetExtractDataDal(string shopId)
        {
            return GetInstance<InterFace.IRaldalinExtractDataDal>("IRaldalinExtractDataDal".TrimStart('I'), shopId);
        }
        #endregion
        /// <summary>
        /// Builds the concrete implementation for a shop by name:
        /// "RALDALIN.Client.Business.Sync.RALDALIN.{namespace}.{className}". The class must be in this
        /// assembly, in the chosen namespace, have a public parameterless constructor and implement
        /// T. A new instance is created on every call, and nothing is cached.
        /// </summary>
        public static T GetInstance<T>(string className,string shopID)
        {
             // The ERP type and configuration are read again on every call, so a shop's namespace
             // can only differ between calls if those sources change.
             var nameSpace =GetDBSpaceName(shopID).RALDALINClassNameSpace;
            // Example: a ZhangMei shop asking for "RaldalinOrderDal" resolves to
            // "RALDALIN.Client.Business.Sync.RALDALIN.Independent.RaldalinOrderDal". With multi
            // mode on, it resolves to "...RALDALIN.MultiERP.RaldalinOrderDal" instead.
            string fullName = String.Format("RALDALIN.Client.Business.Sync.RALDALIN.{0}.{1}", nameSpace, className);
            // If no such type exists in this assembly, GetType returns null and CreateInstance
            // throws ArgumentNullException. If the type does not implement T, the cast throws
            // InvalidCastException.
            return (T)System.Activator.CreateInstance(Assembly.GetExecutingAssembly().GetType(fullName));
        }
        #region RaldalinUpInOrderDal
        public static InterFace.RaldalinUpInOrderDal GetRaldalinUpInOrderDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinUpInOrderDal>("RaldalinUpInOrderDal", shopId.ToString());
        }
        #endregion
        #region RaldalinUpOutOrderDal
        public static InterFace.RaldalinUpOutOrderDal GetRaldalinUpOutOrderDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinUpOutOrderDal>("RaldalinUpOutOrderDal", shopId.ToString());
        }
        #endregion

        #region RaldalinWmsBillCodeDal
        public static InterFace.RaldalinWmsBillCodeDal GetRaldalinWmsBillCodeDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinWmsBillCodeDal>("RaldalinWmsBillCodeDal", shopId.ToString());
        }
        #endregion
        #region IRaldalinExtractProduct
        /// <summary>
        /// The class name is passed without the interface's "I" prefix. The shop ID string is
        /// passed through as it is.
        /// </summary>
        public static InterFace.IRaldalinExtractProduct GetRaldalinExtractProduct(string shopId)
        {
            return GetInstance<InterFace.IRaldalinExtractProduct>("RaldalinExtractProduct", shopId);
        }
        #endregion
        #region RaldalinPaymentDal
        public static InterFace.RaldalinPaymentDal GetRaldalinPaymentDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinPaymentDal>("RaldalinPaymentDal", shopId.ToString());
        }
        #endregion
        #region RALDALINPaymentLogDal
        public static InterFace.RALDALINPaymentLogDal GetRALDALINPaymentLogDal(int shopId)
        {
            return GetInstance<InterFace.RALDALINPaymentLogDal>("RALDALINPaymentLogDal", shopId.ToString());
        }
        #endregion
        #region RaldalinPaymentJobbatchDal
        public static InterFace.RaldalinPaymentJobbatchDal GetRaldalinPaymentJobbatchDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinPaymentJobbatchDal>("RaldalinPaymentJobbatchDal", shopId.ToString());
        }
        #endregion
        #region RaldalinUpdateEcOrderLogDal
        public static InterFace.RaldalinUpdateEcOrderLogDal GetRaldalinUpdateEcOrderLogDal(int shopId)
        {
            return GetInstance<InterFace.RaldalinUpdateEcOrderLogDal>("RaldalinUpdateEcOrderLogDal", shopId.ToString());
        }
        #endregion
           
    }
    /// <summary>
    /// 根据版本的不同，设置所使用的命名空间和数据库名称
    /// </summary>
    public class ERPVersionDBNameSpace
    {
        /// <summary>
        /// 命名空间
        /// </summary>
        public string RALDALINClassNameSpace { get; set; }
        /// <summary>
        /// 全称qct_sys_data..
        /// </summary>
        public string QCTDBFullName { get; set; }
        /// <summary>
        /// 系统数据库名称
        /// </summary>
        public string QCTDBName { get; set; }
        /// <summary>
        /// ERP数据库名称
        /// </summary>
        public string ERPDBName { get; set; }
        /// <summary>
        /// 是否建立qct_sys_data数据库
        /// </summary>
        public bool IsCreateRALDALINDataBase { get; set; }
        /// <summary>
        /// 数据库类型
        /// </summary>
        public FactoryDBType DBType { get; set; }
    }
}
