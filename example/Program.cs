// Does the workflow engine's part: opens a transaction, builds the ProInst, calls the plug-in's named
// handler through the engine's interfaces, commits on true and rolls back on false, and prints the
// result and ErrorString, or the exception's message.
// dotnet run --project example -- <handler> <operation type> <process id>
using System;
using SuperMap.RealEstate.Enums;
using SuperMap.RealEstate.SaleStore.Plugins;
using SuperMap.RealEstate.ServiceModel;
using SuperMap.RealEstate.WorkFlow.Instance.Business;
using SuperMap.RealEstate.WorkFlow.Instance.Interface;

/// <summary>
/// One instance is viewed through both interfaces, so the ErrorString printed below comes from the
/// same object whose handler ran.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        SaleStoreProInst plugin = new SaleStoreProInst();
        IWorkFlowProInstDataAction process = plugin;
        IWorkFlowActInstDataAction act = plugin;
        // A handler is picked only when exactly three arguments are given; the first must name a
        // method of either interface, and an unknown name or a wrong count leaves null.
        Func<ProInst, bool> handler = args.Length != 3 ? null : args[0] switch
        {
            "EndProcess" => process.EndProcess,
            "PutInStorage" => process.PutInStorage,
            "DeleteProcess" => process.DeleteProcess,
            "OverRuling" => act.OverRuling,
            "OverRuled" => act.OverRuled,
            "Transferring" => act.Transferring,
            "Transfered" => act.Transfered,
            "TurnOvering" => act.TurnOvering,
            "TurnOvered" => act.TurnOvered,
            _ => null
        };
        if (handler == null)
        {
            Console.WriteLine("usage: <EndProcess|PutInStorage|DeleteProcess|OverRuling|OverRuled|Transferring|Transfered|TurnOvering|TurnOvered> <operation type> <process id>");
            // Exit code 2 is shared with the exception path, so 1 means only that a handler
            // returned false.
            return 2;
        }
        // SALESTORE_DB overrides the local connection string; the using disposes the connection
        // once the transaction has been committed or rolled back.
        using (Transaction transaction = new Transaction(Environment.GetEnvironmentVariable("SALESTORE_DB") ??
            "Host=localhost;Database=salestore;Username=salestore;Password=salestore"))
        {
            // Both numbers are parsed outside the try below, so a non-numeric argument is not
            // caught there; any integer casts to Operation_Type, not only its four members.
            ProInst proInst = new ProInst
            {
                ProInst_ID = int.Parse(args[2]),
                Operation_Type = (Operation_Type)int.Parse(args[1]),
                Transaction = transaction
            };
            try
            {
                bool result = handler(proInst);
                if (result)
                    transaction.Commit();
                else
                    transaction.Rollback();
                Console.WriteLine("Result: " + result);
                Console.WriteLine("ErrorString: " + plugin.ErrorString);
                return result ? 0 : 1;
            }
            catch (Exception exception)
            {
                // A handler that threw may already have written rows, and Rollback undoes them;
                // after a completed Commit it does nothing.
                transaction.Rollback();
                Console.WriteLine("Exception: " + exception.Message);
                return 2;
            }
        }
    }
}
