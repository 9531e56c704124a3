/*
 * Extracts orders for the stock-scoped ERP variant in two stored-procedure passes. The first pass
 * returns a page of order headers plus a total count. The distinct order ids on that page then
 * drive a second procedure that returns their detail lines. Lines are grouped back onto their
 * header, and the order type comes from the order-number prefix or the first line's UsedType. Each
 * header is then copied into a RaldalinExtractOrder that also carries the header itself in
 * UploadExtractOrder.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.YSRJDiffByStock
{
    public class ExtractOrder : IExtractOrder
    {
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Without stock ids in DistributorCode no procedure runs and an empty page is
            // returned.
            if (string.IsNullOrEmpty(pageParam.DistributorCode))
            {
                return new PageResult<List<RaldalinExtractOrder>>();
            }
            return GetBillList(db, pageParam);
        }

        private PageResult<List<RaldalinExtractOrder>> GetBillList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0,
            };

            string orderNo;
            string BeginTime;
            string EndTime;
            string mapperName = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");
            //查询条件
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);//po订单号，或业务单号
            pageParam.dicWhere.TryGetValue("BeginTime", out BeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out EndTime);

            db.AddInParam("dbName", mapperName);//对应distributorCode
            // Comma-separated stock ids such as "A1,B2" are joined into a single string parameter.
            string[] stockIds = pageParam.DistributorCode.Split(',');
            db.AddInParam("StockIds", stockIds.ToJoinSqlString());
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", BeginTime);
            db.AddInParam("endTime", EndTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            //执行存储过程
            DataSet ds = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            //订单信息
            List<RaldalinUploadExtractOrder> temp = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            //提取详情单号
            IEnumerable<string> orderNos = temp.Select(p => p.ErpOrderId).Distinct();
            //执行存储过程
            db.AddInParam("dbName", mapperName);
            db.AddInParam("orderNos", orderNos.ToJoinSqlString());
            DataTable dt = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");

            // If none of this page's orders has detail lines, the zero-count result is returned
            // even though headers were found.
            if (dt == null || dt.Rows.Count == 0)
            {
                return result;
            }

            List<RaldalinUploadExtractOrderItem> temp2 = dt.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            List<RaldalinExtractOrder> list = new List<RaldalinExtractOrder>();
            foreach (var item in temp)
            {
                // Where always returns a list, so a header with no matching lines is skipped by
                // the count check.
                List<RaldalinUploadExtractOrderItem> temp3 = temp2.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (temp3 != null && temp3.Count > 0)
                {
                    // Typing runs before the lines are attached and before the JSON snapshot, so
                    // OrderType and OrderTypeCode are already set when GetJsonByObj reads item.
                    GetErpOrderType(item, temp3);
                    temp3.ForEach(n => n.ErpOrderNo = item.ErpOrderNo);
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(temp3);
                    // OrderItems is the total quantity; for example, lines of 2 and 3 give 5.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    // A header warehouse that reads as 0 is filled from the first detail line, and
                    // the count check above guarantees that such a line exists.
                    if (item.WarehouseId.ToInt32IfNullOrEmpty() == 0)
                    {
                        //这里从详情里面找
                        RaldalinUploadExtractOrderItem first = item.OrderDetail.First();
                        item.WarehouseId = first.WarehouseId;
                        item.WarehouseNo = first.WarehouseNo;
                        item.WarehouseName = first.WarehouseName;
                    }
                    //基于QCT.Client.Model.RaldalinExtractOrder进行覆盖性操作
                    RaldalinExtractOrder obj = item.Copy();
                    obj.ShopId = pageParam.shopId;
                    obj.OrderState = item.RedWord;
                    obj.OriginalInfo = item.GetJsonByObj();
                    //最新扩展
                    obj.UploadExtractOrder = item;
                    list.Add(obj);
                }
            }

            // Headers without lines are left out of data but still counted in rowCount, so data
            // can hold fewer orders than table 0 returned.
            result.data = list;
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }

        /// <summary>
        /// Sets the order type in three steps. A mapper key found in the first three characters of
        /// ErpOrderNo wins; for example, "CT1" contains CT and gives PDSTH. Otherwise a first line
        /// with UsedType 1 gives XSTH, and any other case gives XSCK. The initial JCYXDF is always
        /// overwritten, though XF maps back to it.
        /// </summary>
        private void GetErpOrderType(RaldalinUploadExtractOrder item, List<RaldalinUploadExtractOrderItem> temp)
        {
            string orderTypeCode = item.ErpOrderNo.Substring(0, 3);                        
            string value = _dicBillTypeMapper.Keys.FirstOrDefault(n => orderTypeCode.Contains(n));
            EnumUpOrderType type = EnumUpOrderType.JCYXDF;
            if (value != null)
            {
                type = _dicBillTypeMapper[value];
            }
            else if (temp.Select(n => n.UsedType).First() == 1)
            {
                type = EnumUpOrderType.XSTH;
            }
            else
            {
                type = EnumUpOrderType.XSCK;
            }
            item.OrderTypeCode = ((int)type).ToString();
            item.OrderType = type.ToDescription();
        }
        /// <summary>
        /// Keys are two-letter markers matched by substring against the three-character prefix, so
        /// a marker may start at position 0 or 1.
        /// </summary>
        public Dictionary<string, EnumUpOrderType> _dicBillTypeMapper = new Dictionary<string, EnumUpOrderType>()
                    {
                        { "XT" ,EnumUpOrderType.BFSTH},//销退单
                        { "XF" ,EnumUpOrderType.JCYXDF},//销发单
                        { "CD" ,EnumUpOrderType.CK_CCDB},//调拨单
                        { "CT" ,EnumUpOrderType.PDSTH},//采退单
                        {"TD"  ,EnumUpOrderType.BFSTH}//转店调拨单
                    };
    }
}
