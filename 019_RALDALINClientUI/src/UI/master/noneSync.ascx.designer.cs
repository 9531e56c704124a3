namespace RALDALIN.Client.UI.UI.master
{
    
    
    public partial class noneSync
    {
    }
}
