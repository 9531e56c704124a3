namespace RALDALIN.Client.UI.UI.Order {
    
    
    public partial class SetProducts {
    }
}
