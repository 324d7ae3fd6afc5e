/*
 * Wraps kernel flow event args for business handlers by copying their data items and level fields;
 * neither constructor sets Processflow, so callers assign it themselves.
 */
using SYC.Flow.Kernel;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness
{
    public class BusinessEventArgs : ProcessflowEventArgs
    {
        public BusinessEventArgs(SYC.Flow.Kernel.ProcessflowEventArgs args)
        {
            this.DataItems = args.DataItems;
            this.LevelCode = args.LevelCode;
            this.LevelKey = args.LevelKey;
            this.LevelLabel = args.LevelLabel;
        }

        public BusinessEventArgs()
        {
        }


        public BusinessProcessflow Processflow { get; set; }
    }
}
