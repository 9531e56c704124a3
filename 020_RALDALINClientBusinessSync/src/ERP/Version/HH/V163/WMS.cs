/*
 * Two overrides: a batch stock lookup through p_hh_ROnePKGoodsStock for param.ptypeId and
 * param.ktypeId, and a writer of serial-number rows into Sn_bakdly. The lookup returns an empty
 * list rather than null when nothing comes back, and stamps the requested ids on each result. The
 * writer sends one SQL batch that deletes and then inserts, so running it again for the same bills
 * and serial numbers replaces rows instead of adding duplicates.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;


namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V163
{
    public class WMS : V162.WMS
    {
        public override List<GoodsBatchQuery> GetGoodsBatchInfoByPtype(IDataBase db, QueryGoodsBatchParam param, int vchtype = 0)
        {

            // Most procedure arguments are fixed values; only ptypeId and ktypeId are taken from
            // param.
            db.AddInParam("tosltype", 0);
            db.AddInParam("cmode", "R");
            db.AddInParam("szdbname", "GoodsStocks");
            db.AddInParam("szptypeid", param.ptypeId);
            db.AddInParam("szbtypeid", "");
            db.AddInParam("szktypeid", param.ktypeId);
            db.AddInParam("szwtypeid", "");
            db.AddInParam("szkwtypeid", "");
            db.AddInParam("custom1", "");
            db.AddInParam("operatorid", "00000");
            db.AddInParam("szsltypeid", "");
            db.AddInParam("filterstr", "");
            db.AddInParam("notshowqtyzero", "1");
            var tbl = db.GetDataTableByProc("p_hh_ROnePKGoodsStock");
            if (tbl == null || tbl.Rows.Count == 0) return new List<GoodsBatchQuery>();
            //库存查询
            var list = tbl.ToEntitiyList<GoodsBatchQuery>();
            if (list == null || list.Count == 0) return new List<GoodsBatchQuery>();
            // Every result row gets the query's ptypeId and ktypeId, overwriting whatever the
            // mapped table supplied.
            list.ForEach(p =>
            {
                p.ptypeId = param.ptypeId;
                p.ktypeId = param.ktypeId;
            });
            return list;
        }

     

        public override void AddSnBakdly(IDataBase db, List<GoodsSerialNoQuery> goodsSerialNoQuery)
        {
            // Null or empty input returns at once without running any SQL.
            if (goodsSerialNoQuery == null || goodsSerialNoQuery.Count == 0) return;
            List<string> lstSn = new List<string>();
            foreach (var item in goodsSerialNoQuery)
            {
                lstSn.AddRange(item.SerialNo);
            }
            // The delete uses every bill id and every serial number across all items as two
            // separate IN lists, followed in the same text by the insert header.
            var sql = new StringBuilder($"delete Sn_bakdly where vchcode in ({goodsSerialNoQuery.Select(p => p.BillId).ToJoinSqlString()}) and snNo in({lstSn.ToJoinSqlString()});Insert into Sn_bakdly(vchcode,dlyorder,ptypeid,ktypeid,dlydate,snNo,snNo1,snNo2,SnDemo,SnNoId,SnOrderId,accept,sltypeid,wtypeid,btypeid) values");
            foreach (var item in goodsSerialNoQuery)
            {
                // SnOrderId restarts at 1 for each item, so an item with serials X, Y and Z writes
                // rows numbered 1, 2 and 3.
                int i = 1;
                foreach (var sn in item.SerialNo)
                {
                    // Text values go through SqlText, which doubles single quotes, while BillId
                    // and BillDetialId are written unquoted.
                    sql.Append($"({item.BillId},{item.BillDetialId},'{SqlText(item.PtypeId)}','{SqlText(item.KtypeId)}','{SqlText(item.DlyDate)}','{SqlText(sn)}','','','',0,{i},0,'','','{SqlText(item.BtypeId)}'),");
                    i++;
                }

            }
            // The comma left after the last values tuple is trimmed before the batch runs.
            db.ExecSQL(sql.ToString().TrimEnd(','));
        }

        /// <summary>
        /// Convert.ToString turns null into an empty string, so a null field is written as ''.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
