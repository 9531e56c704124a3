/*
 * Reads per-shop module configuration XML files under app_data and turns them into what the UI
 * shows: menus, setting flags, key/value lists, clear-list buttons, upload order types and custom
 * field lists. Each helper is bound to a shop id. XMLPath picks that shop's file from its
 * appSettings "erptype" and "Version" values and its multi flag, and falls back to default.xml
 * when the file is absent. GetMenu deserializes each module, prunes its children through
 * FilterMenus and FilterMenu against the AuthorityMapper.xml mapping and the login shop's
 * authority JSON, then lets RemoveNoAuthorityMenu drop more children. The mapping is cached
 * statically for all instances, while authority and customFieldList are cached per instance.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using RALDALIN.Client.Infrastructure;
using System.IO;
using RALDALIN.Client.Infrastructure.Extension;

using RALDALIN.Client.UI.Models.Guide;

using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.ERP.Version;



namespace RALDALIN.Client.UI.Utils
{
    /// <summary>
    /// An instance holds only its shop id and two lazily filled caches. Every lookup re-evaluates
    /// XMLPath, so each call reads appSettings again and checks that the file exists on disk.
    /// </summary>
    public class RaldalinModuleXMLHelper
    {
        #region 默认
        /// <summary>
        /// Fallback file used by XMLPath when the shop's file is missing, and by GetKayAndValueList
        /// and GetClearList when the shop's file lacks the requested node.
        /// </summary>
        public const string DefaultXMLPath = "~/app_data/module/default.xml";
        #endregion

        /// <summary>
        /// Only XMLPath reads this id; customFieldList and authority read the logged-in shop
        /// through LoginUser instead, so an instance built for another shop still uses the login
        /// shop for those two.
        /// </summary>
        private int ShopId;

        /// <summary>
        /// Captures the login shop id once, at construction, and delegates to the shop-id
        /// constructor.
        /// </summary>
        public RaldalinModuleXMLHelper() : this(LoginUser.getLoginShopId)
        {
        }

        public RaldalinModuleXMLHelper(int shopId)
        {
            ShopId = shopId;
        }

        /// <summary>
        /// Each call returns a new object, so the per-instance authority and custom field caches
        /// start empty every time.
        /// </summary>
        public static RaldalinModuleXMLHelper Instance()
        {
            return new RaldalinModuleXMLHelper();
        }

        public static RaldalinModuleXMLHelper Instance(int shopId)
        {
            return new RaldalinModuleXMLHelper(shopId);
        }

        /// <summary>
        /// 获取XML路径。shopId=登录机构 version=登录ERP版本 doorOne=商城type
        /// </summary>
        public string XMLPath
        {
            // Example: erptype "HHErp" with Version not "S3.PtypeSelfItems" and multi off gives
            // "~/app_data/module/HH.xml", and multi on gives "~/app_data/module-Multi/HH.xml". The
            // Version check runs after the HH rename, so Version "S3.PtypeSelfItems" replaces
            // whatever erptype held.
            get
            {
                var erp = WebConfigHelper.GetappSettings(ShopId.ToString(), "erptype");
                var context = WebConfigHelper.GetappSettings(ShopId.ToString(), "Version");
                bool isOpenMulti = MultiHelper.IsOpenMultiByShopId(ShopId);

                if (erp == "HHErp")
                {
                    erp = "HH";
                }

                if (context == "S3.PtypeSelfItems")
                {
                    erp = "ixsaVanS3PtypeSelfItems";
                }

                string xMLPath = string.Format("~/app_data/module/{0}.xml", erp);
                if (isOpenMulti == true)
                {
                    xMLPath = string.Format("~/app_data/module-Multi/{0}.xml", erp);
                }

                // MapPath needs HttpContext.Current, so this property only works inside a request.
                // A missing module-Multi file falls straight to default.xml, not to the non-multi
                // file of the same name.
                if (!System.IO.File.Exists(HttpContext.Current.Server.MapPath(xMLPath)))
                {
                    xMLPath = DefaultXMLPath;
                }

                return xMLPath;
            }
        }


        /// <summary>
        /// Returns the inner text of every child of /Root/CustomerUploadTips in document order.
        /// Unlike GetKayAndValueList, it reads only the shop's file and does not consult the
        /// default file.
        /// </summary>
        public List<string> CustomerUploadTips() // 显示商城原始客户上传提示，1.不显示税率 2.不支持部分客户类型
        {
            List<string> CustomerUploadTips = new List<string>();
            XmlNode xmlNode = XmlHelper.GetNode(this.XMLPath, "/Root/CustomerUploadTips");
            foreach (XmlNode item in xmlNode.ChildNodes)
            {
                CustomerUploadTips.Add(item.InnerText);
            }
            return CustomerUploadTips;
        }

        /// <summary>
        /// True only when /Root/Settings/{name} exists, has a show attribute, and that attribute
        /// equals "1" after trimming. For example, show=" 1 " gives true, while show="true" or a
        /// missing attribute gives false. The name is appended to the XPath as is, so it must be a
        /// plain element name.
        /// </summary>
        public bool IsContainsSetItem(string SetItemName)
        {
            XmlNode xmlNode = XmlHelper.GetNode(this.XMLPath, "/Root/Settings/" + SetItemName);
            if (xmlNode == null) return false;

            XmlElement element = (XmlElement)xmlNode;
            if (!element.HasAttribute("show")) return false;

            if (element.GetAttribute("show").Trim() != "1") return false;
            return true;
        }

        /// <summary>
        /// Returns "" both when the setting node is missing and when it has no value attribute, so
        /// callers cannot tell an absent setting from an empty one. A present value is trimmed.
        /// </summary>
        public string GetSetItemValue(string SetItemName)
        {
            XmlNode xmlNode = XmlHelper.GetNode(this.XMLPath, "/Root/Settings/" + SetItemName);
            if (xmlNode == null) return "";

            XmlElement element = (XmlElement)xmlNode;
            if (!element.HasAttribute("value")) return "";
            return element.GetAttribute("value").Trim();
        }
        /// <summary>
        /// Uses the shop's node when it has children. Otherwise it uses the same node from
        /// default.xml, and if that is also missing or empty it returns an empty list. Only
        /// children carrying both key and value attributes become entries; others are skipped, and
        /// attribute values are not trimmed.
        /// </summary>
        public List<KeyAndValue> GetKayAndValueList(string nodeName)
        {
            List<KeyAndValue> keyAndValueList = new List<KeyAndValue>();
            XmlNode node = XmlHelper.GetNode(XMLPath, "/Root/" + nodeName);
            if (node == null || node.ChildNodes == null || node.ChildNodes.Count == 0)
            {
                node = XmlHelper.GetNode(DefaultXMLPath, "/Root/" + nodeName);
                if (node == null || node.ChildNodes == null || node.ChildNodes.Count == 0)
                {
                    return keyAndValueList;
                }
            }
            foreach (XmlElement xmlElement in node.ChildNodes)
            {
                if (xmlElement.HasAttribute("key") && xmlElement.HasAttribute("value"))
                {
                    var key = xmlElement.GetAttribute("key");
                    var val = xmlElement.GetAttribute("value");
                    KeyAndValue obj = new KeyAndValue { Key = key, Value = val };
                    keyAndValueList.Add(obj);
                }

            }
            return keyAndValueList;
        }

        /// <summary>
        /// Order matters here. FilterMenus first prunes children by the mapper rules, then
        /// SetConfigAuthority prunes certain modules further by authority flags, and only then is
        /// the module judged worth adding.
        /// </summary>
        public List<MenuModel> GetMenu()
        {
            var node = XmlHelper.GetNode(XMLPath, "/Root/Modules");
            var menus = new List<MenuModel>();

            foreach (var item in node.ChildNodes)
            {
                // Converts each module's outer XML into a MenuModel, using the Module type name
                // and the element names declared on MenuModel.
                var menu = ((XmlNode)item).OuterXml.PareFormXML<MenuModel>();
                //根据操作人的权限过滤需要显示的菜单
                if (FilterMenus(menu))
                {
                    //为菜单的各级连接补充必要参数
                    SetConfigAuthority(menu);

                    // A module is kept if it links somewhere itself or still has children after
                    // both pruning passes. A pathless module whose children were all removed by
                    // RemoveNoAuthorityMenu is dropped here.
                    if (!menu.path.IsNullOrEmpty() || menu.children.Count != 0)
                        menus.Add(menu);
                }
            }
            return menus;
        }

        /// <summary>
        /// Only modules whose authority is bill, config, shareData, wms, price or base get the
        /// flag-based pruning. Other modules pass through unchanged.
        /// </summary>
        private void SetConfigAuthority(MenuModel menu)
        {
            var authority = menu.authority;
            if (authority == "bill" || authority == "config" || authority == "shareData" || authority == "wms" || authority == "price" || authority == "base")
            {
                RemoveNoAuthorityMenu(menu);
                return;
            }
        }

        /// <summary>
        /// Removes direct children of the module by their authority string, or in one block by
        /// display name, according to the login shop's flags. Most flags are tested with ToBoolean,
        /// so a child disappears when every flag guarding it is off. Grandchildren are not visited.
        /// </summary>
        private void RemoveNoAuthorityMenu(MenuModel menu)
        {
            if (!authority.isQueryProduct.ToBoolean() && !authority.isSyncProduct.ToBoolean() && !authority.isSyncUpdateProduct.ToBoolean())
            {
                menu.children.RemoveAll(i => i.authority == "product");
                menu.children.RemoveAll(i => i.authority == "productSpec");
            }

            // These three flags are compared with the literal "0" rather than through ToBoolean.
            // priceConfig goes only when all three are exactly "0"; any other text, including
            // empty, keeps it.
            if (authority.isSyncProductBasePrice == "0" && authority.isSyncProductPrice == "0" && authority.isSyncPriceTrace == "0")
            {
                menu.children.RemoveAll(i => i.authority == "priceConfig");
            }

            // dataSetConfig is removed only when every listed query, sync, update and delete flag
            // for stock, storage, product, customer, supplier and employee is off. A single true
            // flag keeps it.
            if (!authority.isSyncStock.ToBoolean() && !authority.isSyncUpdateStorage.ToBoolean() && !authority.isQueryStorage.ToBoolean() && !authority.isSyncStorage.ToBoolean() && !authority.isSyncDeleteStorage.ToBoolean() && !authority.isQueryProduct.ToBoolean() && !authority.isSyncProduct.ToBoolean() && !authority.isSyncDeleteProduct.ToBoolean() && !authority.isSyncUpdateProduct.ToBoolean() && !authority.isQueryCustomer.ToBoolean() && !authority.isSyncCustomer.ToBoolean() && !authority.isSyncDeleteCustomer.ToBoolean() && !authority.isSyncUpdateCustomer.ToBoolean() && !authority.isQuerySupplier.ToBoolean() && !authority.isSyncSupplier.ToBoolean() && !authority.isSyncDeleteSupplier.ToBoolean() && !authority.isSyncUpdateSupplier.ToBoolean() && !authority.isQueryEmployee.ToBoolean() && !authority.isSyncEmployee.ToBoolean() && !authority.isSyncDeleteEmployee.ToBoolean() && !authority.isSyncUpdateEmployee.ToBoolean())
            {
                menu.children.RemoveAll(i => i.authority == "dataSetConfig");
            }

            if (!authority.isSyncBuy.ToBoolean() && !authority.isSyncOrder.ToBoolean() && !authority.isSyncABill.ToBoolean() && !authority.isSyncBackABill.ToBoolean())
            {
                menu.children.RemoveAll(i => i.authority == "billConfig");
            }
            if (!authority.isSyncProductBasePrice.ToBoolean())
            {
                menu.children.RemoveAll(i => i.authority == "basePrice");
            }

            if (!authority.isSyncProductPrice.ToBoolean())
            {
                menu.children.RemoveAll(i => i.authority == "prePrice");
            }

            if (!authority.isSyncPriceTrace.ToBoolean())
            {
                menu.children.RemoveAll(i => i.authority == "tracePrice");
            }

            if (!authority.isQueryEmployee.ToBoolean() && !authority.isSyncEmployee.ToBoolean() && !authority.isSyncUpdateEmployee.ToBoolean() && !authority.isSyncDeleteEmployee.ToBoolean())
            {
                menu.children.RemoveAll(i => i.authority == "employee");
                menu.children.RemoveAll(i => i.authority == "employeeRelation");
            }
            if (!authority.isExtractOrder.ToBoolean() && !authority.isExtractStock.ToBoolean())
            {
                menu.children.RemoveAll(i => i.authority == "shareData");
            }

            if (!authority.isUpInStock.ToBoolean())
            {
                menu.children.RemoveAll(i => i.authority == "isUpInStock");
            }
            if (!authority.isUpOutStock.ToBoolean())//菜单过滤不用上传销售单
            {
                menu.children.RemoveAll(i => i.authority == "isUpOutStock");
            }
            // This branch and the next are complementary. With both upload flags off, upBillConfig
            // is removed; with either on, the fixed set below is removed instead.
            if (!authority.isUpInStock.ToBoolean() && !authority.isUpOutStock.ToBoolean())
            {
                menu.children.RemoveAll(i => i.authority == "upBillConfig");
            }

            // Name-based removals must match the children's Name text exactly as written in the
            // XML. employeeRelation may already have been removed by the employee check above, and
            // RemoveAll on an absent entry does nothing.
            if (authority.isUpInStock.ToBoolean() || authority.isUpOutStock.ToBoolean())
            {
                menu.children.RemoveAll(i => i.name == "商城原始商品");
                menu.children.RemoveAll(i => i.name == "商品目录");
                menu.children.RemoveAll(i => i.name == "上传商品多规格");
                menu.children.RemoveAll(i => i.name == "商城原始客户");
                menu.children.RemoveAll(i => i.name == "上传商品医药属性");
                menu.children.RemoveAll(i => i.name == "上传往来医药资料");
                menu.children.RemoveAll(i => i.authority == "refundbill");
                menu.children.RemoveAll(i => i.authority == "accountbill");
                menu.children.RemoveAll(i => i.authority == "employeeRelation");
            }
            if (!authority.isSyncBuy.ToBoolean())
            {
                menu.children.RemoveAll(i => i.authority == "buybill");
            }
            if (!authority.isSyncReturnedOrder.ToBoolean())
            {
                menu.children.RemoveAll(i => i.authority == "returnbill");
            }
            // ecshopproduct is removed only when the flag is set and false. A blank or missing
            // flag keeps the child.
            if (!authority.isSyncEcProduct.IsNullOrWhiteSpace() && !authority.isSyncEcProduct.ToBoolean())
            {
                menu.children.RemoveAll(i => i.authority == "ecshopproduct");
            }
        }

        /// <summary>
        /// Falls back to default.xml only when the node is missing, not when it is present but
        /// empty, which differs from GetKayAndValueList. Attributes are read by hand, so each
        /// missing attribute becomes "" instead of null.
        /// </summary>
        public List<ClearList> GetClearList()
        {
            var clearLists = new List<ClearList>();

            XmlNode xmlNode = XmlHelper.GetNode(this.XMLPath, "/Root/clearList");
            if (xmlNode == null)
            {
                xmlNode = XmlHelper.GetNode(DefaultXMLPath, "/Root/clearList");
            }
            foreach (XmlNode item in xmlNode.ChildNodes)
            {
                var ClearList = new ClearList()
                {
                    color = item.Attributes["color"] != null ? item.Attributes["color"].Value : "",
                    icon = item.Attributes["icon"] != null ? item.Attributes["icon"].Value : "",
                    mth = item.Attributes["mth"] != null ? item.Attributes["mth"].Value : "",
                    name = item.Attributes["name"] != null ? item.Attributes["name"].Value : "",
                };


                clearLists.Add(ClearList);
            }
            return clearLists;

        }

        /// <summary>
        /// 菜单权限配置的缓存
        /// </summary>
        private static List<MenuAuthorityModel> _authorityMenu;

        public static List<MenuAuthorityModel> authorityMenu
        {
            get
            {
                if (_authorityMenu != null)
                    return _authorityMenu;


                // The mapping file path is fixed, not chosen per ERP type like XMLPath. Entries
                // that deserialize to null are skipped.
                var node = XmlHelper.GetNode("~/app_data/module/AuthorityMapper.xml", "/root");
                _authorityMenu = new List<MenuAuthorityModel>();
                foreach (var item in node.ChildNodes)
                {
                    var aMenu = ((XmlNode)item).OuterXml.PareFormXML<MenuAuthorityModel>();
                    if (aMenu != null)
                        _authorityMenu.Add(aMenu);
                }
                return _authorityMenu;
            }
        }

        /// <summary>
        /// Per-instance cache of the non-17 branch of customFieldList. The EcshopType 17 branch
        /// overwrites it on every read.
        /// </summary>
        private List<CustomFieldItem> _customFieldList;

        /// <summary>
        /// When the login shop's EcshopType is 17, the list is rebuilt on every read straight from
        /// the database fields, each marked IsCustom. Otherwise it is built once per instance from
        /// the ERP-specific template merged with the database fields. GetCustomFieldData runs
        /// before either branch, so each read queries the database even when the cached list is
        /// returned.
        /// </summary>
        public List<CustomFieldItem> customFieldList
        {
            get
            {
                var shopId = LoginUser.getLoginShopId.ToString();
                EnumErpType erpType = ErpVersion.GetErpType(shopId);
                var customerField = GetCustomFieldData(shopId);

                if (LoginUser.GetLoginShop.EcshopType == 17)
                {
                    _customFieldList = new List<CustomFieldItem>();
                    if (customerField == null) return _customFieldList;
                    foreach (var item in customerField)
                    {
                        var customFieldItem = new CustomFieldItem();
                        customFieldItem.Code = item.DataField;
                        customFieldItem.Name = item.Label;
                        customFieldItem.IsCustom = true;
                        _customFieldList.Add(customFieldItem);
                    }

                    return _customFieldList;
                }


                if (_customFieldList != null)
                    return _customFieldList;

                // string.Format writes the enum member's name, so the template is chosen by ERP
                // type name, with default.xml used when that file does not exist.
                string xMLPath = string.Format("~/app_data/customField/{0}.xml", erpType);
                if (!System.IO.File.Exists(HttpContext.Current.Server.MapPath(xMLPath)))
                {
                    xMLPath = "~/app_data/customField/default.xml";
                }


                var node = XmlHelper.GetNode(xMLPath, "/Root");
                _customFieldList = new List<CustomFieldItem>();
                if (node == null) return _customFieldList;
                foreach (var item in node.ChildNodes)
                {
                    var menu = ((XmlNode)item).OuterXml.PareFormXML<CustomFieldItem>();

                    // By operator precedence this reads as (database fields exist) || !IsCustom.
                    // Non-custom template items always pass. Custom items need at least one
                    // database field and, at the next check, one whose DataField equals their
                    // Code.
                    if (customerField != null && customerField.Count >= 1 || !menu.IsCustom)
                    {
                        var customField = customerField?.Find(x => x.DataField == menu.Code);
                        if (customField != null || !menu.IsCustom)
                        {
                            // A non-empty database label replaces the template name. Example: a
                            // template item with Code "F1", IsCustom true, and a database field
                            // "F1" labelled "Colour" is added with Name "Colour". The same item
                            // with no matching field is skipped.
                            menu.Name = !string.IsNullOrEmpty(customField?.Label) ? customField?.Label : menu.Name;


                            // Items left with an empty name are dropped, including non-custom
                            // template items that have no Name of their own and no matching label.
                            if (!string.IsNullOrEmpty(menu.Name))
                                _customFieldList.Add(menu);
                        }
                    }
                }
                return _customFieldList;
            }
        }
        /// <summary>
        /// Opens the shop's database and asks the ERP-specific product sync object for its custom
        /// field definitions. It passes the shop id as an int, with 0 given as the fallback
        /// argument of the conversion.
        /// </summary>
        static List<CustomFieldData> GetCustomFieldData(string shopId)
        {
            var db = DataBaseHelper.GetDB(shopId);
            return RALDALIN.Client.Business.Sync.ERP.Version.SyncFactory.GetProduct(shopId).GetCustomFieldData(db, shopId.ToInt32IfNull(0)
                );
        }

        private Authority _authority;

        /// <summary>
        /// Parsed once per instance from the login shop's EcshopAuthorityText JSON. FilterMenu
        /// reads it by reflection, and RemoveNoAuthorityMenu reads its flags directly.
        /// </summary>
        public Authority authority
        {
            get
            {
                if (_authority != null)
                    return _authority;


                var user = LoginUser.GetLoginShop;
                _authority = user.EcshopAuthorityText.ParseFormJson<Authority>();
                return _authority;
            }
        }

        /// <summary>
        /// 用操作人的权限过滤菜单
        /// </summary>
        /// <param name="menu"></param>
        /// <returns></returns>
        public bool FilterMenus(MenuModel menu)
        {
            // A module without children counts as visible and is left untouched; whether it is
            // shown then depends on its path in GetMenu.
            if (menu.children == null || menu.children.Count == 0)
                return true;

            // Walks backwards so RemoveAt does not shift the indices of children not yet visited.
            // Only direct children are filtered.
            for (var i = menu.children.Count - 1; i >= 0; i--)
            {
                if (!this.FilterMenu(menu.children[i]))
                    menu.children.RemoveAt(i);
            }
            // A module whose children were all filtered out is rejected, so GetMenu never adds it.
            return menu.children.Count > 0;
        }

        /// <summary>
        /// 过滤依次菜单，需要显示的菜单，返回true
        /// </summary>
        /// <param name="menu"></param>
        /// <returns></returns>
        public bool FilterMenu(MenuModel menu)
        {
            // Matches mapper entries to the menu case-insensitively on local versus the menu's
            // authority. A menu with no mapping entry is always shown.
            var find = authorityMenu?.FindAll(x => x.local.ToLower() == menu.authority.ToLower());

            if (find == null || find.Count == 0)
                return true;

            var type = authority.GetType();
            var properties = type.GetProperties();

            var result = false;
            // The entries are ORed, so one satisfied entry is enough. An entry naming a property
            // that Authority lacks counts as satisfied. Otherwise the property's string value must
            // equal the entry's trimmed value. Example: local "buybill", server "isSyncBuy", value
            // "1" shows the menu when isSyncBuy is "1" and hides it when it is "0", unless another
            // buybill entry passes.
            foreach (var item in find)
            {
                var pi = type.GetProperty(item.server);
                if (pi == null)
                    result = true;
                else if (pi.GetValue(authority, null)?.ToString() == item.value.Trim())
                    result = true;
            }

            return result;
        }

        /// <summary>
        /// Returns in-stock types first, tagged OrderType "1", then out-stock types, tagged "2", in
        /// document order. It reads only the shop's file, with no default fallback, and an empty or
        /// missing UpBillConfig yields an empty list.
        /// </summary>
        public List<UpLoadOrderType> GetUpLoadOrderType()
        {
            var upLoadOrderNodes = new List<UpLoadOrderType>();

            XmlNode xmlNode = XmlHelper.GetNode(this.XMLPath, "/Root/UpBillConfig");
            if (xmlNode == null || xmlNode.ChildNodes.Count == 0)
            {
                return upLoadOrderNodes;
            }
            var listAndWarehouse = xmlNode.SelectSingleNode("upInStock");
            if (listAndWarehouse != null)
            {
                foreach (XmlElement item in listAndWarehouse.ChildNodes)
                {
                    // Entries need both key and value; key becomes OrderCode and value becomes
                    // OrderName. Optional attributes are applied only when present, so absent ones
                    // leave the property at its default.
                    if (item.HasAttribute("key") && item.HasAttribute("value"))
                    {
                        UpLoadOrderType upLoadOrderType = new UpLoadOrderType();
                        upLoadOrderType.OrderType = "1";
                        upLoadOrderType.OrderName = item.GetAttribute("value");
                        upLoadOrderType.OrderCode = item.GetAttribute("key");
                        if (item.HasAttribute("group"))
                        {
                            upLoadOrderType.Group = item.GetAttribute("group");
                        }
                        if (item.HasAttribute("orderStatus"))
                        {
                            upLoadOrderType.OrderStatus = item.GetAttribute("orderStatus");
                        }
                        if (item.HasAttribute("IsCpBackInStock"))
                        {
                            upLoadOrderType.IsCpBackInStock = item.GetAttribute("IsCpBackInStock").ToBool();
                        }
                        if (item.HasAttribute("IsBackBillType"))
                        {
                            upLoadOrderType.IsBackBillType = item.GetAttribute("IsBackBillType").ToBool();
                        }
                        if (item.HasAttribute("IsCollectionMoney"))
                        {
                            upLoadOrderType.IsCollectionMoney = item.GetAttribute("IsCollectionMoney").ToBool();
                        }
                        if (item.HasAttribute("IsBackLogisticsNo"))
                        {
                            upLoadOrderType.IsBackLogisticsNo = item.GetAttribute("IsBackLogisticsNo").ToBool();
                        }
                        if (item.HasAttribute("IsWMSCustomFields"))
                        {
                            upLoadOrderType.IsWMSCustomFields = item.GetAttribute("IsWMSCustomFields").ToBool();
                        }
                        if (item.HasAttribute("ShowSyncWaveOrder"))
                        {
                            upLoadOrderType.ShowSyncWaveOrder = item.GetAttribute("ShowSyncWaveOrder").ToBool();
                        }
                        if (item.HasAttribute("IsCustomFieldsWrite"))
                        {
                            upLoadOrderType.IsCustomFieldsWrite = item.GetAttribute("IsCustomFieldsWrite").ToBool();
                        }
                        if (item.HasAttribute("IsQtyCustomFieldsWrite"))
                        {
                            upLoadOrderType.IsQtyCustomFieldsWrite = item.GetAttribute("IsQtyCustomFieldsWrite").ToBool();
                        }
                        // IsUploadQtySet and ShowBtypeMatchWarehouse are read only for in-stock
                        // entries. On out-stock entries those attributes are ignored.
                        if (item.HasAttribute("IsUploadQtySet"))
                        {
                            upLoadOrderType.IsUploadQtySet = item.GetAttribute("IsUploadQtySet").ToBool();
                        }
                        if (item.HasAttribute("ShowBtypeMatchWarehouse"))
                        {
                            upLoadOrderType.ShowBtypeMatchWarehouse = item.GetAttribute("ShowBtypeMatchWarehouse").ToBool();
                        }
                        upLoadOrderNodes.Add(upLoadOrderType);
                    }
                }
            }
            var orderType = xmlNode.SelectSingleNode("upOutStock");
            if (orderType != null)
            {
                foreach (XmlElement item in orderType?.ChildNodes)
                {
                    // Out-stock entries recognise IsWMSCustomFields2, IsGoodsBatch and
                    // IsErpBodyCustomFields, which in-stock entries ignore, and they skip the two
                    // in-stock-only flags.
                    if (item.HasAttribute("key") && item.HasAttribute("value"))
                    {
                        UpLoadOrderType upLoadOrderType = new UpLoadOrderType();
                        upLoadOrderType.OrderType = "2";
                        upLoadOrderType.OrderName = item.GetAttribute("value");
                        upLoadOrderType.OrderCode = item.GetAttribute("key");
                        if (item.HasAttribute("group"))
                        {
                            upLoadOrderType.Group = item.GetAttribute("group");
                        }
                        if (item.HasAttribute("orderStatus"))
                        {
                            upLoadOrderType.OrderStatus = item.GetAttribute("orderStatus");
                        }
                        if (item.HasAttribute("IsCpBackInStock"))
                        {
                            upLoadOrderType.IsCpBackInStock = item.GetAttribute("IsCpBackInStock").ToBool();
                        }
                        if (item.HasAttribute("IsBackBillType"))
                        {
                            upLoadOrderType.IsBackBillType = item.GetAttribute("IsBackBillType").ToBool();
                        }
                        if (item.HasAttribute("IsCollectionMoney"))
                        {
                            upLoadOrderType.IsCollectionMoney = item.GetAttribute("IsCollectionMoney").ToBool();
                        }
                        if (item.HasAttribute("IsBackLogisticsNo"))
                        {
                            upLoadOrderType.IsBackLogisticsNo = item.GetAttribute("IsBackLogisticsNo").ToBool();
                        }
                        if (item.HasAttribute("IsWMSCustomFields"))
                        {
                            upLoadOrderType.IsWMSCustomFields = item.GetAttribute("IsWMSCustomFields").ToBool();
                        }
                        if (item.HasAttribute("IsWMSCustomFields2"))
                        {
                            upLoadOrderType.IsWMSCustomFields2 = item.GetAttribute("IsWMSCustomFields2").ToBool();
                        }
                        if (item.HasAttribute("IsGoodsBatch"))
                        {
                            upLoadOrderType.IsGoodsBatch = item.GetAttribute("IsGoodsBatch").ToBool();
                        }
                        if (item.HasAttribute("IsWMSCustomFields2"))
                        {
                            upLoadOrderType.IsWMSCustomFields2 = item.GetAttribute("IsWMSCustomFields2").ToBool();
                        }
                        if (item.HasAttribute("IsErpBodyCustomFields"))
                        {
                            upLoadOrderType.IsErpBodyCustomFields = item.GetAttribute("IsErpBodyCustomFields").ToBool();
                        }
                        if (item.HasAttribute("ShowSyncWaveOrder"))
                        {
                            upLoadOrderType.ShowSyncWaveOrder = item.GetAttribute("ShowSyncWaveOrder").ToBool();
                        }
                        if (item.HasAttribute("IsCustomFieldsWrite"))
                        {
                            upLoadOrderType.IsCustomFieldsWrite = item.GetAttribute("IsCustomFieldsWrite").ToBool();
                        }
                        if (item.HasAttribute("IsQtyCustomFieldsWrite"))
                        {
                            upLoadOrderType.IsQtyCustomFieldsWrite = item.GetAttribute("IsQtyCustomFieldsWrite").ToBool();
                        }
                        upLoadOrderNodes.Add(upLoadOrderType);
                    }
                }
            }

            return upLoadOrderNodes;
        }




    }




    #region 实体

    /// <summary>
    /// 菜单
    /// </summary>
    [XmlType(TypeName = "Module")]
    public class MenuModel
    {
        /// <summary>
        /// Element names map the XML's capitalised tags onto these lower-case properties when
        /// GetMenu deserializes a module.
        /// </summary>
        [XmlElement("Name")]
        public string name { get; set; }
        [XmlElement("Icon")]
        public string icon { get; set; }
        [XmlElement("Authority")]
        public string authority { get; set; }
        [XmlElement("Path")]
        public string path { get; set; }
        [XmlElement("HasChild")]
        public bool hasChild { get; set; }
        /// <summary>
        /// Nested children are Module elements inside Children, deserialized recursively into the
        /// same type. FilterMenus and RemoveNoAuthorityMenu prune this list in place.
        /// </summary>
        [XmlArray("Children")]
        public List<MenuModel> children { get; set; }
    }


    /// <summary>
    /// 菜单权限配置
    /// </summary>
    [XmlType(TypeName = "item")]
    public class MenuAuthorityModel
    {
        /// <summary>
        /// 服务端属性
        /// </summary>
        [XmlElement("server")]
        public string server { get; set; }
        /// <summary>
        /// 独立端的菜单名称
        /// </summary>
        [XmlElement("local")]
        public string local { get; set; }
        /// <summary>
        /// 独立端的菜单需要的值
        /// </summary>
        [XmlElement("value")]
        public string value { get; set; }
    }

    /// <summary>
    /// One entry of an app_data/customField template. IsCustom marks entries that appear only when
    /// a matching database field exists.
    /// </summary>
    [XmlType(TypeName = "Item")]
    public class CustomFieldItem
    {
        [XmlElement("Name")]
        public string Name { get; set; }
        [XmlElement("Code")]
        public string Code { get; set; }
        [XmlElement("IsCustom")]
        public bool IsCustom { get; set; }
    }

    /// <summary>
    /// These element mappings matter only to an XML serializer; GetClearList fills the properties
    /// from attributes instead.
    /// </summary>
    [XmlType(TypeName = "ClearList")]
    public class ClearList
    {
        [XmlElement("icon")]
        public string icon { get; set; }
        [XmlElement("name")]
        public string name { get; set; }
        [XmlElement("color")]
        public string color { get; set; }
        [XmlElement("mth")]
        public string mth { get; set; }

    }
    /// <summary>
    /// 上传单据类型对象
    /// </summary>
    public class UpLoadOrderType
    {
        /// <summary>
        /// 单据名称
        /// </summary>
        public string OrderName { get; set; }
        /// <summary>
        /// 单据类型Code
        /// </summary>
        public string OrderCode { get; set; }
        /// <summary>
        /// 单据类型
        /// </summary>
        public string OrderType { get; set; }
        /// <summary>
        /// 业务模式
        /// </summary>
        public string Group { get; set; }
        /// <summary>
        /// 单据状态
        /// </summary>
        public string OrderStatus { get; set; }
        /// <summary>
        /// 是否成品退库
        /// </summary>
        public bool IsCpBackInStock { get; set; }
        /// <summary>
        /// 是否退货入库
        /// </summary>
        public bool IsBackBillType { get; set; }
        /// <summary>
        /// 是否有代收金额
        /// </summary>
        public bool IsCollectionMoney { get; set; }
        /// <summary>
        /// 是否允许维护物流单号
        /// </summary>
        public bool IsBackLogisticsNo { get; set; }
        /// <summary>
        /// 是否允许设置WMS自定义字段(备注)
        /// </summary>
        public bool IsWMSCustomFields { get; set; }
        /// <summary>
        /// 是否允许设置WMS自定义字段(备注)
        /// </summary>
        public bool IsWMSCustomFields2 { get; set; }
        /// <summary>
        /// 是否ERP单身自定义字段列
        /// </summary>
        public bool IsErpBodyCustomFields { get; set; }
        /// <summary>
        /// 批次号是否显示
        /// </summary>
        public bool IsGoodsBatch { get; set; }
        /// <summary>
        /// 是否支持商城波次拆单
        /// </summary>
        public bool ShowSyncWaveOrder { get; set; }
        /// <summary>
        /// ERP自定义字段是否可上传并且支持维护
        /// </summary>
        public bool IsCustomFieldsWrite { get; set; }
        /// <summary>
        /// ERP数量自定义字段是否可上传并且支持维护
        /// </summary>
        public bool IsQtyCustomFieldsWrite { get; set; }
        /// <summary>
        /// WMS是否存在子集上传入库
        /// </summary>
        public bool IsUploadQtySet { get; set; }
        /// <summary>
        /// WMS线上单是否不匹配默认仓库
        /// </summary>
        public bool ShowBtypeMatchWarehouse { get; set; }
    }
    #endregion
}
