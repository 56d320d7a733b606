/*
 * Edits a channel's system settings and runs the instrument's save, recall and reset operations.
 * The settings cover trigger source and direction, power-on mode, beeper, bleeder, parallel
 * grouping, link and channel. SetInstrModel attaches a channel and loads its values through
 * RestoreCommandEntry, and ApplyCommandEntry sends them back after calling Remote. The commands
 * call the model directly and report success, or the exception message, in a message box, logging
 * any failure as a warning. Recall and Reset afterwards call GetSettings on the InstrViewModel, so
 * the channel re-reads its settings from the instrument.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using ZENRORIX.Enums;
using ZENRORIX.Models;
using System;

namespace RentaVex.ViewModels
{
    public class SystemViewModel : SettingsViewModelBase
    {
        public InstrViewModel InstrViewModel { get => GetValue<InstrViewModel>(); set => SetValue(value); }

        public InstrModel InstrModel { get => GetValue<InstrModel>(); set => SetValue(value); }

        public PowerOnModeEnum PowerOnMode { get => GetValue<PowerOnModeEnum>(); set => SetValue(value); }
        public bool BeeperState { get => GetValue<bool>(); set => SetValue(value); }
        public TriggerSourceEnum Source { get => GetValue<TriggerSourceEnum>(); set => SetValue(value); }
        public TriggerExternalDirectionEnum Direction { get => GetValue<TriggerExternalDirectionEnum>(); set => SetValue(value); }
        public bool BleederState { get => GetValue<bool>(); set => SetValue(value); }
        public ParallelRoleEnum ParallelRole { get => GetValue<ParallelRoleEnum>(); set => SetValue(value); }
        public ParallelGroupEnum ParallelGroup { get => GetValue<ParallelGroupEnum>(); set => SetValue(value); }
        public int ParallelNumber { get => GetValue<int>(); set => SetValue(value); }
        public bool LinkState { get => GetValue<bool>(); set => SetValue(value); }
        public LinkModeEnum LinkMode { get => GetValue<LinkModeEnum>(); set => SetValue(value); }
        public Double LinkRefer { get => GetValue<Double>(); set => SetValue(value); }
        /// <summary>
        /// LinkRefer limits arrive as strings from the model and are never sent back by
        /// ApplyCommandEntry.
        /// </summary>
        public String LinkReferMin { get => GetValue<String>(); set => SetValue(value); }
        public String LinkReferMax { get => GetValue<String>(); set => SetValue(value); }
        public int Channel { get => GetValue<int>(); set => SetValue(value); }

        /// <summary>
        /// Returns false with nothing sent when no model is attached.
        /// </summary>
        public override Boolean ApplyCommandEntry()
        {
            if (InstrModel == null)
            {
                return false;
            }
            // Remote runs once, before any setting is assigned.
            InstrModel.Remote();

            InstrModel.TriggerSource = Source;
            InstrModel.TriggerDirection = Direction;
            InstrModel.PowerOnMode = PowerOnMode;
            InstrModel.BeeperState = BeeperState;
            InstrModel.BleederState = BleederState;


            // The parallel number, group and role are written in that order, followed by the link
            // settings and Channel.
            InstrModel.ParallelNumber = ParallelNumber;
            InstrModel.ParallelGroup = ParallelGroup;
            InstrModel.ParallelRole = ParallelRole;
            InstrModel.LinkState = LinkState;
            InstrModel.LinkMode = LinkMode;
            InstrModel.LinkRefer = LinkRefer;
            InstrModel.Channel = Channel;

            return true;
        }
        public override Boolean RestoreCommandEntry()
        {
            if (InstrModel == null)
            {
                return false;
            }
            // Limits are copied first, then the values.
            LinkReferMax = InstrModel.LinkReferMax;
            LinkReferMin = InstrModel.LinkReferMin;
            Source = InstrModel.TriggerSource;
            Direction = InstrModel.TriggerDirection;
            BeeperState = InstrModel.BeeperState;
            BleederState=InstrModel.BleederState;
            PowerOnMode = InstrModel.PowerOnMode;
            ParallelNumber=InstrModel.ParallelNumber;
            ParallelGroup = InstrModel.ParallelGroup;
            ParallelRole = InstrModel.ParallelRole;
            LinkState=InstrModel.LinkState;
            LinkMode=InstrModel.LinkMode;
            LinkRefer=InstrModel.LinkRefer ;
            Channel=InstrModel.Channel ;
            return true;
        }

        #region Commands
        [Command]
        public void Save(int memUnit)
        {
            // Exceptions from Remote or Save are caught here and turned into an error box and a
            // warning log rather than propagating to the command caller.
            try
            {
                InstrModel.Remote();
                InstrModel.Save(memUnit);
                MessageBoxService.ShowMessage("Save complete!", "Message", MessageButton.OK);
            }
            catch (Exception ex)
            {
                // Prefixing an empty string to the coalesced message keeps the box text a non-null
                // string.
                MessageBoxService.ShowMessage("" + (ex.Message ?? ""), "Error", MessageButton.OK, MessageIcon.Error);
                Logger.LogWarn("Exception:" + ex.Message);
            }
        }
        [Command]
        public void Recall(int memUnit)
        {
            try
            {
                InstrModel.Remote();
                InstrModel.Recall(memUnit);
                // Refreshes the channel's settings through GetSettings before the success message
                // is shown.
                this.InstrViewModel.GetSettings();
                MessageBoxService.ShowMessage("Recall complete!", "Message", MessageButton.OK);

            }
            catch (Exception ex)
            {
                MessageBoxService.ShowMessage("" + (ex.Message ?? ""), "Error", MessageButton.OK, MessageIcon.Error);
                Logger.LogWarn("Exception:" + ex.Message);
            }
        }

        [Command]
        public void Reset()
        {
            // Reset is allowed only on a connected channel whose output is off, and only after the
            // user answers OK; any other answer returns with nothing sent.
            if (!this.InstrViewModel.Connected || this.InstrViewModel.Outputed ) return;
            if(MessageBoxService.ShowMessage("To Reset Machine, Confirm?", "Message" ,MessageButton.OKCancel)!= MessageResult.OK)
            {
                return;
            }
            try
            {
                InstrModel.Remote();
                InstrModel.Reset();
                this.InstrViewModel.GetSettings();
                MessageBoxService.ShowMessage("Reset complete!", "Message" , MessageButton.OK);

            }
            catch (Exception ex)
            {
                MessageBoxService.ShowMessage("" + (ex.Message ?? ""), "Error", MessageButton.OK, MessageIcon.Error);
                Logger.LogWarn("Exception:" + ex.Message);
            }

            
        }
        #endregion
        public SystemViewModel() : base() { }

        public void SetInstrModel(InstrViewModel a)
        {
            // The model is assigned before the channel; when a is null the restore returns false
            // and the shown values stay in place.
            this.InstrModel = a?.instrModel;
            this.InstrViewModel = a;
            RestoreCommandEntry();
        }
    }
}
