/*
 * Defines the V130 OrderM2 type, whose constructor only calls the base one, leaving all behaviour
 * to Base.OrderM2.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.YYU8.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YYU8.V130
{
	public class OrderM2 : Base.OrderM2
	{
		public OrderM2() : base() { }
	}
}
