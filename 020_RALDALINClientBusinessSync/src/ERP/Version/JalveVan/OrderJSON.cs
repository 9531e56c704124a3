/*
 * Declares three plain data classes made only of public get/set auto-properties, with no methods,
 * constructors or validation. OrderJSONreturn is the outer shape: two string tags and a data
 * property holding one Datareturn. Datareturn carries the header fields of a voucher together with
 * nested objects whose types are declared elsewhere. TPlusCols is a separate flat set of
 * line-level values covering inventory, unit, quantity, price, tax, discount, cost and promotion,
 * and the other two classes here do not reference it.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan
{
    /// <summary>
    /// Header record for a single voucher. Several concepts appear twice, as an id string and a
    /// companion value: idissaleout with issaleout, idiscancel with iscancel, idinvoicetype with
    /// invoicetype, iddatasource with datasource, and idrecivetype with recivetype. Nothing here
    /// keeps each pair consistent, so code that sets one member of a pair must set the other
    /// itself.
    /// </summary>
    public class Datareturn
    {
        public string idvoucherstate { get; set; }
        public string voucherstate { get; set; }
        public string idissaleout { get; set; }
        public Issaleoutreturn issaleout { get; set; }
        /// <summary>
        /// Int, bool and decimal properties default to 0 and false when never set, so an unset
        /// value cannot be told apart from a real zero or false. String and object properties
        /// default to null.
        /// </summary>
        public int idwarehouse { get; set; }
        public string idiscancel { get; set; }
        public Iscancelreturn iscancel { get; set; }
        public bool ismodifiedcode { get; set; }
        /// <summary>
        /// voucherdate, deliverydate, sourcevoucherdate, auditeddate and changedate are all
        /// strings, so this class does no date parsing or format checking.
        /// </summary>
        public string voucherdate { get; set; }
        public string code { get; set; }
        public int idbusinesstype { get; set; }
        public string idinvoicetype { get; set; }
        public Invoicetypereturn invoicetype { get; set; }
        public string saleinvoiceno { get; set; }
        public int idcustomer { get; set; }
        public int idsettlecustomer { get; set; }
        public string mobilephone { get; set; }
        public string memberaddress { get; set; }
        public string idcollaborateupvouchertype { get; set; }
        public string idcollaborateupvoucher { get; set; }
        public int idcurrency { get; set; }
        /// <summary>
        /// exchangerate, discountrate, origprereceiveamount and origsettleamount are declared int,
        /// so they hold whole numbers only, unlike the decimal totals further down.
        /// </summary>
        public int exchangerate { get; set; }
        public string deliverydate { get; set; }
        public string address { get; set; }
        public string linkman { get; set; }
        public string contactphone { get; set; }
        public int idrdstyle { get; set; }
        public int discountrate { get; set; }
        public int origprereceiveamount { get; set; }
        public int origsettleamount { get; set; }
        public bool iscounteractdelivery { get; set; }
        public bool ispricetrace { get; set; }
        public bool isautogenerateinvoice { get; set; }
        public bool isseparatebywarehouse { get; set; }
        public string iddatasource { get; set; }
        public Datasourcereturn datasource { get; set; }
        public string sourcevouchercode { get; set; }
        public string sourcevoucherdate { get; set; }
        public bool isautogeneratesaleout { get; set; }
        public string isnomodify { get; set; }
        public bool isnoarapbookkeeping { get; set; }
        public string collaboratevouchercode { get; set; }
        public string memo { get; set; }
        public string maker { get; set; }
        public string reviser { get; set; }
        public string auditor { get; set; }
        public string auditeddate { get; set; }
        public int printcount { get; set; }
        public string changer { get; set; }
        public string changedate { get; set; }
        public int idmarketingorgan { get; set; }
        public string idrecivetype { get; set; }
        public Recivetypereturn recivetype { get; set; }
        /// <summary>
        /// id is a string, while idwarehouse, idcustomer and the other keys above are int.
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// Like every reference-typed property here, this stays null until it is assigned.
        /// </summary>
        public Saledeliverydetailsreturn saledeliverydetails { get; set; }
        public string __type { get; set; }
        /// <summary>
        /// The orig-prefixed totals and the unprefixed totals are independent properties. Nothing
        /// here derives one from another or from the detail lines.
        /// </summary>
        public decimal origamount { get; set; }
        public decimal origtaxamount { get; set; }
        public decimal amount { get; set; }
        public decimal taxamount { get; set; }
        public string name { get; set; }
        public string status { get; set; }
    }

    /// <summary>
    /// Envelope around one Datareturn. __type and type are free strings, and no code here checks
    /// their values.
    /// </summary>
    public class OrderJSONreturn
    {
        public string __type { get; set; }
        public string type { get; set; }
        public Datareturn data { get; set; }
    }
    
    /// <summary>
    /// Holds one line's values flat. Most quantities and prices are decimal, but quantity2,
    /// compositionquantity, existingcompositionquantity and availablecompositionquantity are
    /// strings and need conversion before any arithmetic.
    /// </summary>
    public class TPlusCols
    {
        public string code { get; set; }
        public int idwarehouse { get; set; }
        public int idinventory { get; set; }
        public int idunit { get; set; }
        public decimal quantity { get; set; }
        public decimal latestsaleorigtaxprice { get; set; }
        public decimal origdiscountprice { get; set; }
        /// <summary>
        /// taxrate, the discount fields and the price and amount fields are stored independently.
        /// Nothing here computes taxamount from quantity, price and taxrate, so callers must keep
        /// them consistent.
        /// </summary>
        public decimal taxrate { get; set; }
        public decimal origtaxprice { get; set; }
        public decimal origdiscountamount { get; set; }
        public decimal origtaxamount { get; set; }
        public decimal existingquantity { get; set; }
        public string existingcompositionquantity { get; set; }
        public decimal unitexchangerate { get; set; }
        public int idunit2 { get; set; }
        public string quantity2 { get; set; }
        public string compositionquantity { get; set; }
        public string productiondate { get; set; }
        public string expirydate { get; set; }
        public decimal retailprice { get; set; }
        public decimal latestcost { get; set; }
        public decimal singleinvgrossprofit { get; set; }
        public decimal grossprofit { get; set; }
        public decimal grossprofitrate { get; set; }
        public decimal origprice { get; set; }
        public decimal discountrate { get; set; }
        public decimal origtax { get; set; }
        public decimal origdiscount { get; set; }
        public decimal discountprice { get; set; }
        public decimal taxprice { get; set; }
        public decimal discountamount { get; set; }
        public decimal tax { get; set; }
        public decimal taxamount { get; set; }
        public decimal discount { get; set; }
        public string deliverydate { get; set; }
        public bool ispresent { get; set; }
        public bool ismanualcost { get; set; }
        public decimal costprice { get; set; }
        public decimal costamount { get; set; }
        public decimal availablequantity { get; set; }
        public string availablecompositionquantity { get; set; }
        public string pricestrategytypename { get; set; }
        public string pricestrategyschemenames { get; set; }
        /// <summary>
        /// The promotion and price-strategy codes, ids and names are each a single string rather
        /// than a list type.
        /// </summary>
        public string promotionvouchercodes { get; set; }
        public bool taxflag { get; set; }
        public int pricestrategytypeid { get; set; }
        public string lastmodifiedfield { get; set; }
        public string promotionvoucherids { get; set; }
        public bool ismemberintegral { get; set; }
        public bool ispromotionpresent { get; set; }
        public string pricestrategyschemeids { get; set; }
        public string modifyfieldsforpromotion { get; set; }
        /// <summary>
        /// The promotionpresent and promotionsingle groups each carry a voucher code, a ts value
        /// and a group id as separate strings.
        /// </summary>
        public string promotionpresentvouchercode { get; set; }
        public string promotionsinglevouchercode { get; set; }
        public string promotionsinglevoucherts { get; set; }
        public string promotionsinglegroupid { get; set; }
        public string promotionpresentgroupid { get; set; }
        public string promotionpresentvoucherts { get; set; }
    }
}
