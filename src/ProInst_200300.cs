/*
 * Archives or removes one store-sale process, working on a single running SALESTOREPROINST record
 * given to the constructor and shared by every method. PutInStorage copies the process's delivery
 * header and detail rows from SELLER_RUNNING into SELLER_STORAGE with counts and amounts negated.
 * It then adjusts the stock and back-stock rows, writes stock and business logs, and copies the
 * returned-commodity, approval and process rows into the storage tables. EndProcess and
 * DeleteProcess delete those same running rows and then the process record. PutInStorage reads
 * exactly the rows those two methods delete, so it has to run while the running rows still exist.
 * Each method reports failure by returning false with a message in ErrorString.
 */
namespace SuperMap.RealEstate.SaleStore.Plugins
{
	using System;
	using System.Data;
	
	using SuperMap.RealEstate;

	using GARNETO.Common.Common;
	using SuperMap.RealEstate.WorkFlow.Instance.Interface;
	using SuperMap.RealEstate.WorkFlow.Instance.Business;
	using SuperMap.RealEstate.ServiceModel;

    /// <summary>
    /// 门店销售流程实例操作 </summary>
    public class ProInst_200300
    {
        /// <summary>
        /// The running process record that every method reads, archives or deletes. It may be null,
        /// and each public method checks for that before touching the database.
        /// </summary>
        private SuperMap.RealEstate.SaleStore.Running.Business.SALESTOREPROINST _SALESTOREPROINST = null;

        /// <summary>
        /// Stores the reference without validation. A null argument is accepted here and only
        /// reported when a method is called.
        /// </summary>
        public ProInst_200300(SuperMap.RealEstate.SaleStore.Running.Business.SALESTOREPROINST __SALESTOREPROINST)
        {
            _SALESTOREPROINST = __SALESTOREPROINST;
        }        

        /// <summary>
        /// 结算流程(删除流程)</summary>
        /// <param name="WorkFlowProInst"></param>
        /// <param name="ErrorString"></param>
        /// <returns></returns>
        public bool EndProcess(SuperMap.RealEstate.WorkFlow.Instance.Business.ProInst WorkFlowProInst, out string ErrorString)
        {
            // Cleared first so that a caller sees an empty message whenever true is returned.
            ErrorString = "";
            try
            {
                // Returns before any SQL runs, so a null record never reaches the delete
                // statements.
                if (_SALESTOREPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }
                // Seller delivery rows are cleared only when PROINT_NEXTID has a value. Otherwise
                // only the SALESTORE_RUNNING tables and the record itself are removed.
                if (_SALESTOREPROINST.PROINT_NEXTID != null)
                {
                    // The GOODSDELIVER object is built from the process record and here serves
                    // only as a way to run the two delete statements.
                    SuperMap.RealEstate.Seller.Running.Business.GOODSDELIVER GOODSDELIVERBusiness = new SuperMap.RealEstate.Seller.Running.Business.GOODSDELIVER(_SALESTOREPROINST);
                    //2, 删除待存储商品信息
                    GOODSDELIVERBusiness.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_GOODSDELIVER WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID);
                    // Both deletes filter on the process id, not on a delivery id, so the header
                    // and detail rows of every delivery belonging to this process are removed
                    // together.
                    GOODSDELIVERBusiness.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_GOODSDELIVERDETAIL WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID);
                }
                //3, 删除其它相关信息
                _SALESTOREPROINST.ExecuteNonQuery("DELETE FROM SALESTORE_RUNNING.T_BACKCOMMODITY WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID);
                // The returned-commodity and approval deletes run whatever PROINT_NEXTID holds.
                _SALESTOREPROINST.ExecuteNonQuery("DELETE FROM SALESTORE_RUNNING.T_APPROVED WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID);
                //2, 删除当前节点
                _SALESTOREPROINST.Delete();
                // True is returned only after Delete has removed the process record itself.
                return true;
            }
            catch (Exception E)
            {
                // Unlike PutInStorage, this catch does not call Rollback; the caller receives only
                // the exception message.
                ErrorString = E.Message;
                return false;
            }
        }

        /// <summary>        
        /// 将结算流程商品退款入库
        /// </summary>
        public bool PutInStorage(SuperMap.RealEstate.WorkFlow.Instance.Business.ProInst WorkFlowProInst, out string ErrorString)
        {
            ErrorString = "";
            try
            {
                #region 验证数据
                if (_SALESTOREPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }
                #endregion
                // The same string holds several statements in turn below, each built and executed
                // before the next assignment.
                string sql = "";
                // When PROINT_NEXTID is null, the whole seller-stock part is skipped, but the logs
                // and the archive copies after this block still run.
                if (_SALESTOREPROINST.PROINT_NEXTID != null)
                {
                    //5, 更新商品库存和库存日志表(入库操作)
                    SuperMap.RealEstate.Seller.Running.Business.GOODSDELIVER GOODSDELIVERBusiness = new SuperMap.RealEstate.Seller.Running.Business.GOODSDELIVER(_SALESTOREPROINST);
                    // The search filters deliveries on the process id. If Search finds nothing,
                    // every stock step inside is skipped.
                    GOODSDELIVERBusiness.AddSearchParameter("SALESTOREPROINST_ID", _SALESTOREPROINST.SALESTOREPROINST_ID);
                    if (GOODSDELIVERBusiness.Search())
                    {
                        // Sums SURPLUS_STOCK per seller, warehouse and commodity over the stock
                        // rows this process's running detail refers to. The table is read before
                        // any stock row changes and is passed to the stock log below. For example,
                        // two stock rows of one commodity in one warehouse with 4 and 6 left give
                        // one row with OVERPLUSCOUNT 10.
                        DataTable stockTable = GOODSDELIVERBusiness.ExecuteDataTable(string.Format(@"SELECT 
                                A.SELLER_ID,A.WAREHOUSE_ID,A.SELLERCOMMODITY_ID,
                                MAX(A.COMMODITY_NAME) AS COMMODITY_NAME,
                                MAX(A.COMMODITY_BARCODE) AS COMMODITY_BARCODE,
                                SUM(A.SURPLUS_STOCK) AS OVERPLUSCOUNT 
                            FROM 
                                SELLER_STORAGE.T_GOODSSTOCK A 
                            WHERE 
                                A.GOODSSTOCK_ID IN (SELECT B.GOODSSTOCK_ID FROM SELLER_RUNNING.T_GOODSDELIVERDETAIL B WHERE B.SALESTOREPROINST_ID = {0}) 
                            GROUP BY 
                                A.SELLER_ID,A.WAREHOUSE_ID,A.SELLERCOMMODITY_ID", _SALESTOREPROINST.SALESTOREPROINST_ID), null);                        
                        // Archives each running detail row with DELIVER_COUNT, DELIVER_TOTALCOUNT,
                        // DELIVER_PRICE and DELIVER_SELLPRICE negated and the moving prices taken
                        // from the current stock row. DELIVER_TAXCOST is ROUND(-total ×
                        // MOVING_AVERAGEPRICE, 2), so a total of 5 at 2.345 is stored as -11.73.
                        // LAST_COUNT is set to 0 and STORAGE_STATE to 9. The inner join means
                        // detail rows without a matching stock row are not archived.
                        GOODSDELIVERBusiness.ExecuteNonQuery(@"INSERT INTO SELLER_STORAGE.T_GOODSDELIVERDETAIL (
                                GOODSDELIVERDETAIL_ID,GOODSDELIVER_ID,GOODSSTOCK_ID,PURCHASE_ID,PURCHASE_CODE,
                                SERVERPART_ID,SERVERPARTSHOP_ID,STATISTIC_UNIT,CONVERT_COUNT,WARNING_COUNT,
                                TOTAL_COUNT,SELLERCOMMODITY_ID,COMMODITY_CODE,COMMODITY_BARCODE,BOX_BARCODE,
                                COMMODITY_NAME,COMMODITY_RULE,COMMODITY_WEIGHT,DELIVER_UNIT,UNIT_COUNT,
                                DELIVER_COUNT,DELIVER_TOTALCOUNT,COMMODITY_BOXSELLPRICE,AVERAGE_PRICE,
                                AVERAGE_SELLPRICE,DELIVER_PRICE,DELIVER_SELLPRICE,MOVING_AVERAGEPRICE,
                                MOVING_PURCHASEPRICE,DELIVER_TAXCOST,DELIVER_COST,PRODUCTION_DATE,GUARANTEE_DATE,
                                REMINDER_DATE,GUARANTEE_MONTHS,SUPPLIER_ID,SUPPLIER_NAME,GOODSDELIVERDETAIL_DESC,
                                REASON_TYPE,LAST_COUNT,STORAGE_STATE,SELLERCOMMODITYTYPE_ID,PURCHASE_TYPE,
                                SERVERPART_NAME,SERVERPARTSHOP_NAME,COMMODITY_UNIT,DUTY_PARAGRAPH,SELLDUTY_PARAGRAPH,
                                COMMODITY_STATE,GOODSDELIVER_TYPE,GOODSTYPE_NAME,PURCHASE_PATTERN,BACKCOMMODITY_ID,SALESTOREPROINST_ID) 
                            SELECT 
                                A.GOODSDELIVERDETAIL_ID,A.GOODSDELIVER_ID,A.GOODSSTOCK_ID,A.PURCHASE_ID,A.PURCHASE_CODE,
                                A.SERVERPART_ID,A.SERVERPARTSHOP_ID,A.STATISTIC_UNIT,A.CONVERT_COUNT,A.WARNING_COUNT,
                                A.TOTAL_COUNT,A.SELLERCOMMODITY_ID,A.COMMODITY_CODE,A.COMMODITY_BARCODE,A.BOX_BARCODE,
                                A.COMMODITY_NAME,A.COMMODITY_RULE,A.COMMODITY_WEIGHT,A.DELIVER_UNIT,A.UNIT_COUNT,
                                -A.DELIVER_COUNT,-A.DELIVER_TOTALCOUNT,A.COMMODITY_BOXSELLPRICE,A.AVERAGE_PRICE,
                                A.AVERAGE_SELLPRICE,-A.DELIVER_PRICE,-A.DELIVER_SELLPRICE,B.MOVING_AVERAGEPRICE,
                                B.MOVING_PURCHASEPRICE,ROUND(-A.DELIVER_TOTALCOUNT * B.MOVING_AVERAGEPRICE,2),
                                ROUND(-A.DELIVER_TOTALCOUNT * B.MOVING_PURCHASEPRICE,2),A.PRODUCTION_DATE,
                                A.GUARANTEE_DATE,A.REMINDER_DATE,A.GUARANTEE_MONTHS,A.SUPPLIER_ID,A.SUPPLIER_NAME,
                                A.GOODSDELIVERDETAIL_DESC,A.REASON_TYPE,0,9,A.SELLERCOMMODITYTYPE_ID,A.PURCHASE_TYPE,
                                A.SERVERPART_NAME,A.SERVERPARTSHOP_NAME,A.COMMODITY_UNIT,A.DUTY_PARAGRAPH,A.SELLDUTY_PARAGRAPH,
                                A.COMMODITY_STATE,A.GOODSDELIVER_TYPE,A.GOODSTYPE_NAME,A.PURCHASE_PATTERN,A.BACKCOMMODITY_ID,A.SALESTOREPROINST_ID 
                            FROM 
                                SELLER_RUNNING.T_GOODSDELIVERDETAIL A,SELLER_STORAGE.T_GOODSSTOCK B 
                            WHERE A.GOODSSTOCK_ID = B.GOODSSTOCK_ID AND A.SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID);

                        // Writes one archived header per running delivery of this process, grouped
                        // over its details. ACTUAL_TAXAMOUNT is SUM(-DELIVER_PRICE), so details
                        // priced 10 and 15 give -25. DELIVER_STATE becomes 4000 and
                        // PROINST_ENDDATE becomes the Oracle SYSDATE. The server-part and shop
                        // columns receive WM_CONCAT lists of the distinct values found in the
                        // details. A header with no detail rows produces no archived header.
                        GOODSDELIVERBusiness.ExecuteNonQuery(string.Format(@"INSERT INTO SELLER_STORAGE.T_GOODSDELIVER (
                                GOODSDELIVER_ID,GOODSDELIVER_CODE,PURCHASE_ID,SALESTOREPROINST_ID,
                                GOODSDELIVER_STAFF,GOODSDELIVER_STAFFTEL,PRICE_TYPE,DISPLAY_TAXFEE,
                                DISPLAY_FEE,ACTUAL_TAXAMOUNT,ACTUAL_AMOUNT,SUPPLIER_ID,SUPPLIER_NAME,
                                SERVERPARTSHOP_ID,DELIVER_DATE,DELIVER_TYPE,DELIVER_STATE,DELIVER_VALID,
                                PROINST_ENDDATE,BILL_TYPE,BILL_STATE,STAFF_ID,SELLER_ID,GOODSDELIVER_DESC,
                                WAREHOUSE_ID,WAREHOUSE_NAME,PRINT_COUNT,STAFF_NAME,OPERATE_DATE,SERVERPART_IDS,
                                SERVERPART_NAME,SERVERPARTSHOP_IDS,SHOPNAME)
                            SELECT 
                                A.GOODSDELIVER_ID,A.GOODSDELIVER_CODE,A.PURCHASE_ID,A.SALESTOREPROINST_ID,
	                            A.GOODSDELIVER_STAFF,A.GOODSDELIVER_STAFFTEL,A.PRICE_TYPE,A.DISPLAY_TAXFEE,
	                            A.DISPLAY_FEE,SUM(-B.DELIVER_PRICE),SUM(-B.DELIVER_SELLPRICE),A.SUPPLIER_ID,A.SUPPLIER_NAME,
	                            A.SERVERPARTSHOP_ID,A.DELIVER_DATE,A.DELIVER_TYPE,4000,A.DELIVER_VALID,
	                            SYSDATE,A.BILL_TYPE,A.BILL_STATE,A.STAFF_ID,A.SELLER_ID,A.GOODSDELIVER_DESC,
	                            A.WAREHOUSE_ID,A.WAREHOUSE_NAME,A.PRINT_COUNT,A.STAFF_NAME,A.OPERATE_DATE,
	                            WM_CONCAT(DISTINCT B.SERVERPART_ID),WM_CONCAT(DISTINCT B.SERVERPART_NAME),
                                WM_CONCAT(DISTINCT B.SERVERPARTSHOP_ID),WM_CONCAT(DISTINCT B.SERVERPARTSHOP_NAME) 
                            FROM 
                                SELLER_RUNNING.T_GOODSDELIVER A, SELLER_RUNNING.T_GOODSDELIVERDETAIL B 
                            WHERE A.GOODSDELIVER_ID = B.GOODSDELIVER_ID AND A.SALESTOREPROINST_ID = {0} 
                            GROUP BY 
                                A.GOODSDELIVER_ID,A.GOODSDELIVER_CODE,A.PURCHASE_ID,A.SALESTOREPROINST_ID,A.GOODSDELIVER_STAFF,
	                            A.GOODSDELIVER_STAFFTEL,A.PRICE_TYPE,A.DISPLAY_TAXFEE,A.DISPLAY_FEE,A.SUPPLIER_ID,A.SUPPLIER_NAME,
	                            A.SERVERPARTSHOP_ID,A.DELIVER_DATE,A.DELIVER_TYPE,A.DELIVER_STATE,A.DELIVER_VALID,
	                            A.BILL_TYPE,A.BILL_STATE,A.STAFF_ID,A.SELLER_ID,A.GOODSDELIVER_DESC,A.WAREHOUSE_ID,A.WAREHOUSE_NAME,
	                            A.PRINT_COUNT,A.STAFF_NAME,A.OPERATE_DATE", _SALESTOREPROINST.SALESTOREPROINST_ID), null);

                        //库存日志
                        SuperMap.RealEstate.Seller.Storage.Business.STOCKLOG.AddStockLog(GOODSDELIVERBusiness.Transaction, 9000, (int)GOODSDELIVERBusiness.GOODSDELIVER_ID, stockTable);
                        //统计信息修改
                        GOODSDELIVERBusiness.ExecuteNonQuery(string.Format(@"UPDATE SELLER_STORAGE.T_GOODSSTOCK A 
                            SET (OTHER_COUNT,GOODSSTOCK_STATE) = (
                                SELECT 
                                    A.OTHER_COUNT + SUM(B.DELIVER_TOTALCOUNT),
                                    CASE WHEN A.GOODSSTOCK_STATE = 8000 THEN 1000 ELSE A.GOODSSTOCK_STATE END 
                                FROM 
                                    SELLER_RUNNING.T_GOODSDELIVERDETAIL B 
                                WHERE A.GOODSSTOCK_ID = B.GOODSSTOCK_ID AND B.SALESTOREPROINST_ID = {0}) 
                            WHERE EXISTS (SELECT 1 FROM SELLER_RUNNING.T_GOODSDELIVERDETAIL B WHERE A.GOODSSTOCK_ID = B.GOODSSTOCK_ID AND 
                                B.SALESTOREPROINST_ID = {0})", _SALESTOREPROINST.SALESTOREPROINST_ID), null);
                        
                        // This check and the next one read the archived SELLER_STORAGE detail
                        // written above, not the running detail. They split this process's stock
                        // rows into those that already have a T_GOODSSTOCK_BACK row and those that
                        // do not.
                        if (GOODSDELIVERBusiness.ExecuteDataTable(@"SELECT 1 FROM SELLER_STORAGE.T_GOODSDELIVERDETAIL A,SELLER_STORAGE.T_GOODSSTOCK_BACK C 
                            WHERE A.GOODSSTOCK_ID = C.GOODSSTOCK_ID AND A.SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID,null).Rows.Count > 0)
                        {
                            // Subtracts the archived DELIVER_TOTALCOUNT sum, which is negative, so
                            // the back counts grow. For example, TOTAL_COUNT 10 with archived -5
                            // becomes 15, and the tax and cost totals rise the same way. The
                            // moving prices are replaced by the stock row's current ones. As at
                            // the update above, the EXISTS filter keeps back rows outside this
                            // process from being set to NULL.
                            sql = string.Format(@"UPDATE SELLER_STORAGE.T_GOODSSTOCK_BACK C SET (TOTAL_COUNT,
                                        SURPLUS_STOCK,MOVING_AVERAGEPRICE,MOVING_PURCHASEPRICE,SURPLUS_TAXPRICE,SURPLUS_PRICE) = (
                                    SELECT 
                                        C.TOTAL_COUNT - SUM(A.DELIVER_TOTALCOUNT),
                                        C.SURPLUS_STOCK - SUM(A.DELIVER_TOTALCOUNT),
                                        B.MOVING_AVERAGEPRICE,B.MOVING_PURCHASEPRICE,
                                        C.SURPLUS_TAXPRICE - SUM(A.DELIVER_TAXCOST),
                                        C.SURPLUS_PRICE - SUM(A.DELIVER_COST) 
                                    FROM 
                                        SELLER_STORAGE.T_GOODSDELIVERDETAIL A,SELLER_STORAGE.T_GOODSSTOCK B 
                                    WHERE 
                                        B.GOODSSTOCK_ID = C.GOODSSTOCK_ID AND A.GOODSSTOCK_ID = B.GOODSSTOCK_ID AND 
                                        A.SALESTOREPROINST_ID = {0} 
                                    GROUP BY B.MOVING_AVERAGEPRICE,B.MOVING_PURCHASEPRICE) 
                                WHERE EXISTS (SELECT 1 FROM SELLER_STORAGE.T_GOODSDELIVERDETAIL A WHERE A.GOODSSTOCK_ID = C.GOODSSTOCK_ID AND 
                                    A.SALESTOREPROINST_ID = {0})", _SALESTOREPROINST.SALESTOREPROINST_ID);
                            // This update runs before the insert below. Rows the insert creates
                            // therefore are not updated again, which would count their quantities
                            // twice.
                            GOODSDELIVERBusiness.ExecuteNonQuery(sql, null);
                        }

                        if (GOODSDELIVERBusiness.ExecuteDataTable(@"SELECT 1 FROM SELLER_STORAGE.T_GOODSDELIVERDETAIL A 
                            WHERE NOT EXISTS (SELECT 1 FROM SELLER_STORAGE.T_GOODSSTOCK_BACK C WHERE A.GOODSSTOCK_ID = C.GOODSSTOCK_ID) AND 
                                A.SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID, null).Rows.Count > 0)                        
                        {
                            // Creates a back row for stock items that have none yet. The counts
                            // and costs are taken from the negated archived detail, the other
                            // counts start at 0, and REASON_TYPE is set to 3000. The ID comes from
                            // SEQ_GOODSSTOCK_BACK. Detail rows of this process that point to the
                            // same stock item are summed into one row.
                            sql = @"INSERT INTO SELLER_STORAGE.T_GOODSSTOCK_BACK (
                                    GOODSSTOCK_BACK_ID,GOODSSTOCK_ID,GOODSSTOCK_CODE,RECEIVE_ID,SELLERCOMMODITY_ID,COMMODITY_CODE,
                                    COMMODITY_BARCODE,COMMODITY_BOXCODE,COMMODITY_NAME,COMMODITY_RULE,COMMODITY_WEIGHT,
                                    STORAGE_UNIT,UNIT_COUNT,STORAGE_COUNT,TOTAL_COUNT,PURCHASE_BOXPRICE,AVERAGE_PRICE,AVERAGE_PURCHASEPRICE,
                                    STORAGE_PRICE,STORAGE_PURCHASEPRICE,SURPLUS_STOCK,MOVING_AVERAGEPRICE,MOVING_PURCHASEPRICE,
                                    SURPLUS_TAXPRICE,SURPLUS_PRICE,TRANSFER_COUNT,BACK_COUNT,OTHER_COUNT,FROZEN_STOCK,STORAGE_DATE,
                                    PRODUCTION_DATE,GUARANTEE_DATE,REMINDER_DATE,GUARANTEE_MONTHS,SUPPLIER_ID,SUPPLIER_NAME,SELLER_ID,
                                    GOODSSTOCK_STATE,GOODSSTOCK_DESC,WAREHOUSE_ID,WAREHOUSE_NAME,REASON_TYPE) 
                                SELECT SELLER_STORAGE.SEQ_GOODSSTOCK_BACK.NEXTVAL,
                                    B.GOODSSTOCK_ID,B.GOODSSTOCK_CODE,B.RECEIVE_ID,B.SELLERCOMMODITY_ID,B.COMMODITY_CODE,
                                    B.COMMODITY_BARCODE,B.COMMODITY_BOXCODE,B.COMMODITY_NAME,B.COMMODITY_RULE,B.COMMODITY_WEIGHT,
                                    B.STORAGE_UNIT,B.UNIT_COUNT,-A.DELIVER_TOTALCOUNT,-A.DELIVER_TOTALCOUNT,B.PURCHASE_BOXPRICE,
                                    B.AVERAGE_PRICE,B.AVERAGE_PURCHASEPRICE,B.STORAGE_PRICE,B.STORAGE_PURCHASEPRICE,
                                    -A.DELIVER_TOTALCOUNT,B.MOVING_AVERAGEPRICE,B.MOVING_PURCHASEPRICE,-A.DELIVER_TAXCOST,-A.DELIVER_COST,
                                    0,0,0,0,B.STORAGE_DATE,B.PRODUCTION_DATE,B.GUARANTEE_DATE,B.REMINDER_DATE,
                                    B.GUARANTEE_MONTHS,B.SUPPLIER_ID,B.SUPPLIER_NAME,B.SELLER_ID,
                                    B.GOODSSTOCK_STATE,B.GOODSSTOCK_DESC,B.WAREHOUSE_ID,B.WAREHOUSE_NAME,3000 
                                FROM 
                                    (SELECT GOODSSTOCK_ID,SALESTOREPROINST_ID,SUM(DELIVER_TOTALCOUNT) AS DELIVER_TOTALCOUNT,SUM(DELIVER_TAXCOST) AS DELIVER_TAXCOST,
                                        SUM(DELIVER_COST) AS DELIVER_COST FROM SELLER_STORAGE.T_GOODSDELIVERDETAIL GROUP BY GOODSSTOCK_ID,SALESTOREPROINST_ID) A,SELLER_STORAGE.T_GOODSSTOCK B 
                                WHERE 
                                    NOT EXISTS (SELECT 1 FROM SELLER_STORAGE.T_GOODSSTOCK_BACK C WHERE B.GOODSSTOCK_ID = C.GOODSSTOCK_ID) AND 
                                    A.GOODSSTOCK_ID = B.GOODSSTOCK_ID AND A.SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID;
                            // The insert's NOT EXISTS filter only adds stock items still lacking a
                            // back row after the update. A stock item is never given two back rows
                            // by this call.
                            GOODSDELIVERBusiness.ExecuteNonQuery(sql, null);
                        }
                    }
                }

                //6, 门店销售流水账
                BusinessHelper.RecordBusinessLog(WorkFlowProInst.Transaction, 203000, (int)_SALESTOREPROINST.SALESTOREPROINST_ID, "T_SALESTOREPROINST", "SALESTORE_STORAGE", "", 0, 0);
                //门店销售库存流水账                
                new SuperMap.RealEstate.SaleStore.Storage.Business.STOCKLOG(_SALESTOREPROINST).AddStockLog(3000, (int)_SALESTOREPROINST.SALESTOREPROINST_ID, null);
                //8，归档 退柜商品表
                sql = "INSERT INTO SALESTORE_STORAGE.T_BACKCOMMODITY (\r\n                        BACKCOMMODITY_ID,SERVERPARTSTOCK_ID,SALESTOREPROINST_ID,COMMODITY_NAME,COMMODITY_CODE,\r\n                        COMMODITY_BARCODE,BACK_COUNT,COMMODITY_ID,BACK_DATE,SUPPLIER_ID,PURCHASE_TAXPRICE,PURCHASE_PRICE,\r\n                        BACKTAXPRICE,BACKPRICE,BACK_DESC,BACK_SELLPRICE,BACK_SELLTAXPRICE,SELLPRICE,SELLTAXPRICE,\r\n                        SERVERPART_ID,SERVERPART_NAME,SERVERPARTSHOP_ID,SHOPNAME,SUPPLIER_NAME,DUTY_PARAGRAPH,\r\n                        RTCOMMODITY_ID,RTCOMMODITY_NAME,RTCOMMODITY_BARCODE,RTCOMMODITY_RULE,\r\n                        RTCOMMODITY_CODE,RTBACK_COUNT,RTPURCHASE_TAXPRICE,RTPURCHASE_PRICE) \r\n                    SELECT BACKCOMMODITY_ID,SERVERPARTSTOCK_ID,SALESTOREPROINST_ID,COMMODITY_NAME,COMMODITY_CODE,\r\n                        COMMODITY_BARCODE,BACK_COUNT,COMMODITY_ID,BACK_DATE,SUPPLIER_ID,PURCHASE_TAXPRICE,PURCHASE_PRICE,\r\n                        BACKTAXPRICE,BACKPRICE,BACK_DESC,BACK_SELLPRICE,BACK_SELLTAXPRICE,SELLPRICE,SELLTAXPRICE,\r\n                        SERVERPART_ID,SERVERPART_NAME,SERVERPARTSHOP_ID,SHOPNAME,SUPPLIER_NAME,DUTY_PARAGRAPH,\r\n                        RTCOMMODITY_ID,RTCOMMODITY_NAME,RTCOMMODITY_BARCODE,RTCOMMODITY_RULE,\r\n                        RTCOMMODITY_CODE,RTBACK_COUNT,RTPURCHASE_TAXPRICE,RTPURCHASE_PRICE \r\n                    FROM SALESTORE_RUNNING.T_BACKCOMMODITY \r\n                    WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID;
                // Copies this process's returned-commodity rows into storage column by column,
                // with identical values and ids.
                _SALESTOREPROINST.ExecuteNonQuery(sql, null);
                // SELECT * copies rows by column position, so T_APPROVED in both schemas must keep
                // the same column order and count.
                sql = "INSERT INTO SALESTORE_STORAGE.T_APPROVED SELECT * FROM SALESTORE_RUNNING.T_APPROVED \r\n                    WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID;
                _SALESTOREPROINST.ExecuteNonQuery(sql, null);
                //9, 将流程归档、迁移
                SuperMap.RealEstate.SaleStore.Storage.Business.SALESTOREPROINST storageSALESTOREPROINST = new SuperMap.RealEstate.SaleStore.Storage.Business.SALESTOREPROINST(_SALESTOREPROINST);
                // ENDDATE is set on the running record before CopyFrom, so the archived copy
                // carries the end time.
                _SALESTOREPROINST.ENDDATE = DateTime.Now;
                storageSALESTOREPROINST.CopyFrom(_SALESTOREPROINST, true);
                // Only the storage row is inserted. The running process and its running rows are
                // left in place for EndProcess or DeleteProcess to delete.
                storageSALESTOREPROINST.Insert();
                return true;
            }
            catch (Exception E)
            {
                // Rolls back the transaction held by the process record, so a failure part-way
                // through undoes the work done on it. The exception message is then returned in
                // ErrorString.
                _SALESTOREPROINST.Transaction.Rollback();
                ErrorString = E.Message;
                return false;
            }
        }
        

        /// <summary>
        /// 删除流程
        /// </summary>
        /// <param name="WorkFlowProInst"></param>
        /// <param name="ErrorString"></param>
        /// <returns></returns>
        public bool DeleteProcess(SuperMap.RealEstate.WorkFlow.Instance.Business.ProInst WorkFlowProInst, out string ErrorString)
        {
            // Same reset as in the other methods: empty on success.
            ErrorString = "";
            try
            {
                // As in EndProcess, a null record returns false before any SQL runs.
                if (_SALESTOREPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }
                // Runs the same deletes in the same order as EndProcess. The seller delivery rows
                // are removed only when PROINT_NEXTID has a value.
                if (_SALESTOREPROINST.PROINT_NEXTID != null)
                {
                    SuperMap.RealEstate.Seller.Running.Business.GOODSDELIVER GOODSDELIVERBusiness = new SuperMap.RealEstate.Seller.Running.Business.GOODSDELIVER(_SALESTOREPROINST);
                    //2, 删除待存储商品信息
                    GOODSDELIVERBusiness.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_GOODSDELIVER WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID);
                    // The detail rows go by process id, so every delivery's details for this
                    // process are removed.
                    GOODSDELIVERBusiness.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_GOODSDELIVERDETAIL WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID);
                }
                //3, 删除其它相关信息
                _SALESTOREPROINST.ExecuteNonQuery("DELETE FROM SALESTORE_RUNNING.T_BACKCOMMODITY WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID);
                // These SALESTORE_RUNNING deletes run whatever PROINT_NEXTID holds.
                _SALESTOREPROINST.ExecuteNonQuery("DELETE FROM SALESTORE_RUNNING.T_APPROVED WHERE SALESTOREPROINST_ID = " + _SALESTOREPROINST.SALESTOREPROINST_ID);
                //2, 删除当前节点
                _SALESTOREPROINST.Delete();
                // True only after the process record itself has been deleted.
                return true;
            }
            catch (Exception E)
            {
                // No Rollback is called here; only the message is returned with false.
                ErrorString = E.Message;
                return false;
            }
        }
    }
}
