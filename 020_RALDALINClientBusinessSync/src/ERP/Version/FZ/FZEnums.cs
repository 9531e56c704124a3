namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ
{
    /// <summary>
    /// Return codes of P_HH_VipCardInsertInfo when no card ID comes back (the procedure's documented codes).
    /// </summary>
    public enum FZVipCardResultEnum
    {
        VipCardIsExit = -1,
        VipCardTypeNotExsit = -2,
        error3 = -3,
        btypeNotNull = -4,
        error9 = -9,
        error10 = -10,
        introducerErr = -15,
        writeSavesErr = -999,
    }

    /// <summary>
    /// Negative return codes of the FZ bill/fill-money procedures (FZCardsFillMoneyPro).
    /// </summary>
    public enum FZOrderResultEnum
    {
        LogError = -1,
        DateError = -2,
        CardNoError = -3,
        CdKeyError = -4,
        VersionError = -5,
    }

    /// <summary>
    /// Order import log status (RALDALINOrderLogDal.addLog status): 1 success, 2 failed, 3 exception.
    /// </summary>
    public enum OrderLogStateEnums
    {
        Sucess = 1,
        Faile = 2,
        Exception = 3,
    }
}
