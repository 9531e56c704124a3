namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// Outcome of one bill's import as the relation tables store it (AddMoveBillRelation's status)
    /// and as AddErpMoveBillResult.code reports it.
    /// </summary>
    public enum RaldalinResult_Erro
    {
        Sucess = 1,
        Business = 2,
        Sys_Erro = 3
    }
}
