namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class ExtractOrder : ERP.Version.HHErp.H7V150.ExtractOrder
    {

    }
}
