/*
 * Run the real MelraLixBA against the BurnEngine stub, with a registration file of its own for
 * each test so no installed state leaks between tests. The constructor builds the engine, gets the
 * BA from the factory, wraps it in a MainViewModel and points the BA's static dispatcher at a
 * fresh one. Tests then drive the view model's commands and read the outcome from the engine's
 * recorded variables and planned action, from the view model, and from a later Detect against the
 * registration file. The assertions that follow each Execute expect the whole plan and apply
 * sequence to have run by the time Execute returns.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Burn;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Galvero.MelraLix.BootstrapperInstallerApp.Tests
{
    /// <summary>
    /// Drives MelraLixBA through the Burn stand-in, as Run joins it to the engine and the view model.
    /// </summary>
    public class BurnTests : IDisposable
    {
        private const string PackageId = "MelraLixInstallerPackageID";
        /// <summary>
        /// A new GUID name means the file starts out missing, and the stub then treats nothing as
        /// registered, so Detect reports the package Absent.
        /// </summary>
        private readonly string registrationPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly BurnEngine engine;
        private readonly MelraLixBA ba;
        private readonly MainViewModel vm;
        private Dispatcher dispatcher;

        public BurnTests()
        {
            this.engine = new BurnEngine(this.registrationPath);
            this.ba = (MelraLixBA)this.engine.CreateApplication();
            this.vm = new MainViewModel(this.ba);
            // Run sets this to its own thread's dispatcher. Each test takes a new thread's, since
            // under Mono a dispatcher that was shut down stays its thread's CurrentDispatcher.
            Thread thread = new Thread(() => this.dispatcher = Dispatcher.CurrentDispatcher);
            thread.Start();
            thread.Join();
            // The property is static and shared by every BA, so each test's constructor replaces
            // whatever dispatcher the previous test left there.
            typeof(MelraLixBA).GetProperty("BootstrapperDispatcher").SetValue(null, this.dispatcher);
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file was never written, so tests that install
            // nothing still dispose cleanly.
            File.Delete(this.registrationPath);
        }

        /// <summary>
        /// Returns the state reported for PackageId, or Unknown if the engine never reported it;
        /// the handler is removed again so a second Detect in the same test does not run it twice.
        /// </summary>
        private PackageState Detect()
        {
            PackageState state = PackageState.Unknown;
            EventHandler<DetectPackageCompleteEventArgs> handler = (sender, e) => { if (e.PackageId == PackageId) state = e.State; };
            this.ba.DetectPackageComplete += handler;
            this.ba.Engine.Detect();
            this.ba.DetectPackageComplete -= handler;
            return state;
        }

        [Fact]
        public void FactoryMakesMelraLixBAFromBootstrapperCoreConfig()
        {
            // A second engine on the same path checks the factory on its own, apart from the BA
            // the constructor made.
            Assert.IsType<MelraLixBA>(new BurnEngine(this.registrationPath).CreateApplication());
        }

        [Fact]
        public void InstallPlansWithTheTypedPathAndRegistersThePackage()
        {
            bool thinkingWhileApplying = false;
            // Records IsThinking at the moment apply starts, so the test can check it is set
            // during apply and cleared again once the command finishes.
            this.ba.ApplyBegin += (sender, e) => thinkingWhileApplying = this.vm.IsThinking;
            Assert.Equal(PackageState.Absent, this.Detect());
            // The picker is opened before the path is typed; the path must still reach the engine
            // as the CustomInstallLocation variable.
            this.vm.ChooseInstallLocation.Execute(null);
            this.vm.InstallationPath = "/opt/Quarevia";
            this.vm.InstallCommand.Execute(null);

            Assert.Equal("/opt/Quarevia", this.engine.StringVariables["CustomInstallLocation"]);
            Assert.Equal(LaunchAction.Install, this.engine.PlannedAction);
            Assert.Equal(MsiExitCode.SUCCESS, this.vm.ExitCode);
            // A shut-down dispatcher is how a successful install shows that the BA has ended its
            // message loop.
            Assert.True(this.dispatcher.HasShutdownStarted);
            Assert.True(thinkingWhileApplying);
            Assert.False(this.vm.IsThinking);
            Assert.Equal(PackageState.Present, this.Detect());
        }

        [Fact]
        public void UninstallUnregistersThePackage()
        {
            // Seeding the file with the package id makes the stub report it Present, so Uninstall
            // is the offered action.
            File.WriteAllLines(this.registrationPath, new[] { PackageId });
            Assert.Equal(PackageState.Present, this.Detect());
            this.vm.UninstallCommand.Execute(null);

            Assert.Equal(LaunchAction.Uninstall, this.engine.PlannedAction);
            Assert.Equal(MsiExitCode.PRODUCT_UNINSTALLED, this.vm.ExitCode);
            Assert.True(this.dispatcher.HasShutdownStarted);
            Assert.Equal(PackageState.Absent, this.Detect());
        }

        [Fact]
        public void ExitShutsTheDispatcherDownAsUserExit()
        {
            this.vm.ExitCommand.Execute(null);

            Assert.True(this.dispatcher.HasShutdownStarted);
            Assert.Equal(MsiExitCode.INSTALL_USEREXIT, this.vm.ExitCode);
        }

        [Fact]
        public void FailedPlanOrApplyKeepsTheWindowWithUserExit()
        {
            IBootstrapperApplication application = this.ba;
            bool applied = false;
            this.ba.ApplyBegin += (sender, e) => applied = true;

            // A negative status, a failing HRESULT that needs unchecked to fit in an int, must
            // stop the BA from starting apply.
            application.OnPlanComplete(unchecked((int)0x80070005));
            Assert.False(applied);

            // A nonzero apply status and a successful one that asks for a restart must both leave
            // the window open, with the user-exit code and both commands disabled.
            application.OnApplyComplete(1603, ApplyRestart.None);
            application.OnApplyComplete(0, ApplyRestart.RestartRequired);
            Assert.Equal(MsiExitCode.INSTALL_USEREXIT, this.vm.ExitCode);
            Assert.False(this.vm.InstallCommand.CanExecute(null));
            Assert.False(this.vm.UninstallCommand.CanExecute(null));
            Assert.False(this.dispatcher.HasShutdownStarted);
        }
    }
}
