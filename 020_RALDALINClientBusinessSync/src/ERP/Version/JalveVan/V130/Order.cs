using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extends;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using SDK_WMSBill = RALDALIN.SDK.Model.WMSBill;


namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130

{
    /// <summary>
    /// 订单类
    /// </summary>
    public class Order : global::RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120.Order
    {
        /// <summary>
        /// Type name written into the draft JSON; the assembly version must match the 13.0 system.
        /// </summary>
        public override string YYDllInfo
        {
            get { return "Ufida.T.SA.DTO.SaleDeliveryDTO, Ufida.T.SA.DTO, Version=13.0.0.0, Culture=neutral, PublicKeyToken=null"; }
        }

        /// <summary>
        /// 生成订单草稿表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <param name="errorMsg"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, ref string errorMsg, string ErpOrderNo = "")
        {
            // Uses the given order number, or builds one from the order and shop IDs when it is
            // empty.
            var xClassIntroduction = ErpOrderNo.GetNullToStr();
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                xClassIntroduction = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            // Returns -1 when a bill with this code already exists, so the same order is not saved
            // twice.
            DataTable erpVch = ExistsBill(db, xClassIntroduction, "");
            if (erpVch != null && erpVch.Rows.Count != 0)
            {
                return -1;
            }

            var CommentStr = "366ec:";
            // This replaces the initial value; the comment is built from the order and capped by
            // the 255 argument.
            CommentStr = OrderImportUtil.GetCommentStr(index, cfg, 255);
            // Orders whose buyer memo mentions points redemption get a marker added to the
            // comment.
            if (index.buyerMemo.Contains("积分换购"))
            {
                CommentStr += "【积分换购】";
            }

            OrderJSON MPNewCustomer = new OrderJSON();
            MPNewCustomer.data = new Data();
            MPNewCustomer.__type = "";
            MPNewCustomer.type = "";

            // Each ID is paired with an object carrying the same Id, so both must be changed
            // together.
            MPNewCustomer.data.__type = YYDllInfo;
            MPNewCustomer.data.id = null;
            MPNewCustomer.data.idvoucherstate = "181";
            MPNewCustomer.data.voucherdate = null;
            MPNewCustomer.data.idissaleout = "305";
            MPNewCustomer.data.iddepartment = erpcfg.DTypeId.ToInt32IfNull();
            MPNewCustomer.data.issaleout = new Issaleout()
            {
                Id = "305",
                Code = "00",
                Name = "未出库"
            };
            MPNewCustomer.data.idwarehouse = erpcfg.KTypeId;
            MPNewCustomer.data.idiscancel = "428";
            MPNewCustomer.data.iscancel = new Iscancel();
            MPNewCustomer.data.iscancel.Id = "428";
            MPNewCustomer.data.iscancel.Code = "NoSettle";
            MPNewCustomer.data.iscancel.Name = "未结清";
            MPNewCustomer.data.ismodifiedcode = false;
            // A missing creation time falls back to DateTime.MinValue, giving 0001-01-01.
            MPNewCustomer.data.voucherdate = index.createTime.ToDateTimeIfNull(DateTime.MinValue).ToString("yyyy-MM-dd");
            MPNewCustomer.data.code = xClassIntroduction;
            MPNewCustomer.data.idbusinesstype = 65;
            MPNewCustomer.data.idinvoicetype = "281";
            MPNewCustomer.data.invoicetype = new Invoicetype()
            {
                Id = "281",
                Code = "01",
                Name = "专用发票"
            };
            MPNewCustomer.data.saleinvoiceno = "";
            MPNewCustomer.data.idcustomer = erpcfg.BTypeId.ToInt32IfNull();
            // The settling customer is always the same as the ordering customer.
            MPNewCustomer.data.idsettlecustomer = MPNewCustomer.data.idcustomer;
            MPNewCustomer.data.mobilephone = "";
            MPNewCustomer.data.memberaddress = "";
            MPNewCustomer.data.idcollaborateupvouchertype = null;
            MPNewCustomer.data.idcollaborateupvoucher = null;
            // Exchange rate 1 goes with this currency ID; changing one needs the other checked.
            MPNewCustomer.data.idcurrency = 4;
            MPNewCustomer.data.exchangerate = 1;
            // 0001-01-01 is used throughout as the empty date.
            MPNewCustomer.data.deliverydate = "0001-01-01";
            MPNewCustomer.data.address = "";
            MPNewCustomer.data.linkman = "";
            MPNewCustomer.data.contactphone = "";
            MPNewCustomer.data.idrdstyle = 17;
            MPNewCustomer.data.discountrate = 1;
            MPNewCustomer.data.origprereceiveamount = 0;
            MPNewCustomer.data.origsettleamount = 0;
            MPNewCustomer.data.iscounteractdelivery = false;
            MPNewCustomer.data.ispricetrace = true;
            MPNewCustomer.data.isautogenerateinvoice = false;
            MPNewCustomer.data.isseparatebywarehouse = false;
            MPNewCustomer.data.iddatasource = "1531";
            MPNewCustomer.data.datasource = new Datasource()
            {
                Id = "1531",
                Code = "02",
                Name = "线上业务",
                ExternalVoucherCode = xClassIntroduction
            };
            MPNewCustomer.data.sourcevouchercode = "";
            MPNewCustomer.data.sourcevoucherdate = "0001-01-01";
            MPNewCustomer.data.isautogeneratesaleout = false;
            MPNewCustomer.data.isnomodify = "";
            MPNewCustomer.data.isnoarapbookkeeping = false;
            MPNewCustomer.data.collaboratevouchercode = "";
            MPNewCustomer.data.memo = xClassIntroduction;
            MPNewCustomer.data.maker = erpcfg.EtypeInfo?.EFullName;
            MPNewCustomer.data.reviser = "";
            MPNewCustomer.data.auditor = "";
            MPNewCustomer.data.auditeddate = "0001-01-01";
            MPNewCustomer.data.printcount = 0;
            MPNewCustomer.data.idmarketingorgan = 1;
            MPNewCustomer.data.idrecivetype = "7";
            MPNewCustomer.data.recivetype = new Recivetype()
            {
                Id = "7",
                Code = "05",
                Name = "其它"
            };
            // Whole order total goes into both pre-tax and tax-included amounts, with no separate
            // tax split.
            MPNewCustomer.data.origamount = index.finalFee.ToDecimalIfNull(0);
            MPNewCustomer.data.origtaxamount = index.finalFee.ToDecimalIfNull(0);
            MPNewCustomer.data.amount = index.finalFee.ToDecimalIfNull(0);
            MPNewCustomer.data.taxamount = MPNewCustomer.data.amount;
            MPNewCustomer.data.name = null;
            MPNewCustomer.data.status = "1";
            MPNewCustomer.data.saledeliverydetails = new Saledeliverydetails();
            MPNewCustomer.data.saledeliverydetails.__type = saledeliverydetailsDllInfo;
            MPNewCustomer.data.saledeliverydetails.type = "";
            MPNewCustomer.data.saledeliverydetails.cols = getCols();
            // Rows are built against the columns just set, so getCols must run first.
            MPNewCustomer.data.saledeliverydetails.rows = getRows(db, cfg, erpcfg, index, MPNewCustomer.data.saledeliverydetails.cols, ref errorMsg);
            // Stops without saving if no rows were built or a row reported an error.
            if (MPNewCustomer.data.saledeliverydetails.rows == null || !string.IsNullOrEmpty(errorMsg))
            {
                return 0;
            }
            // Cleared so that a failed insert below reports no stale message.
            errorMsg = "";
            #region   插入单据草稿表
            string sql = masterBillDftSql;
            // DraftType 0 and IsHandMade 1 are stored with the draft; parameters must match the
            // names in masterBillDftSql.
            db.AddInParam("DraftType", 0);
            db.AddInParam("VoucherName", "SaleDelivery");
            db.AddInParam("Json", MPNewCustomer.GetJsonByObj());
            db.AddInParam("Name", "SaleDeliveryDTO");
            db.AddInParam("CreatedTime", DateTime.Now);
            db.AddInParam("Code", xClassIntroduction);
            db.AddInParam("UserId", erpcfg.ETypeId);
            db.AddInParam("IsHandMade", 1);

            // Returns 1 when the draft row is written, 0 on failure.
            if (db.ExecSQL(sql))
            {
                return 1;
            }
            else
            {
                return 0;
            }
            #endregion
        }

        /// <summary>
        /// 柚柚畅捷用不了priuserdefnvc1${priuserdefnvc1}
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpVchcode"></param>
        /// <param name="tableName"></param>
        /// <param name="erpVchType">外部字符串：其它出库单 内部字符串：TransVch其它出库单</param>
        /// <returns></returns>
        public override DataTable GetErpOrderCustomFields(IDataBase db, List<string> erpVchcode, string tableName, string erpVchType)
        {
            // The custom field columns are listed by name rather than through a placeholder
            // pattern. The vch type label has quotes doubled so it stays a literal in the query.
            string sql = "select id,'" + (erpVchType ?? "").Replace("'", "''") + "' as vchType,priuserdefnvc1,priuserdefnvc2,priuserdefnvc3,priuserdefnvc4,priuserdefnvc5,priuserdefnvc6,priuserdefdecm1,priuserdefdecm2,priuserdefdecm3,priuserdefdecm4,priuserdefdecm5,priuserdefdecm6 from " + tableName + " where id in (" + erpVchcode.ToJoinSqlString() + ")";
            return db.GetDataTable(sql);
        }

        /// <summary>
        ///  出库单的原始订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpOrders"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetShopOriginalOutOrder(IDataBase db, List<string> erpOrders)
        {
            List<RaldalinNewOrder> raldalinOrders = new List<RaldalinNewOrder>();
            string temp = erpOrders.ToJoinSqlString();
            // An empty order list returns an empty result without querying, which also avoids an
            // empty IN list.
            if (temp.IsNullOrEmpty())
            {
                return raldalinOrders;
            }

            // Shop orders are joined to their original data by parent order ID and shop, so a
            // split order yields one row per part.
            string sql = "select a.ErpOrderNo,b.OriginalInfo from raldalin_sys_data..RaldalinNewOrder a inner join raldalin_sys_data..RaldalinOriginalOrder b on a.parentOrderId=b.orderID and a.shopID=b.shopId"
                + " and a.erpOrderNo in (" + temp + ")";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return raldalinOrders;
            }
            // Each row maps to an order holding only the order number and original data.
            return dt.ToList<RaldalinNewOrder>();
        }

        /// <summary>
        /// 退货入库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpOrders"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetShopOriginalInOrder(IDataBase db, List<string> erpOrders)
        {
            List<RaldalinNewOrder> raldalinOrders = new List<RaldalinNewOrder>();
            // Same empty-list guard as for outgoing orders.
            if (erpOrders.ToJoinSqlString().IsNullOrEmpty())
            {
                return raldalinOrders;
            }
            // Returned orders take their original data from the return log content, aliased to the
            // names the mapping expects.
            string sql = "select ErpReturnedOrderId as erpOrderNo,content as OriginalInfo from raldalin_sys_data..RaldalinReturnedOrderLog where ErpReturnedOrderId in (" + erpOrders.ToJoinSqlString() + ")";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return raldalinOrders;
            }
            return dt.ToList<RaldalinNewOrder>();
        }
    }
}
