/*
 * Writes the extra order data that a warehouse process sends back into the ERP database for one
 * bill, and reads the ERP's current period. SetOrderStatus looks up the bill header first and
 * takes its Vchcode from it. It then builds one batched SQL text: either an insert or an update of
 * the Xw_ndxVsf custom-field row, optionally followed by an update of the header's summary and
 * Comment. All of this runs through a single ExecSQL call. Parameters are collected on the shared
 * IDataBase object between calls, so each query's parameters are cleared before the next query
 * adds its own.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    using global::RALDALIN.Client.Business.Sync.CustomEx;
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public partial class WMS : IWMS
    {
        private static object _lockBuyOrder = new object();
        private static object _lockSaleOrder = new object();

        public override bool SetOrderStatus(IDataBase db, string billNo, string erpOrderType, Dictionary<string, string> customerFields, string strRemark, int summaryOrComment)
        {
            // Order types "7" and "8" are read from and written to DlyNdxOrder; every other type
            // uses Dlyndx.
            string tableName = "Dlyndx";
            if (erpOrderType == "7" || erpOrderType == "8")
            {
                tableName = "DlyNdxOrder";
            }

            string sql = "select top 1 * from " + tableName + " where  Number=@Number  and vchtype=@Vchtype";
            db.AddInParam("Number", billNo);
            db.AddInParam("Vchtype", erpOrderType);

            // Only the first row matching the bill number and type is used; its Vchcode keys every
            // later statement.
            DataTable table = db.GetDataTable(sql);
            if (table == null || table.Rows.Count == 0)
            {
                throw new WMSException(-2, "未设置单据[" + billNo + "]的信息");
            }

            // The lookup parameters are dropped here because Vchtype is added again for the
            // custom-field query and for the final batch.
            db.ClearParam();

            // Starting from an empty text lets the check below detect a call that has neither
            // custom fields nor a remark.
            sql = string.Empty;

            if (customerFields != null && customerFields.Count > 0)
            {
                sql = "select top 1 * from Xw_ndxVsf where  Vchcode=@Vchcode  and vchtype=@Vchtype";
                db.AddInParam("Vchcode", table.Rows[0]["Vchcode"]);
                db.AddInParam("Vchtype", erpOrderType);
                DataTable xwTable = db.GetDataTable(sql);
                db.ClearParam();
                if (xwTable == null || xwTable.Rows.Count == 0)
                {
                    string strField = "";
                    // The literal strField inside the column list is a placeholder that is later
                    // replaced with any extra column names. The VALUES list is closed only after
                    // the extra parameters are appended.
                    sql = "INSERT INTO [Xw_ndxVsf] ([Vchcode],[vchtype],[Xw_Vsf1],[Xw_Vsf2],[Xw_Vsf3],[Xw_Vsf4],[Xw_Vsf5],[Xw_Vsf1_name],[Xw_Vsf2_name],[Xw_Vsf3_name],[Xw_Vsf4_name],[Xw_Vsf5_name]strField) VALUES (@Vchcode,@Vchtype,@Xw_Vsf1,@Xw_Vsf2,@Xw_Vsf3,@Xw_Vsf4,@Xw_Vsf5,@Xw_Vsf1_name,@Xw_Vsf2_name,@Xw_Vsf3_name,@Xw_Vsf4_name,@Xw_Vsf5_name";

                    if (customerFields.ContainsKey("Xw_Vsf1"))
                    {
                        db.AddInParam("Xw_Vsf1", OrderImportUtil.SubOrderCommentLength(customerFields["Xw_Vsf1"], 255));
                        // The *_name column receives the same value as its base column.
                        db.AddInParam("Xw_Vsf1_name", OrderImportUtil.SubOrderCommentLength(customerFields["Xw_Vsf1"], 255));
                    }
                    else
                    {
                        db.AddInParam("Xw_Vsf1", "");
                        db.AddInParam("Xw_Vsf1_name", "");
                    }

                    if (customerFields.ContainsKey("Xw_Vsf2"))
                    {
                        db.AddInParam("Xw_Vsf2", OrderImportUtil.SubOrderCommentLength(customerFields["Xw_Vsf2"], 255));
                        db.AddInParam("Xw_Vsf2_name", OrderImportUtil.SubOrderCommentLength(customerFields["Xw_Vsf2"], 255));
                    }
                    else
                    {
                        db.AddInParam("Xw_Vsf2", "");
                        db.AddInParam("Xw_Vsf2_name", "");
                    }

                    if (customerFields.ContainsKey("Xw_Vsf3"))
                    {
                        db.AddInParam("Xw_Vsf3", OrderImportUtil.SubOrderCommentLength(customerFields["Xw_Vsf3"], 255));
                        db.AddInParam("Xw_Vsf3_name", OrderImportUtil.SubOrderCommentLength(customerFields["Xw_Vsf3"], 255));
                    }
                    else
                    {
                        db.AddInParam("Xw_Vsf3", "");
                        db.AddInParam("Xw_Vsf3_name", "");
                    }

                    if (customerFields.ContainsKey("Xw_Vsf4"))
                    {
                        db.AddInParam("Xw_Vsf4", OrderImportUtil.SubOrderCommentLength(customerFields["Xw_Vsf4"], 255));
                        db.AddInParam("Xw_Vsf4_name", OrderImportUtil.SubOrderCommentLength(customerFields["Xw_Vsf4"], 255));
                    }
                    else
                    {
                        db.AddInParam("Xw_Vsf4", "");
                        db.AddInParam("Xw_Vsf4_name", "");
                    }

                    if (customerFields.ContainsKey("Xw_Vsf5"))
                    {
                        db.AddInParam("Xw_Vsf5", OrderImportUtil.SubOrderCommentLength(customerFields["Xw_Vsf5"], 255));
                        db.AddInParam("Xw_Vsf5_name", OrderImportUtil.SubOrderCommentLength(customerFields["Xw_Vsf5"], 255));
                    }
                    else
                    {
                        db.AddInParam("Xw_Vsf5", "");
                        db.AddInParam("Xw_Vsf5_name", "");
                    }

                    // These removals change the caller's dictionary, so only non-standard keys
                    // remain for the extra-column loop below.
                    customerFields.Remove("Xw_Vsf1");
                    customerFields.Remove("Xw_Vsf2");
                    customerFields.Remove("Xw_Vsf3");
                    customerFields.Remove("Xw_Vsf4");
                    customerFields.Remove("Xw_Vsf5");

                    // Example: for {Xw_Vsf2:"x", Color:"red"}, strField becomes ",[Color]" and the
                    // VALUES list gains ",@CustomField0". If only the Xw_Vsf1-5 keys were given,
                    // the placeholder becomes empty.
                    if (customerFields.Count > 0)
                    {
                        int fieldIndex = 0;
                        foreach (var item in customerFields)
                        {
                            string paramName = "CustomField" + fieldIndex++;
                            strField += "," + QuoteColumnName(item.Key);
                            sql += ",@" + paramName;
                            db.AddInParam(paramName, OrderImportUtil.SubOrderCommentLength(item.Value, 255));
                        }
                    }

                    sql = sql.Replace("strField", strField);
                    sql += ");";
                }
                else
                {
                    sql = "update Xw_ndxVsf set ";
                    string strValue = "";
                    int fieldIndex = 0;
                    foreach (var item in customerFields)
                    {
                        string paramName = "CustomField" + fieldIndex;
                        string paramNameForName = "CustomFieldName" + fieldIndex;
                        fieldIndex++;
                        // The update appends to what is already stored. An existing "A" plus a new
                        // "B" is written as "A;B", and a value of "B" alone is written when
                        // nothing is stored yet. Each result then passes through
                        // SubOrderCommentLength with 255.
                        strValue = xwTable.Rows[0][item.Key].ToString();
                        sql += QuoteColumnName(item.Key) + "=@" + paramName + ",";
                        db.AddInParam(paramName, OrderImportUtil.SubOrderCommentLength(strValue.IsNullOrEmpty() ? item.Value : strValue + ";" + item.Value,255));
                        // Each key also sets its Key_name column to the same combined value.
                        sql += QuoteColumnName(item.Key + "_name") + "=@" + paramNameForName + ",";
                        db.AddInParam(paramNameForName, OrderImportUtil.SubOrderCommentLength(strValue.IsNullOrEmpty() ? item.Value : strValue + ";" + item.Value, 255));
                    }

                    sql = sql.TrimEnd(',');
                    sql += " where Vchcode=@Vchcode and vchtype=@Vchtype;";
                }
            }

            if (!strRemark.IsNullOrEmpty())
            {
                // This statement is appended to the same batch, so it runs in the same ExecSQL
                // call as the custom-field statement.
                sql += "update " + tableName + " set summary=@summary,Comment=@Comment where Vchcode=@Vchcode and vchtype=@Vchtype;";

                // GetSummaryOrComment receives the stored summary and Comment and must return a
                // dictionary containing both "Summary" and "Comment" keys.
                Dictionary<string, string> dicComment = GetSummaryOrComment(summaryOrComment, strRemark, table.Rows[0]["summary"].ToString(), table.Rows[0]["Comment"].ToString());
                db.AddInParam("summary", dicComment["Summary"]);
                db.AddInParam("Comment", dicComment["Comment"]);
            }

            if (sql.IsNullOrEmpty())
            {
                throw new WMSException(-2, "单据[" + billNo + "]没有信息需要设置");
            }

            // Vchcode and Vchtype are added once, at the end, and every statement in the batch
            // shares them.
            db.AddInParam("Vchcode", table.Rows[0]["Vchcode"]);
            db.AddInParam("Vchtype", erpOrderType);

            return db.ExecSQL(sql);
        }

        /// <summary>
        /// The name is wrapped in brackets with any "]" doubled, for example "a]b" becomes
        /// "[a]]b]".
        /// </summary>
        private static string QuoteColumnName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        public virtual string GetPeriod(IDataBase db)
        {
            // The period comes from the sysdata row whose SubName is 'period'. If no row is found,
            // "0" is returned.
            string sql = "select top 1 SubValue from sysdata where SubName='period'";
            DataTable table = db.GetDataTable(sql);
            if (table == null || table.Rows.Count == 0)
            {
                return "0";
            }
            else
            {
                return table.Rows[0]["SubValue"].ToString();
            }
        }
    }

}
