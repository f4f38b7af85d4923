using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;

namespace Galvero.MelraLix.BootstrapperInstallerApp
{
    /// <summary>
    /// Error event args.
    /// </summary>
    public class BAErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Constructs an instance of ErrorEventArgs.
        /// </summary>
        /// <param name="args"></param>
        public BAErrorEventArgs(ErrorEventArgs args)
        {
            // Copies the values at construction, so later changes to the engine args are not seen.
            ErrorCode = args.ErrorCode;
            ErrorMessage = args.ErrorMessage;
            PackageId = args.PackageId;
        }

        /// <summary>
        /// Gets the package identifier in the authored Bootstrapper Application manifest. This will be the empty string for non-package errors.
        /// </summary>
        public string PackageId { get; set; }

        /// <summary>
        /// Gets the error code. This can be combined with bundle identifier and language to get a localized string from BootstrapperApplication.GetString(). This is useful for BundleBA Properties in particular.
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Gets the string for the error that should localized and shown to the user.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
