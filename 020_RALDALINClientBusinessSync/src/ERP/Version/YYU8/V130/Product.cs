/*
 * Adds nothing to the base Product class; its empty constructor leaves all inherited behavior
 * unchanged.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YYU8.V130
{
    public class Product : Base.Product
    {
        /// <summary>
        /// 构造程序
        /// </summary>
        public Product()
        {

        }
    }
}
