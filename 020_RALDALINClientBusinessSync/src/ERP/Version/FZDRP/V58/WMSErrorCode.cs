namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    /// <summary>
    /// WMSException codes of the upload checks (-3: the bill or its detail could not be read, as the other upload handlers throw it).
    /// </summary>
    public enum WMSErrorCode
    {
        获取单据明细出错 = -3,
    }
}
