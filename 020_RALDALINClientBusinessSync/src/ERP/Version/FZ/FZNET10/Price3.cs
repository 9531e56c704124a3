/*
 * Keeps the base version's Price3 logic unchanged for this version; the class adds nothing beyond
 * a parameterless constructor.
 */
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Data.SqlClient;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
    public class Price3 : ERP.Version.FZ.FZNET97.Price3
    {
        public Price3()
        { }
    }
}
