/*
 * Drives an installer window from the WiX bootstrapper engine's events. Detecting one package
 * enables either Install or Uninstall, a command stores the chosen path and starts planning, a
 * finished plan starts apply, and a clean finish sets the exit code and shuts the dispatcher down.
 * Progress and error events update bindable percentages and text and are raised again as
 * ProgressUpdate and ErrorOccurred with this program's own argument types. The enable flags also
 * drive the location chooser, because their setters reset PromptToChooseInstallLocation and
 * ShowChooseInstallLocation, so the order in which they are set decides what the view shows.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using Galvero.MelraLix.BootstrapperInstallerApp.WixHelpers;
using static Galvero.MelraLix.BootstrapperInstallerApp.MelraLixBA;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;
using PackageState = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState;

namespace Galvero.MelraLix.BootstrapperInstallerApp
{
    public class MainViewModel : ViewModelBase
    {
        #region Properties

        #region - Private Fields

        /// <summary>
        /// Set only by InstallExecute and UninstallExecute; ApplyComplete reads it to choose
        /// between the uninstalled and success exit codes.
        /// </summary>
        private LaunchAction currentAction;
        private bool installEnabled;
        private bool uninstallEnabled;
        private bool isThinking;
        private bool installationMessageEnabled;
        private int overallProgressPercentage;
        private int currentProgressPercentage;
        /// <summary>
        /// Starts as an empty string rather than null until the first progress event replaces it.
        /// </summary>
        private string progressMessage = "";
        private bool showChooseInstallLocation;

        #endregion

        #region - Commands

        /// <summary>
        /// Each command is created on the first read of its property and cached here, so every
        /// later read returns the same instance.
        /// </summary>
        private RelayCommand installCommand;
        private RelayCommand uninstallCommand;
        private RelayCommand exitCommand;
        private RelayCommand launchCompanyWebsiteCommand;
        private RelayCommand chooseInstallLocation;

        #endregion

        #region - General

        public bool InstallEnabled
        {
            get { return installEnabled; }
            // Setting this to either value also re-arms the location prompt and hides the chooser;
            // UninstallEnabled clears the prompt instead, so whichever of the two is set last
            // decides PromptToChooseInstallLocation.
            set
            {
                installEnabled = value;
                PromptToChooseInstallLocation = true;
                ShowChooseInstallLocation = false;
                RaisePropertyChanged(nameof(InstallEnabled));
            }
        }

        public bool UninstallEnabled
        {
            get { return uninstallEnabled; }
            set
            {
                uninstallEnabled = value;
                // Because the commands set InstallEnabled first and this second, the prompt ends
                // false while the engine is working.
                PromptToChooseInstallLocation = false;
                ShowChooseInstallLocation = false;
                RaisePropertyChanged(nameof(UninstallEnabled));
            }
        }

        public bool IsThinking
        {
            get { return isThinking; }
            set
            {
                isThinking = value;
                RaisePropertyChanged(nameof(IsThinking));
                // WindowCursor has no field of its own, so its change is announced from here.
                RaisePropertyChanged(nameof(WindowCursor));
            }
        }

        /// <summary>
        /// Wait cursor from the moment a command runs until ApplyComplete clears IsThinking, arrow
        /// otherwise.
        /// </summary>
        public Cursor WindowCursor
        {
            get
            {
                if (IsThinking)
                {
                    return Cursors.Wait;
                }
                return Cursors.Arrow;
            }

        }

        /// <summary>
        /// Both commands turn this on, and nothing in this class turns it off again.
        /// </summary>
        public bool InstallationMessageEnabled
        {
            get { return installationMessageEnabled; }
            set
            {
                installationMessageEnabled = value;
                RaisePropertyChanged(nameof(InstallationMessageEnabled));
            }
        }

        public string ProgressMessage
        {
            get { return progressMessage; }
            set
            {
                progressMessage = value;
                RaisePropertyChanged(nameof(ProgressMessage));
            }
        }

        public int OverallProgressPercentage
        {
            get { return overallProgressPercentage; }
            set
            {
                // Notifies only on a real change, so repeated progress events with the same
                // percentage raise no PropertyChanged.
                if (overallProgressPercentage != value)
                {
                    overallProgressPercentage = value;
                    RaisePropertyChanged(nameof(OverallProgressPercentage));
                }
            }
        }

        public int CurrentProgressPercentage
        {
            get { return currentProgressPercentage; }
            set
            {
                if (currentProgressPercentage != value)
                {
                    currentProgressPercentage = value;
                    RaisePropertyChanged(nameof(CurrentProgressPercentage));
                }
            }
        }

        /// <summary>
        /// Starts as the user-exit code, so leaving before a clean apply reports that;
        /// ApplyComplete replaces it only when the apply finished with no error and no restart.
        /// </summary>
        private MsiExitCode exitCode = MsiExitCode.INSTALL_USEREXIT;
        public MsiExitCode ExitCode
        {
            get { return exitCode; }
            set
            {
                exitCode = value;
                RaisePropertyChanged(nameof(ExitCode));
            }
        }

        /// <summary>
        /// Starts true so the chooser prompt is offered before detection finishes.
        /// </summary>
        private bool promptToChooseInstallLocation = true;
        public bool PromptToChooseInstallLocation
        {
            get { return promptToChooseInstallLocation; }
            set
            {
                if (promptToChooseInstallLocation != value)
                {
                    promptToChooseInstallLocation = value;
                    RaisePropertyChanged(nameof(PromptToChooseInstallLocation));
                }
            }
        }

        public bool ShowChooseInstallLocation
        {
            get { return showChooseInstallLocation; }
            set
            {
                if (showChooseInstallLocation != value)
                {
                    showChooseInstallLocation = value;
                    RaisePropertyChanged(nameof(ShowChooseInstallLocation));
                }
            }
        }

        /// <summary>
        /// Default target under the machine's Program Files folder; InstallExecute hands whatever
        /// value this holds to the engine.
        /// </summary>
        private String installationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Northwind Client Suite"); 
        public string InstallationPath
        {
            get { return installationPath; }
            set 
            { 
                installationPath = value;
                RaisePropertyChanged(nameof(InstallationPath));
            }
        }

        public string CopyrightText
        {
          get
          {
            // The clamp keeps the shown year from going below the start year when the clock reads
            // an earlier year; only the clamped current year appears in the text.
            int startYear = 2019;
            int endYear = DateTime.Today.Year;
            if (endYear < startYear) 
            {
              endYear = startYear;
            }

            return string.Format("© {0} NORTHWIND",endYear);  
          }
        }

        #endregion

        /// <summary>
        /// Set once in the constructor and used to reach the engine for variables, Plan and Apply.
        /// </summary>
        public BootstrapperApplication Bootstrapper { get; private set; }

        #endregion Properties
        
        public MainViewModel(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication bootstrapper)
        {
            IsThinking = false;

            Bootstrapper = bootstrapper;
            // Detection, planning and apply results reach this class only through these handlers,
            // not as return values from Plan or Apply.
            Bootstrapper.ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(Bootstrapper_ApplyComplete);
            Bootstrapper.DetectPackageComplete += new EventHandler<DetectPackageCompleteEventArgs>(Bootstrapper_DetectPackageComplete);
            Bootstrapper.PlanComplete += new EventHandler<PlanCompleteEventArgs>(Bootstrapper_PlanComplete);
            Bootstrapper.Error += new EventHandler<ErrorEventArgs>(Bootstrapper_Error);
            Bootstrapper.Progress += new EventHandler<ProgressEventArgs>(Bootstrapper_Progress);
            Bootstrapper.ExecuteProgress += new EventHandler<ExecuteProgressEventArgs>(Bootstrapper_ExecuteProgress);
            Bootstrapper.ExecuteBegin += new EventHandler<ExecuteBeginEventArgs>(Bootstrapper_ExecuteBegin);
            Bootstrapper.ExecuteComplete += new EventHandler<ExecuteCompleteEventArgs>(Bootstrapper_ExecuteComplete);
            Bootstrapper.ExecutePackageBegin += new EventHandler<ExecutePackageBeginEventArgs>(Bootstrapper_ExecutePackageBegin);
            Bootstrapper.ExecutePackageComplete += new EventHandler<ExecutePackageCompleteEventArgs>(Bootstrapper_ExecutePackageComplete);
            Bootstrapper.RestartRequired += new EventHandler<RestartRequiredEventArgs>(Bootstrapper_RestartRequired);

        }

        private void Bootstrapper_RestartRequired(object sender, RestartRequiredEventArgs e)
        {
            // Leaving Restart false means the engine does not restart the machine on this
            // application's behalf.
            e.Restart = false;
        }

        private void Bootstrapper_ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            // Both progress handlers write the same three properties; the "(p)" prefix in the
            // other handler's message tells overall progress apart from this per-package execute
            // progress.
            ProgressMessage = string.Format("Overall progress: {0}%{1}Current progress: {2}%", e.OverallPercentage.ToString(), Environment.NewLine, e.ProgressPercentage.ToString());
            OverallProgressPercentage = e.OverallPercentage;
            CurrentProgressPercentage = e.ProgressPercentage;
            // Picks the ExecuteProgressEventArgs overload, so subscribers get the package id along
            // with the figures.
            OnProgressUpdate(e);
        }


        private void Bootstrapper_Progress(object sender, ProgressEventArgs e)
        {
            ProgressMessage = string.Format("(p) Overall progress: {0}%{1}Current progress: {2}%", e.OverallPercentage.ToString(), Environment.NewLine, e.ProgressPercentage.ToString());
            OverallProgressPercentage = e.OverallPercentage;
            CurrentProgressPercentage = e.ProgressPercentage;
            // Picks the ProgressEventArgs overload, whose event args carry an empty PackageId.
            OnProgressUpdate(e);
        }

        void Bootstrapper_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            //Refresh enabled/disabled controls
            IsThinking = false;
            // Only a zero status with no restart pending changes the buttons and exits; in every
            // other case only the wait cursor is cleared and the window stays open.
            if (e.Status == 0 && e.Restart == ApplyRestart.None)
            {
                if (currentAction == LaunchAction.Uninstall)
                {
                    // After an uninstall, setting InstallEnabled true and then UninstallEnabled
                    // false leaves Install available, and by the setters' order
                    // PromptToChooseInstallLocation ends false.
                    InstallEnabled = true;
                    UninstallEnabled = false;
                    ExitCode = MsiExitCode.PRODUCT_UNINSTALLED;
                }
                else
                {
                    InstallEnabled = false;
                    UninstallEnabled = true;
                    ExitCode = MsiExitCode.SUCCESS;
                }

                // Runs only after ExitCode is set, so the outcome of this apply is in place before
                // the dispatcher shuts down.
                ExitExecute();
            }
        }

        private void Bootstrapper_DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            // Only the package with this exact id decides the buttons: Absent enables Install,
            // Present enables Uninstall, and any other state leaves both as they were.
            if (e.PackageId == "MelraLixInstallerPackageID")
            {
                if (e.State == PackageState.Absent)
                {
                    InstallEnabled = true;
                }
                else if (e.State == PackageState.Present)
                {
                    UninstallEnabled = true;
                }
            }
        }

        private void Bootstrapper_ExecuteBegin(object sender, ExecuteBeginEventArgs e)
        {
        }


        private void Bootstrapper_ExecuteComplete(object sender, ExecuteCompleteEventArgs e)
        {
        }


        private void Bootstrapper_ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
        }


        private void Bootstrapper_ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
        }


        private void Bootstrapper_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // Status is an HRESULT, so any value at or above zero counts as success and apply
            // starts at once with no parent window handle; a negative status starts nothing.
            if (e.Status >= 0)
            {
                Bootstrapper.Engine.Apply(IntPtr.Zero);
            }
        }


        private void Bootstrapper_Error(object sender, ErrorEventArgs e)
        {
            OnErrorOccurred(e);
        }

        #region Event Handler Delegates

        public delegate void ProgressUpdateHandler(object sender, BAProgressUpdateEventArgs e);

        public delegate void ErrorEventHandler(object sender, BAErrorEventArgs e);

        #endregion

        #region Events

        public event ProgressUpdateHandler ProgressUpdate;

        /// <summary>
        /// Occurs when an error happens in the bootstrapper application.
        /// </summary>
        public event ErrorEventHandler ErrorOccurred;


        #endregion

        #region Event Publishers

      
        /// <summary>
        /// The null check skips building the wrapper when nobody subscribes; otherwise the engine's
        /// code, message and package id are copied into a BAErrorEventArgs.
        /// </summary>
        protected virtual void OnErrorOccurred(ErrorEventArgs args)
        {
            if (ErrorOccurred != null)
            {
                ErrorOccurred(this, new BAErrorEventArgs(args));
            }
        }

        /// <summary>
        /// Raised by the Progress and ExecuteProgress handlers.
        /// </summary>
        protected virtual void OnProgressUpdate(ProgressEventArgs args)
        {
            if (ProgressUpdate != null)
                ProgressUpdate(this, new BAProgressUpdateEventArgs(args));
        }

        /// <summary>
        /// Same null check as the other overload; this one keeps the package id from the execute
        /// event.
        /// </summary>
        protected virtual void OnProgressUpdate(ExecuteProgressEventArgs args)
        {
            if (ProgressUpdate != null)
                ProgressUpdate(this, new BAProgressUpdateEventArgs(args));
        }
        #endregion
        

        #region Public Commands

        void InstallExecute()
        {
            //Refresh enabled/disabled controls
            IsThinking = true;
            // Disabling both buttons also hides the location chooser through their setters.
            InstallEnabled = false;
            UninstallEnabled = false;
            InstallationMessageEnabled = true;
            
            currentAction = LaunchAction.Install;

            // The path goes into the engine's CustomInstallLocation string variable before Plan,
            // so planning sees it; Plan only starts planning, and the work continues in
            // PlanComplete.
            Bootstrapper.Engine.StringVariables["CustomInstallLocation"] = InstallationPath;
            Bootstrapper.Engine.Plan(LaunchAction.Install);
        }

        void UninstallExecute()
        {
            //Refresh enabled/disabled controls
            IsThinking = true;
            InstallEnabled = false;
            UninstallEnabled = false;
            InstallationMessageEnabled = true;


            currentAction = LaunchAction.Uninstall;
            
            // Same sequence as InstallExecute, but no install location variable is set.
            Bootstrapper.Engine.Plan(LaunchAction.Uninstall);
        }

        void ExitExecute()
        {
            // No exit code is set here, so the Exit command leaves whatever ExitCode holds, which
            // is the user-exit code unless an apply finished cleanly.
            BootstrapperDispatcher.InvokeShutdown();
        }

        void LaunchCompanyWebsiteExecute()
        {
            try
            {
                // The address is handed to the shell's default handler, and any failure to start
                // it is swallowed so the installer carries on.
                Process companyWebsite = new Process();
                companyWebsite.StartInfo.FileName = "http://www.northwind.example";
                companyWebsite.Start();
            }
            catch 
            {
            }
        }

        void ChooseInstallLocationExecute()
        {
          // Toggles both flags together; after detection finds the package absent (prompt true,
          // chooser false), one call gives prompt false and chooser true, and a second call
          // restores them.
          PromptToChooseInstallLocation = !PromptToChooseInstallLocation;
          ShowChooseInstallLocation = !ShowChooseInstallLocation;
        }

        #endregion
        #region - Commands' implementation

        public RelayCommand InstallCommand
        {

            // The canExecute delegate reads InstallEnabled, and MvvmLight's WPF RelayCommand
            // re-queries it through CommandManager, so the button follows the flag without its own
            // change notification.
            get { return installCommand ?? (installCommand = new RelayCommand(() => { InstallExecute(); }, () => { return InstallEnabled; })); }
            
        }

        public RelayCommand UninstallCommand
        {
            get { return uninstallCommand ?? (uninstallCommand = new RelayCommand(() => { UninstallExecute(); }, () => { return UninstallEnabled; })); }
        }

        public RelayCommand ExitCommand
        {
            // Exit has no canExecute, so it stays available in every state, including while the
            // engine is working.
            get { return exitCommand ?? (exitCommand = new RelayCommand(() => { ExitExecute(); })); }
        }


        public RelayCommand LaunchCompanyWebsiteCommand
        {
            get { return launchCompanyWebsiteCommand ?? (launchCompanyWebsiteCommand = new RelayCommand(() => { LaunchCompanyWebsiteExecute(); })); }
        }

      public RelayCommand ChooseInstallLocation
      {
        get  { return chooseInstallLocation ?? (chooseInstallLocation = new RelayCommand(() => { ChooseInstallLocationExecute(); })); }
      }
      #endregion


    }
}
