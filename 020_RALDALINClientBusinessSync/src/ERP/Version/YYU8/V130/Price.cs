/*
 * Defines the V130 Price type, which declares only an empty constructor and takes all its
 * behaviour from Base.Price.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.YYU8.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YYU8.V130
{
	public class Price : Base.Price
	{
		public Price()
		{}
	}
}
