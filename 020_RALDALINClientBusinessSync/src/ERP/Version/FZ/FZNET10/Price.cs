/*
 * Keeps the base version's price logic unchanged for this version; the class only declares a
 * parameterless constructor.
 */
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
    public class Price : ERP.Version.FZ.FZNET97.Price
    {

        public Price()
        { }
    }
}
