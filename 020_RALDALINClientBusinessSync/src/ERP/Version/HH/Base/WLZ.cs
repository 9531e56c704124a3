/*
 * Supplies bill-type data for the sync layer: a paged list query that always comes back empty, and
 * a lookup from bill type codes to business-type labels.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    public class WLZ : IWLZ
    {

        private static Dictionary<string, string> _BillTypeName;

        public override PageListModleEntity GetList(IDataBase db, WLZQueryParam model)
        {
            // The database is not read; the page has a null list and zero counts, and only the
            // page size and index are copied from the query.
            return new PageListModleEntity
            {
                list = null,
                pageCount = 0,
                pageSize = model.pageSize,
                pageIndex = model.pageIndex,
                total = 0
            };
            
        }
        #region 业务类型
        /// <summary>
        /// Several codes share a label; "11" and "305" both map to the same purchase label.
        /// </summary>
        public Dictionary<string, string> BillTypeName
        {
            get
            {
                // The static field is filled on the first read and is then shared by every
                // instance, so later reads return the same dictionary without rebuilding it.
                if(_BillTypeName!=null)
                {
                    return _BillTypeName;
                }
                _BillTypeName = new Dictionary<string, string>();
                _BillTypeName.Add("11", "采购");
                _BillTypeName.Add("45", "退货");
                _BillTypeName.Add("160", "换货");
                _BillTypeName.Add("141", "结算");
                _BillTypeName.Add("305", "采购");
                _BillTypeName.Add("215", "退货");
                _BillTypeName.Add("405", "开票");
                _BillTypeName.Add("12", "组合品采购");
                _BillTypeName.Add("46", "组合品退货");
                _BillTypeName.Add("4", "支付");
                return _BillTypeName;
            }
        }
        #endregion
    }
}
