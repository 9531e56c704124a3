namespace RALDALIN.Client.Model
{
    /// <summary>
    /// A product's batch management flag (PJobManCode): 1 managed by batch, 0 not.
    /// </summary>
    public enum EnumIsBatchManagement
    {
        Disable = 0,
        Enable = 1
    }
}
