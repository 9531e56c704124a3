/*
 * V130 stock handling; the class only inherits V129.Stock, and its constructor just calls the base
 * one.
 */
using RALDALIN.Client.Model;
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public class Stock : V129.Stock
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public Stock()
            : base()
        {

        }
    }
}
