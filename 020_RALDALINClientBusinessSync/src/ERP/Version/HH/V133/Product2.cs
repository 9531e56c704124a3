/*
 * V133 Product2 inherits V132 Product2 unchanged, adding no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V132;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133 {
public class Product2 : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V132.Product2
{

}
}
