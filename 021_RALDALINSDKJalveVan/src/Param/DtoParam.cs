namespace RALDALIN.SDK.JalveVan.Param
{
    /// <summary>
    /// A request body {"dto": ...} built from its content.
    /// </summary>
    public class DtoParam<T> : BaseParam<T>
    {
        public DtoParam(T dto)
        {
            this.dto = dto;
        }
    }

    /// <summary>
    /// The bill a delete call names, by its external code.
    /// </summary>
    public class cancel
    {
        public cancel(string externalCode)
        {
            ExternalCode = externalCode;
        }

        public string ExternalCode { get; set; }
    }
}
