/*
 * Maps the running-schema tables of a store process to row objects: the process-instance row, a
 * business subclass of it that reads its approval rows, and the approval and loss/profit rows.
 * Only the process-instance classes are built straight from a Transaction. The approval and
 * loss/profit rows take a business object and share its transaction. That lets FillCollection
 * build each loaded row from the object that ran the query.
 */
using System;
using System.Collections.Generic;
using SuperMap.RealEstate.ServiceModel;

namespace SuperMap.RealEstate.SaleStore.Running.References
{
    /// <summary>
    /// 流程实例运行表 SALESTORE_RUNNING.T_SALESTOREPROINST
    /// </summary>
    public class SALESTOREPROINST : BusinessObject<SALESTOREPROINST>
    {
        public SALESTOREPROINST(Transaction Transaction)
            : base(Transaction, "SALESTORE_RUNNING.T_SALESTOREPROINST", "SALESTOREPROINST_ID")
        {
        }

        public int? SALESTOREPROINST_ID { get; set; }
        public int? PROINST_ID { get; set; }
        public int? PROINT_NEXTID { get; set; }
        public DateTime? ENDDATE { get; set; }
    }
}

namespace SuperMap.RealEstate.SaleStore.Running.Business
{
    /// <summary>
    /// 流程实例运行表，与其审批记录
    /// </summary>
    public class SALESTOREPROINST : SuperMap.RealEstate.SaleStore.Running.References.SALESTOREPROINST
    {
        public SALESTOREPROINST(Transaction Transaction)
            : base(Transaction)
        {
        }

        /// <summary>
        /// 审批记录: the running approval rows of this process
        /// </summary>
        public List<APPROVED> ApprovedCollection
        {
            get
            {
                // Each read runs a new query on this object's transaction. When
                // SALESTOREPROINST_ID is null the parameter becomes DBNull, the test "= NULL"
                // matches nothing, and the list comes back empty.
                return new APPROVED(this).FillCollection("WHERE SALESTOREPROINST_ID = @SALESTOREPROINST_ID",
                    new Dictionary<string, object> { { "SALESTOREPROINST_ID", SALESTOREPROINST_ID } });
            }
        }
    }

    /// <summary>
    /// 审批记录运行表 SALESTORE_RUNNING.T_APPROVED
    /// </summary>
    public class APPROVED : BusinessObject<APPROVED>
    {
        /// <summary>
        /// FillCollection creates each loaded row by passing the querying object to this
        /// constructor, so the row writes in the same transaction.
        /// </summary>
        public APPROVED(BusinessObject Business)
            : base(Business.Transaction, "SALESTORE_RUNNING.T_APPROVED", "APPROVED_ID")
        {
        }

        public int? APPROVED_ID { get; set; }
        public int? SALESTOREPROINST_ID { get; set; }
    }

    /// <summary>
    /// 损溢商品运行表 SALESTORE_RUNNING.T_LOSSPROFITGOODS
    /// </summary>
    public class LOSSPROFITGOODS : BusinessObject<LOSSPROFITGOODS>
    {
        public LOSSPROFITGOODS(BusinessObject Business)
            : base(Business.Transaction, "SALESTORE_RUNNING.T_LOSSPROFITGOODS", "LOSSPROFITGOODS_ID")
        {
        }

        /// <summary>
        /// Holds the id of a row of SALESTORE_STORAGE.T_SERVERPARTSTOCK; the tests set it to the
        /// stock row that the loss or profit changes.
        /// </summary>
        public int? SERVERPARTSTOCK_ID { get; set; }
        public decimal? LOSSPROFIT_COUNT { get; set; }
        public DateTime? LOSSPROFIT_DATE { get; set; }
    }
}

namespace SuperMap.RealEstate.SaleStore.Running.Model
{
}

namespace SuperMap.RealEstate.SaleStore.Running.Interface
{
}
