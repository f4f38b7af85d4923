/*
 * Copies progress figures from either the engine's overall Progress event or its per-package
 * ExecuteProgress event into one event-args type, so subscribers handle both alike. The overall
 * form carries no package, so its PackageId is set to an empty string.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;

namespace Galvero.MelraLix.BootstrapperInstallerApp
{

    public class BAProgressUpdateEventArgs : EventArgs
    {
        public BAProgressUpdateEventArgs(ProgressEventArgs args)
        {
            OverallPercentage = args.OverallPercentage;
            ProgressPercentage = args.ProgressPercentage;
            PackageId = string.Empty;
        }

        public BAProgressUpdateEventArgs(ExecuteProgressEventArgs args)
        {
            OverallPercentage = args.OverallPercentage;
            ProgressPercentage = args.ProgressPercentage;
            PackageId = args.PackageId;
        }

        public int OverallPercentage { get; set; }

        public int ProgressPercentage { get; set; }

        public string PackageId { get; set; }

    }
}
