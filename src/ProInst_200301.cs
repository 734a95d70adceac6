/*
 * Handles the workflow events for payment requests on one sale-store running instance, which the
 * constructor takes once and all three methods share. EndProcess and DeleteProcess remove the
 * instance's loss/profit goods and approval rows from the running schema and then delete the
 * instance row. DeleteProcess also first resets OPERATE_STATE on the storage stock rows those
 * goods point to. PutInStorage adjusts storage stock from the running goods and copies goods,
 * approvals and the instance into the storage schema, leaving the running rows in place. Each
 * method reports failure as false plus a message instead of throwing.
 */
using System;
using System.Data;
using System.Linq;

using HZQR.Common;
using SuperMap.RealEstate.Enums;
using SuperMap.RealEstate.Seller.Running.Business;
using SuperMap.RealEstate.Seller.Storage.Business;
using SuperMap.RealEstate.SaleStore.Storage.Business;
using SuperMap.RealEstate.SaleStore.Running.Business;
using SuperMap.RealEstate.WorkFlow.Instance;
using SuperMap.RealEstate.WorkFlow.Instance.Business;
using SuperMap.RealEstate.WorkFlow.Instance.Interface;

namespace SuperMap.RealEstate.SaleStore.Plugins
{
    //付款申请
    public class ProInst_200301
    {
        /// <summary>
        /// The record may be null; every method checks for that and returns false with a message
        /// rather than throwing.
        /// </summary>
        public ProInst_200301(SuperMap.RealEstate.SaleStore.Running.Business.SALESTOREPROINST __SALESTOREPROINST)
        {
            this._SALESTOREPROINST = __SALESTOREPROINST;
        }

        /// <summary>
        /// The running instance whose SALESTOREPROINST_ID is concatenated into every SQL statement
        /// below, so all reads, writes and deletes are scoped to that one instance.
        /// </summary>
        private SuperMap.RealEstate.SaleStore.Running.Business.SALESTOREPROINST _SALESTOREPROINST = null;

        /// <summary>
        /// 下达审批完成事件
        /// </summary>
        /// <returns></returns>
        public bool EndProcess(ProInst WorkFlowProInst, out string ErrorString)
        {
            // Set before anything else so that on success the caller receives an empty message,
            // not an unassigned one.
            ErrorString = "";
            try
            {
                if (_SALESTOREPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }

                // Goods and approval rows are removed first and the instance row last; unlike
                // DeleteProcess, this path leaves the storage stock OPERATE_STATE untouched.
                _SALESTOREPROINST.ExecuteNonQuery(
                    "DELETE FROM SALESTORE_RUNNING.T_LOSSPROFITGOODS WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID.ToString(), null);

                _SALESTOREPROINST.ExecuteNonQuery(
                    "DELETE FROM SALESTORE_RUNNING.T_APPROVED WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID.ToString(), null);

                _SALESTOREPROINST.Delete();

                return true;
            }
            catch (Exception ex)
            {
                // A failure in any statement, even after earlier deletes succeeded, comes back as
                // false with the exception text; this method does not undo the earlier steps
                // itself.
                ErrorString = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 下达成功入库事件
        /// </summary>
        /// <returns></returns>
        public bool PutInStorage(ProInst WorkFlowProInst, out string ErrorString)
        {
            ErrorString = "";
            try
            {
                if (_SALESTOREPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }
                // The stock-check records are loaded once, before the goods loop, so every goods
                // row is compared against the same table; the sql variable is reused afterwards
                // for the insert statements.
                string sql = "WHERE CHECK_STATE = 1 AND CHECK_TYPE NOT IN (2000,3000,9999)";

                DataTable checkedTable = new SuperMap.RealEstate.SaleStore.Storage.Business.CHECKCOMMODITY(_SALESTOREPROINST).FillDataTable(sql, null);
                if (checkedTable.Rows.Count > 0)
                {
                    // Newest CHECKDATE first; ToTable turns the sorted view into a new table so
                    // NeedUpdateStock receives the rows in that order. An empty table is passed on
                    // as it is.
                    checkedTable.DefaultView.Sort = "CHECKDATE DESC";
                    checkedTable = checkedTable.DefaultView.ToTable();
                }

                //插入T_LOSSPROFITGOODS，注意T_LOSSPROFITGOODS要使用RUNNING的数据进行Fill
                foreach (var item in (new SuperMap.RealEstate.SaleStore.Running.Business.LOSSPROFITGOODS(_SALESTOREPROINST)).FillCollection("where SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID.ToString(), null))
                {
                    // Each running goods row loads its storage stock record by SERVERPARTSTOCK_ID;
                    // when Select finds nothing, that row is skipped without error and no stock
                    // changes for it.
                    using (var SERVERPARTSTOCKBusiness = new SuperMap.RealEstate.SaleStore.Storage.Business.SERVERPARTSTOCK(_SALESTOREPROINST))
                    {
                        SERVERPARTSTOCKBusiness.SERVERPARTSTOCK_ID = item.SERVERPARTSTOCK_ID;
                        if (SERVERPARTSTOCKBusiness.Select())
                        {
                            // The answer depends on the check table, the stock's SERVERPART_ID and
                            // SERVERPARTSHOP_ID, and the goods row's date. Reading
                            // LOSSPROFIT_DATE.Value means a row without a date throws, which ends
                            // in the catch with false.
                            bool needUpdateStock = SuperMap.RealEstate.SaleStore.Storage.Business.CommonHelper.NeedUpdateStock(checkedTable,
                                SERVERPARTSTOCKBusiness.SERVERPART_ID.ToString(), SERVERPARTSTOCKBusiness.SERVERPARTSHOP_ID.ToString(), item.LOSSPROFIT_DATE.Value);

                            if (needUpdateStock)
                            {
                                // The same count is added to both OVERPLUSCOUNT and OTHERCOUNT, so
                                // a negative count lowers them; for example OVERPLUSCOUNT 10 with
                                // LOSSPROFIT_COUNT -3 becomes 7.
                                SERVERPARTSTOCKBusiness.OVERPLUSCOUNT = SERVERPARTSTOCKBusiness.OVERPLUSCOUNT + item.LOSSPROFIT_COUNT;
                                SERVERPARTSTOCKBusiness.OTHERCOUNT = SERVERPARTSTOCKBusiness.OTHERCOUNT + item.LOSSPROFIT_COUNT;
                            }

                            // OPERATE_STATE is set to 1000 and saved for every stock record found,
                            // whether or not the counts above changed.
                            SERVERPARTSTOCKBusiness.OPERATE_STATE = 1000;
                            SERVERPARTSTOCKBusiness.Update();
                        }
                    }
                }

                // Copies this instance's goods rows into storage with an explicit column list, so
                // the two tables only need these named columns to match.
                sql = @"INSERT INTO SALESTORE_STORAGE.T_LOSSPROFITGOODS (
                        LOSSPROFITGOODS_ID,SERVERPARTSTOCK_ID,SALESTOREPROINST_ID,COMMODITY_ID,COMMODITY_NAME,COMMODITY_CODE,
                        COMMODITY_BARCODE,LOSSPROFIT_COUNT,LOSSPROFIT_DATE,SUPPLIER_ID,SUPPLIER_NAME,PURCHASE_TAXPRICE,
                        PURCHASE_PRICE,LOSSPROFIT_TAXPRICE,LOSSPROFIT_PRICE,SELLTAXPRICE,SELLPRICE,LOSSPROFIT_SELLTAXPRICE,
                        LOSSPROFIT_SELLPRICE,LOSSPROFIT_DESC,SERVERPART_ID,SERVERPART_NAME,SERVERPARTSHOP_ID,SHOPNAME,DUTY_PARAGRAPH) 
                    SELECT LOSSPROFITGOODS_ID,SERVERPARTSTOCK_ID,SALESTOREPROINST_ID,COMMODITY_ID,COMMODITY_NAME,COMMODITY_CODE,
                        COMMODITY_BARCODE,LOSSPROFIT_COUNT,LOSSPROFIT_DATE,SUPPLIER_ID,SUPPLIER_NAME,PURCHASE_TAXPRICE,
                        PURCHASE_PRICE,LOSSPROFIT_TAXPRICE,LOSSPROFIT_PRICE,SELLTAXPRICE,SELLPRICE,LOSSPROFIT_SELLTAXPRICE,
                        LOSSPROFIT_SELLPRICE,LOSSPROFIT_DESC,SERVERPART_ID,SERVERPART_NAME,SERVERPARTSHOP_ID,SHOPNAME,DUTY_PARAGRAPH 
                    FROM SALESTORE_RUNNING.T_LOSSPROFITGOODS 
                    WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID.ToString();

                _SALESTOREPROINST.ExecuteNonQuery(sql, null);

                // SELECT * inserts the approval rows by position, so the running and storage
                // T_APPROVED tables must have the same columns in the same order.
                sql = @"INSERT INTO SALESTORE_STORAGE.T_APPROVED SELECT * FROM SALESTORE_RUNNING.T_APPROVED 
                    WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID.ToString();

                _SALESTOREPROINST.ExecuteNonQuery(sql, null);

                //复制对象
                SuperMap.RealEstate.SaleStore.Storage.Business.SALESTOREPROINST storageSALESTOREPROINST = new SuperMap.RealEstate.SaleStore.Storage.Business.SALESTOREPROINST(_SALESTOREPROINST);
                // ENDDATE is set on the running object before CopyFrom so that the storage copy
                // carries the completion time; the running row itself is not saved here.
                _SALESTOREPROINST.ENDDATE = DateTime.Now;
                storageSALESTOREPROINST.CopyFrom(_SALESTOREPROINST, true);
                // The storage instance is inserted last, after stock updates, goods and approvals
                // have been written.
                storageSALESTOREPROINST.Insert();
                return true;
            }
            catch (Exception ex)
            {
                ErrorString = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 从暂存表删除流程实例事件
        /// </summary>
        /// <returns></returns>
        public bool DeleteProcess(ProInst WorkFlowProInst, out string ErrorString)
        {
            ErrorString = "";
            try
            {
                if (_SALESTOREPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }

                // Must run before the running goods are deleted, because the EXISTS subquery finds
                // the affected stock rows through those goods; in the reverse order no stock row
                // would be reset.
                _SALESTOREPROINST.ExecuteNonQuery(@"UPDATE SALESTORE_STORAGE.T_SERVERPARTSTOCK A SET A.OPERATE_STATE = 1000 
                    WHERE EXISTS (SELECT 1 FROM SALESTORE_RUNNING.T_LOSSPROFITGOODS B WHERE A.SERVERPARTSTOCK_ID = B.SERVERPARTSTOCK_ID AND 
                        B.SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID.ToString() + ")", null);

                _SALESTOREPROINST.ExecuteNonQuery(
                            "DELETE FROM SALESTORE_RUNNING.T_LOSSPROFITGOODS WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID.ToString(), null);

                _SALESTOREPROINST.ExecuteNonQuery(
                    "DELETE FROM SALESTORE_RUNNING.T_APPROVED WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID.ToString(), null);

                // The instance row is deleted last, after its goods and approval rows.
                _SALESTOREPROINST.Delete();

                return true;
            }
            catch (Exception ex)
            {
                ErrorString = ex.Message;
                return false;
            }
        }
    }
}
