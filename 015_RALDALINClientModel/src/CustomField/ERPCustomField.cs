using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Model.CustomField
{
    /// <summary>
    /// 商品信息中扩展属性
    /// 商品信息中扩展的字段属性
    /// 商品信息中字段
    /// 
// Gear nvarchar (nvarchar (50),NULL) 30 60 档位
// Gene_Typ nvarchar (nvarchar (50),NULL) 31 61 基因型类别
// Gp_Code nvarchar (nvarchar (50),NULL) 32 62 省药品编码（医保编码）
// Gp_Std nvarchar (nvarchar (50),NULL) 33 63 省药品规格（医保规格）
// Grade nvarchar (nvarchar (50),NULL) 34 64 监控等级
// Guar_Tim decimal (decimal (18, 4),NULL) 35 65 保修期
// HS_Code nvarchar (nvarchar (50),NULL) 36 66 海关编码（海关税号）
// Med_Code nvarchar (nvarchar (50),NULL) 37 67 监控药品编码
// Med_Std nvarchar (nvarchar (50),NULL) 38 68 监控药品规格
// PMP nvarchar (100) NULL 39 69 生产厂家编码
// PM_Price nvarchar (100) NULL 40 70 厂家指导价
// Port_Cnt nvarchar (nvarchar (50),NULL) 41 71 海港口岸
// Pro_Area nvarchar (40) NULL 42 72 产地
// Sale_Cnt nvarchar (nvarchar (18,4),NULL) 43 73 销售数量上限（个）
// Simple_Sp nvarchar (nvarchar (50),NULL) 44 74 简单属性ID
// S_Type nvarchar (nvarchar (50),NULL) 45 75 仪器治疗类型
// Storage_Id nvarchar (nvarchar (50),NULL) 46 76 库房（配送库房）
// Use_Way nvarchar (nvarchar (50),NULL) 47 77 使用方式
// V_Form nvarchar (nvarchar (50),NULL) 48 78 中药饮片形态
// GspAttr nvarchar (nvarchar (50),NULL) 49 79 GSP属性
// OTC nvarchar (nvarchar (50),NULL) 50 80 OTC属性类别
// Supplement_Id nvarchar (nvarchar (50),NULL) 51 81 补充属性ID
// UsedRange nvarchar (nvarchar (50),NULL) 52 82 使用范围
// Edition nvarchar (nvarchar (50),NULL) 53 83 版本号
// SYQX_Date datetime (datetime, NULL) 54 84 生育期限
// Granulation_Type nvarchar (nvarchar ((50),),NULL) 55 85 颗粒剂型
// GMP_Date datetime (datetime, NULL) 56 86 GMP证书编号

    /// ERPCustomField:(
    ///SimpleSp,	 性状
    ///EName,	 外文名
    ///Toxicity,	 毒理
    ///TxCode,	 毒性编码
    ///WaterDissolve,	 水溶性
    ///PackageRate,	 包装容量
    ///ProArea,	 产区
    ///Collection,	 采集
    ///Diathermancy,	 透热性
    ///Absorb,	 吸收
    ///Metabolism,	 代谢
    ///Eliminate,	 排泄
    ///Ingredient,	 有效成份
    ///State,	 含药状态
    ///Component,	 组件
    ///Factory,	 工厂数
    ///Indications,	 适应症
    ///Material,	 材质
    ///Consumption,	 功率窗口
    ///Structure,	 结构
    ///ParName,	 附件
    ///UseWay,	 作用
    ///UseNum,	 功率
    ///Kind,	 类别编号
    ///InputCode2,	 助记码2
    ///InputCode3,	 助记码3
    ///CommCode,	 通用编码
    ///MainAtters, 主要属性
    ///Grade       限价标志
    ///Loadtion    位置标识
    /// )
    /// </summary>
    [Serializable]
    public class ERPCustomField
    {
        /// <summary>
        /// 备货100为必备
        /// </summary>
        public string ErpProductId { get; set; }
        /// <summary>
        /// 经营范围
        /// </summary>
        public string BusinessScope { set; get; }
        /// <summary>
        /// 持证商
        /// </summary>
        public string LicenseHolderName { set; get; }
       /// <summary>
        /// 外文名
       /// </summary>
        public string E_Name { set; get; }
        /// <summary>
        /// 化学名
        /// </summary>
        public string ChymistryName { set; get; }
        /// <summary>
        /// 标准
        /// </summary>
        public string Standard { set; get; }

        /// <summary>
        /// 类型
        /// </summary>
        public string Type { set; get; }

        /// <summary>
        /// 药品批准文号
        /// </summary>
        public string PermitNo { set; get; }
        /// <summary>
        /// 药品批准文号有效期
        /// </summary>
        public string PermitNoPeriod { set; get; }
        /// <summary>
        /// 备案留存标准
        /// </summary>
        public string D_Std { set; get; }

        /// <summary>
        /// 剂型
        /// </summary>
        public string TypeStatus { get; set; }

        /// <summary>
        /// 有效期（月）
        /// </summary>    
        public string UsefulLifeMonth { set; get; }

        /// <summary>
        /// 天
        /// </summary>
        public string UsefulLifeDay { set; get; }

        /// <summary>
        /// 产区
        /// </summary>
        public string ProArea { set; get; }
        /// <summary>
        /// 生产企业
        /// </summary>
        public string Factory { set; get; }
        /// <summary>
        /// GSP属性
        /// </summary>
        public string GSPAttr { set; get; }
        /// <summary>
        /// 储藏条件
        /// </summary>
        public QFConserveState Conserve { set; get; }

        /// <summary>
        /// Read-only text for Conserve, taken from the enum member's description on every read.
        /// Newtonsoft.Json also writes getter-only properties, so this value is sent with the
        /// object.
        /// </summary>
        public string ConserveWay => EnumHelper.GetMemberDescription<QFConserveState>(Conserve);

       
        /// <summary>
        /// 贮藏条件
        /// </summary>
        public string StorageCondition { set; get; }
        /// <summary>
        /// 作用
        /// </summary>
        public string UseWay { set; get; }

        /// <summary>
        /// 功率
        /// </summary>
        public string UseNum { set; get; }
        /// <summary>
        /// 有效成份
        /// </summary>
        public string Ingredient { set; get; }
        /// <summary>
        /// 说明
        /// </summary>
        public string Comment { set; get; }

        /// <summary>
        /// 地区
        /// </summary>
        public string Area { set; get; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { set; get; }
        /// <summary>
        /// 适应症
        /// </summary>
        public string Indications { set; get; }
        /// <summary>
        /// Catch-all for extra columns. It starts out null, so it must be created before adding to
        /// it.
        /// </summary>
        public Dictionary<string, object> OtherColumn { get; set; }

        /// <summary>
        /// 种类--包装规格表中列
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// 大包装的剂型--包装规格表中列
        /// </summary>
        public string GeneralType { get; set; }

        /// <summary>
        /// 附件--包装规格表中列
        /// </summary>
        public string ParName { get; set; }

        /// <summary>
        /// 批准文号--包装规格表中列
        /// </summary>
        public string DwgNo { get; set; }

        /// <summary>
        /// 包装量--包装规格表中列
        /// </summary>
        public string PackageQty { get; set; }

        /// <summary>
        /// 重量--包装规格表中列
        /// </summary>
        public string Weight { get; set; }
    }
}
