/*
 * Holds an editable copy of a channel's output settings and their limits, and moves them to and
 * from an InstrModel. SetInstrModel attaches a channel and its model, then immediately calls
 * RestoreCommandEntry, which reads the current values and limit strings from the model into these
 * properties for the bindings. ApplyCommandEntry writes the edited values back after calling
 * Remote on the model. Both entry points return false and touch nothing when no model is attached,
 * so the properties keep whatever they last held.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using ZENRORIX.Enums;
using ZENRORIX.Models;
using System;

namespace RentaVex.ViewModels
{
    public class OutputViewModel:SettingsViewModelBase
    {
        /// <summary>
        /// Channel view model last passed to SetInstrModel; may be null.
        /// </summary>
        public InstrViewModel InstrViewModel { get => GetValue<InstrViewModel>(); set => SetValue(value);}

        /// <summary>
        /// Model that ApplyCommandEntry writes to and RestoreCommandEntry reads from; while it is
        /// null both return false.
        /// </summary>
        public InstrModel InstrModel { get => GetValue<InstrModel>();  set => SetValue(value);}

        public Double OutputOnDelay { get => GetValue<Double>(); set => SetValue(value); }
        public Double OutputOffDelay { get => GetValue<Double>(); set => SetValue(value); }
        public InhibitModeEnum InhibitMode { get => GetValue<InhibitModeEnum>(); set => SetValue(value); }
        public bool OutputTimerState { get => GetValue<bool>(); set => SetValue(value); }
        public Double OutputTimerData { get => GetValue<Double>(); set => SetValue(value); }
        public Double OutputTimerDelay { get => GetValue<Double>(); set => SetValue(value); }
        public bool SenseState { get => GetValue<bool>(); set => SetValue(value); }
        public InhibitPolarityEnum InhibitPolarity { get => GetValue<InhibitPolarityEnum>(); set => SetValue(value); }

        public Double VoltageSlewPositive { get => GetValue<Double>(); set => SetValue(value); }
        public Double VoltageSlewNegative { get => GetValue<Double>(); set => SetValue(value); }
        public Double CurrentSlewPositive { get => GetValue<Double>(); set => SetValue(value); }
        public Double CurrentSlewNegative { get => GetValue<Double>(); set => SetValue(value); }
        public Double Power { get => GetValue<Double>(); set => SetValue(value); }
        public Double Resistance { get => GetValue<Double>(); set => SetValue(value); }
        /// <summary>
        /// Selects which slew pair ApplyCommandEntry sends: the voltage slews for CV, the current
        /// slews for every other mode.
        /// </summary>
        public SourceFunctionEnum Mode { get => GetValue<SourceFunctionEnum>(); set => SetValue(value); }

        public override Boolean ApplyCommandEntry()
        {
            if (this.InstrModel == null)
            {
                return false;
            }
            // Remote runs once on the model, ahead of every assignment below.
            InstrModel.Remote();
            // Mode is written first; Power and Resistance are sent whatever the mode is.
            InstrModel.FunctionMode = this.Mode;
            InstrModel.Power = this.Power;
            InstrModel.Resistance = this.Resistance;
            // Only one slew pair is sent; the other pair keeps the value already in the model, and
            // the edited copy here is not written. For example, with Mode CV a changed
            // CurrentSlewPositive stays only in this view model.
            if (this.Mode == SourceFunctionEnum.CV)
            {
                InstrModel.VoltageSlewNegative = this.VoltageSlewNegative;
                InstrModel.VoltageSlewPositive = this.VoltageSlewPositive;
            }
            else
            {
                InstrModel.CurrentSlewNegative = this.CurrentSlewNegative;
                InstrModel.CurrentSlewPositive = this.CurrentSlewPositive;
            }
            InstrModel.OutputOnDelay = this.OutputOnDelay;
            InstrModel.OutputOffDelay = this.OutputOffDelay;
            InstrModel.OutputTimerState = this.OutputTimerState;
            InstrModel.OutputTimerData = this.OutputTimerData;
            InstrModel.SenseState = this.SenseState;
            InstrModel.InhibitMode = this.InhibitMode;
            InstrModel.InhibitPolarity = this.InhibitPolarity;
            return true;
        }
        /// <summary>
        /// Copies limits first, then values, so the limit properties are set before the values they
        /// apply to.
        /// </summary>
        public override Boolean RestoreCommandEntry()
        {
            if (InstrModel == null)
            {
                return false;
            }
            // PowerPrec is the only integer limit; every other limit is taken from the model as a
            // string.
            this.PowerPrec = InstrModel.powerPrec;
            this.PowerMax = InstrModel.MaxPow;
            this.PowerMin = InstrModel.MinPow;
            this.ResMin = InstrModel.ResMin;
            this.ResMax = InstrModel.ResMax;
            this.VRiseMax = InstrModel.VRiseMax;
            this.VRiseMin = InstrModel.VRiseMin;
            this.VFallMax = InstrModel.VFallMax;
            this.VFallMin = InstrModel.VFallMin;
            this.IRiseMax = InstrModel.IRiseMax;
            this.IRiseMin = InstrModel.IRiseMin;
            this.IFallMax = InstrModel.IFallMax;
            this.IFallMin = InstrModel.IFallMin;
            this.ONDelayMax = InstrModel.ONDelayMax;
            this.ONDelayMin = InstrModel.ONDelayMin;
            this.OFFDelayMax = InstrModel.OFFDelayMax;
            this.OFFDelayMin = InstrModel.OFFDelayMin;
            this.OutputTimerDataMax = InstrModel.OutputTimerDataMax;
            this.OutputTimerDataMin = InstrModel.OutputTimerDataMin;
            // Values are read back unconditionally, both slew pairs included, whereas
            // ApplyCommandEntry writes only the pair for the current mode.
            this.Mode = InstrModel.FunctionMode;
            this.Power = InstrModel.Power ;
            this.Resistance = InstrModel.Resistance ;
            this.VoltageSlewNegative = InstrModel.VoltageSlewNegative;
            this.VoltageSlewPositive=InstrModel.VoltageSlewPositive ;
            this.CurrentSlewNegative = InstrModel.CurrentSlewNegative ;
            this.CurrentSlewPositive=InstrModel.CurrentSlewPositive ;
            this.OutputOnDelay = InstrModel.OutputOnDelay ;
            this.OutputOffDelay=InstrModel.OutputOffDelay ;
            this.OutputTimerState=InstrModel.OutputTimerState ;
            this.OutputTimerData=InstrModel.OutputTimerData ;
            this.SenseState=InstrModel.SenseState ;
            this.InhibitMode=InstrModel.InhibitMode ;
            this.InhibitPolarity=InstrModel.InhibitPolarity ;
            return true;
        }
        public OutputViewModel() : base() {}

        /// <summary>
        /// A null argument clears both references; the restore then returns false and the displayed
        /// values stay as they were.
        /// </summary>
        public void SetInstrModel(InstrViewModel a)
        {
            this.InstrViewModel=a;
            this.InstrModel = a?.instrModel;
            RestoreCommandEntry();
        }

        //Applicable parameters
        public int PowerPrec { get => GetValue<int>(); set => SetValue(value); }

        /// <summary>
        /// These limits are filled by RestoreCommandEntry; ApplyCommandEntry never writes them back
        /// to the model.
        /// </summary>
        public String PowerMax { get => GetValue<String>(); set => SetValue(value); }
        public String PowerMin { get => GetValue<String>(); set => SetValue(value); }
        public String ResMin { get => GetValue<String>(); set => SetValue(value); }
        public String ResMax { get => GetValue<String>(); set => SetValue(value); }
        public String VRiseMax { get => GetValue<String>(); set => SetValue(value); }
        public String VRiseMin { get => GetValue<String>(); set => SetValue(value); }
        public String VFallMax { get => GetValue<String>(); set => SetValue(value); }
        public String VFallMin { get => GetValue<String>(); set => SetValue(value); }
        public String IRiseMax { get => GetValue<String>(); set => SetValue(value); }
        public String IRiseMin { get => GetValue<String>(); set => SetValue(value); }
        public String IFallMax { get => GetValue<String>(); set => SetValue(value); }
        public String IFallMin { get => GetValue<String>(); set => SetValue(value); }

        public String ONDelayMax { get => GetValue<String>(); set => SetValue(value); }
        public String ONDelayMin { get => GetValue<String>(); set => SetValue(value); }
        public String OFFDelayMax { get => GetValue<String>(); set => SetValue(value); }
        public String OFFDelayMin { get => GetValue<String>(); set => SetValue(value); }
        public String OutputTimerDataMax { get => GetValue<String>(); set => SetValue(value); }
        public String OutputTimerDataMin { get => GetValue<String>(); set => SetValue(value); }

        public bool WatchDogState { get => GetValue<bool>(); set => SetValue(value); }
        public Double WatchDogDelay { get => GetValue<Double>(); set => SetValue(value); }
        public String WatchDogDelayMax { get => GetValue<String>(); set => SetValue(value); }
        public String WatchDogDelayMin { get => GetValue<String>(); set => SetValue(value); }
    }
}
