/*
 * Lists the ERP bills waiting for extraction for one shop, one page at a time.
 * GetSalesWarehousingReceiptList first makes sure BilId indexes exist, then GetOrderIndex calls an
 * index procedure for the page of bill headers and a detail procedure for the lines of those
 * bills. It attaches the lines to their headers and keeps only bills whose type code is in
 * _dicBillTypeMapper. Each kept bill becomes a RaldalinExtractOrder carrying the shop id, its
 * red/blue flag and a JSON copy of the source header.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SSS4.Base
{
    //查询所有需抽取的单据
    //raldalin_sys_data库  RALDALIN_Extract_OrderIndexList
    public class ExtractOrder : IExtractOrder
    {

        /// <summary>
        /// 单据类型对应信息
        /// </summary>
        public Dictionary<string, EnumUpOrderType> _dicBillTypeMapper = new Dictionary<string, EnumUpOrderType>()
        {
            {"2",EnumUpOrderType.Payout  },
            {"3",EnumUpOrderType.Payment  },
            {"7",EnumUpOrderType.OverflowAllot},
            {"12",EnumUpOrderType.Sale },
            {"13",EnumUpOrderType.SaleReturn },
            {"15",EnumUpOrderType.Sale },
            {"16",EnumUpOrderType.SaleReturn },
            {"17",EnumUpOrderType.SkipAllot },
            {"27",EnumUpOrderType.PurchaseApplication },
            {"28",EnumUpOrderType.PurchaseOrder },
            {"30",EnumUpOrderType.AllotApply },
            {"31",EnumUpOrderType.Allot }
        };

        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {

            // Runs on every call, and the IF NOT EXISTS guards in CreateIndex make repeat runs do
            // nothing once the indexes exist.
            CreateIndex(db); //创建索引
            return GetOrderIndex(db, pageParam);
        }


        //专门用于查询ERP 出库入库调拨信息
        private PageResult<List<RaldalinExtractOrder>> GetOrderIndex(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Every early exit returns this empty page: data stays unset, both counts are 0 and
            // only pageSize is echoed.
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            string orderNo = null;
            string sTime = null;
            string eTime = null;
            // The target ERP database name is a per-shop app setting, looked up by the shop id as
            // text and the key dbname.
            string dbName = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out sTime);
            pageParam.dicWhere.TryGetValue("EndTime", out eTime);

            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("sTime", sTime);
            db.AddInParam("eTime", eTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);

            // isRedo picks the _redo variant of the index procedure, and both get the same
            // parameters. Table 0 holds the header rows of the page, and the first cell of table 1
            // is read as the total count.
            DataSet retSet = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            if (retSet == null || retSet.Tables == null || retSet.Tables[0].Rows.Count == 0)
            {
                return result;
            }

            var orderList = retSet.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            // Header rows can repeat an ErpOrderId, so the ids are de-duplicated before being
            // joined into the orderNos string for the detail procedure.
            var distinctOrderNos = orderList.Select(p => p.ErpOrderId).Distinct();

            db.AddInParam("dbName", dbName);
            db.AddInParam("orderNos", distinctOrderNos.ToJoinSqlString());
            DataTable dtDetails = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");
            // If none of the page's bills has detail lines, the whole page comes back empty with
            // rowCount 0, even though headers were found.
            if (dtDetails == null || dtDetails.Rows.Count == 0)
                return result;
            var orderEntrys = dtDetails.ToEntitiyList<RaldalinUploadExtractOrderItem>();


            List<RaldalinExtractOrder> list = new List<RaldalinExtractOrder>();

            // Takes the first header row per ErpOrderId, so a bill listed twice yields one order.
            // Type codes outside the mapper are dropped: codes 12 and 15 both map to Sale, while
            // an unmapped code such as 5 is skipped.
            foreach (var queryItem in orderList.GroupBy(p => p.ErpOrderId).Select(g => g.First()))
            {
                if (_dicBillTypeMapper.Keys.Contains(queryItem.OrderTypeCode))
                {
                    // Lines are matched to the header by ErpOrderId, and a bill with no matching
                    // lines still passes with an empty OrderDetail.
                    var queryEntrys = orderEntrys.Where(p => p.ErpOrderId == queryItem.ErpOrderId).ToList();
                    if (queryEntrys != null)
                    {
                        queryItem.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                        queryItem.OrderDetail.AddRange(queryEntrys);

                        // 设置不同单据类型所带的特殊信息
                        BillExtractHelper.SetBillTypeInfo(queryItem, _dicBillTypeMapper);

                        // SetBillTypeInfo runs first, so the copy and the JSON in OriginalInfo are
                        // taken from the header after its lines and type-specific information are
                        // set.
                        var orderInfo = queryItem.Copy<RaldalinExtractOrder>();

                        orderInfo.ShopId = pageParam.shopId;
                        orderInfo.OrderState = queryItem.RedWord;//标记红蓝字
                        orderInfo.OriginalInfo = queryItem.GetJsonByObj();
                        orderInfo.UploadExtractOrder = queryItem;
                        list.Add(orderInfo);
                    }
                }
            }
            result.data = list;
            // The total comes from the index procedure's second table, not from list.Count, so
            // bills dropped by the type filter on this page do not lower it.
            result.rowCount = retSet.Tables[1].Rows[0][0].ToInt32IfNull();
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }


        /// <summary>
        /// 创建索引
        /// </summary>
        /// <param name="db"></param>
        private void CreateIndex(IDataBase db)
        {
            // Each block checks sysIndexes for the named index on its table and creates a
            // descending BilId index only if it is absent. The three tables are d_Other, d_Sale
            // and d_Buy.
            string sql = @"IF NOT EXISTS(SELECT * FROM sysIndexes WHERE id =object_id('d_Other') and name = 'index_d_other_bilId')
                BEGIN
                CREATE INDEX [index_d_other_bilId] ON [d_Other] ( BilId DESC);
                END
              

                IF NOT EXISTS(SELECT * FROM sysIndexes WHERE id =object_id('d_Sale') and name = 'index_d_Sale_bilId')
                BEGIN
                CREATE INDEX [index_d_Sale_bilId] ON [d_Sale] ( BilId DESC);
                END
              

                IF NOT EXISTS(SELECT * FROM sysIndexes WHERE id =object_id('d_Buy') and name = 'index_d_Buy_bilId')
                BEGIN
                CREATE INDEX [index_d_Buy_bilId] ON [d_Buy] ( BilId DESC);
                END
                ";

            db.ExecSQL(sql);
        }
    }
}
