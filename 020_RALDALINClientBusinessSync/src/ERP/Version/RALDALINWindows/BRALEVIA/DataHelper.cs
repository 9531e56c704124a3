/*
 * Reads one XML export file and turns the rows of a named table into flat row objects. Each public
 * fetch method passes one fixed table code to GetData. GetData loads the whole file again, selects
 * that table's row elements and copies every known attribute into a BRALEVIADataTableRow. The only
 * state shared between calls is the file path, so fetches can run in any order and each returns a
 * fresh list. A row object carries the attributes of all tables together: a table fills only the
 * ones it has and leaves the rest null, or zero for the two decimal ones.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extension;
using System.Web;



namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRALEVIA
{
    /// <summary>
    /// Keeps no parsed data between calls; every fetch reads the file named by FilePath from disk.
    /// </summary>
    public class BRALEVIADataHelper
    {
        /// <summary>
        /// Path to the export file. It can be changed between fetches, and the next GetData call
        /// reads whatever it holds at that moment.
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// Stores the path only. The file is not opened until a fetch method runs, so a missing or
        /// bad path shows up then, as an exception from XmlDocument.Load.
        /// </summary>
        public BRALEVIADataHelper(string filePath)
        {
            FilePath = filePath;           
        }
        
        /// <summary>
        /// Product rows, from the table whose code attribute is DmsDataProduct.
        /// </summary>
        public List<BRALEVIADataTableRow> ClawsProduct()
        {
            List<BRALEVIADataTableRow> products = GetData("DmsDataProduct");
            return products;
        }
        /// <summary>
        /// Store rows, from table code DmsDataStore. The config class maps these to customer
        /// records using the STORE attributes.
        /// </summary>
        public List<BRALEVIADataTableRow> ClawsCustomer()
        {
            List<BRALEVIADataTableRow> stores = GetData("DmsDataStore");
            return stores;
        }
        /// <summary>
        /// Stock rows, from table code DmsDataStock.
        /// </summary>
        public List<BRALEVIADataTableRow> ClawsStock()
        {
           List<BRALEVIADataTableRow> list= GetData("DmsDataStock");
            return list;
        }
        /// <summary>
        /// Rows from table code DmsDataPurchase.
        /// </summary>
        public List<BRALEVIADataTableRow> ClawsCg()
        {
            List<BRALEVIADataTableRow> list = GetData("DmsDataPurchase");
            return list;
        }
        /// <summary>
        /// Rows from table code DmsDataSale.
        /// </summary>
        public List<BRALEVIADataTableRow> ClawsXs()
        {
            List<BRALEVIADataTableRow> list = GetData("DmsDataSale");
            return list;
        }
        /// <summary>
        /// Rows from table code DmsDataInout.
        /// </summary>
        public List<BRALEVIADataTableRow> ClawsQt()
        {
            List<BRALEVIADataTableRow> list = GetData("DmsDataInout");
            return list;
        }

        /// <summary>
        /// Returns every row element of the named table as a new object, in document order. If no
        /// table has that code, or the table has no rows, the list is empty. Load and parse
        /// exceptions are not caught here, so they reach whoever called the fetch method.
        /// </summary>
        private List<BRALEVIADataTableRow> GetData(string name)
        {
            List<BRALEVIADataTableRow> list = new List<BRALEVIADataTableRow>();
            XmlDocument xdoc = new XmlDocument();
            // With no resolver, the loader does not fetch external resources such as DTDs or
            // entities that the file refers to.
            xdoc.XmlResolver = null;
            // The file is parsed in full on each call, so fetching three tables parses it three
            // times.
            xdoc.Load(FilePath);
            // Expects a root element data with table children. For example, name DmsDataStore
            // matches table elements with code equal to DmsDataStore and returns only their direct
            // row children.
            XmlNodeList xnList = xdoc.SelectNodes("/data/table[@code='" + name + "']/row");
            foreach (XmlNode xNode in xnList)
            {
                // Attributes are read by exact, case-sensitive name, and a missing one gives null
                // through the null-conditional access, so any string property can be null.
                // PRODAMOUNT and PRODQUANTITY are the two exceptions. If absent they become
                // decimal.Zero without any conversion. If present, their text goes to
                // ToDecimalIfNull with decimal.Zero as the fallback argument.
                BRALEVIADataTableRow item = new BRALEVIADataTableRow()
                {
                    BILLCODE= xNode.Attributes["BILLCODE"]?.Value,
                    BILLDATE = xNode.Attributes["BILLDATE"]?.Value,
                    BILLSTATE = xNode.Attributes["BILLSTATE"]?.Value,
                    BILLTYPE = xNode.Attributes["BILLTYPE"]?.Value,
                    CONTACT = xNode.Attributes["CONTACT"]?.Value,
                    DELIVERYADDR= xNode.Attributes["DELIVERYADDR"]?.Value,
                    DELIVERYDATE = xNode.Attributes["DELIVERYDATE"]?.Value,
                    DELIVERYQTY = xNode.Attributes["DELIVERYQTY"]?.Value,
                    ORDERDATE = xNode.Attributes["ORDERDATE"]?.Value,
                    PRODAMOUNT= ((xNode.Attributes["PRODAMOUNT"] == null) ? decimal.Zero : xNode.Attributes["PRODAMOUNT"].Value.ToDecimalIfNull(decimal.Zero)),
                    PRODBARCODE = xNode.Attributes["PRODBARCODE"]?.Value,
                    PRODCODE = xNode.Attributes["PRODCODE"]?.Value,
                    PRODNAME = xNode.Attributes["PRODNAME"]?.Value,
                    PRODNUM = xNode.Attributes["PRODNUM"]?.Value,
                    PRODPRICE= xNode.Attributes["PRODPRICE"]?.Value,
                    PRODQUANTITY = ((xNode.Attributes["PRODQUANTITY"] == null) ? decimal.Zero : xNode.Attributes["PRODQUANTITY"].Value.ToDecimalIfNull(decimal.Zero)),
                    PRODSPEC = xNode.Attributes["PRODSPEC"]?.Value,
                    PRODSTATE = xNode.Attributes["PRODSTATE"]?.Value,
                    PRODUNIT = xNode.Attributes["PRODUNIT"]?.Value,
                    PRODUNIT1 = xNode.Attributes["PRODUNIT1"]?.Value,
                    PRODUNIT2 = xNode.Attributes["PRODUNIT2"]?.Value,
                    PRODUNIT3 = xNode.Attributes["PRODUNIT3"]?.Value,
                    REMARK= xNode.Attributes["REMARK"]?.Value,
                    STOCKDATE = xNode.Attributes["STOCKDATE"]?.Value,
                    STOCKTYPE = xNode.Attributes["STOCKTYPE"]?.Value,
                    STOREADDR = xNode.Attributes["STOREADDR"]?.Value,
                    STORECODE = xNode.Attributes["STORECODE"]?.Value,
                    STORENAME= xNode.Attributes["STORENAME"]?.Value,
                    STORESTATE = xNode.Attributes["STORESTATE"]?.Value,
                    SUPPLIERCODE = xNode.Attributes["SUPPLIERCODE"]?.Value,
                    SUPPLIERNAME =xNode.Attributes["SUPPLIERNAME"]?.Value,
                    TEL= xNode.Attributes["TEL"]?.Value,
                    UNITRATE1 = xNode.Attributes["UNITRATE1"]?.Value,
                    UNITRATE2 = xNode.Attributes["UNITRATE2"]?.Value,
                    UNITRATE3 = xNode.Attributes["UNITRATE3"]?.Value

                };

                // A row is kept even when none of the listed attributes were present on it.
                list.Add(item);
            }
            // Every call builds a new list, so callers can change it freely without affecting
            // later fetches.
            return list;

        }
        



    }

    /// <summary>
    /// Flat carrier for one row of any table. Every value is the raw attribute text except
    /// PRODQUANTITY and PRODAMOUNT, which GetData converts to decimal. Nothing is trimmed or
    /// validated.
    /// </summary>
    public class BRALEVIADataTableRow
    {

        /// <summary>
        /// Backing fields for the properties below. Each property reads and writes exactly one of
        /// them, with no other logic.
        /// </summary>
        private string bILLCODEField;

        private string bILLDATEField;

        private string bILLTYPEField;

        private string sTORENAMEField;

        private string sTORECODEField;

        private string pRODCODEField;

        private string pRODNAMEField;

        private string pRODUNITField;

        /// <summary>
        /// Decimal, unlike most fields, so a new object starts with 0 here rather than null.
        /// </summary>
        private decimal pRODQUANTITYField;

        /// <summary>
        /// The price stays text even though quantity and amount are decimal, so callers that need a
        /// number must parse it themselves.
        /// </summary>
        private string pRODPRICEField;

        /// <summary>
        /// Decimal and defaults to 0, the same as the quantity field.
        /// </summary>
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

        /// <summary>
        /// Each UNITRATE field goes with the PRODUNIT field that has the same digit, and both are
        /// kept as text.
        /// </summary>
        private string uNITRATE1Field;

        private string pRODUNIT2Field;

        private string uNITRATE2Field;

        private string pRODUNIT3Field;

        private string uNITRATE3Field;

        private string pRODSTATEField;

        /// <summary>
        /// Filled from the BILLCODE attribute and null when the row has no such attribute.
        /// </summary>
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

        /// <summary>
        /// Becomes the customer name in the config class.
        /// </summary>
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
       
        /// <summary>
        /// Used by the config class as both the customer id and the customer number.
        /// </summary>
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

        /// <summary>
        /// Zero when the attribute is absent, so a missing quantity and a stated 0 look the same.
        /// </summary>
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

        /// <summary>
        /// Raw text; nothing checks that it holds a number.
        /// </summary>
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

        /// <summary>
        /// Zero when the attribute is absent, the same as PRODQUANTITY.
        /// </summary>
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

        /// <summary>
        /// Text, not decimal, unlike PRODQUANTITY, so no conversion happens for it.
        /// </summary>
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

        /// <summary>
        /// Becomes the customer address in the config class.
        /// </summary>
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

        /// <summary>
        /// Kept exactly as written in the file, with no parsing into a number.
        /// </summary>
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

        /// <summary>
        /// The last attribute-backed property. Like the other state fields it is raw text, with no
        /// mapping to fixed values.
        /// </summary>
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
