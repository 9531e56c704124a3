namespace RALDALIN.Client.UI.UI.Member
{
    
    
    public partial class Uploaded
    {
    }
}
