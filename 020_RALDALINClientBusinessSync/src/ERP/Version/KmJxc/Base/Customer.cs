/*
 * Declares the KmJxc customer type, which adds nothing to what ICustomer provides.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
namespace RALDALIN.Client.Business.Sync.ERP.Version.KmJxc.Base
{
    public class Customer : ICustomer
    {
    }

}
