using System;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 用户商城对应关系表
    /// </summary>
    [Serializable]
    public class RaldalinUserEcshopResult
    {
        /// <summary>
        /// 用户商城对应关系表ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// '租户们登陆到管理平台的ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// ecshopId
        /// </summary>
        public int LockShop { get; set; }

        /// <summary>
        /// 是否被锁定 -1已过期， 0 锁定/ 1 正常
        /// </summary>
        public int IsLocked { get; set; }

        /// <summary>
        /// 商城地址
        /// </summary>
        public string ClientUrl { get; set; }

        /// <summary>
        /// 商城名字
        /// </summary>
        public string EcshopName { get; set; }

        /// <summary>
        /// 商城网址
        /// </summary>
        public string EcshopUrl { get; set; }

        /// <summary>
        /// 授权的 AppID
        /// </summary>
        public string AppID { get; set; }

        /// <summary>
        /// 授权的 AppSecret
        /// </summary>
        public string AppSecret { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public long CreatTime { get; set; }

        /// <summary>
        /// 1 爱掌柜、2 EC+、3 EC+2.0
        /// </summary>
        public int EcshopType { get; set; }

        /// <summary>
        /// 授权AccessToken
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// 选填信息, 作为扩展字段，如 EC+2.0 的必填数据~
        /// </summary>
        public string ext { get; set; }

        /// <summary>
        /// RaldalinUserEcshopEcPlusExt
        /// </summary>
        public  RaldalinUserEcshopEcPlusExt extobj { get; set; }

        /// <summary>
        /// 否开通数据权限的商城：1，开启；其他，否
        /// </summary>
        public string EcshopAuthorityText { get; set; }

        /// <summary>
        /// 商城类型
        /// </summary>
        public string EcshopAuthorityName { get; set; }

        /// <summary>
        /// 推送数据配置ID
        /// </summary>
        public int PushID { get; set; }

        /// <summary>
        /// 推送对象
        /// </summary>
        public RaldalinUserEcshopPush raldalinUserEcshopPush { get; set; }


        /// <summary>
        /// 是否有云云erp （0 无，1有）
        /// </summary>
        public int haveYYErp { get; set; }

        /// <summary>
        /// 关联服务器
        /// </summary>
        public ServerShopRelation RaldalinServerShop { get; set; }
        /// <summary>
        /// 是否转发
        /// </summary>
        public string Client_forward { get; set; }
        /// <summary>
        /// ecplus失效时间
        /// </summary>
        public string Expire { get; set; }
    }

    /// <summary>
    /// Parsed form of the ext text on the shop account, used by the EC+ shop types.
    /// </summary>
    [Serializable]
    public class RaldalinUserEcshopEcPlusExt
    {
        /// <summary>
        /// fk_flag
        /// </summary>
        public string fk_flag { get; set; }

        /// <summary>
        /// fk_id
        /// </summary>
        public string fk_id  { get; set; }

        /// <summary>
        /// code
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// 登陆ecplus 的账号
        /// </summary>
        public string username { get; set; }

        /// <summary>
        /// ecplus登陆密码
        /// </summary>
        public string userpsw { get; set; }

        /// <summary>
        /// ecplus版本类型(lite,ultimate)
        /// </summary>
        public string shopVersion { get; set; }
        
        /// <summary>
        /// Mode, authority and role values are passed through as text set by the shop service.
        /// </summary>
        public string bizMode { get; set; }
       
        public string Authority { get; set; }

        public string SystemMode { get; set; }

        public string ProprietorId { get; set; }

        public string Proprietor { get; set; }

        public string Role { get; set; }
     
        /// <summary>
        /// A string flag rather than bool, so compare against the text the service sends.
        /// </summary>
        public string IsAutoSplit { get; set; }
    }
}
