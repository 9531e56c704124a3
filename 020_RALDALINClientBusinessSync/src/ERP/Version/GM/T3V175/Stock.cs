/*
 * Stock derives directly from Base.Stock, adding only an empty public constructor.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.GM.Base;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.MethodResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T3V175
{
    public class Stock : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.Base.Stock
    {
        public Stock()
        {

        }
    }
}
