/*
 * Maps the storage-schema tables that receive finished processes, their approvals, shop stock,
 * stock checks and stock logs, and decides whether a stock change still applies.
 * STOCKLOG.AddStockLog writes one log row per row of a stock table. It does this by loading each
 * row into the same object and inserting it. Its protected constructor lets a subclass keep that
 * logic on another table. CommonHelper.NeedUpdateStock scans a table of completed checks in memory
 * and does not touch the database.
 */
using System;
using System.Data;
using SuperMap.RealEstate.ServiceModel;

namespace SuperMap.RealEstate.SaleStore.Storage.Business
{
    /// <summary>
    /// 流程实例存储表 SALESTORE_STORAGE.T_SALESTOREPROINST
    /// </summary>
    public class SALESTOREPROINST : BusinessObject<SALESTOREPROINST>
    {
        public SALESTOREPROINST(BusinessObject Business)
            : base(Business.Transaction, "SALESTORE_STORAGE.T_SALESTOREPROINST", "SALESTOREPROINST_ID")
        {
        }

        public int? SALESTOREPROINST_ID { get; set; }
        public int? PROINST_ID { get; set; }
        public int? PROINT_NEXTID { get; set; }
        public DateTime? ENDDATE { get; set; }
    }

    /// <summary>
    /// 审批记录存储表 SALESTORE_STORAGE.T_APPROVED
    /// </summary>
    public class APPROVED : BusinessObject<APPROVED>
    {
        public APPROVED(Transaction Transaction)
            : base(Transaction, "SALESTORE_STORAGE.T_APPROVED", "APPROVED_ID")
        {
        }

        public int? APPROVED_ID { get; set; }
        public int? SALESTOREPROINST_ID { get; set; }
    }

    /// <summary>
    /// 门店库存表 SALESTORE_STORAGE.T_SERVERPARTSTOCK
    /// </summary>
    public class SERVERPARTSTOCK : BusinessObject<SERVERPARTSTOCK>
    {
        public SERVERPARTSTOCK(BusinessObject Business)
            : base(Business.Transaction, "SALESTORE_STORAGE.T_SERVERPARTSTOCK", "SERVERPARTSTOCK_ID")
        {
        }

        public int? SERVERPARTSTOCK_ID { get; set; }
        public int? SERVERPART_ID { get; set; }
        public int? SERVERPARTSHOP_ID { get; set; }
        public decimal? OVERPLUSCOUNT { get; set; }
        public decimal? OTHERCOUNT { get; set; }
        public int? OPERATE_STATE { get; set; }
    }

    /// <summary>
    /// 盘点表 SALESTORE_STORAGE.T_CHECKCOMMODITY
    /// </summary>
    public class CHECKCOMMODITY : BusinessObject<CHECKCOMMODITY>
    {
        /// <summary>
        /// No columns are declared, so this class's rows are read as a DataTable from
        /// FillDataTable, not through properties.
        /// </summary>
        public CHECKCOMMODITY(BusinessObject Business)
            : base(Business.Transaction, "SALESTORE_STORAGE.T_CHECKCOMMODITY", "CHECKCOMMODITY_ID")
        {
        }
    }

    /// <summary>
    /// 库存日志表 SALESTORE_STORAGE.T_STOCKLOG
    /// </summary>
    public class STOCKLOG : BusinessObject<STOCKLOG>
    {
        public STOCKLOG(BusinessObject Business)
            : this(Business.Transaction, "SALESTORE_STORAGE.T_STOCKLOG")
        {
        }

        /// <summary>
        /// Lets a subclass log to another table with the same key column while keeping the same
        /// AddStockLog.
        /// </summary>
        protected STOCKLOG(Transaction Transaction, string TableName)
            : base(Transaction, TableName, "STOCKLOG_ID")
        {
        }

        public int? STOCKLOG_TYPE { get; set; }
        public int? BILL_ID { get; set; }
        public string COMMODITY_NAME { get; set; }
        public string COMMODITY_BARCODE { get; set; }
        public decimal? OVERPLUSCOUNT { get; set; }
        public DateTime? OPERATE_DATE { get; set; }

        /// <summary>
        /// 记录出入库日志: one row for each row of the table, with its columns of the same names,
        /// or one row for the bill when the table is null
        /// </summary>
        public void AddStockLog(int STOCKLOG_TYPE, int BILL_ID, DataTable StockTable)
        {
            // A null table becomes a one-element array holding null, so the loop runs once and
            // writes one row for the bill alone. An empty table writes no row.
            foreach (DataRow row in StockTable == null ? new DataRow[] { null } : StockTable.Select())
            {
                if (row != null)
                    LoadRow(row);
                // These are set after LoadRow, so the type and bill passed in win over row columns
                // of the same names. The object is reused across rows, so a property with no
                // column in the table keeps its value from an earlier row.
                this.STOCKLOG_TYPE = STOCKLOG_TYPE;
                this.BILL_ID = BILL_ID;
                OPERATE_DATE = DateTime.Now;
                // There is no property for STOCKLOG_ID, so Insert leaves the key to the column's
                // default.
                Insert();
            }
        }
    }

    public static class CommonHelper
    {
        /// <summary>
        /// 是否更新库存: false when the table of completed stock checks holds one of the same
        /// service area and shop dated on or after the date
        /// </summary>
        public static bool NeedUpdateStock(DataTable CheckedTable, string SERVERPART_ID, string SERVERPARTSHOP_ID, DateTime DATE)
        {
            foreach (DataRow row in CheckedTable.Rows)
            {
                // Ids compare as strings, so an integer column holding 40 matches "40". A null
                // CHECKDATE fails the pattern and that row is skipped. A check at the same instant
                // as DATE still counts, because the test is >=.
                if (row["SERVERPART_ID"].ToString() == SERVERPART_ID && row["SERVERPARTSHOP_ID"].ToString() == SERVERPARTSHOP_ID &&
                    row["CHECKDATE"] is DateTime CHECKDATE && CHECKDATE >= DATE)
                    return false;
            }
            // An empty table, or one with no matching check, lets the stock change.
            return true;
        }
    }
}

namespace SuperMap.RealEstate.SaleStore.Storage.Model
{
}

namespace SuperMap.RealEstate.SaleStore.Storage.Interface
{
}
