/*
 * Empty subclass of Base.Price; every member is inherited unchanged, so this namespace behaves
 * exactly like the base.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;
namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV165
{
    public class Price : Base.Price
    {
     
      
    }
}
