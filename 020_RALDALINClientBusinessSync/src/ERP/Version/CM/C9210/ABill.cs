/*
 * Builds and submits a draft collection bill to the ERP from one payment item. It also overrides a
 * customer query that pages through ERP customers linked to a shop. The bill path builds two XML
 * documents: a header record and a single detail record, whose attributes come from the payment
 * item, the ERP configuration and fixed defaults. Both documents are passed as strings to the
 * stored procedure P_Bill_Draft_Gathering, and the procedure's integer return value is handed
 * back. Every other class here adds nothing to its CMSQIIV210 base, so only these two methods
 * differ for this version.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9210
{
    /// <summary>
    /// Overrides only addABillIndex; every other member comes from the CMSQIIV210 bill class.
    /// </summary>
    public class ABill : CMSQIIV210.ABill
    {
        /// <summary>
        /// Returns the stored procedure's return value; the ErrorMessage output is fetched but not
        /// passed back, so callers see only that integer. When ErpOrderNo is supplied it becomes
        /// the bill number as given.
        /// </summary>
        public override int addABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index,
            string ErpOrderNo = "")
        {
            var OrderId = ErpOrderNo;
            // Null and empty both count as missing, so an empty string never reaches the Number
            // attribute; a number is then derived from the payment's payNo and the shop ID.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                OrderId = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID);
            }
            // Header and detail go to the procedure as separate XML strings, so each gets its own
            // document shaped as Root > one Record, with the columns written as attributes.
            XmlDocument ndxdoc = new XmlDocument();

            XmlElement root = ndxdoc.CreateElement("Root");
            XmlElement sheet = ndxdoc.CreateElement("Record");
            //单据内部编号
            sheet.SetAttribute("Vchcode", "0");
            //单据类型
            sheet.SetAttribute("Vchtype", Convert.ToInt32(Model.CommonEnumeration.A_VchType.CollectionListNew).ToString());
            // The date string is computed once and reused in the detail record, so header and
            // detail always carry the same date.
            string CreateTime = index.createTime;

            // Only the yyyy-MM-dd part is kept, so the time of day from createTime is dropped.
            var dataStr = CreateTime.ToDateTimeIfNull().ToString("yyyy-MM-dd");
            //订单日期
            sheet.SetAttribute("Date", dataStr);
            //订单编号
            sheet.SetAttribute("Number", OrderId);
            //订单备注 订单表里的Remark字段，订单操作里最后的记录 。拼接
            var commentstr = ABillImportUtil.GetCommentStr(index, 255);
            // The summary text is produced by the helper from the payment item, with 255 passed as
            // its limit argument; the detail row's comment uses the matching detail helper with
            // the same argument.
            sheet.SetAttribute("Summary", commentstr);
            //往来单位编码  客户ID
            //获取ERP往来单位 先查询电商平台客户ID
            sheet.SetAttribute("BTypeID", erpcfg.BTypeId);
            //业务员编码
            sheet.SetAttribute("ETypeID", erpcfg.ETypeId);
            //仓库编码
            sheet.SetAttribute("KTypeID", "");
            //仓库编码2
            sheet.SetAttribute("KTypeID2", "");
            //结算账户编码
            sheet.SetAttribute("SettleBtypeId", erpcfg.BTypeId2);
            //部门编码
            sheet.SetAttribute("MTypeID", "");
            //制单人即当前登录用户编码
            sheet.SetAttribute("IfCheck", "");

            //DifAtype 币别选择
            sheet.SetAttribute("DifAtype", "0");

            //会计年月
            Order odb = new Order();

            // The accounting period is read once through an Order instance and written into both
            // records, so the header and detail period cannot differ within one bill.
            var datas = odb.getPeriod();
            // Period is the procedure's accounting-period field, taken as returned by getPeriod
            // without reformatting.
            sheet.SetAttribute("Period", datas);
            //红单标志
            sheet.SetAttribute("RedWord", "F");
            //红冲单据标志
            sheet.SetAttribute("RedOld", "F");
            //输入人
            sheet.SetAttribute("InputNo", erpcfg.EtypeInfo?.EFullName);
            //是否草稿
            sheet.SetAttribute("Draft", "1");
            //单据金额
            sheet.SetAttribute("Total", index.money);
            //（0：立马到账 大于0事件加天数 ）
            sheet.SetAttribute("GatheringDate", "");
            //到期日期
            sheet.SetAttribute("ToDate", "");
            //考核项目
            sheet.SetAttribute("ProjectID", "");
            //项目编码2考核项目2
            sheet.SetAttribute("ProjectID2", "");
            //销售员编码2
            sheet.SetAttribute("ETypeID2", "");

            //原始单存内部编码
            sheet.SetAttribute("SourceVchcode", "0");

            //原始单存类型
            sheet.SetAttribute("SourceVchtype", "0");

            //原始单存行号
            sheet.SetAttribute("SourceDlyorder", "0");

            //修改时间戳
            sheet.SetAttribute("SourceTimeStamp", "0");

            //单据金额
            sheet.SetAttribute("BillTotal", index.money);

            //账户编码
            sheet.SetAttribute("WTypeID", "");
            //合同号码
            sheet.SetAttribute("Compact", "");

            //自定义属性1
            sheet.SetAttribute("UserDefined01", "");
            //自定义属性2
            sheet.SetAttribute("UserDefined02", "");
            //自定义属性3
            sheet.SetAttribute("UserDefined03", OrderId);
            //自定义属性4
            sheet.SetAttribute("UserDefined04", "");
            //自定义属性5
            sheet.SetAttribute("UserDefined05", "");
            //自定义属性6  支付渠道
            sheet.SetAttribute("UserDefined06", "");
            //自定义属性7
            sheet.SetAttribute("UserDefined07", "");
            //自定义属性8
            sheet.SetAttribute("UserDefined08", "");
            //自定义属性9
            sheet.SetAttribute("UserDefined09", "人民币");
            //自定义属性10
            sheet.SetAttribute("UserDefined10", "1");
            //自定义属性11
            sheet.SetAttribute("UserDefined11", "");
            //自定义属性12
            sheet.SetAttribute("UserDefined12", "");
            //自定义属性13
            sheet.SetAttribute("UserDefined13", "");
            //自定义属性14
            sheet.SetAttribute("UserDefined14", "0");
            //自定义属性15
            sheet.SetAttribute("UserDefined15", "0");
            //自定义属性16
            sheet.SetAttribute("UserDefined16", "0");
            //匹配数量
            sheet.SetAttribute("MatchQty", "0");
            //审核级别
            sheet.SetAttribute("AuditLeveal", "0");
            //往来单位编码2
            sheet.SetAttribute("BTypeID2", "");
            //已委派的采购员数量，只为要货单据增加，大于0已委派且不能删除修改，等于0则未委派可以删除修改
            sheet.SetAttribute("Appoint", "0");
            //记账便签号
            sheet.SetAttribute("NoteCode", "");
            //预收单
            sheet.SetAttribute("isPreARAP", "1");
            //结算类型
            sheet.SetAttribute("SettleType", "0");
            //核销状态0未核销，1已核销，2差额核销
            sheet.SetAttribute("CancelType", "0");
            //是否入账
            sheet.SetAttribute("Acc", "1");
            //类型  0未处理  1已处
            sheet.SetAttribute("BillType", "0");
            //发票号
            sheet.SetAttribute("InvoiceNumber", "");


            //ERP的原始单据类型
            sheet.SetAttribute("SourceVchname", "");
            //ERP的原始单据号码
            sheet.SetAttribute("SourceNumber", "");

            //计划单类型
            sheet.SetAttribute("PlanVchType", "");
            //计划开始日期
            sheet.SetAttribute("DateBegin", "");
            //计划结束日期
            sheet.SetAttribute("DateEnd", "");

            //工时
            sheet.SetAttribute("ManHour", "0");
            //出现等级
            sheet.SetAttribute("Leveal", "0");
            //标准生产计划的本月需求数量
            sheet.SetAttribute("NormCost", "0");
            //关闭日期
            sheet.SetAttribute("CloseDate", "");



            // Written as 0 alongside the other default flags.
            sheet.SetAttribute("IsQMCheck", "0");
            //修改人员
            sheet.SetAttribute("ModifyPerson", erpcfg.EtypeInfo?.EFullName);
            //修改人员Id
            sheet.SetAttribute("ModifyPersonID", erpcfg.ETypeId);
            //记录最近一次修改的日期
            sheet.SetAttribute("LogOnDate", DateTime.Now.ToString("yyyy-MM-dd"));
            // Attributes are all set before the record is attached; the document's InnerXml read
            // later serialises Root with this single Record.
            root.AppendChild(sheet);
            // Root must be appended to the document, otherwise InnerXml of ndxdoc would be empty
            // when passed as NdxXML.
            ndxdoc.AppendChild(root);
            //开始写入dly表
            XmlDocument dlydoc = new XmlDocument();

            // The detail document mirrors the header layout: one Root with exactly one Record, so
            // a bill always has a single line.
            var root2 = dlydoc.CreateElement("Root");
            var sheet2 = dlydoc.CreateElement("Record");
            // The row carries the whole amount in Total (index.money), the same value as the
            // header's Total and BillTotal, while Qty and Price stay 0; the line is therefore an
            // amount-only entry against the account ATypeID.
            sheet2.SetAttribute("RowNo", "0");
            //单据内部编号
            sheet2.SetAttribute("Vchcode", "0");
            //单据类型
            sheet2.SetAttribute("Vchtype", Convert.ToInt32(Model.CommonEnumeration.A_VchType.CollectionListNew).ToString());
            //订单日期
            sheet2.SetAttribute("Date", dataStr);
            //会计年月
            sheet2.SetAttribute("Period", datas);
            //账户编码
            sheet2.SetAttribute("ATypeID", erpcfg.AtypeId);
            //往来单位编码
            sheet2.SetAttribute("BTypeID", erpcfg.BTypeId);
            //业务员编码
            sheet2.SetAttribute("ETypeID", erpcfg.ETypeId);
            //仓库编码
            sheet2.SetAttribute("KTypeID", "");
            //仓库编码2
            sheet2.SetAttribute("KTypeID2", "");
            //商品货位
            sheet2.SetAttribute("PTypeID", "");
            //考核项目
            sheet2.SetAttribute("ProjectID", "");
            //部门编码
            sheet2.SetAttribute("MTypeID", "");
            //销售员编码2
            sheet2.SetAttribute("ETypeID2", "");
            //仓库货位1
            sheet2.SetAttribute("Position", "");
            //仓库货位2
            sheet2.SetAttribute("Position2", "");
            //币别选择
            sheet2.SetAttribute("DifAtype", "0");
            // Batch number and production date are left blank and CostMode is 0, since the line
            // has no goods attached.
            sheet2.SetAttribute("BlockNo", "");
            sheet2.SetAttribute("ProDate", "");
            sheet2.SetAttribute("CostMode", "0");
            //原始单存内部编码
            sheet2.SetAttribute("SourceVchcode", "0");
            //原始单存类型
            sheet2.SetAttribute("SourceVchtype", "0");
            //原始单存行号
            sheet2.SetAttribute("SourceDlyorder", "0");
            //此行采用哪个基本计价单位计价（默认零售单位，取值1－32；86），只用于销售订单单据
            sheet2.SetAttribute("Unit", "1");
            //数量
            sheet2.SetAttribute("Qty", "0");
            //单价
            sheet2.SetAttribute("Price", "0");

            //金额
            sheet2.SetAttribute("Total", index.money);
            //折扣,99表示99折
            sheet2.SetAttribute("Discount", "1");
            //折扣价
            sheet2.SetAttribute("DiscountPrice", "0");
            //折扣额
            sheet2.SetAttribute("DiscountTotal", "0");
            //税率，小数点后三位
            sheet2.SetAttribute("Tax", "0");
            //含税价
            sheet2.SetAttribute("TaxPrice", "0");
            //增值税
            sheet2.SetAttribute("TaxTotal", "0");
            //价税合计 
            sheet2.SetAttribute("Tax_Total", "0");
            // The second quantity and invoice total are zeroed like the other quantity fields.
            sheet2.SetAttribute("Qty2", "0");
            sheet2.SetAttribute("InvoceTotal", "0");
            //单据行备注
            sheet2.SetAttribute("Comment", ABillImportUtil.GetDetailCommentStr(index, 255));
            //使用方式，默认为1
            sheet2.SetAttribute("UsedType", "1");
            //应加工数量（累计下级单据用）
            sheet2.SetAttribute("Pdetail", "0");
            //自定义属性1
            sheet2.SetAttribute("UserDefined01", "");
            //自定义属性2
            sheet2.SetAttribute("UserDefined02", "");
            //自定义属性3
            sheet2.SetAttribute("UserDefined03", "");
            //自定义属性4
            sheet2.SetAttribute("UserDefined04", "");
            //QtyOther
            sheet2.SetAttribute("QtyOther", "0");

            //账户编码
            sheet2.SetAttribute("WTypeID", "");
            //明细行号
            sheet2.SetAttribute("Dlyorder", "0");
            //自定义属性12
            sheet2.SetAttribute("Freedom01", "");
            //自定义属性22
            sheet2.SetAttribute("Freedom02", "");
            //自定义属性32
            sheet2.SetAttribute("Freedom03", "");
            //自定义属性42
            sheet2.SetAttribute("Freedom04", "");
            //自定义属性52
            sheet2.SetAttribute("Freedom05", "");
            //自定义属性62
            sheet2.SetAttribute("Freedom06", "");
            //自定义属性72
            sheet2.SetAttribute("Freedom07", "");
            //自定义属性82
            sheet2.SetAttribute("Freedom08", "");
            //自定义属性92
            sheet2.SetAttribute("Freedom09", "");
            //自定义属性102
            sheet2.SetAttribute("Freedom10", "");
            //自定义属性112
            sheet2.SetAttribute("Freedom11", "");
            //自定义属性122
            sheet2.SetAttribute("Freedom12", "");
            //自定义属性132
            sheet2.SetAttribute("Freedom13", "");
            //自定义属性142
            sheet2.SetAttribute("Freedom14", "0");
            //自定义属性152
            sheet2.SetAttribute("Freedom15", "0");
            //自定义属性162
            sheet2.SetAttribute("Freedom16", "0");
            //固定属性自定义日期间距，可动态修改；1、指定时间日期天数，指定到案件时间 
            sheet2.SetAttribute("FreeDomDateDif", "0");
            //来源单据操作员内部编码
            sheet2.SetAttribute("InNumber", "");
            //来源单据内部编码
            sheet2.SetAttribute("InVchcode", "0");
            //来源单据类型
            sheet2.SetAttribute("InVchtype", "0");
            //来源单据内部行号
            sheet2.SetAttribute("InDlyorder", "0");
            //匹配后劳务数量
            sheet2.SetAttribute("OfferQty", "0");
            //交货期限，其它模块暂时没有用到，用作采购订单交货期限
            sheet2.SetAttribute("RequireDate", "");
            //用于计量计件工资
            sheet2.SetAttribute("WorkHour", "0");


            //原始单存内部编码2
            sheet2.SetAttribute("SourceVchCode2", "0");
            //原始单存类型2
            sheet2.SetAttribute("SourceVchType2", "0");
            //加工班组
            sheet2.SetAttribute("WorkGroupId", "");
            //工序安排单号
            sheet2.SetAttribute("WorkPlanVchCode", "0");
            //完工日期
            sheet2.SetAttribute("FinishDate", "");


            //出现等级，用于材料需求计划表，本行单据为第几级产品或组件
            sheet2.SetAttribute("Leveal", "0");
            //工序编号
            sheet2.SetAttribute("ProcessTypeID", "");
            //下道工序编号
            sheet2.SetAttribute("NextProcessTypeID", "");

            //合同号码
            sheet2.SetAttribute("ComPact", "");
            //当前步骤
            sheet2.SetAttribute("CurrentStep", "0");
            //所有步骤
            sheet2.SetAttribute("AllSteps", "0");
            //计划开始日期
            sheet2.SetAttribute("DateBegin", "");

            //修改时间戳
            sheet2.SetAttribute("TimeStamp", "0");
            //禁售原因
            sheet2.SetAttribute("FixId", "0");
            //组装单类型
            sheet2.SetAttribute("BomType", "");
            //修改时间戳
            sheet2.SetAttribute("ReFill", "0");
            // The detail record is attached before the document root, matching the order used for
            // the header.
            root2.AppendChild(sheet2);
            dlydoc.AppendChild(root2);

            // The procedure's nVchtype is taken from the N_VchType enum, while the Vchtype
            // attributes in both records come from A_VchType; the two are separate enums.
            db.AddInParam("nVchtype", Convert.ToInt32(Model.CommonEnumeration.N_VchType.CollectionListNew));
            // Vchcode 0 here and in both records is passed as the bill's internal code instead of
            // an existing bill's code.
            db.AddInParam("nVchcode", 0);
            db.AddInParam("NdxXML", ndxdoc.InnerXml);//ndxXml
            db.AddInParam("DlyXML", dlydoc.InnerXml);//dlyXml
            // The ErrorMessage output parameter is declared as a string of size 50.
            db.AddOutParam("ErrorMessage", DbType.String, 50);
            // The return parameter has to be registered before ExecProc so that GetReturnValue can
            // read it afterwards.
            db.AddReturnParam();
            db.ExecProc("P_Bill_Draft_Gathering");
            // The message is read but its value is discarded.
            db.GetOutParamValue<string>("ErrorMessage");//同步信息
            return db.GetReturnValue<int>();
        }
    }

    /// <summary>
    /// Empty subclass: all behaviour comes from CMSQIIV210.AType under this version's namespace.
    /// </summary>
    public class AType : CMSQIIV210.AType
    {
    }

    public class Buy : CMSQIIV210.Buy
    {
    }

    public class Config : CMSQIIV210.Config
    {
    }

    /// <summary>
    /// Overrides only the price-configuration query; the rest is inherited from the CMSQIIV210
    /// customer class.
    /// </summary>
    public class Customer : CMSQIIV210.Customer
    {
        /// <summary>
        /// Returns one page of customer relations for cfg.shopID along with the total row count and
        /// page count; the keywrod argument is not referenced in the query built here.
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetErpBtypePriceCfgInfo(IDataBase db, Model.RaldalinConfig cfg, int pageIndex, int pageSize, string keywrod)
        {
            // The WHERE conditions on a's columns keep only customers with a relation row for this
            // shop and a preprice above 0. The subquery maps preprice to a price column order by
            // adding 1 below 6 and subtracting 1 from 6 up. For example, preprice 3 gives
            // ColumnOrder 4 and preprice 6 gives 5. It then takes the first EcshopPriceID whose
            // ErpPriceCode matches that column's DataField. The shop ID is interpolated straight
            // into the SQL text.
            var sql = $@"
               select  a.EcShopStoreID,a.ErpBtypeID,b.fullname as BFullName,
                (select top 1 EcshopPriceID from RaldalinPriceRelations r,T_JXC_PtypePriceColumn xw
                 where r.ErpPriceCode=xw.DataField
                and xw.ColumnOrder=(b.preprice+(CASE WHEN b.preprice <6 THEN 1 ELSE -1 END))  and r.shopID={cfg.shopID} ) as EcshopPriceID
                 from btype b
                 left join  RaldalinCustomerRelations a on  b.rec=a.ErpBtypeID and a.shopID={cfg.shopID}
                 where  b.rec=a.ErpBtypeID  and b.preprice>0 and a.shopID={cfg.shopID}
                ";

            // The page size has to be set before fetching, as GetResultToTable uses it with
            // pageIndex to pick the page.
            db.PageSize = pageSize;
            // The query is wrapped as derived table y and handed to the paging helper together
            // with y.EcShopStoreID.
            db.AddSelect("(" + sql + ")y", "y.EcShopStoreID");
            int total, totalpage;
            // Only the requested page comes back as a table; total rows and page count are
            // returned through the out parameters.
            var dt = db.GetResultToTable(pageIndex, out total, out totalpage);
            // Rows are mapped to RaldalinCustomerRelations by ToEntitiyList, and the caller's page
            // index and size are echoed back unchanged.
            return new QueryListResult<RaldalinCustomerRelations>()
            {
                list=dt.ToEntitiyList<RaldalinCustomerRelations>(),
                count =total,
                pagecount=totalpage,
                pageindex=pageIndex,
                pagesize=pageSize
            };
                
        }
    }

    /// <summary>
    /// Empty subclass that inherits all of CMSQIIV210.Customer2.
    /// </summary>
    public class Customer2 : CMSQIIV210.Customer2
    {
    }
}
