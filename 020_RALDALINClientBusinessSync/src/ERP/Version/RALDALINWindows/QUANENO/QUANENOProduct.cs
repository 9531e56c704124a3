/*
 * Plain text holder for one product's code, barcode, name, spec, units, price and conversion
 * rates.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.QUANENO
{
   public class QUANENOProduct
    {
       public string ProdCode { get; set; }   //商品代码{

       public string ProdBarCode { get; set; }   //商品条码{

       public string ProdName { get; set; }      //商品名称{

       public string ProdSpec { get; set; }      //商品规格{

       public string ProdUnit { get; set; }      //单位{

       public string ProdUnit1 { get; set; }     //包装单位1

       public string ProdUnit2 { get; set; }     //包装单位2

       public string ProdUnit3 { get; set; }     //包装单位3

       /// <summary>
       /// Price is held as text; any numeric parsing is left to the code that reads it.
       /// </summary>
       public string ProdPrice { get; set; }     //单价

       /// <summary>
       /// Rates 1 to 3 pair by number with ProdUnit1 to ProdUnit3 and are also stored as text.
       /// </summary>
       public string UnitRate1 { get; set; }     //换算率1

       public string UnitRate2 { get; set; }     //换算率2

       public string UnitRate3 { get; set; }     //换算率3

       public string Remark { get; set; }        //备注

       public string Id { get; set; }
    }
}
