/*
 * Acts as the bundle's managed bootstrapper application. Run opens a named mutex, loads package
 * and feature data from the XML manifest beside the assembly, builds the view model, starts
 * detection, then shows the main window and pumps a WPF dispatcher until the window closes.
 * Initialize fills BundlePackages before the view model is constructed. After the window closes,
 * the view model's exit code decides whether a launcher executable in the install folder is
 * started, and the engine is told to quit with that code.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Threading;
using System.IO;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Galvero.MelraLix.BootstrapperInstallerApp.WixHelpers;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Diagnostics;

[assembly: BootstrapperApplication(typeof(Galvero.MelraLix.BootstrapperInstallerApp.MelraLixBA))]

namespace Galvero.MelraLix.BootstrapperInstallerApp
{
    public class MelraLixBA : BootstrapperApplication
    {
        public string BundleID { get; set; }
        public List<WixBundlePackage> BundlePackages { get; set; }

        private XNamespace ManifestNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";
        /// <summary>
        /// Re-reads and re-parses the manifest on every access, from the directory of the
        /// assembly's location. It returns null when the root is not a BootstrapperApplicationData
        /// element in this namespace, and Initialize then throws on its first Element call.
        /// </summary>
        public XElement ApplicationData
        {
            get
            {
                using (StreamReader reader = new StreamReader(Path.Combine(Path.GetDirectoryName(this.GetType().Assembly.Location), @"BootstrapperApplicationData.xml")))
                {
                    XDocument xDoc = XDocument.Parse(reader.ReadToEnd());
                    return xDoc.Element(ManifestNamespace + "BootstrapperApplicationData");
                }
            }
        }

        public static Dispatcher BootstrapperDispatcher { get; private set; }
        /// <summary>
        /// The mutex name is built from this GUID with the Global\ prefix, so the single-instance
        /// check covers all sessions on the machine.
        /// </summary>
        static Guid MutexGUID = new Guid("91036f8d-736c-4132-813a-8d5db500d970");
        protected override void Run()
        {
            // The mutex is opened without initial ownership. Only the zero-timeout WaitOne below
            // claims it, and it returns false at once if another process holds it.
            using (Mutex m = new Mutex(false, @"Global\" + MutexGUID))
            {
                Initialize();
                this.Engine.Log(LogLevel.Verbose, "Launching Quarevia Connect Marketplace Bootstrapper UX");

                // This is used to access UI controls from the bootstrapper thread.
                BootstrapperDispatcher = Dispatcher.CurrentDispatcher;
                MainViewModel mainVM = new MainViewModel(this);

                // If another instance is already running.  Terminate.
                if (!m.WaitOne(0, false))
                {
                    this.Engine.Log(LogLevel.Verbose, "Another instance is already running.  ");
                    // This ends the process with code 0 without calling Engine.Quit.
                    Environment.Exit(0);
                    return;
                }

                mainVM.Bootstrapper.Engine.Detect();

                MainView mainView = new MainView();
                mainView.DataContext = mainVM;
                // Shutting down the dispatcher on close is what lets Dispatcher.Run below return.
                mainView.Closed += (sender, e) => MelraLixBA.BootstrapperDispatcher.InvokeShutdown();
                mainView.Show();

                // Blocking until the main view is closed.
                Dispatcher.Run();

                // Log the return code.
                this.Engine.Log(LogLevel.Verbose, "Preparing to quit with exit code '" + mainVM.ExitCode.ToString() + "'");


                // If the install succeeded, start the launcher app.
                try
                {
                    if (mainVM.ExitCode == MsiExitCode.SUCCESS)
                    {
                        this.Engine.Log(LogLevel.Verbose, "Successfully installed Quarevia Connect Marketplace preparing to launch.");
                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        // The launcher path is built from the view model's InstallationPath, and
                        // it is only reached when the exit code is MsiExitCode.SUCCESS.
                        startInfo.FileName = Path.Combine(mainVM.InstallationPath, "QuareviaConnectClientLauncher.exe");
                        startInfo.WorkingDirectory = mainVM.InstallationPath;
                        this.Engine.Log(LogLevel.Verbose, "Launching");
                        Process.Start(startInfo);
                        this.Engine.Log(LogLevel.Verbose, "Done.");
                    }
                }
                finally
                {
                    // Quit runs even if Process.Start throws, so the engine still receives the
                    // exit code before the exception leaves Run.
                    this.Engine.Quit((int)mainVM.ExitCode);
                }

            }
        }

        public void Initialize()
        {
            //Load Application Strings
            XElement rootNode = this.ApplicationData;
            // This throws NullReferenceException if the WixBundleProperties element or its
            // DisplayName attribute is missing.
            string customBundleName = rootNode.Element(ManifestNamespace + "WixBundleProperties").Attribute("DisplayName").Value;

            //Load WixMbaPreq Information
            List<WixMbaPrereqPackage> mbaPrereqs =
                rootNode.Descendants(ManifestNamespace + "WixMbaPrereqInformation").Select(x => new WixMbaPrereqPackage(x)).ToList();

            //Load Package Information
            IEnumerable<WixBundlePackage> packagesToAdd =
                rootNode.Descendants(ManifestNamespace + "WixPackageProperties").Select(x => new WixBundlePackage(x)).Where(pkg => !mbaPrereqs.Any(preReq => preReq.Id == pkg.Id));
            // The Where is deferred, so the prerequisite filter runs when this list is built. For
            // example, with prerequisite Id A and packages A and B, only B is kept.
            BundlePackages = new List<WixBundlePackage>(packagesToAdd);
            foreach (XElement feature in rootNode.Descendants(ManifestNamespace + "WixPackageFeatureInfo"))
            {
                WixFeature f = new WixFeature(feature);
                // First throws InvalidOperationException when no kept package has the feature's
                // PackageId, including a feature whose package was filtered out as a prerequisite.
                WixBundlePackage pack = BundlePackages.First(pkg => pkg.Id == f.PackageId);
                pack.Features.Add(f);
                // Feature and package reference each other, so code holding either one can reach
                // the other.
                f.Package = pack;

            }
        }

    }
}
