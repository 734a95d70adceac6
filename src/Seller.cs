/*
 * Maps the seller schema's delivery bill and stock log. The seller log reuses the store log's
 * AddStockLog through its protected constructor, pointing it at SELLER_STORAGE.T_STOCKLOG and
 * adding seller columns.
 */
using SuperMap.RealEstate.ServiceModel;

namespace SuperMap.RealEstate.Seller.Running.References
{
    /// <summary>
    /// 配送单运行表 SELLER_RUNNING.T_GOODSDELIVER
    /// </summary>
    public class GOODSDELIVER : BusinessObject<GOODSDELIVER>
    {
        public GOODSDELIVER(BusinessObject Business)
            : base(Business.Transaction, "SELLER_RUNNING.T_GOODSDELIVER", "GOODSDELIVER_ID")
        {
        }

        public int? GOODSDELIVER_ID { get; set; }
    }
}

namespace SuperMap.RealEstate.Seller.Running.Business
{
    public class GOODSDELIVER : SuperMap.RealEstate.Seller.Running.References.GOODSDELIVER
    {
        public GOODSDELIVER(BusinessObject Business)
            : base(Business)
        {
        }
    }
}

namespace SuperMap.RealEstate.Seller.Storage.Business
{
    /// <summary>
    /// 供应商库存日志表 SELLER_STORAGE.T_STOCKLOG: the store's stock log with the seller's columns
    /// </summary>
    public class STOCKLOG : SuperMap.RealEstate.SaleStore.Storage.Business.STOCKLOG
    {
        /// <summary>
        /// Private, so rows are written only through the static AddStockLog.
        /// </summary>
        private STOCKLOG(Transaction Transaction)
            : base(Transaction, "SELLER_STORAGE.T_STOCKLOG")
        {
        }

        /// <summary>
        /// These are filled by LoadRow when the stock table has columns of these names; otherwise
        /// they stay null and Insert leaves them out.
        /// </summary>
        public int? SELLER_ID { get; set; }
        public int? WAREHOUSE_ID { get; set; }
        public int? SELLERCOMMODITY_ID { get; set; }

        /// <summary>
        /// Takes a Transaction because the constructor does, and the new object writes in that
        /// transaction.
        /// </summary>
        public static void AddStockLog(Transaction Transaction, int STOCKLOG_TYPE, int BILL_ID, System.Data.DataTable StockTable)
        {
            new STOCKLOG(Transaction).AddStockLog(STOCKLOG_TYPE, BILL_ID, StockTable);
        }
    }
}
