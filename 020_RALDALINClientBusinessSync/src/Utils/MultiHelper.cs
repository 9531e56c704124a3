/*
 * Decides whether multi-database mode is on by looking for "multi" in a version string. It also
 * reads the order split rule from the shop configuration. The version string can come from a
 * type's full name, a given string or a shop's app settings. A missing configuration counts as
 * having no split rule.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using System;

namespace RALDALIN.Client.Business.Sync.Utils
{
    /// <summary>
    /// 多账套助手重载类
    /// </summary>
    public class MultiHelper
    {
        #region 是否开启多账套服务

        /// <summary>
        /// 是否开启多账套 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsOpenMulti(Type type)
        {
            // Uses the full name including the namespace, so a type inside a namespace containing
            // Multi also counts.
            return IsOpenMulti(type.FullName);
        }

        /// <summary>
        /// 是否开启多账套 注意：这里的版本name要使用全路径
        /// </summary>
        /// <param name="Version"></param>
        /// <returns></returns>
        public static bool IsOpenMulti(string Version)
        {
            // The match is case-insensitive and may be anywhere in the string. For example,
            // V5Multi lowers to v5multi and returns true.
            return Version.ToLower().IndexOf("multi") > -1;
        }

        /// <summary>
        /// 是否开启多账套 
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static bool IsOpenMultiByShopId(int shopId)
        {
            // Reads the Version app setting stored under the shop id as text.
            string Version = WebConfigHelper.GetappSettings(shopId.ToString(), "Version");
            return IsOpenMulti(Version);
        }


        #endregion

        #region 多账套拆分订单信息管理

        /// <summary>
        /// 多账套拆分订单规则
        /// </summary>
        /// <returns></returns>
        public static EnumMultiBillSplitType GetBillSplitRule(RaldalinConfig cfg)
        {
            // A null cfg, or an unset nullable rule, both give None.
            return cfg?.MultiBillSplitType ?? EnumMultiBillSplitType.None;
        }

        /// <summary>
        /// 多账套拆分订单规则名称
        /// </summary>
        /// <returns></returns>
        public static string GetBillSplitRuleName(RaldalinConfig cfg)
        {
            // Returns the description text attached to the rule's enum member, so None also yields
            // its own description.
            return EnumHelper.GetMemberDescription<EnumMultiBillSplitType>(GetBillSplitRule(cfg));
        }
        /// <summary>
        /// 是否已经设置拆分订单规则
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public static bool isSettingBillSplitRule(RaldalinConfig cfg)
        {
            return GetBillSplitRule(cfg) != EnumMultiBillSplitType.None;
        }

        #endregion

    }
}
