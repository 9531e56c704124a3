/*
 * Inherits V65.UpOutOrder as is, with no members added or overridden here.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    public class UpOutOrder : V65.UpOutOrder
    {
    }
}
