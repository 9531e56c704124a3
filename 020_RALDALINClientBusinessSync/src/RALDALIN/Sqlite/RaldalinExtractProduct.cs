/*
 * Replaces a shop's selected-product records in SQLite. It first deletes the shop's existing
 * selections for the given products, then inserts the new list in pages of 10 as multi-row INSERTs
 * whose numbered placeholders use the splitChar prefix. The result is false when any page's
 * ExecSQL reports failure or any exception is thrown. Pages already inserted before the failure
 * stay in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Sqlite
{
    public class RaldalinExtractProduct : IRaldalinExtractProduct
    {
        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, List<RaldalinProductSelectInfo> ptypeInfos)
        {
            int pageIndex = 0;
            int pageSize = 10;


            try
            {
                // The delete uses every Prec in the list but only the first item's
                // IsIncludeReverse. An empty list passes 0 for it.
                DeleteRaldalinSyncProduct(db, shopId, ptypeInfos.Select(n => n.Prec).ToJoinSqlString(), ptypeInfos.FirstOrDefault()?.IsIncludeReverse ?? 0);
                while (true)
                {
                    // Pages here are 0-based: 25 items give skips of 0, 10 and 20, and the fourth
                    // page is empty.
                    List<RaldalinProductSelectInfo> datas = ptypeInfos.Skip(pageIndex * pageSize).Take(pageSize).ToList();
                    if (datas is null || !datas.Any()) break;
                    StringBuilder insertProduct = new StringBuilder();
                    db.AddInParam("operateTime", DateTime.Now);
                    for (int i = 0; i < datas.Count; i++)
                    {
                        var ptypeInfo = datas[i];
                        // The INSERT header is added only before the first tuple of each page.
                        if (string.IsNullOrEmpty(insertProduct.ToString()))
                        {
                            insertProduct.Append($"insert into  {DBName}RaldalinExtractProductSelect(ErpProductId, ErpProductNo, ErpProductName, ShopId, OperateTime,OperateType,Remark,IsIncludeReverse)VALUES");
                        }
                        db.AddInParam($"PUserCode{i}", ptypeInfo.PUserCode);
                        db.AddInParam($"Prec{i}", ptypeInfo.Prec);
                        db.AddInParam($"shopId{i}", shopId);
                        db.AddInParam($"PFullName{i}", ptypeInfo.PFullName);
                        db.AddInParam($"OperateType{i}", ptypeInfo.OperateType);
                        db.AddInParam($"Remark{i}", ptypeInfo.Remark);
                        db.AddInParam($"IsIncludeReverse{i}", ptypeInfo.IsIncludeReverse);


                        // Placeholder order maps Prec to ErpProductId, PUserCode to ErpProductNo
                        // and PFullName to ErpProductName.
                        insertProduct.Append($" ({splitChar}Prec{i}, {splitChar}PUserCode{i}, {splitChar}PFullName{i} ,{splitChar}shopId{i},{splitChar}operateTime,{splitChar}OperateType{i},{splitChar}Remark{i},{splitChar}IsIncludeReverse{i} ),");
                    }
                    // A failed page returns false at once, and the remaining pages are not
                    // attempted.
                    if (!db.ExecSQL(insertProduct.TrimEnd(",").ToString()))
                    {
                        return false;
                    }
                    pageIndex++;
                }


            }
            catch (Exception ex)
            {
                return false;
            }
            // Returns true only when every batch was inserted without an exception.
            return true;
        }

        protected override string splitChar => "@";
    }
}
