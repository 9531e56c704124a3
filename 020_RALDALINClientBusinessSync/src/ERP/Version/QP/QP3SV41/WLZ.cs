/*
 * Supplies a bill type label lookup and a document list that is always empty, so WMS
 * logistics-center queries get a page with no rows, zero totals and the caller's own page size and
 * index.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{
    public class WLZ : global::RALDALIN.Client.Business.Sync.ERP.Interface.IWLZ
    {
        #region 单据类型字典
        /// <summary>
        /// Static, so one dictionary is filled on the first read of BillTypeName and shared by
        /// every instance afterwards; keys are bill type codes as strings, for example "11" maps to
        /// the purchase label, and reading an absent code with the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, string> _BillTypeName;
        public Dictionary<string, string> BillTypeName {
            get {
                if (_BillTypeName != null) {
                    return _BillTypeName;
                }
                else {
                    _BillTypeName = new Dictionary<string, string>();
                    //采购进货单
                    _BillTypeName.Add("11", "采购");
                    //采购退货单
                    _BillTypeName.Add("45", "退货");
                    //采购换货单
                    _BillTypeName.Add("160", "换货");
                    //采购结算单
                    _BillTypeName.Add("141", "结算");
                    //销售订单
                    _BillTypeName.Add("305", "采购");
                    //销售退货单
                    _BillTypeName.Add("215", "退货");
                    //销售换货单
                    _BillTypeName.Add("405", "开票");
                    //采购组合品进货单
                    _BillTypeName.Add("12", "组合品采购");
                    //采购组合品退货单
                    _BillTypeName.Add("46", "组合品退货");

                    return _BillTypeName;
                }
                         
            }
        }
        #endregion

        #region 获取WMS物流中心单据列表 GetList

        public override PageListModleEntity GetList(IDataBase db ,WLZQueryParam model)
        {
            // The list is null rather than empty and total and pageCount are 0, so callers must
            // handle a null list; only pageSize and pageIndex come from the query.
            return new PageListModleEntity
            {
                list = null,
                pageCount = 0,
                pageSize = model.pageSize,
                pageIndex = model.pageIndex,
                total = 0,
            };
        }

        #endregion
    }
}
