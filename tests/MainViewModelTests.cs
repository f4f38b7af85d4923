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

        private IBootstrapperApplication Engine
        {
            get { return this.ba; }
        }

        [Fact]
        public void DetectOffersInstallWhenAbsentAndUninstallWhenPresent()
        {
            this.Engine.OnDetectPackageComplete("OtherPackage", 0, PackageState.Absent);
            Assert.False(this.vm.InstallCommand.CanExecute(null));

            this.Engine.OnDetectPackageComplete("MelraLixInstallerPackageID", 0, PackageState.Absent);
            Assert.True(this.vm.InstallCommand.CanExecute(null));
            Assert.False(this.vm.UninstallCommand.CanExecute(null));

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

            this.Engine.OnError(ErrorType.Elevate, "MelraLixInstallerPackageID", 1603, "Fatal error", 0, 0, new string[0], 0);

            Assert.Equal(1603, raised.ErrorCode);
            Assert.Equal("Fatal error", raised.ErrorMessage);
            Assert.Equal("MelraLixInstallerPackageID", raised.PackageId);
        }
    }
}
