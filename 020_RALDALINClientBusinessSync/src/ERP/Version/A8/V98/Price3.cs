/*
 * Declares V98 Price3 as an unchanged subclass of A8 base Price3.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V98
{
		public class Price3 : ERP.Version.A8.Base.Price3
	{

    }
}
