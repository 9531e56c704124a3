/*
 * Builds note text for a returned order: the description, then the remark after a space. The full
 * comment also adds the labelled original order number and user name. The text is cut to a maximum
 * length, 255 by default, by OrderImportUtil.SubOrderCommentLength. GetCommentStr only delegates
 * to GetCommentByConfig, and neither method reads cfg.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    public class SaleReturnUtil
    {
        /// <summary>
        ///获取备注信息
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string GetCommentStr(returnedOrderListResult index, RaldalinConfig cfg, int length = 255)
        {
            return GetCommentByConfig(index, cfg, length);
        }


        /// <summary>
        /// 根据客户端配置获取摘要 备注信息
        /// </summary>
        /// <param name="index"></param>
        /// <param name="cfg"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string GetSummaryByConfig(returnedOrderListResult index, RaldalinConfig cfg, int length = 255)
        {
            StringBuilder sbComment = new StringBuilder();
            if (!string.IsNullOrEmpty(index.description))
            {
                // A null or empty field is skipped, so a row with no fields gives an empty string
                // before truncation.
                sbComment.Append(index.description);
            }
            if (!string.IsNullOrEmpty(index.remark))
            {
                // The space is added even when there is no description, so the result can start
                // with a space.
                sbComment.Append(" " + index.remark);
            }
            return OrderImportUtil.SubOrderCommentLength(sbComment.ToString(), length);
        }

        /// <summary>
        /// 根据客户端配置获取部分备注信息
        /// </summary>
        /// <param name="index"></param>
        /// <param name="cfg"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string GetCommentByConfig(returnedOrderListResult index, RaldalinConfig cfg, int length = 255)
        {

            StringBuilder sbComment = new StringBuilder();
            if (!string.IsNullOrEmpty(index.description))
            {
                sbComment.Append(index.description);
            }
            if (!string.IsNullOrEmpty(index.remark))
            {
                sbComment.Append(" " + index.remark);
            }

            if (!string.IsNullOrEmpty(index.orderID))
            {
                // Each extra field is written with a leading space and a trailing semicolon, so it
                // still reads apart from the note before it.
                sbComment.AppendFormat(" 原单号:{0};", index.orderID);
            }
            if (!string.IsNullOrEmpty(index.userName))
            {
                sbComment.AppendFormat(" 用户:{0};", index.userName);
            }

            // Truncation runs last, so the order number and user name, which come at the end, are
            // the first to be cut.
            return OrderImportUtil.SubOrderCommentLength(sbComment.ToString(), length);
        }


    }
}
