// Stand-in for the workflow engine that loads the plug-in: the process instance that it hands to a
// handler, and the two interfaces through which it calls the plug-in. Not the engine itself.
using SuperMap.RealEstate.ServiceModel;

namespace SuperMap.RealEstate.WorkFlow.Instance.Business
{
    /// <summary>
    /// 流程实例：the process id, its operation type and the engine's open transaction
    /// </summary>
    public class ProInst
    {
        public int ProInst_ID { get; set; }
        public SuperMap.RealEstate.Enums.Operation_Type? Operation_Type { get; set; }
        public Transaction Transaction { get; set; }
    }
}

namespace SuperMap.RealEstate.WorkFlow.Instance.Interface
{
    using SuperMap.RealEstate.WorkFlow.Instance.Business;

    /// <summary>
    /// 流程实例的业务数据处理：called when a process ends
    /// </summary>
    public interface IWorkFlowProInstDataAction
    {
        bool EndProcess(ProInst WorkFlowProInst);
        bool PutInStorage(ProInst WorkFlowProInst);
        bool DeleteProcess(ProInst WorkFlowProInst);
    }

    /// <summary>
    /// 活动实例的业务数据处理：called before and after an overrule, a transfer or a turn-over
    /// </summary>
    public interface IWorkFlowActInstDataAction
    {
        bool OverRuling(ProInst ProInst);
        bool OverRuled(ProInst ProInst);
        bool Transferring(ProInst ProInst);
        bool Transfered(ProInst ProInst);
        bool TurnOvering(ProInst ProInst);
        bool TurnOvered(ProInst ProInst);
    }
}

namespace SuperMap.RealEstate.Enums
{
    /// <summary>
    /// 流程业务类型, the members that the plug-in handles
    /// </summary>
    public enum Operation_Type
    {
        SDP200100_销售业绩审批 = 200100,
        SDP200200_类目指标添加或变更审批 = 200200,
        SDP200300_类目指标变更审批 = 200300,
        SDP200301_付款申请单 = 200301
    }
}
