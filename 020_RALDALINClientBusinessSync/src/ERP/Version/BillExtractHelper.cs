/*
 * Normalises an extracted bill so it uses the system's own bill type. GetUseType maps the ERP bill
 * type code through the supplied dictionary to an EnumUpOrderType. It then derives a use type of
 * 1, 2 or 0 from that type. SetBillTypeInfo writes the standard code and description back onto the
 * bill and pushes the use type down to detail lines that have none. It flips that use type for
 * red-word bills, totals the line quantities, and fills a missing warehouse from the first line.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    public class BillExtractHelper
    {
        /// <summary>
        /// 获取到单的实际使用类型
        /// </summary>
        /// <param name="erpBillTypeMapper">KEY:ERP的单据类型编码 Value:单据的类型</param>
        public static BillTypeInfo GetUseType(string erpBillTypeCode, Dictionary<string, EnumUpOrderType> erpBillTypeMapper)
        {
            // A code missing from the mapper is not rejected: getStanrdBillType returns the enum
            // cast of 9999999, which reaches the switch default and keeps useType 0.
            var billType = getStanrdBillType(erpBillTypeMapper, erpBillTypeCode);
            BillTypeInfo rlt = new BillTypeInfo()
            {
                useType = 0,
                billTypeName = billType.ToDescription(),
                billType = billType,
                billTypeCode = (int)billType
            };

            // The first five listed types give useType 2 and the next five give 1. Any other type
            // keeps 0, which SetBillTypeInfo reads as "leave the line's use type alone".
            switch (billType)
            {
                case EnumUpOrderType.进仓退货单:
                case EnumUpOrderType.其他入库单:
                case EnumUpOrderType.盘盈入库单:
                case EnumUpOrderType.采购单:
                case EnumUpOrderType.采购入库单:
                    rlt.useType = 2;
                    break;
                case EnumUpOrderType.采购退货出库单:
                case EnumUpOrderType.撤单:
                case EnumUpOrderType.撤销出库:
                case EnumUpOrderType.赊销切单:
                case EnumUpOrderType.赊销出单:
                    rlt.useType = 1;
                    break;
            }
            return rlt;
        }

        /// <summary>
        /// 单据类型处理
        /// </summary>
        /// <param name="erpBillTypeMapper">KEY:ERP的单据类型编码 Value:单据的类型</param>
        public static void SetBillTypeInfo(RaldalinUploadExtractOrder billInfo, Dictionary<string, EnumUpOrderType> erpBillTypeMapper)
        {
            BillTypeInfo billTypeInfo = GetUseType(billInfo.OrderTypeCode, erpBillTypeMapper);//获取到单的实际使用类型

            // The ERP code is replaced by the integer value of the standard enum, so after this
            // call OrderTypeCode no longer holds the original ERP code.
            billInfo.OrderTypeCode = billTypeInfo.billTypeCode.ToString();
            billInfo.OrderType = billTypeInfo.billTypeName;
            billInfo.OrderDetail.ForEach(i =>
            {
                // A line that already has a nonzero UsedType is skipped entirely, including the
                // red-word flip below.
                if (i.UsedType != 0) return;

                if (billTypeInfo.useType != 0) //实际使用类型与单据类型存在差异时
                {
                    i.UsedType = billTypeInfo.useType;
                }

                #region 红蓝单处理
                // The flip turns 1 into 2 and any other value into 1. A line that got useType 2 on
                // a "T" bill ends as 1, and a line left at 0 also becomes 1.
                if (billInfo.RedWord == "T") //红字出入库标记
                {
                    i.UsedType = i.UsedType == 1 ? 2 : 1;
                }
                #endregion
            });
            #region 单据总件数处理
            // The sum covers every detail line, including those skipped above.
            billInfo.OrderItems = billInfo.OrderDetail.Sum(p => p.Qty);
            #endregion
            #region 获取并设置仓库信息
            // The header warehouse counts as missing when it is null, empty or parses to 0. In
            // that case it is copied from the first detail line, and First() throws if OrderDetail
            // is empty.
            if (billInfo.WarehouseId.ToInt32IfNullOrEmpty(0) == 0) //收货仓库
            {
                var item = billInfo.OrderDetail.First();
                billInfo.WarehouseId = item.WarehouseId;
                billInfo.WarehouseNo = item.WarehouseNo;
                billInfo.WarehouseName = item.WarehouseName;
            }
            #endregion
        }

 
        /// <summary>
        /// 获取实际的标准单据的类型
        /// </summary>
        private static EnumUpOrderType getStanrdBillType(Dictionary<string, EnumUpOrderType> erpBillTypeMapper, string erpBillTypeCode)
        {

            // Dictionary.ContainsKey throws ArgumentNullException if erpBillTypeCode is null.
            if (erpBillTypeMapper.ContainsKey(erpBillTypeCode))
            {
                return erpBillTypeMapper[erpBillTypeCode];
            }
            return (EnumUpOrderType)9999999;
        }
    }

    /// <summary>
    /// Holds the result of GetUseType. billTypeCode is the integer value of billType, and useType
    /// is 1, 2 or 0 as chosen in the switch.
    /// </summary>
    public class BillTypeInfo
    {
        public string billTypeName { get; set; }
        public int useType { get; set; }
        public int billTypeCode { get; set; }
        public EnumUpOrderType billType { get; set; }
    }
}
