/*
 * Exercise MainViewModel against a MelraLixBA that has no engine, calling its
 * IBootstrapperApplication callbacks directly so the BA's events reach the view model without
 * Burn. xUnit builds a new instance for each test, so every test starts with a fresh BA and view
 * model. The tests cover which command detection offers, the install-location toggle, forwarding
 * of errors and progress, reading the bundle manifest, and the fixed texts.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Galvero.MelraLix.BootstrapperInstallerApp.Tests
{
    public class MainViewModelTests
    {
        private readonly MelraLixBA ba = new MelraLixBA();
        private readonly MainViewModel vm;

        public MainViewModelTests()
        {
            this.vm = new MainViewModel(this.ba);
        }

        /// <summary>
        /// The engine callbacks are called through IBootstrapperApplication; this property gives
        /// that view of the same BA without repeating the cast.
        /// </summary>
        private IBootstrapperApplication Application
        {
            get { return this.ba; }
        }

        [Fact]
        public void DetectOffersInstallWhenAbsentAndUninstallWhenPresent()
        {
            // Only MelraLixInstallerPackageID counts, so a result for any other package leaves
            // Install disabled.
            this.Application.OnDetectPackageComplete("OtherPackage", 0, PackageState.Absent);
            Assert.False(this.vm.InstallCommand.CanExecute(null));

            this.Application.OnDetectPackageComplete("MelraLixInstallerPackageID", 0, PackageState.Absent);
            Assert.True(this.vm.InstallCommand.CanExecute(null));
            Assert.False(this.vm.UninstallCommand.CanExecute(null));

            // The Present case uses its own BA and view model, because the one above has already
            // been told the package is Absent.
            MainViewModel other = new MainViewModel(new MelraLixBA());
            ((IBootstrapperApplication)other.Bootstrapper).OnDetectPackageComplete("MelraLixInstallerPackageID", 0, PackageState.Present);
            Assert.True(other.UninstallCommand.CanExecute(null));
            Assert.False(other.InstallCommand.CanExecute(null));
        }

        [Fact]
        public void ChooseInstallLocationTogglesPromptAndPickerInStep()
        {
            Assert.True(this.vm.PromptToChooseInstallLocation);
            Assert.False(this.vm.ShowChooseInstallLocation);

            this.vm.ChooseInstallLocation.Execute(null);
            Assert.False(this.vm.PromptToChooseInstallLocation);
            Assert.True(this.vm.ShowChooseInstallLocation);

            this.vm.ChooseInstallLocation.Execute(null);
            Assert.True(this.vm.PromptToChooseInstallLocation);
            Assert.False(this.vm.ShowChooseInstallLocation);

            // With the picker open, enabling install must put the prompt back and hide the picker.
            this.vm.ChooseInstallLocation.Execute(null);
            this.vm.InstallEnabled = true;
            Assert.True(this.vm.PromptToChooseInstallLocation);
            Assert.False(this.vm.ShowChooseInstallLocation);
        }

        [Fact]
        public void EngineErrorReachesErrorOccurred()
        {
            BAErrorEventArgs raised = null;
            this.vm.ErrorOccurred += (sender, e) => raised = e;

            // Only the error code, message and package id are forwarded checks; the type, UI hint
            // and data arguments are not asserted.
            this.Application.OnError(ErrorType.Elevate, "MelraLixInstallerPackageID", 1603, "Fatal error", 0, 0, new string[0], 0);

            Assert.Equal(1603, raised.ErrorCode);
            Assert.Equal("Fatal error", raised.ErrorMessage);
            Assert.Equal("MelraLixInstallerPackageID", raised.PackageId);
        }

        [Fact]
        public void InitializeReadsThePackagesAndFeaturesOfTheManifest()
        {
            // The manifest must yield one package holding one feature, and Assert.Same requires
            // the feature to point back to that very package object, not to a copy.
            this.ba.Initialize();

            WixHelpers.WixBundlePackage package = Assert.Single(this.ba.BundlePackages);
            Assert.Equal("MelraLixInstallerPackageID", package.Id);
            WixHelpers.WixFeature feature = Assert.Single(package.Features);
            Assert.Equal("MainFeature", feature.Id);
            Assert.Same(package, feature.Package);
        }

        [Fact]
        public void ProgressEventsSetMessagePercentagesAndProgressUpdate()
        {
            BAProgressUpdateEventArgs raised = null;
            this.vm.ProgressUpdate += (sender, e) => raised = e;

            // OnProgress carries no package, so the event's PackageId is empty and the message
            // gets the "(p) " prefix; with current 75 and overall 40 it reads "(p) Overall
            // progress: 40%" then "Current progress: 75%".
            this.Application.OnProgress(75, 40);
            Assert.Equal("(p) Overall progress: 40%" + Environment.NewLine + "Current progress: 75%", this.vm.ProgressMessage);
            Assert.Equal(40, this.vm.OverallProgressPercentage);
            Assert.Equal(75, this.vm.CurrentProgressPercentage);
            Assert.Equal(string.Empty, raised.PackageId);

            // Execute progress names the package, so there is no prefix and the event carries the
            // package id and its 50% current progress.
            this.Application.OnExecuteProgress("MelraLixInstallerPackageID", 50, 90);
            Assert.Equal("Overall progress: 90%" + Environment.NewLine + "Current progress: 50%", this.vm.ProgressMessage);
            Assert.Equal(90, this.vm.OverallProgressPercentage);
            Assert.Equal(50, this.vm.CurrentProgressPercentage);
            Assert.Equal("MelraLixInstallerPackageID", raised.PackageId);
            Assert.Equal(50, raised.ProgressPercentage);
        }

        [Fact]
        public void LaunchCompanyWebsiteSwallowsAFailureToStart()
        {
            // No shell opener is installed here, so starting the address fails inside the command.
            Assert.Null(Record.Exception(() => this.vm.LaunchCompanyWebsiteCommand.Execute(null)));
        }

        [Fact]
        public void CopyrightTextCarriesTheCurrentYear()
        {
            // The year is read at run time, so the expected text follows the clock rather than a
            // fixed year.
            Assert.Equal("© " + DateTime.Today.Year + " NORTHWIND", this.vm.CopyrightText);
        }
    }
}
