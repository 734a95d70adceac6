using System;
using SuperMap.RealEstate.ServiceModel;
using SuperMap.RealEstate.WorkFlow;
using SuperMap.RealEstate.SaleStore.Running.Business;
using SuperMap.RealEstate.SaleStore.Running.Model;
using SuperMap.RealEstate.SaleStore.Running.Interface;
using SuperMap.RealEstate.SaleStore.Storage.Business;
using SuperMap.RealEstate.SaleStore.Storage.Model;
using SuperMap.RealEstate.SaleStore.Storage.Interface;
using SuperMap.RealEstate.WorkFlow.Instance.Business;
using SuperMap.RealEstate.WorkFlow.Instance.Interface;
using GARNETO.Common;
using SuperMap.RealEstate.SaleStore;
using SuperMap.RealEstate.SaleStore.Running;
using SuperMap.RealEstate.SaleStore.Storage;

namespace SuperMap.RealEstate.SaleStore.Plugins
{    
    /// <summary>
    /// 采购入库流程表 RealEstate_SaleStore.SYS_SALESTORE_RUNN.SALESTOREPROINST 
    /// 流程实例的动态业务数据处理
    /// </summary>
    public class ProInst_200100
    {
        // 流程相联的采购入库流程业务实例_SALESTOREPROINST
        private SuperMap.RealEstate.SaleStore.Running.Business.SALESTOREPROINST _SALESTOREPROINST = null;

        /// <summary>
        /// The running record may be null; each handler checks for that and returns false with
        /// 当前流程不存在 instead of throwing.
        /// </summary>
        public ProInst_200100(SuperMap.RealEstate.SaleStore.Running.Business.SALESTOREPROINST __SALESTOREPROINST)
        {
            _SALESTOREPROINST = __SALESTOREPROINST;
        }

        /// <summary>
        /// 撤销后的流程结束处理，把业务数据数据库的数据删除
        /// </summary>
        /// <param name="WorkFlowProInst"></param>
        /// <param name="ErrorString"></param>
        /// <returns>success/failure</returns>
        public bool EndProcess(ProInst WorkFlowProInst, out string ErrorString)
        {
            // ErrorString stays empty on success, so callers can test it as well as the result.
            ErrorString = "";
            try
            {
                // Staged commodity rows and approvals are deleted by the record's
                // SALESTOREPROINST_ID before the main row, so all three tables are cleared for the
                // same process.
                if (_SALESTOREPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }

                //移除暂存数据
                _SALESTOREPROINST.ExecuteNonQuery(string.Format("DELETE FROM SALESTORE_RUNNING.T_RECEIVECOMMODITY WHERE SALESTOREPROINST_ID = {0}",
                    _SALESTOREPROINST.SALESTOREPROINST_ID.ToString()), null);

                //移除审批历史
                _SALESTOREPROINST.ExecuteNonQuery(string.Format("DELETE FROM SALESTORE_RUNNING.T_APPROVED WHERE SALESTOREPROINST_ID = {0}",
                    _SALESTOREPROINST.SALESTOREPROINST_ID.ToString()), null);

                // 删除主表数据
                _SALESTOREPROINST.Delete();

                return true;
            }
            catch (Exception exp)
            {
                // This handler reports the error without touching the transaction; only
                // PutInStorage rolls back.
                ErrorString = exp.Message;
                return false;
            }
        }

        /// <summary>
        /// 入库处理
        /// </summary>
        /// <param name="WorkFlowProInst"></param>
        /// <param name="ErrorString"></param>
        /// <returns>success/failure</returns>
        public bool PutInStorage(ProInst WorkFlowProInst, out string ErrorString)
        {
            // Copies the process from the running schema into the storage schema: logs first, then
            // commodity rows, approvals, and last the main record with its end date. On any
            // exception the record's transaction is rolled back, undoing the logs and copies
            // written before the failing step. The running rows stay in place; EndProcess or
            // DeleteProcess removes them afterwards.
            try
            {
                // ErrorString must be set on every path of an out parameter; the catch sets it
                // again with the exception message.
                ErrorString = "";
                if (_SALESTOREPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }

                //记录日志表
                GARNETO.Common.Common.BusinessHelper.RecordBusinessLog(WorkFlowProInst.Transaction, 204000, _SALESTOREPROINST.SALESTOREPROINST_ID.Value, "T_SALESTOREPROINST",
                    "SALESTORE_STORAGE", "", 0, 0);

                //记录出入库日志
                new SuperMap.RealEstate.SaleStore.Storage.Business.STOCKLOG(_SALESTOREPROINST).AddStockLog(4000, _SALESTOREPROINST.SALESTOREPROINST_ID.Value, null);

                #region 采购商品
                // 采购商品入库, RECEIVECOMMODITY              
                string receivecommoditysql = @"INSERT INTO SALESTORE_STORAGE.T_RECEIVECOMMODITY (
                        RECEIVECOMMODITY_ID,SERVERPARTSTOCK_ID,SALESTOREPROINST_ID,COMMODITY_NAME,COMMODITY_CODE,
                        COMMODITY_BARCODE,RECEIVE_COUNT,COMMODITY_ID,RECEIVE_DATE,SUPPLIER_ID,PURCHASE_TAXPRICE,
                        PURCHASE_PRICE,RECEIVETAXPRICE,RECEIVEPRICE,RECEIVE_DESC,RECEIVE_SELLPRICE,RECEIVE_SELLTAXPRICE,
                        SELLPRICE,SELLTAXPRICE,SERVERPART_ID,SERVERPART_NAME,SERVERPARTSHOP_ID,SHOPNAME,SUPPLIER_NAME,
                        DUTY_PARAGRAPH,RTCOMMODITY_ID,RTCOMMODITY_NAME,RTCOMMODITY_BARCODE,RTCOMMODITY_RULE,
                        RTCOMMODITY_CODE,RTRECEIVE_COUNT,RTPURCHASE_TAXPRICE,RTPURCHASE_PRICE) 
                    SELECT RECEIVECOMMODITY_ID,SERVERPARTSTOCK_ID,SALESTOREPROINST_ID,COMMODITY_NAME,COMMODITY_CODE,
                        COMMODITY_BARCODE,RECEIVE_COUNT,COMMODITY_ID,RECEIVE_DATE,SUPPLIER_ID,PURCHASE_TAXPRICE,
                        PURCHASE_PRICE,RECEIVETAXPRICE,RECEIVEPRICE,RECEIVE_DESC,RECEIVE_SELLPRICE,RECEIVE_SELLTAXPRICE,
                        SELLPRICE,SELLTAXPRICE,SERVERPART_ID,SERVERPART_NAME,SERVERPARTSHOP_ID,SHOPNAME,SUPPLIER_NAME,
                        DUTY_PARAGRAPH,RTCOMMODITY_ID,RTCOMMODITY_NAME,RTCOMMODITY_BARCODE,RTCOMMODITY_RULE,
                        RTCOMMODITY_CODE,RTRECEIVE_COUNT,RTPURCHASE_TAXPRICE,RTPURCHASE_PRICE 
                    FROM SALESTORE_RUNNING.T_RECEIVECOMMODITY 
                    WHERE SALESTOREPROINST_ID = {0}";
                // Only the {0} placeholder is filled, with the process id. INSERT ... SELECT maps
                // columns by position, so both column lists must keep the same order.
                receivecommoditysql = string.Format(receivecommoditysql,
                    _SALESTOREPROINST.SALESTOREPROINST_ID.ToString());

                // Every staged row of the process is copied; for example, two rows with
                // RECEIVE_COUNT 5 and 3 give storage rows that sum to 8.
                _SALESTOREPROINST.ExecuteNonQuery(receivecommoditysql, null);

                #region 审批历史
                // 入库条目
                string approveditemsql = @"INSERT INTO SALESTORE_STORAGE.T_APPROVED 
                    SELECT * FROM SALESTORE_RUNNING.T_APPROVED 
                    WHERE SALESTOREPROINST_ID = {0}";
                // SELECT * needs both T_APPROVED tables to have the same columns in the same
                // order.
                approveditemsql = string.Format(approveditemsql,
                    _SALESTOREPROINST.SALESTOREPROINST_ID.ToString());
                    
                // 执行保存
                _SALESTOREPROINST.ExecuteNonQuery(approveditemsql, null);
                #endregion

                // 流程状态的改变
                SuperMap.RealEstate.SaleStore.Storage.Business.SALESTOREPROINST storageSALESTOREPROINST = new SuperMap.RealEstate.SaleStore.Storage.Business.SALESTOREPROINST(_SALESTOREPROINST);
                // ENDDATE is set on the running record before CopyFrom so the stored copy carries
                // it; setting it afterwards would store no end date.
                _SALESTOREPROINST.ENDDATE = DateTime.Now;
                storageSALESTOREPROINST.CopyFrom(_SALESTOREPROINST, true);
                // The main record goes in last. If a storage row with this id already exists, the
                // insert fails and the whole archive rolls back.
                storageSALESTOREPROINST.Insert();
                #endregion

                return true;
            }
            catch (Exception exp)
            {
                // Rolls back the record's transaction, so a failed archive leaves no business log,
                // stock log or copied rows.
                _SALESTOREPROINST.Transaction.Rollback();
                ErrorString = exp.Message;
                return false;
            }
        }

        /// <summary>
        /// 删除处理
        /// </summary>
        /// <param name="WorkFlowProInst">流程</param>
        /// <param name="ErrorString">返回值</param>
        /// <returns>success/failure</returns>
        public bool DeleteProcess(ProInst WorkFlowProInst, out string ErrorString)
        {
            // Same steps and same tables as EndProcess.
            ErrorString = "";
            try
            {
                if (_SALESTOREPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }

                //移除暂存数据
                _SALESTOREPROINST.ExecuteNonQuery(string.Format("DELETE FROM SALESTORE_RUNNING.T_RECEIVECOMMODITY WHERE SALESTOREPROINST_ID = {0}",
                    _SALESTOREPROINST.SALESTOREPROINST_ID.ToString()), null);

                //移除审批历史
                _SALESTOREPROINST.ExecuteNonQuery(string.Format("DELETE FROM SALESTORE_RUNNING.T_APPROVED WHERE SALESTOREPROINST_ID = {0}",
                    _SALESTOREPROINST.SALESTOREPROINST_ID.ToString()), null);

                // 删除主表数据
                _SALESTOREPROINST.Delete();

                return true;
            }
            catch (Exception exp)
            {
                ErrorString = exp.Message;
                return false;
            }
        }
    }
}
