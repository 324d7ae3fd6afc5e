/*
 * Event payload for one activity step: the constructor taking kernel args copies their data items
 * and level fields, and TaskID and TaskSeq identify the step instance.
 */
using TALDAREN.Plugin.FlowManagement.Abstractions.FlowInstances;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.FlowBusiness
{
    public class BusinessActivityEventArgs : BusinessEventArgs
    {
        public BusinessActivityEventArgs(SYC.Flow.Kernel.ProcessflowEventArgs args) : base(args)
        {
            this.DataItems = args.DataItems;
            this.LevelCode = args.LevelCode;
            this.LevelKey = args.LevelKey;
            this.LevelLabel = args.LevelLabel;
        }

        public BusinessActivityEventArgs()
        {
        }


        public int TaskID { get; set; }

        public int TaskSeq { get; set; }
    }
}
