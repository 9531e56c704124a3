using System;
using System.Xml.Serialization;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.QUANENO
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://tempuri.org/QUANENO.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://tempuri.org/QUANENO.xsd", IsNullable = false)]
    public partial class QUANENODataTableRow
    {

        private string bILLCODEField;

        private string bILLDATEField;

        private string bILLTYPEField;

        private string sTORENAMEField;

        private string sTORECODEField;

        private string pRODCODEField;

        private string pRODNAMEField;

        private string pRODUNITField;

        private decimal pRODQUANTITYField;

        private string pRODPRICEField;

        private decimal pRODAMOUNTField;

        private string pRODNUMField;

        private string oRDERDATEField;

        private string dELIVERYDATEField;

        private string dELIVERYQTYField;

        private string dELIVERYADDRField;

        private string bILLSTATEField;

        private string sTOCKTYPEField;

        private string rEMARKField;

        private string sUPPLIERCODEField;

        private string sUPPLIERNAMEField;

        private string sTOCKDATEField;

        private string sTOREADDRField;

        private string cONTACTField;

        private string tELField;

        private string sTORESTATEField;

        private string pRODBARCODEField;

        private string pRODSPECField;

        private string pRODUNIT1Field;

        private string uNITRATE1Field;

        private string pRODUNIT2Field;

        private string uNITRATE2Field;

        private string pRODUNIT3Field;

        private string uNITRATE3Field;

        private string pRODSTATEField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public string BILLCODE
        {
            get
            {
                return this.bILLCODEField;
            }
            set
            {
                this.bILLCODEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public string BILLDATE
        {
            get
            {
                return this.bILLDATEField;
            }
            set
            {
                this.bILLDATEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 35)]
        public string TXNDATE { set; get; }

        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public string BILLTYPE
        {
            get
            {
                return this.bILLTYPEField;
            }
            set
            {
                this.bILLTYPEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 3)]
        public string STORENAME
        {
            get
            {
                return this.sTORENAMEField;
            }
            set
            {
                this.sTORENAMEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 4)]
        public string STORECODE
        {
            get
            {
                return this.sTORECODEField;
            }
            set
            {
                this.sTORECODEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 5)]
        public string PRODCODE
        {
            get
            {
                return this.pRODCODEField;
            }
            set
            {
                this.pRODCODEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 6)]
        public string PRODNAME
        {
            get
            {
                return this.pRODNAMEField;
            }
            set
            {
                this.pRODNAMEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 7)]
        public string PRODUNIT
        {
            get
            {
                return this.pRODUNITField;
            }
            set
            {
                this.pRODUNITField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 8)]
        public decimal PRODQUANTITY
        {
            get
            {
                return this.pRODQUANTITYField;
            }
            set
            {
                this.pRODQUANTITYField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 9)]
        public string PRODPRICE
        {
            get
            {
                return this.pRODPRICEField;
            }
            set
            {
                this.pRODPRICEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 10)]
        public decimal PRODAMOUNT
        {
            get
            {
                return this.pRODAMOUNTField;
            }
            set
            {
                this.pRODAMOUNTField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 11)]
        public string PRODNUM
        {
            get
            {
                return this.pRODNUMField;
            }
            set
            {
                this.pRODNUMField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 12)]
        public string ORDERDATE
        {
            get
            {
                return this.oRDERDATEField;
            }
            set
            {
                this.oRDERDATEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 13)]
        public string DELIVERYDATE
        {
            get
            {
                return this.dELIVERYDATEField;
            }
            set
            {
                this.dELIVERYDATEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 14)]
        public string DELIVERYQTY
        {
            get
            {
                return this.dELIVERYQTYField;
            }
            set
            {
                this.dELIVERYQTYField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 15)]
        public string DELIVERYADDR
        {
            get
            {
                return this.dELIVERYADDRField;
            }
            set
            {
                this.dELIVERYADDRField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 16)]
        public string BILLSTATE
        {
            get
            {
                return this.bILLSTATEField;
            }
            set
            {
                this.bILLSTATEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 17)]
        public string STOCKTYPE
        {
            get
            {
                return this.sTOCKTYPEField;
            }
            set
            {
                this.sTOCKTYPEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 18)]
        public string REMARK
        {
            get
            {
                return this.rEMARKField;
            }
            set
            {
                this.rEMARKField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 19)]
        public string SUPPLIERCODE
        {
            get
            {
                return this.sUPPLIERCODEField;
            }
            set
            {
                this.sUPPLIERCODEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 20)]
        public string SUPPLIERNAME
        {
            get
            {
                return this.sUPPLIERNAMEField;
            }
            set
            {
                this.sUPPLIERNAMEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 21)]
        public string STOCKDATE
        {
            get
            {
                return this.sTOCKDATEField;
            }
            set
            {
                this.sTOCKDATEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 22)]
        public string STOREADDR
        {
            get
            {
                return this.sTOREADDRField;
            }
            set
            {
                this.sTOREADDRField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 23)]
        public string CONTACT
        {
            get
            {
                return this.cONTACTField;
            }
            set
            {
                this.cONTACTField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 24)]
        public string TEL
        {
            get
            {
                return this.tELField;
            }
            set
            {
                this.tELField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 25)]
        public string STORESTATE
        {
            get
            {
                return this.sTORESTATEField;
            }
            set
            {
                this.sTORESTATEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 26)]
        public string PRODBARCODE
        {
            get
            {
                return this.pRODBARCODEField;
            }
            set
            {
                this.pRODBARCODEField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 27)]
        public string PRODSPEC
        {
            get
            {
                return this.pRODSPECField;
            }
            set
            {
                this.pRODSPECField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 28)]
        public string PRODUNIT1
        {
            get
            {
                return this.pRODUNIT1Field;
            }
            set
            {
                this.pRODUNIT1Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 29)]
        public string UNITRATE1
        {
            get
            {
                return this.uNITRATE1Field;
            }
            set
            {
                this.uNITRATE1Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 30)]
        public string PRODUNIT2
        {
            get
            {
                return this.pRODUNIT2Field;
            }
            set
            {
                this.pRODUNIT2Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 31)]
        public string UNITRATE2
        {
            get
            {
                return this.uNITRATE2Field;
            }
            set
            {
                this.uNITRATE2Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 32)]
        public string PRODUNIT3
        {
            get
            {
                return this.pRODUNIT3Field;
            }
            set
            {
                this.pRODUNIT3Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 33)]
        public string UNITRATE3
        {
            get
            {
                return this.uNITRATE3Field;
            }
            set
            {
                this.uNITRATE3Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 34)]
        public string PRODSTATE
        {
            get
            {
                return this.pRODSTATEField;
            }
            set
            {
                this.pRODSTATEField = value;
            }
        }
    }
}
