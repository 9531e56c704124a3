namespace RALDALIN.Client.UI.UI.User
{
    public partial class CustomerCanNot
    {
        protected global::RALDALIN.Client.UI.UI.master.noneSync noneSync;
    }
}
