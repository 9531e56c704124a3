namespace RALDALIN.Client.Model
{
    /// <summary>
    /// A product's IsJobNumber flag: 1 when it is kept by batch (job) number.
    /// </summary>
    public enum IsJobNumber
    {
        YES = 1
    }
}
