/*
 * Writes a list of shared products into RaldalinExtractProductSelect for one shop, with operation
 * type 1 and the remark '批量导入'. In clear mode it first deletes every row of the shop that carries
 * the list's IsIncludeReverse value, then inserts each product. Otherwise it deletes and
 * re-inserts each product by its id, one at a time. Statements run once per product, so n products
 * cause n inserts and, outside clear mode, n single-row deletes as well.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.ErpProductShare;


namespace RALDALIN.Client.Business.Sync.RALDALIN.FireBird
{
    public class RaldalinExtractProduct : IRaldalinExtractProduct
    {
        #region 归纳总接引用 维护商品映射基本数据
        public override bool AddRaldalinSyncProducts(IDataBase db, int shopId, List<ShareProdutInfo> productInfos, bool isClearUpload)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            StringBuilder ErpProductNoList = new StringBuilder();

            // Only the first product's IsIncludeReverse is read, and that value is applied to the
            // delete and to every inserted row.
            int? isIncludeReverseFlag = productInfos.FirstOrDefault()?.IsIncludeReverse;

            // The non-clear form stops at "in(" and is finished inside the loop with one product's
            // id parameter and a closing bracket.
            string clearUploadHead = isClearUpload
                ? $@"delete from {DBName}RaldalinExtractProductSelect where shopId={shopId}  AND isIncludeReverse={isIncludeReverseFlag} "
                : $@"delete from {DBName}RaldalinExtractProductSelect where shopId={shopId} AND isIncludeReverse={isIncludeReverseFlag}  and ErpProductId in(";


            string strAddPrefix = @"insert into  " + DBName + @"RaldalinExtractProductSelect(ErpProductId, ErpProductNo, ErpProductName, ShopId, OperateTime,OperateType,Remark,IsIncludeReverse)";

            if (isClearUpload)
            {
                db.ExecSQL(clearUploadHead);
                // Emptied so that no later step can run the shop-wide delete again.
                clearUploadHead = "";
            }

            int recordLen = productInfos.Count;

            for (int i = 0; i < recordLen; i++)
            {
                var product = productInfos[i];

                db.AddInParam($"PUserCode{i}", product.ErpProductCode);
                db.AddInParam($"Prec{i}", product.ProductId);
                db.AddInParam($"PFullName{i}", product.ErpProductName);

                if (!isClearUpload)
                {
                    ErpProductNoList.Append($@"{splitChar}Prec{i},");
                }


                // Selecting from RDB$DATABASE, Firebird's single-row system table, makes the value
                // list yield exactly one row for the INSERT ... SELECT.
                sqlBuilder.Append($@" select  {splitChar}Prec{i}, {splitChar}PUserCode{i}, {splitChar}PFullName{i} ,{shopId},{splitChar}operateTime,1,'批量导入',{isIncludeReverseFlag} from "
                    + " RDB$DATABASE ");
                db.AddInParam($"operateTime", System.DateTime.Now);
                if (!isClearUpload)
                {
                    // For example, for i = 2 the list holds only the Prec2 parameter, so just that
                    // product's earlier row is deleted before it is inserted again.
                    db.ExecSQL(isClearUpload ? "" : clearUploadHead + ErpProductNoList.TrimEnd(",").ToString() + ")");
                }
                // The same parameters are registered again before the insert, which runs as a
                // separate statement.
                db.AddInParam($"PUserCode{i}", product.ErpProductCode);
                db.AddInParam($"Prec{i}", product.ProductId);
                db.AddInParam($"PFullName{i}", product.ErpProductName);
                db.AddInParam($"operateTime", System.DateTime.Now);
                if (!isClearUpload)
                {
                    ErpProductNoList.Append($@"{splitChar}Prec{i},");
                }
                db.ExecSQL(strAddPrefix + sqlBuilder.ToString());
                sqlBuilder.Clear();
                // Both builders are cleared so that the next iteration's statements refer to that
                // product only.
                ErpProductNoList.Clear();
            }
            // Returns true once the loop ends. An empty list inserts nothing.
            return true;
        }
        #endregion
    }
}
