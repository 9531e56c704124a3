namespace RALDALIN.Client.UI.UI.User
{
    public partial class CustomerCan
    {
        protected global::RALDALIN.Client.UI.UI.master.noneSync noneSync;
    }
}
