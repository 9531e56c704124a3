using System;
using System.Collections.Generic;

namespace RALDALIN.SDK.FxS3.ModelResult
{
    /// <summary>
    /// V2加密协议 版本 API返回结果实体
    /// </summary>
    public class FxERPS3APIBaseResultV2
    {

        /// <summary>
        /// Content 接口返回数据 AES加密信息
        /// </summary> 
        public string Sign { get; set; }

        /// <summary>
        ///Content 接口返回数据 AES加密信息
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 接口返回信息
        /// </summary>
        public string Msg { get; set; }

         
        /// <summary>
        /// 加密类型
        /// </summary>
        public string EncryType { get; set; }
        /// <summary>
        /// 签名方式
        /// </summary>
        public string SignType { get; set; }  

                /// <summary>
        /// 请求时间戳
        /// </summary>
        public string TimeStamp { get; set; }


        /// <summary>
        /// 错误码
        /// </summary>
        public string Code { get; set; }


    }

    /// <summary>
    /// V2 加密 返回Content 解密后的实体
    /// </summary>
    public class FxERPS3APIContentV2<T>
    {
        /// <summary>
        /// 错误信息
        /// </summary>
        public List<FxERPS3APIErrorResult> Errors { get; set; }

        /// <summary>
        /// 泛型自定义 返回结果
        /// </summary>
        public T Result { get; set; }
    }

    /// <summary>
    /// API请求返回结果实体
    /// </summary>
    public class FxERPS3APIBaseResult<T>
    {

        /// <summary>
        /// 结果代号,0成功,其它失败
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 失败情况下的消息提示
        /// </summary>
        public List<FxERPS3APIErrorResult> Errors { get; set; }

        /// <summary>
        /// 泛型自定义 返回结果
        /// </summary>
        public T Result { get; set; }
    }




    /// <summary>
    /// 传回错误信息结果
    /// </summary>
    public class FxERPS3APIErrorResult
    {
        /// <summary>
        /// 错误字段信息：字段名称，订单明细内的字段名称，自定义订单字段（CustomerFiled:字段名）
        /// </summary>
        public string Field { get; set; }

        /// <summary>
        /// 错误消息说明
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 标识前面第几行
        /// </summary>
        public string RowIndex { get; set; }
    }

    /// <summary>
    /// 用于收款单推送富客返回内容
    /// </summary>
    public class FxERPS3APIGatheringBillResult
    {
        /// <summary>
        ///收款单ID
        /// </summary>
        public int BillNumberid { get; set; }

        /// <summary>
        /// 提示消息
        /// </summary>
        public string Message { get; set; }
    }
    /// <summary>
    /// 销售订单返回结果 返回金蝶财务 订单需要的参数
    /// </summary>
    public class FxERPS3SaleOrderSuccessResult
    {
        /// <summary>
        ///订单ID富客
        /// </summary>
        public int BillNumberid { get; set; }

        /// <summary>
        /// 提示消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 订单状态：此状态传递金蝶财务
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// 订单是否跳过审核 1为跳过 
        /// </summary>
        public int SkipOrder { get; set; }

        /// <summary>
        /// 单据类型1销售订单,2采购退货,3采购订单,4销售出库,5采购入库,6销售退货
        /// </summary>
        public int Type { get; set; }


        /// <summary>
        /// 版本号，以便金蝶更新调用版本
        /// </summary>
        public List<object> MetaData { get; set; }

        /// <summary>
        /// 本次富客推送成功金蝶返回的FBillNo
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 订单类型
        /// </summary>
        public string AuditStatu { get; set; } 
    }

}
