/*
 * Re-prices an order line when its quantity changes, using the shop's price-rounding settings. The
 * constructor that takes a database and shop loads those settings from a per-shop cache, or else
 * from the first Prec row. GetBackTaxHelper then fills a helper from a SKU DataRow and, if the
 * callback quantity differs, recomputes the standard, pre-tax and tax amounts with that rounding.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
using System.Data; 
using RALDALIN.Client.Infrastructure; 
using RALDALIN.Client.Model.APIParam; 
using RALDALIN.Client.Infrastructure.DataBase; 
using RALDALIN.Client.Infrastructure.Extension; 

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDERP 
{ 
 public class FZDRPOrderTaxHelper 
    {
      /// <summary>
      /// 数量
      /// </summary>
      public decimal Qty { get; set; }
      /// <summary>
      /// 含税金额
      /// </summary>
      public decimal TaxTotal { get; set; }
      /// <summary>
      /// 税率
      /// </summary>
      public decimal Tax { get; set; }
      /// <summary>
      /// 折扣
      /// </summary>
      public decimal Discount { get; set; }  
      /// <summary>
      /// 不含税单价
      /// </summary>
      public decimal Price { get; set; }
      /// <summary>
      /// 不含税金额
      /// </summary>
      public decimal Total { get; set; }

      /// <summary>
      /// 含税折扣单价
      /// </summary>
      public decimal DiscountPrice { get; set; }
      /// <summary>
      /// 含税折扣金额
      /// </summary>
      public decimal DiscountTotal { get; set; }


      /// <summary>
      /// 含税吊牌单价
      /// </summary>
      public decimal StdPrice { get; set; }
      /// <summary>
      /// 含税吊牌金额
      /// </summary>
      public decimal StdTotal { get; set; }

      /// <summary>
      /// 不含税折扣单价
      /// </summary>
      public decimal TaxNoPrice { get; set; }
      /// <summary>
      /// 不含税折扣金额
      /// </summary>
      public decimal TaxNoTotal { get; set; }

      public FZDRPOrderTaxHelper()
      {
      }

      /// <summary>
      /// Holds "DitPrice" (decimal places) and "DitPriceType" (the rounding kind passed to
      /// ToDecimalPlaces). Only the database constructor fills it. The parameterless constructor
      /// leaves it null, so GetBackTaxHelper must not be given such an instance.
      /// </summary>
      public Dictionary<string, object> DitDefFomat { set; get; }

      public FZDRPOrderTaxHelper(IDataBase db, int shopId)
      {
          DitDefFomat = CacheManager.GetCache<Dictionary<string, object>>("DitDefFomat_" + shopId);
          // On a cache miss the defaults are 4 places and type "A". If Prec has no row, the method
          // returns with those defaults and caches nothing, so the next construction queries
          // again. Each Remove/Add pair replaces a default with the Prec value.
          if (DitDefFomat == null || DitDefFomat.Count == 0)
          {
              DitDefFomat = new Dictionary<string, object>() { { "DitPrice", 4 }, { "DitPriceType", "A" } };
              DataTable dtPrec = db.GetDataTable("select top 1 * from Prec");
              if (dtPrec == null || dtPrec.Rows.Count == 0) return;
              DataRow rowPre = dtPrec.Rows[0];
              DitDefFomat.Remove("DitPrice");
              DitDefFomat.Add("DitPrice", rowPre["Price"].ToInt32IfNull(0));
              DitDefFomat.Remove("DitPriceType");
              DitDefFomat.Add("DitPriceType", rowPre["PriceRound"].ToString());
              CacheManager.SetCache("DitDefFomat_" + shopId, DitDefFomat, 1800);
          }
      }


      /// <summary>
      /// 重订数量重新计费
      /// </summary>
      /// <param name="param"></param>
      public static FZDRPOrderTaxHelper GetBackTaxHelper(IDataBase db, int shopId, ParamCallBackDetail param, DataRow rowSku)
      {
          FZDRPOrderTaxHelper fd = new FZDRPOrderTaxHelper(db, shopId);
          fd.Qty = rowSku["Qty"].ToDecimalIfNull(0);
          fd.StdPrice = rowSku["StdPrice"].ToDecimalIfNull(0);
          fd.StdTotal = rowSku["StdTotal"].ToDecimalIfNull(0);
          fd.Discount = rowSku["Discount"].ToDecimalIfNull(0);
          fd.Price = rowSku["Price"].ToDecimalIfNull(0);
          fd.Total = rowSku["Total"].ToDecimalIfNull(0);
          // The tax-related columns are optional. Without them, tax amounts start at 0, and the
          // pre-tax price and total fall back to Price and Total.
          fd.TaxTotal = rowSku.Table.Columns.Contains("TaxTotal") ? rowSku["TaxTotal"].ToDecimalIfNull(0) : 0;
          fd.Tax = rowSku.Table.Columns.Contains("Tax") ? rowSku["Tax"].ToDecimalIfNull(0) : 0;
          fd.TaxNoPrice = rowSku.Table.Columns.Contains("TaxNoPrice") ? rowSku["TaxNoPrice"].ToDecimalIfNull(0) : fd.Price;
          fd.TaxNoTotal = rowSku.Table.Columns.Contains("TaxNoTotal") ? rowSku["TaxNoTotal"].ToDecimalIfNull(0) : fd.Total;

          // Amounts are recomputed only when the quantity changed and Price is nonzero. With Price
          // 0 only Qty is updated. DiscountPrice and DiscountTotal are never set here.
          if (fd.Qty != param.qty.ToDecimalIfNull(0))
          {
              fd.Qty = param.qty.ToDecimalIfNull(0);
              if (fd.Price != 0)
              {
                  int DitPrice = fd.DitDefFomat["DitPrice"].ToInt32IfNull(0);
                  string DitPriceType = fd.DitDefFomat["DitPriceType"].ToString();
                  fd.StdTotal = (param.qty.ToDecimalIfNull(0) * fd.StdPrice).ToDecimalPlaces(DitPrice, DitPriceType);
                  fd.Total = (fd.Price * param.qty.ToDecimalIfNull(0)).ToDecimalPlaces(DitPrice, DitPriceType);
                  // Tax is applied as a fraction here: Price 10, new qty 3 and Tax 0.13 give Total
                  // 30, TaxNoTotal about 26.5487 at 4 places, TaxTotal about 3.4513 and TaxNoPrice
                  // about 8.8496.
                  fd.TaxNoTotal = (fd.Total / (1 + fd.Tax)).ToDecimalPlaces(DitPrice, DitPriceType);
                  fd.TaxTotal = (fd.Total - fd.TaxNoTotal);
                  if (fd.Qty != 0)
                      fd.TaxNoPrice = (fd.TaxNoTotal / fd.Qty).ToDecimalPlaces(DitPrice, DitPriceType);
              }

          } 

          return fd;
      }


    }
} 
