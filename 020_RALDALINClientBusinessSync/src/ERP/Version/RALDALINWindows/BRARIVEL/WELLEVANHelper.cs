/*
 * Finds the view suffix for a shop by scanning its decoded connection string for a csdj_ marker
 * followed by digits.
 */
using System;
using System.Text.RegularExpressions;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL
{
    public class WELLEVANHelper
    {

        public static string GetViewTableNamePrefix(int shopId)
        {
            // The first match wins and at most three digits are taken; for example, "csdj_123;"
            // yields "123".
            Regex regFun1 = new Regex(@"csdj_(?<dbTarget>\d{2,3})\;?");//从数据库连接串中匹配视图后缀
            var strConn = DataBaseHelper.GetDecodeConn2StrByShopId(shopId);
            var matchResult = regFun1.Match(strConn);
            if (matchResult.Success)
            {
                return matchResult.Groups["dbTarget"].Value;
            }
            else
            {
                // Throws when the connection string has no such marker.
                throw new Exception("无法从数据库连接中检测出需要查询的视图");
            }
        }
    }
}
