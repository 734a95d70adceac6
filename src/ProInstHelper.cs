/*
 * Finds the sale-store running record whose proinst_id matches a workflow instance, searching on
 * that instance's own transaction, and returns it or throws when no record matches.
 */
using System;

using SuperMap.RealEstate.Seller.Running.Business;
using SuperMap.RealEstate.SaleStore.Running.Business;

using SuperMap.RealEstate.WorkFlow.Instance;
using SuperMap.RealEstate.WorkFlow.Instance.Business;
using SuperMap.RealEstate.WorkFlow.Instance.Interface;

namespace SuperMap.RealEstate.SaleStore.Plugins
{
    /// <summary>
    /// 流程实例类（此类是直接使用）
    /// </summary>
    public class ProInstHelper
    {
        public static SALESTOREPROINST GetPropertyProinst(ProInst WorkFlowProInst)
        {
            SALESTOREPROINST _SALESTOREPROINST = new SALESTOREPROINST(WorkFlowProInst.Transaction);

            _SALESTOREPROINST.AddSearchParameter("proinst_id", WorkFlowProInst.ProInst_ID);
            // Search returning false means nothing matched, so the caller gets an exception and
            // never a null record.
            if (_SALESTOREPROINST.Search())
            {
                return _SALESTOREPROINST;
            }
            else
            {
                throw new Exception("无法获取ProInst实例对象！");
            }
        }
    }
}
