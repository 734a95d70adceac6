/*
 * Routes workflow process events for sale-store instances to a handler class chosen per operation
 * type. EndProcess, PutInStorage and DeleteProcess each load the running SALESTOREPROINST for the
 * workflow instance. Each then picks a ProInst_ handler by the instance's Operation_Type, calls
 * that handler's method of the same name, and appends its error text to the ErrorString property.
 * Unknown operation types and missing running records throw instead of returning false. The
 * overruling, transferring and turn-over events accept every call without touching any data.
 */
using System;
using HZQR.Common;

using SuperMap.RealEstate.Enums;
using SuperMap.RealEstate.SaleStore.Running.Business;
using SuperMap.RealEstate.SaleStore.Storage.Business;

using SuperMap.RealEstate.WorkFlow.Instance;
using SuperMap.RealEstate.WorkFlow.Instance.Business;
using SuperMap.RealEstate.WorkFlow.Instance.Interface;

namespace SuperMap.RealEstate.SaleStore.Plugins
{
    /// <summary>
    /// SaleStore的自定义流程实例类（此类是直接使用）
    /// </summary>
    public partial class SaleStoreProInst : IWorkFlowProInstDataAction, IWorkFlowActInstDataAction
    {
        /// <summary>
        /// Collects messages across calls on the same object. It starts null and nothing here
        /// clears it; appending to null yields only the new text, and a successful handler appends
        /// an empty string.
        /// </summary>
        public string ErrorString { get; set; }

        /// <summary>
        /// 抽象方法：流程实例 - 审批完成
        /// </summary>
        /// <returns></returns>
        public bool EndProcess(ProInst WorkFlowProInst)
        {
            // Every handled case overwrites result with the handler's return value, and the
            // default case throws, so this initial true is never returned.
            bool result = true;
            // This local shadows the property of the same name, which is why appending uses
            // this.ErrorString.
            string ErrorString = "";
            // Throws when no running record matches; that exception is not caught here, so
            // ErrorString gets no message for it.
            SuperMap.RealEstate.SaleStore.Running.Business.SALESTOREPROINST _SALESTOREPROINST = GetPropertyProinst(WorkFlowProInst);

            // Operation_Type is read through .Value, so the workflow instance must have one set.
            // For the payment-request type, a ProInst_200301 is built around the running record
            // and its EndProcess deletes the instance's running rows.
            switch (WorkFlowProInst.Operation_Type.Value)
            {
                case Operation_Type.SDP200200_类目指标添加或变更审批:
                    result = false;
                    _ProInst_200200 = new ProInst_200200(_SALESTOREPROINST);
                    result = _ProInst_200200.EndProcess(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                case Operation_Type.SDP200300_类目指标变更审批:
                    result = false;
                    _ProInst_200300 = new ProInst_200300(_SALESTOREPROINST);
                    result = _ProInst_200300.EndProcess(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                case Operation_Type.SDP200100_销售业绩审批:
                    result = false;
                    _ProInst_200100 = new ProInst_200100(_SALESTOREPROINST);
                    result = _ProInst_200100.EndProcess(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                case Operation_Type.SDP200301_付款申请单:
                    result = false;
                    _ProInst_200301 = new ProInst_200301(_SALESTOREPROINST);
                    result = _ProInst_200301.EndProcess(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                // Any other operation type throws, so supporting a new type means adding a case to
                // all three switches.
                default: throw new Exception("Plugins尚未配置");
            }

            return result;
        }

        /// <summary>
        /// 抽象方法：流程实例 - 入库
        /// </summary>
        /// <returns></returns>
        public bool PutInStorage(ProInst WorkFlowProInst)
        {
            bool result = true;
            string ErrorString = "";
            // The same lookup as in EndProcess; a missing running record throws before any handler
            // runs.
            SuperMap.RealEstate.SaleStore.Running.Business.SALESTOREPROINST _SALESTOREPROINST = GetPropertyProinst(WorkFlowProInst);

            // Same dispatch as EndProcess. In the payment-request case the handler writes stock
            // changes and copies running data into the storage schema.
            switch (WorkFlowProInst.Operation_Type.Value)
            {
                case Operation_Type.SDP200200_类目指标添加或变更审批:
                    result = false;
                    _ProInst_200200 = new ProInst_200200(_SALESTOREPROINST);
                    result = _ProInst_200200.PutInStorage(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                case Operation_Type.SDP200300_类目指标变更审批:
                    result = false;
                    _ProInst_200300 = new ProInst_200300(_SALESTOREPROINST);
                    result = _ProInst_200300.PutInStorage(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                case Operation_Type.SDP200100_销售业绩审批:
                    result = false;
                    _ProInst_200100 = new ProInst_200100(_SALESTOREPROINST);
                    result = _ProInst_200100.PutInStorage(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                case Operation_Type.SDP200301_付款申请单:
                    result = false;
                    _ProInst_200301 = new ProInst_200301(_SALESTOREPROINST);
                    result = _ProInst_200301.PutInStorage(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                // Unknown types throw here as well, before any storage write happens.
                default: throw new Exception("Plugins尚未配置");
            }

            return result;
        }

        /// <summary>
        /// 抽象方法：流程实例 - 从暂存表删除流程实例
        /// </summary>
        /// <returns></returns>
        public bool DeleteProcess(ProInst WorkFlowProInst)
        {
            // Starts as false, unlike the other two dispatch methods; every handled case
            // overwrites it anyway.
            bool result = false;
            string ErrorString = "";
            SuperMap.RealEstate.SaleStore.Running.Business.SALESTOREPROINST _SALESTOREPROINST = GetPropertyProinst(WorkFlowProInst);

            // Same dispatch again, calling each handler's DeleteProcess to clear the instance from
            // the running schema.
            switch (WorkFlowProInst.Operation_Type.Value)
            {
                case Operation_Type.SDP200200_类目指标添加或变更审批:
                    result = false;
                    _ProInst_200200 = new ProInst_200200(_SALESTOREPROINST);
                    result = _ProInst_200200.DeleteProcess(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                case Operation_Type.SDP200300_类目指标变更审批:
                    result = false;
                    _ProInst_200300 = new ProInst_200300(_SALESTOREPROINST);
                    result = _ProInst_200300.DeleteProcess(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                case Operation_Type.SDP200100_销售业绩审批:
                    result = false;
                    _ProInst_200100 = new ProInst_200100(_SALESTOREPROINST);
                    result = _ProInst_200100.DeleteProcess(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                case Operation_Type.SDP200301_付款申请单:
                    result = false;
                    _ProInst_200301 = new ProInst_200301(_SALESTOREPROINST);
                    result = _ProInst_200301.DeleteProcess(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                default: throw new Exception("Plugins尚未配置");
            }

            return result;
        }

        /// <summary>
        /// Each dispatch replaces the field for its type with a new handler, so a field holds only
        /// the handler from the latest call of that type; the others stay as they were.
        /// </summary>
        ProInst_200100 _ProInst_200100 = null;
        ProInst_200200 _ProInst_200200 = null;
        ProInst_200300 _ProInst_200300 = null;
        ProInst_200301 _ProInst_200301 = null;

        #region 公共方法

        #region 共调方法

        /// <summary>
        /// 清除运行表公共信息
        /// </summary>
        /// <param name="_SALESTOREPROINST"></param>
        public void DeleteCommonInfo(SuperMap.RealEstate.SaleStore.Running.Business.SALESTOREPROINST _SALESTOREPROINST)
        {
            //删除审批记录表
            foreach (SuperMap.RealEstate.SaleStore.Running.Business.APPROVED runningAPPROVED in _SALESTOREPROINST.ApprovedCollection)
            {
                // Deletes each running approval record of the instance, one Delete call per record
                // in ApprovedCollection.
                runningAPPROVED.Delete();
            }
        }

        /// <summary>
        /// 插入审批记录
        /// </summary>
        /// <param name="_SALESTOREPROINST"></param>
        public void PutInStorageCommonInfo(SuperMap.RealEstate.SaleStore.Running.Business.SALESTOREPROINST _SALESTOREPROINST)
        {
            //插入审批记录表
            SuperMap.RealEstate.SaleStore.Storage.Business.APPROVED storageAPPROVED = null;
            // Each running approval is copied into a new storage APPROVED created on the
            // instance's transaction and inserted; the running records are left in place.
            foreach (SuperMap.RealEstate.SaleStore.Running.Business.APPROVED runningAPPROVED in _SALESTOREPROINST.ApprovedCollection)
            {
                storageAPPROVED = new SuperMap.RealEstate.SaleStore.Storage.Business.APPROVED(_SALESTOREPROINST.Transaction);
                storageAPPROVED.CopyFrom(runningAPPROVED, true);
                storageAPPROVED.Insert();
            }
        }

        /// <summary>
        /// 获取运行表对象
        /// </summary>
        /// <param name="WorkFlowProInst"></param>
        /// <returns></returns>
        public SuperMap.RealEstate.SaleStore.Running.Business.SALESTOREPROINST GetPropertyProinst(ProInst WorkFlowProInst)
        {
            // The same lookup as ProInstHelper.GetPropertyProinst: search by proinst_id on the
            // workflow transaction and throw when nothing matches, so callers never receive null.
            SuperMap.RealEstate.SaleStore.Running.Business.SALESTOREPROINST _SALESTOREPROINST = new SuperMap.RealEstate.SaleStore.Running.Business.SALESTOREPROINST(WorkFlowProInst.Transaction);

            _SALESTOREPROINST.AddSearchParameter("proinst_id", WorkFlowProInst.ProInst_ID);
            if (_SALESTOREPROINST.Search())
                return _SALESTOREPROINST;
            else
            {
                throw new Exception("无法获取ProInst实例对象！");
            }
        }

        #endregion

        /// <summary>
        /// 抽象方法：流程实例 - 事务否决进行时
        /// </summary>
        /// <param name="ProInst">流程实例</param>
        /// <returns></returns>
        public bool OverRuling(ProInst ProInst)
        {
            // Accepts the overruling event with no data change.
            return true;
        }

        /// <summary>
        /// 抽象方法：流程实例 - 事务否决完成后
        /// </summary>
        /// <param name="ProInst">流程实例</param>
        /// <returns></returns>
        public bool OverRuled(ProInst ProInst)
        {
            // Accepts the completed overruling without any action.
            return true;
        }

        /// <summary>
        /// 抽象方法：流程实例 - 事务中转进行时
        /// </summary>
        /// <param name="ProInst">流程实例</param>
        /// <returns></returns>
        public bool Transferring(ProInst ProInst)
        {
            // Accepts the transfer event with no data change.
            return true;
        }

        /// <summary>
        /// 抽象方法：流程实例 - 事务中转完成后
        /// </summary>
        /// <param name="ProInst">流程实例</param>
        /// <returns></returns>
        public bool Transfered(ProInst ProInst)
        {
            // Accepts the completed transfer without any action.
            return true;
        }

        /// <summary>
        /// 抽象方法：流程实例 - 事务转办进行时
        /// </summary>
        /// <param name="ProInst">流程实例</param>
        /// <returns></returns>
        public bool TurnOvering(ProInst ProInst)
        {
            // Accepts the turn-over event with no data change.
            return true;
        }

        /// <summary>
        /// 抽象方法：流程实例 - 事务转办完成后
        /// </summary>
        /// <param name="ProInst">流程实例</param>
        /// <returns></returns>
        public bool TurnOvered(ProInst ProInst)
        {
            // Accepts the completed turn-over without any action, like every event method in this
            // region.
            return true;
        }

        #endregion
    }
}
