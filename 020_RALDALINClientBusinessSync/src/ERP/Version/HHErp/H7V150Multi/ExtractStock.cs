namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class ExtractStock : ERP.Version.HHErp.H7V150.ExtractStock
    {

    }
}
