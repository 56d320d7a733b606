/*
 * Mirrors the instrument's protection settings in four bindable groups: voltage protection with
 * limits, current protection, power protection, and foldback. Each group copies its values,
 * precision and min/max strings from the parent's InstrModel in RestoreCommandEntry. It writes the
 * values back in ApplyCommandEntry after calling Remote. ProtectViewModel owns the four groups,
 * gives them an instrument through SetInstrModel, and passes Apply and Restore on to each of them
 * in turn. SettingsViewModelBase supplies the Apply and Restore commands with their busy flags and
 * result messages. It also re-reads the settings whenever an Offline or OnSystemRecall message
 * arrives through the default messenger.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using RentaVex.Language;
using ZENRORIX.Enums;
using ZENRORIX.Models;
using System;
using System.Windows.Input;

namespace RentaVex.ViewModels
{
    /// <summary>
    /// Holds the over- and under-voltage protection settings plus the high and low voltage limits,
    /// together with the voltage precision and the range strings read from the instrument.
    /// </summary>
    public class OVPViewModel : SettingsViewModelBase
    {
        public MainViewModel m_main { get => GetValue<MainViewModel>(); set => SetValue(value); }


        /// <summary>
        /// Delegates to the parent so the groups show messages through the parent's service.
        /// Reading it while Parent is null throws.
        /// </summary>
        public override DevExpress.Mvvm.IMessageBoxService MessageBoxService
        {
            get
            {
                return Parent.MessageBoxService;
            }
        }

        /// <summary>
        /// Restore runs here while ProtectViewModel is still in its constructor and has no
        /// InstrModel yet. It therefore returns false, and the values stay at their defaults until
        /// SetInstrModel is called.
        /// </summary>
        public OVPViewModel(ProtectViewModel parent)
        {
            this.Parent = parent;
            RestoreCommandEntry();
        }

        public bool OVPEnabled { get => GetValue<bool>(); set => SetValue(value); }

        public double OVPLevel { get => GetValue<double>(); set => SetValue(value); }
        public double VoltageLimitHigh { get => GetValue<double>(); set => SetValue(value); }
        public double VoltageLimitLow { get => GetValue<double>(); set => SetValue(value); }

        public double OVPDelay { get => GetValue<double>(); set => SetValue(value); }


        public bool UVPEnabled { get => GetValue<bool>(); set => SetValue(value); }
        public double UVPLevel { get => GetValue<double>(); set => SetValue(value); }
        public double UVPDelay { get => GetValue<double>(); set => SetValue(value); }
        public double UVPWarm { get => GetValue<double>(); set => SetValue(value); }


        public int VPrec { get => GetValue<int>(); set => SetValue(value); }




        public string VoltageLimitHighMax { get => GetValue<string>(); set => SetValue(value); }

        public string VoltageLimitHighMin { get => GetValue<string>(); set => SetValue(value); }
        public string VoltageLimitLowMax { get => GetValue<string>(); set => SetValue(value); }
        public string VoltageLimitLowMin { get => GetValue<string>(); set => SetValue(value); }

        public string OVPLevelMax { get => GetValue<string>(); set => SetValue(value); }
        public string OVPLevelMin { get => GetValue<string>(); set => SetValue(value); }

        public string OVPDelayMax { get => GetValue<string>(); set => SetValue(value); }
        public string OVPDelayMin { get => GetValue<string>(); set => SetValue(value); }



        public string UVPLevelMax { get => GetValue<string>(); set => SetValue(value); }
        public string UVPLevelMin { get => GetValue<string>(); set => SetValue(value); }


        public string UVPDelayMax { get => GetValue<string>(); set => SetValue(value); }
        public string UVPDelayMin { get => GetValue<string>(); set => SetValue(value); }


        public string UVPWarmMax { get => GetValue<string>(); set => SetValue(value); }
        public string UVPWarmMin { get => GetValue<string>(); set => SetValue(value); }
        public ProtectViewModel Parent { get; set; }


        /// <summary>
        /// Returns false without touching anything when no instrument is attached. Otherwise it
        /// calls Remote before any property write, then writes each value held by this group.
        /// </summary>
        public override bool ApplyCommandEntry()
        {
            if(Parent?.InstrModel == null)
            {
                return false;
            }

            Parent.InstrModel.Remote();
            Parent.InstrModel.OVPEnabled = OVPEnabled;
            Parent.InstrModel.OVPLevel = OVPLevel;
            Parent.InstrModel.OVPDelay = OVPDelay;

            Parent.InstrModel.VoltageLimitHigh = VoltageLimitHigh;
            Parent.InstrModel.VoltageLimitLow = VoltageLimitLow;

            Parent.InstrModel.UVPEnabled = UVPEnabled;
            Parent.InstrModel.UVPLevel = UVPLevel;
            Parent.InstrModel.UVPDelay = UVPDelay;
            Parent.InstrModel.UVPWarm = UVPWarm;

            // After all protection and limit values are written, MaxVolt and MinVolt are refreshed
            // from the instrument by query.
            Parent.InstrModel.MaxVolt = Parent.InstrModel.Query("VOLT? MAX");
            Parent.InstrModel.MinVolt = Parent.InstrModel.Query("VOLT? MIN");
            return true;
        }
        public override bool RestoreCommandEntry()
        {
            if(Parent?.InstrModel == null)
            {
                return false;
            }

            // Only copies values into this view model and sends nothing to the instrument, so a
            // Restore throws away any unapplied edits in this group.
            VPrec = Parent.InstrModel.voltagePrec;

            //range
            VoltageLimitHighMax = Parent.InstrModel.VoltageLimitHighMax;
            VoltageLimitHighMin = Parent.InstrModel.VoltageLimitHighMin;
            VoltageLimitLowMax = Parent.InstrModel.VoltageLimitLowMax;
            VoltageLimitLowMin = Parent.InstrModel.VoltageLimitLowMin;

            OVPLevelMax = Parent.InstrModel.OVPLevelMax;
            OVPLevelMin = Parent.InstrModel.OVPLevelMin;

            OVPDelayMax = Parent.InstrModel.OVPDelayMax;
            OVPDelayMin = Parent.InstrModel.OVPDelayMin;

            UVPLevelMax = Parent.InstrModel.UVPLevelMax;
            UVPLevelMin = Parent.InstrModel.UVPLevelMin;

            UVPDelayMax = Parent.InstrModel.UVPDelayMax;
            UVPDelayMin = Parent.InstrModel.UVPDelayMin;

            UVPWarmMax = Parent.InstrModel.UVPWarmMax;
            UVPWarmMin = Parent.InstrModel.UVPWarmMin;

            OVPEnabled = Parent.InstrModel.OVPEnabled;
            OVPLevel = Parent.InstrModel.OVPLevel;
            OVPDelay = Parent.InstrModel.OVPDelay;

            VoltageLimitHigh = Parent.InstrModel.VoltageLimitHigh;
            VoltageLimitLow = Parent.InstrModel.VoltageLimitLow;


            UVPEnabled = Parent.InstrModel.UVPEnabled;
            UVPLevel = Parent.InstrModel.UVPLevel;
            UVPDelay = Parent.InstrModel.UVPDelay;
            UVPWarm = Parent.InstrModel.UVPWarm;
            return true;
        }
    }
    /// <summary>
    /// Holds the over- and under-current settings with the current precision and range strings. It
    /// follows the same restore and apply pattern as the voltage group, but its apply sends no
    /// follow-up query.
    /// </summary>
    public class OCPViewModel : SettingsViewModelBase
    {
        public override DevExpress.Mvvm.IMessageBoxService MessageBoxService
        {
            get
            {
                return Parent.MessageBoxService;
            }
        }

        public OCPViewModel(ProtectViewModel parent)
        {
            this.Parent = parent;
            RestoreCommandEntry();
        }

        public bool OCPEnabled { get => GetValue<bool>(); set => SetValue(value); }

        public double OCPLevel { get => GetValue<double>(); set => SetValue(value); }
        public double OCPDelay { get => GetValue<double>(); set => SetValue(value); }

        public bool UCPEnabled { get => GetValue<bool>(); set => SetValue(value); }
        public double UCPLevel { get => GetValue<double>(); set => SetValue(value); }
        public double UCPDelay { get => GetValue<double>(); set => SetValue(value); }
        public double UCPWarm { get => GetValue<double>(); set => SetValue(value); }

        public int IPrec { get => GetValue<int>(); set => SetValue(value); }
        public ProtectViewModel Parent { get; set; }


        public string OCPLevelMax { get => GetValue<string>(); set => SetValue(value); }
        public string OCPLevelMin { get => GetValue<string>(); set => SetValue(value); }

        public string OCPDelayMax { get => GetValue<string>(); set => SetValue(value); }
        public string OCPDelayMin { get => GetValue<string>(); set => SetValue(value); }

        public string UCPLevelMax { get => GetValue<string>(); set => SetValue(value); }
        public string UCPLevelMin { get => GetValue<string>(); set => SetValue(value); }

        public string UCPDelayMax { get => GetValue<string>(); set => SetValue(value); }
        public string UCPDelayMin { get => GetValue<string>(); set => SetValue(value); }

        public string UCPWarmMax { get => GetValue<string>(); set => SetValue(value); }
        public string UCPWarmMin { get => GetValue<string>(); set => SetValue(value); }


        /// <summary>
        /// Writes the seven current-protection values after Remote, in the same order that
        /// RestoreCommandEntry reads them.
        /// </summary>
        public override bool ApplyCommandEntry()
        {
            if (Parent?.InstrModel == null)
            {
                return false;
            }


            Parent.InstrModel.Remote();
            Parent.InstrModel.OCPEnabled = OCPEnabled;
            Parent.InstrModel.OCPLevel = OCPLevel;
            Parent.InstrModel.OCPDelay = OCPDelay;
            Parent.InstrModel.UCPEnabled = UCPEnabled;
            Parent.InstrModel.UCPLevel = UCPLevel;
            Parent.InstrModel.UCPDelay = UCPDelay;
            Parent.InstrModel.UCPWarm = UCPWarm;
            return true;
        }


        public override bool RestoreCommandEntry()
        {
            if (Parent?.InstrModel == null)
            {
                return false;
            }


            // The precision comes from currentPrec, and the range strings are copied unchanged.
            IPrec = Parent.InstrModel.currentPrec;

            OCPLevelMax = Parent.InstrModel.OCPLevelMax;
            OCPLevelMin = Parent.InstrModel.OCPLevelMin;

            OCPDelayMax = Parent.InstrModel.OCPDelayMax;
            OCPDelayMin = Parent.InstrModel.OCPDelayMin;

            UCPLevelMax = Parent.InstrModel.UCPLevelMax;
            UCPLevelMin = Parent.InstrModel.UCPLevelMin;

            UCPDelayMax = Parent.InstrModel.UCPDelayMax;
            UCPDelayMin = Parent.InstrModel.UCPDelayMin;

            UCPWarmMax = Parent.InstrModel.UCPWarmMax;
            UCPWarmMin = Parent.InstrModel.UCPWarmMin;


            OCPEnabled = Parent.InstrModel.OCPEnabled;
            OCPLevel = Parent.InstrModel.OCPLevel;
            OCPDelay = Parent.InstrModel.OCPDelay;

            UCPEnabled = Parent.InstrModel.UCPEnabled;
            UCPLevel = Parent.InstrModel.UCPLevel;
            UCPDelay = Parent.InstrModel.UCPDelay;
            UCPWarm = Parent.InstrModel.UCPWarm;

            return true;
        }

    }
    /// <summary>
    /// Holds only over-power settings, with the power precision and range strings, using the same
    /// restore and apply pattern.
    /// </summary>
    public class OPPViewModel : SettingsViewModelBase
    {

        public override DevExpress.Mvvm.IMessageBoxService MessageBoxService
        {
            get
            {
                return Parent.MessageBoxService;
            }
        }


        public OPPViewModel(ProtectViewModel parent)
        {
            this.Parent = parent;
            RestoreCommandEntry();
        }

        public bool OPPEnabled { get => GetValue<bool>(); set => SetValue(value); }

        public double OPPLevel { get => GetValue<double>(); set => SetValue(value); }
        public double OPPDelay { get => GetValue<double>(); set => SetValue(value); }

        public int PPrec { get => GetValue<int>(); set => SetValue(value); }


        public string OPPLevelMax { get => GetValue<string>(); set => SetValue(value); }
        public string OPPLevelMin { get => GetValue<string>(); set => SetValue(value); }

        public string OPPDelayMax { get => GetValue<string>(); set => SetValue(value); }
        public string OPPDelayMin { get => GetValue<string>(); set => SetValue(value); }

        public ProtectViewModel Parent { get; set; }


        public override bool ApplyCommandEntry()
        {
            if (Parent?.InstrModel == null)
            {
                return false;
            }

            Parent.InstrModel.Remote();
            Parent.InstrModel.OPPEnabled = OPPEnabled;
            Parent.InstrModel.OPPLevel = OPPLevel;
            Parent.InstrModel.OPPDelay = OPPDelay;

            return true;
        }
        public override bool RestoreCommandEntry()
        {
            if (Parent?.InstrModel == null)
            {
                return false;
            }

            // PPrec is taken from powerPrec before the ranges and values are read.
            PPrec = Parent.InstrModel.powerPrec;


            OPPLevelMax = Parent.InstrModel.OPPLevelMax;
            OPPLevelMin = Parent.InstrModel.OPPLevelMin;

            OPPDelayMax = Parent.InstrModel.OPPDelayMax;
            OPPDelayMin = Parent.InstrModel.OPPDelayMin;

            OPPEnabled = Parent.InstrModel.OPPEnabled;
            OPPLevel = Parent.InstrModel.OPPLevel;
            OPPDelay = Parent.InstrModel.OPPDelay;

            return true;
        }
    }

    /// <summary>
    /// Holds the foldback mode and its delay. Unlike the other groups it has no precision property,
    /// and only the delay has range strings.
    /// </summary>
    public class FBViewModel : SettingsViewModelBase
    {
        public override DevExpress.Mvvm.IMessageBoxService MessageBoxService
        {
            get
            {
                return Parent.MessageBoxService;
            }
        }


        public FBViewModel(ProtectViewModel parent)
        {
            this.Parent = parent;
            RestoreCommandEntry();
        }

        public FoldbackEnum Foldback { get => GetValue<FoldbackEnum>(); set => SetValue(value); }

        public double FoldbackDelay { get => GetValue<double>(); set => SetValue(value); }


        public string FoldbackDelayMax { get => GetValue<string>(); set => SetValue(value); }
        public string FoldbackDelayMin { get => GetValue<string>(); set => SetValue(value); }

        public ProtectViewModel Parent { get; set; }

        public override bool ApplyCommandEntry()
        {
            if (Parent?.InstrModel == null)
            {
                return false;
            }

            // Both values are written only after Remote, like every other group.
            Parent.InstrModel.Remote();
            Parent.InstrModel.Foldback = Foldback;
            Parent.InstrModel.FoldbackDelay = FoldbackDelay;
            return true;
        }
        public override bool RestoreCommandEntry()
        {
            if (Parent?.InstrModel == null)
            {
                return false;
            }
            FoldbackDelayMax = Parent.InstrModel.FoldbackDelayMax;
            FoldbackDelayMin = Parent.InstrModel.FoldbackDelayMin;

            Foldback = Parent.InstrModel.Foldback;
            FoldbackDelay = Parent.InstrModel.FoldbackDelay;
            return true;
        }
    }

    /// <summary>
    /// The root of the protection settings. It holds the attached instrument and the four groups,
    /// which all read the instrument through their Parent reference.
    /// </summary>
    public class ProtectViewModel : SettingsViewModelBase
    {
        public InstrModel InstrModel { get => GetValue<InstrModel>(); set => SetValue(value); }
        public InstrViewModel InstrViewModel { get => GetValue<InstrViewModel>(); set => SetValue(value); }

        public OVPViewModel OVP { get; set; }
        public OCPViewModel OCP { get; set; }
        public OPPViewModel OPP { get; set; }

        public FBViewModel FB { get; set; }

        #region constructor
        public ProtectViewModel()
        {
            // The groups are created before any instrument is set, so their constructor restores
            // fail quietly. Later calls pick up InstrModel through this instance.
            OVP = new OVPViewModel(this);
            OCP = new OCPViewModel(this);
            OPP = new OPPViewModel(this);
            FB = new FBViewModel(this);
        }
        /// <summary>
        /// A null argument clears InstrModel, after which every group's Restore and Apply return
        /// false. Otherwise every group is refilled from the new instrument.
        /// </summary>
        public void SetInstrModel(InstrViewModel instrViewModel)
        {
            this.InstrModel = instrViewModel?.instrModel;
            this.InstrViewModel = instrViewModel;
            RestoreCommandEntry();
        }
        #endregion constructor

        public override bool ApplyCommandEntry()
        {
            // &= does not short-circuit, so every group is applied even after a failure. For
            // example, if OVP returns false and the others return true, all four still write and
            // the result is false.
            bool ok = OVP.ApplyCommandEntry();
            ok &= OCP.ApplyCommandEntry();
            ok &= OPP.ApplyCommandEntry();
            ok &= FB.ApplyCommandEntry();
            return ok;
        }
        public override bool RestoreCommandEntry()
        {
            // Every group is restored regardless of earlier results. The result is true only when
            // all four succeed.
            bool ok = OVP.RestoreCommandEntry();
            ok &= OCP.RestoreCommandEntry();
            ok &= OPP.RestoreCommandEntry();
            ok &= FB.RestoreCommandEntry();
            return ok;
        }
    }
    /// <summary>
    /// Supplies the Apply and Restore commands, a message box service, and messenger-driven
    /// re-reads. Subclasses override the two entry methods that do the actual work.
    /// </summary>
    public class SettingsViewModelBase : ViewModelBase
    {
        public virtual DevExpress.Mvvm.IMessageBoxService MessageBoxService
        {
            get
            {
                // Resolves the service registered under the key "DXMessageBoxService".
                // GetRequiredService throws when no such service is found.
                return this.GetRequiredService<DevExpress.Mvvm.IMessageBoxService>("DXMessageBoxService");
            }
        }

        public SettingsViewModelBase()
        {
            // Each command's can-execute check reads a flag, and both flags are set to true right
            // after.
            ApplyCommand = new DelegateCommand(Apply, () => CanExecuteApplyCommand);
            RestoreCommand = new DelegateCommand(Restore, () => CanExecuteRestoreCommand);
            CanExecuteApplyCommand = true;
            CanExecuteRestoreCommand = true;
            Messenger.Default.Register<ZENRORIX.Utils.SimpleMessage>(this, OnMessage);
        }
        protected void OnMessage(ZENRORIX.Utils.SimpleMessage message)
        {
            // Only Offline and OnSystemRecall messages trigger a re-read; all other message types
            // are ignored.
            if (message.tokenType == ZENRORIX.Enums.MessageTypeEnum.Offline || message.tokenType == MessageTypeEnum.OnSystemRecall )
            {
                OnRestore();
            }
        }
        /// <summary>
        /// Exceptions are swallowed so that a failed re-read started by a message does not
        /// propagate back into the messenger's caller.
        /// </summary>
        protected virtual void OnRestore()
        {
            try
            {
                this.RestoreCommandEntry();
            }
            catch (Exception)
            {

            }
        }
        public ICommand ApplyCommand { get; private set; }

        public bool CanExecuteApplyCommand
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public ICommand RestoreCommand { get; private set; }

        public bool CanExecuteRestoreCommand
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public void Apply()
        {
            try
            {
                // Disables the command while writing. It is re-enabled after ApplyCommandEntry
                // returns, or in the catch if that call throws.
                CanExecuteApplyCommand = false;
                var isok = this.ApplyCommandEntry();
                CanExecuteApplyCommand = true;
                // FindResource throws for a missing key. Such a failure lands in the catch and is
                // shown as an error even though the settings were already written.
                var converter = System.Windows.Application.Current.FindResource("Lang_Converter") as XLanguageConvert;
                var result = System.Windows.Application.Current.FindResource("Lang_ApplyOK");
                // A false result shows nothing; only success is reported to the user.
                if (isok)
                {
                    MessageBoxService.ShowMessage("" + converter?.Convert(result, null, null, null), "Message", DevExpress.Mvvm.MessageButton.OK, DevExpress.Mvvm.MessageIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBoxService.ShowMessage("" + (ex.Message ?? ""), "Error", DevExpress.Mvvm.MessageButton.OK, DevExpress.Mvvm.MessageIcon.Error);
                ZENRORIX.Models.Logger.LogWarn("Exception:" + ex.Message);
                CanExecuteApplyCommand = true;
            }
        }

        /// <summary>
        /// Works like Apply with the restore flag and the "Lang_RestoreOK" text. A false result
        /// from RestoreCommandEntry, such as when no instrument is attached, shows no message.
        /// </summary>
        public void Restore()
        {
            try
            {
                CanExecuteRestoreCommand = false;
                var isok = this.RestoreCommandEntry();
                CanExecuteRestoreCommand = true;
                var converter = System.Windows.Application.Current.FindResource("Lang_Converter") as XLanguageConvert;

                var result = System.Windows.Application.Current.FindResource("Lang_RestoreOK");
                if (isok)
                {
                    MessageBoxService.ShowMessage("" + converter?.Convert(result, null, null, null), "Message", DevExpress.Mvvm.MessageButton.OK, DevExpress.Mvvm.MessageIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBoxService.ShowMessage("" + (ex.Message ?? ""), "Error", DevExpress.Mvvm.MessageButton.OK, DevExpress.Mvvm.MessageIcon.Error);

                ZENRORIX.Models.Logger.LogWarn("Exception:" + ex.Message);
                CanExecuteRestoreCommand = true;
            }
        }

        /// <summary>
        /// The base versions report failure, so an instance that does not override them never shows
        /// the success message.
        /// </summary>
        public virtual bool ApplyCommandEntry() { return false; }
        public virtual bool RestoreCommandEntry() { return false; }
    }
}
