namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// 结算信息
    /// </summary>
    public class ParamOutOrderAddDetailSetle
    {        
        /// <summary>
        /// 收款账号
        /// </summary>        
        public string ausercode { get; set; }

        /// <summary>
        /// 收款人全名
        /// </summary>        
        public string afullname { get; set; }

        /// <summary>
        /// 总金额
        /// </summary>        
        public decimal total { get; set; }

        /// <summary>
        /// 自定义字段1
        /// </summary>        
        public string freedom01 { get; set; }

        /// <summary>
        /// 自定义字段2
        /// </summary>        
        public string freedom02 { get; set; }

        /// <summary>
        /// 自定义字段3
        /// </summary>        
        public string freedom03 { get; set; }

        /// <summary>
        /// 自定义字段4
        /// </summary>        
        public string freedom04 { get; set; }

        /// <summary>
        /// 自定义字段5
        /// </summary>        
        public string freedom05 { get; set; }

        /// <summary>
        /// 自定义字段6
        /// </summary>        
        public string freedom06 { get; set; }

        /// <summary>
        /// 自定义字段7
        /// </summary>        
        public string freedom07 { get; set; }

        /// <summary>
        /// 自定义字段8
        /// </summary>        
        public string freedom08 { get; set; }

        /// <summary>
        /// 自定义字段9
        /// </summary>        
        public string freedom09 { get; set; }

        /// <summary>
        /// 自定义字段10
        /// </summary>        
        public string freedom10 { get; set; }

        /// <summary>
        /// 自定义字段11
        /// </summary>        
        public string freedom11 { get; set; }

        /// <summary>
        /// 自定义字段12
        /// </summary>        
        public string freedom12 { get; set; }

        /// <summary>
        /// 自定义字段13
        /// </summary>        
        public string freedom13 { get; set; }

        /// <summary>
        /// 自定义字段14
        /// </summary>        
        public string freedom14 { get; set; }

        /// <summary>
        /// 自定义字段15
        /// </summary>        
        public string freedom15 { get; set; }

        /// <summary>
        /// 自定义字段16
        /// </summary>        
        public string freedom16 { get; set; }

        /// <summary>
        /// 自定义字段17
        /// </summary>        
        public int freedomdatedif { get; set; }
    }
}
