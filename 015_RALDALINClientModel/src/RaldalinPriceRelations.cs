/*
 * Pairs one ERP price entry, given by ID, code and old and new names, with an Ecshop price entry
 * for a given shop.
 */
using System;

namespace RALDALIN.Client.Model
{
    public class RaldalinPriceRelations
    {
        public int ID { get; set; }

        public int ErpPriceID { get; set; }

        public string ErpPriceCode { get; set; }

        public string ErpPriceOldName { get; set; }

        public string ErpPriceNewName { get; set; }

        public int EcshopPriceID { get; set; }

        public string EcshopPriceName { get; set; }

        public DateTime CreateTime { get; set; }

        public int ShopID { get; set; }
    }
}
