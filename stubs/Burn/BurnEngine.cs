// A stand-in for Burn, WiX's bundle engine (burn.exe with its managed host), which is a Windows-native
// program and cannot run here. Like Burn's managed host it creates the BA through BootstrapperCore.config
// and calls OnStartup; the engine calls that the BA makes do their work against the bundle manifest
// beside the program, and a text file of installed package ids stands in for the machine's registration.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Burn
{
    public class BurnEngine : IBootstrapperEngine
    {
        private static readonly XNamespace ManifestNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";
        private readonly string registrationPath;
        private readonly List<string> packages;
        private readonly ManualResetEvent quit = new ManualResetEvent(false);
        private IBootstrapperApplication application;

        public BurnEngine(string registrationPath)
        {
            this.registrationPath = registrationPath;
            XDocument manifest = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BootstrapperApplicationData.xml"));
            this.packages = manifest.Descendants(ManifestNamespace + "WixPackageProperties").Select(p => (string)p.Attribute("Package")).ToList();
            this.StringVariables = new Dictionary<string, string>();
        }

        public Dictionary<string, string> StringVariables { get; private set; }
        public LaunchAction PlannedAction { get; private set; }
        public int ExitCode { get; private set; }

        public static int Main()
        {
            BurnEngine engine = new BurnEngine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Registration.txt"));
            engine.CreateApplication().OnStartup();
            engine.quit.WaitOne();
            return engine.ExitCode;
        }

        public IBootstrapperApplication CreateApplication()
        {
            Command command = new Command();
            this.application = new BootstrapperApplicationFactory().Create(this, ref command);
            return this.application;
        }

        private List<string> RegisteredPackages()
        {
            return File.Exists(this.registrationPath) ? File.ReadAllLines(this.registrationPath).ToList() : new List<string>();
        }

        public void Log(LogLevel level, string wzMessage)
        {
            // Messages go to the console in this stub, unlike Burn, which writes them to the
            // bundle's log file.
            Console.WriteLine("{0}: {1}", level, wzMessage);
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            this.StringVariables[wzVariable] = Marshal.PtrToStringUni(wzValue);
        }

        /// <summary>
        /// Detect, Plan and Apply here raise all their callbacks on the calling thread before
        /// returning, unlike Burn, whose engine calls return at once and raise the callbacks later
        /// on the engine's own thread.
        /// </summary>
        public void Detect(IntPtr hwndParent)
        {
            List<string> registered = this.RegisteredPackages();
            this.application.OnDetectBegin(registered.Count > 0, this.packages.Count);
            foreach (string id in this.packages)
            {
                this.application.OnDetectPackageBegin(id);
                this.application.OnDetectPackageComplete(id, 0, registered.Contains(id) ? PackageState.Present : PackageState.Absent);
            }
            this.application.OnDetectComplete(0);
        }

        public void Plan(LaunchAction action)
        {
            this.PlannedAction = action;
            this.application.OnPlanBegin(this.packages.Count);
            this.application.OnPlanComplete(0);
        }

        /// <summary>
        /// No cache phase and no per-package plan callbacks are raised here, and every package is
        /// reported as executed whatever the planned action, unlike Burn, which caches first and
        /// runs only the packages the plan chose.
        /// </summary>
        public void Apply(IntPtr hwndParent)
        {
            this.application.OnApplyBegin();
            this.application.OnExecuteBegin(this.packages.Count);
            for (int i = 0; i < this.packages.Count; i++)
            {
                int overallPercentage = (i + 1) * 100 / this.packages.Count;
                this.application.OnExecutePackageBegin(this.packages[i], true);
                this.application.OnExecuteProgress(this.packages[i], 100, overallPercentage);
                this.application.OnProgress(100, overallPercentage);
                this.application.OnExecutePackageComplete(this.packages[i], 0, ApplyRestart.None, 0);
            }
            if (this.PlannedAction == LaunchAction.Install)
            {
                File.WriteAllLines(this.registrationPath, this.packages);
            }
            else if (this.PlannedAction == LaunchAction.Uninstall)
            {
                File.WriteAllLines(this.registrationPath, this.RegisteredPackages().Except(this.packages));
            }
            this.application.OnExecuteComplete(0);
            this.application.OnApplyComplete(0, ApplyRestart.None);
        }

        public void Quit(int dwExitCode)
        {
            this.ExitCode = dwExitCode;
            this.quit.Set();
        }

        /// <summary>
        /// These engine calls throw in this stub, whereas Burn carries them out.
        /// </summary>
        public void CloseSplashScreen() { throw new NotImplementedException(); }
        public int Elevate(IntPtr hwndParent) { throw new NotImplementedException(); }
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotImplementedException(); }
        public void EvaluateCondition(string wzCondition, out bool pf) { throw new NotImplementedException(); }
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotImplementedException(); }
        public void GetPackageCount(out int pcPackages) { throw new NotImplementedException(); }
        public int GetVariableNumeric(string wzVariable, out long pllValue) { throw new NotImplementedException(); }
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue) { throw new NotImplementedException(); }
        public int GetVariableVersion(string wzVariable, out long pqwValue) { throw new NotImplementedException(); }
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) { throw new NotImplementedException(); }
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) { throw new NotImplementedException(); }
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) { throw new NotImplementedException(); }
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) { throw new NotImplementedException(); }
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) { throw new NotImplementedException(); }
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) { throw new NotImplementedException(); }
        public void SetVariableNumeric(string wzVariable, long llValue) { throw new NotImplementedException(); }
        public void SetVariableVersion(string wzVariable, long qwValue) { throw new NotImplementedException(); }
    }
}
