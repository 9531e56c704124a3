/*
 * Shared helpers that ERP version subclasses call while writing WMS bills. They match a callback
 * line to an ERP unit row, query stock, update a bill's comment fields, allocate serial numbers,
 * renumber a display column and look up the AtypeId account. Each database helper adds its
 * parameters to the passed IDataBase and then runs one statement, so parameters must be added just
 * before the query that uses them. Both GetSerial overloads remove what they use from the caller's
 * serial list, so calls made line by line hand each later line only the serials that remain.
 * Failures raise WMSException with code -2 for units and -3 for accounts.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.RALDALINClientResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    /// <summary>
    /// 通用拉取类，此类方法可直接供子类调用
    /// </summary>
    public partial class WMS : IWMS
    {
        public override DataRow GetUnit(string ptypeid, DataTable unitTable, List<ParamCallBackDetail> listBackDetail)
        {
            // Unit rows are filtered by ptypeid; a null table or no matching rows throws, naming
            // the first detail's SKU.
            DataRow[] units = unitTable?.Select("ptypeid = '" + ptypeid + "'");

            if (units == null || units.Count() == 0)
            {
                throw new WMSException(-2, "未找到商品[" + listBackDetail[0].skuName + "]相关单位信息！");
            }

            DataRow unitRow = null;
            foreach (var item in listBackDetail)
            {
                // Matching falls back in three steps: name and rate together, then rate alone,
                // then name alone. For example, for assUnit "box" with rate 12 against rows (box,
                // 10) and (case, 12), the second step returns the case row.
                unitRow = units.Where(p => p["UnitName"].ToString() == item.assUnit && p["UnitRate"].ToDecimalIfNull(0) == item.unitRate.ToDecimalIfNull(0)).FirstOrDefault();

                if (unitRow == null || unitRow["UnitName"].IsNull())
                {
                    unitRow = units.Where(p => p["UnitRate"].ToDecimalIfNull(0) == item.unitRate.ToDecimalIfNull(0)).FirstOrDefault();
                }

                if (unitRow == null || unitRow["UnitName"].IsNull())
                {
                    unitRow = units.Where(p => p["UnitName"].ToString() == item.assUnit).FirstOrDefault();
                }

                // If none of the three steps finds a row, this throws for the current detail.
                if (unitRow == null || unitRow["UnitName"].IsNull())
                {
                    throw new WMSException(-2, "未找到商品[" + item.skuName + "]相关单位[" + item.assUnit + "]！");
                }



                // A found row is returned at once, so the result comes from the first detail,
                // which either returns here or throws above.
                if (unitRow != null && unitRow["UnitName"].IsNotNull())
                {
                    return unitRow;
                }
            }

            return unitRow;
        }

        /// <summary>
        /// 获取账户的库存，如果传入的仓库不为空，则获取该仓库的库存，负责获取总仓库的库存
        /// </summary>
        /// <param name="operId">当前操作员</param>
        /// <param name="ptypeid">商品内码</param>
        /// <returns></returns>
        public DataTable CheckPtypeBatchStock(IDataBase db, string operId, string ktypeid, string ptypeid, int billtype, int cargoid, string stypeid)
        {
            // Null ids become empty strings before they are bound.
            db.AddInParam("operId", operId ?? "");
            db.AddInParam("ktypeid", ktypeid ?? "");
            db.AddInParam("ptypeid", ptypeid ?? "");
            db.AddInParam("stypeid", stypeid ?? "");
            db.AddInParam("cargoid", cargoid);

            // billtype is formatted into the text while the other values are bound; the remaining
            // arguments to Web_StockGoodsNumber are fixed.
            string sql = string.Format("exec Web_StockGoodsNumber @OperatorID=@operId,@Ktypeid=@ktypeid,@PtypeId=@ptypeid,@isgoodsnumber=0,@billtypeid={0},@btypeid='',@cargoid=@cargoid,@wxproperty=0,@itemid=0,@iscombined=0,@stypeid=@stypeid,@isall=0,@filterStr='',@AllowNegative=0",
                billtype);

            return db.GetDataTable(sql);
        }
        public override string GetErpBillType(EnumUpOrderType upOrderType)
        {
            return IxsaVanOrderIndexHelper.GetErpVchType(upOrderType);
        }

        public virtual void UpdateBillSummaryOrComment(IDataBase db, int billIndex, int summaryOrComment, string remark, string summary, string explain, string billTableName = "BillIndex")
        {
            // GetSummaryOrComment decides the texts; its Summary entry is written to Comment and
            // its Comment entry to Explain.
            var sw = GetSummaryOrComment(summaryOrComment, remark, summary, explain);

            db.AddInParam("Comment", sw["Summary"]);
            db.AddInParam("Explain", sw["Comment"]);

            // The table name and bill id are formatted into the statement, so billTableName
            // selects which index table is updated.
            db.ExecSQL(string.Format("update {0} set Comment=@Comment,Explain=@Explain where BillNumberId={1};", billTableName, billIndex));
        }

        /// <summary>
        /// 判断序列号，如果序列号不够，则一次性会全部都返回空
        /// </summary>
        /// <param name="qty">传入的商品数量</param>
        /// <param name="serialNo">传入的序列列表</param>
        /// <returns>返回的序列号</returns>
        public virtual string GetSerial(decimal qty, List<string> serialNo)
        {
            // A null or empty list, or a zero qty, gives an empty string and leaves the list
            // untouched.
            if (serialNo == null || serialNo.Count == 0)
            {
                return "";
            }

            if (qty == 0)
            {
                return "";
            }

            // The cast truncates qty, so 2.7 takes two serials; when fewer serials than qty
            // remain, all of them are taken.
            var newSerialArrayList = serialNo.Skip(0).Take((int)qty).ToList();


            // Used serials are removed from the front of the caller's list. For example, with list
            // A, B, C and qty 2, A and B are returned, joined by the separator with one at each
            // end, and C is left in the list.
            serialNo.RemoveRange(0, newSerialArrayList.Count >= serialNo.Count ? serialNo.Count : newSerialArrayList.Count);

            return "я" + string.Join("я", newSerialArrayList) + "я";
        }

        /// <summary>
        /// 判断要提交到ERP的序列号，如果序列号不够，则按照商品数量补齐，判断当前提交的序列号在ERP中是否是可用的，如果不可用则替换
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vchtype">单据类型，此参数主要用于判断是不是要退回序列，如果为0表示需要退回序列，如果非0 则直接提交序列</param>
        /// <param name="serialNo">待提交的序列</param>
        /// <param name="goodsBatch">当前商品行信息，主要用于判断商品数量是否是小于0</param>
        /// <param name="stypeID">序列号所有的仓库ID，多账户开启了才有</param>
        /// <returns></returns>
        public virtual string GetSerial(IDataBase db, int vchtype, List<string> serialNo, GoodsBatchQuery goodsBatch, string stypeID)
        {
            if (serialNo == null || serialNo.Count == 0)
            {
                return "";
            }

            // A zero or negative quantity returns an empty string without consuming any serials.
            if (goodsBatch.qty <= 0)
            {
                return "";
            }

            // vchtype 0 takes the supplied serials unchecked, in the same way as the other
            // overload.
            if (vchtype == 0)
            {
                var newSerialArrayList = serialNo.Skip(0).Take(goodsBatch.qty.ToInt32IfNull(0)).ToList();

                serialNo.RemoveRange(0, newSerialArrayList.Count >= serialNo.Count ? serialNo.Count : newSerialArrayList.Count);

                return "я" + string.Join("я", newSerialArrayList) + "я";
            }
            else
            {
                db.AddInParam("PtypeID", goodsBatch.ptypeId);
                db.AddInParam("KtypeID", goodsBatch.ktypeId);
                db.AddInParam("STypeId", stypeID);

                // This loads the serials with State 1 for this product, warehouse and STypeId;
                // each one used is removed from dt so it is not handed out twice.
                DataTable dt = db.GetDataTable("select * from GP_CruPTypeSerial where PtypeID=@PtypeID and KtypeID=@KtypeID and STypeId=@STypeId and State=1");

                List<string> newSerialArrayList = new List<string>();

                // One serial is issued per unit of qty. When serialNo runs out, available serials
                // from the ERP fill the remainder.
                for (int i = 0; i < (int)goodsBatch.qty; i++)
                {
                    // Once the supplied list is used up, free ERP serials fill the rest; if none
                    // are left, productIsUpdate is set and the loop stops short of qty.
                    if (serialNo.Count == 0)
                    {
                        var freeRow = dt?.Select().FirstOrDefault();
                        if (freeRow == null)
                        {
                            goodsBatch.productIsUpdate = true;
                            break;
                        }
                        newSerialArrayList.Add(freeRow["Serial"].ToString());
                        dt.Rows.Remove(freeRow);
                        continue;
                    }

                    // With no free ERP serials, the supplied serial is used unchecked and
                    // productIsUpdate is set.
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        newSerialArrayList.Add(serialNo[0]);
                        goodsBatch.productIsUpdate = true;
                        serialNo.RemoveAt(0);
                    }
                    else
                    {
                        // A supplied serial that is free in the ERP is kept; otherwise any other
                        // free serial replaces it.
                        var sqlRow = dt.Select("Serial='" + serialNo[0] + "'").FirstOrDefault();

                        if (sqlRow != null)
                        {
                            newSerialArrayList.Add(serialNo[0]);
                        }
                        else
                        {
                            sqlRow = dt.Select("Serial<>'" + serialNo[0] + "'").FirstOrDefault();
                            if (sqlRow != null)
                            {
                                newSerialArrayList.Add(sqlRow["Serial"].ToString());
                            }
                        }

                        // When no replacement exists, the supplied serial is used and
                        // productIsUpdate is set; in every case the supplied serial is then
                        // dropped from the list.
                        if (sqlRow != null)
                        {
                            dt.Rows.Remove(sqlRow);
                        }
                        else
                        {
                            newSerialArrayList.Add(serialNo[0]);
                            goodsBatch.productIsUpdate = true;
                        }

                        serialNo.RemoveAt(0);
                    }



                }

                // For example, with qty 3, supplied X, and free X and Y, X is kept, Y fills the
                // second slot and the third slot finds nothing, so the result holds X and Y and
                // productIsUpdate is true.
                return "я" + string.Join("я", newSerialArrayList) + "я";
            }

        }

        public void SetTabelShowOrder(DataTable dataTable, string columnsName = "ShowOrder")
        {
            // Tables without the column are left unchanged.
            if (!dataTable.Columns.Contains(columnsName))
            {
                return;
            }

            int i = 1;
            // Rows are numbered from 1 in the order Select() returns them.
            foreach (var item in dataTable.Select())
            {
                item[columnsName] = i;
                i++;
            }
        }

        public virtual string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {

            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            // One batch returns three tables: the IsUseAcSystem setting, the aloneusebsys setting,
            // and the account row for this bill type and stype.
            DataSet ds = db.GetDataSet("select top 1 * from sysdata where SubName ='IsUseAcSystem';"
                + "SELECT top 1 *  FROM dbo.sysdata WHERE SubName='aloneusebsys';"
                 + "select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid;");

            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                throw new WMSException(-3, "获取账务数据出现问题！");
            }

            //是否启用账务
            if (ds.Tables[0].Rows[0]["SubValue"].ToInt32IfNull(0) == 0)
            {
                // A SubValue of 0 in the first setting returns an empty id without any account
                // lookup.
                return "";
            }

            //是否独立账务
            if (ds.Tables[1] != null && ds.Tables[1].Rows.Count > 0 && ds.Tables[1].Rows[0]["SubValue"].ToInt32IfNull(0) == 1)
            {
                // A SubValue of 1 in aloneusebsys also returns an empty id.
                return "";
            }

            // Past both checks, an account row with a non-empty AtypeId is required; otherwise -3
            // is thrown.
            if (ds.Tables[2] == null || ds.Tables[2].Rows.Count == 0)
            {
                throw new WMSException(-3, "请先设置往来科目！");
            }

            var atypeId1 = ds.Tables[2].Rows[0]["AtypeId"].ToString();//往来科目

            if (atypeId1.IsNullOrEmpty())
            {
                throw new WMSException(-3, "请先设置往来科目！");
            }

            return atypeId1;
        }

        /// <summary>
        /// 返回错误吗对应的错误信息
        /// </summary>
        protected Dictionary<int, string> errorCodeMsg = new Dictionary<int, string>() { 
                { 1000, "没有单据过账的权限" },
                { 1111, "该单据不存在或已过账" },
                { 301, "单据日期必须大于或等于当前会计期间的起始日期" },
                { 1122, "该单据需要审核" },

                { 1121, "券编码在不在" },
                { 1115, "退货单使用优惠券 ，判断 是否整单退货" },
                { 1116, "失效日期>当前日期" },
                { 1117, "适用分支机构" },
                { 1118, "判断优惠券状态" },

                { 1119, "" },
                { 1123, "多账户有值，品牌没值的情况" },
                { 1120, "" },
                { -499, "同价调拨单,变价调拨单过账前判断引用单据的状态" },
                { 77, "单据已经过帐" },
                { -333, "该会员储值充值单过账后会导致充值余额为负,不能过账" },
                { 705, "充值金额不允许为负" },
                { 818, "主单金额不对" }
            };
    }
}
