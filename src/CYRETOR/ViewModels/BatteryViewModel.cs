/*
 * Holds one instrument's battery charge and cutoff settings as bindable properties, and copies
 * them between these properties and an InstrModel. SetInstrModel attaches an InstrViewModel, takes
 * its instrModel, and restores at once, so the properties show that model's current values.
 * RestoreCommandEntry copies the Max/Min limit strings and the eight setting values in from the
 * model. ApplyCommandEntry writes only the eight setting values back and leaves the limits as they
 * are. While no model is attached, both return false and change nothing.
 */
using ZENRORIX.Models;
using RentaVex.ViewModels;

namespace CYRETOR.ViewModels
{
    public class BatteryViewModel : SettingsViewModelBase
    {
        public InstrViewModel InstrViewModel { get => GetValue<InstrViewModel>(); set => SetValue(value); }

        /// <summary>
        /// Taken from InstrViewModel.instrModel by SetInstrModel, which keeps the two in step;
        /// setting it directly skips the restore.
        /// </summary>
        public InstrModel InstrModel { get => GetValue<InstrModel>(); set => SetValue(value); }
        /// <summary>
        /// 设置模块 
        /// </summary>
        /// <param name="b"></param>
        public void SetInstrModel(InstrViewModel b)
        {
            // If b is null, both properties become null and the restore below returns false, so
            // the displayed values keep whatever they held before.
            InstrModel = b?.instrModel;
            InstrViewModel = b;
            // Restoring right after the assignment loads the newly attached model's values into
            // the bindings; the returned bool is ignored here.
            RestoreCommandEntry();
        }
        public override bool ApplyCommandEntry()
        {
            // With no model there is nowhere to write, so the edits stay only in this view model.
            if (InstrModel is null)
            {
                return false;
            }
            // Only the editable values go back to the model; the Max/Min strings are never
            // written, so the model's limits stay unchanged whatever the user entered.
            InstrModel.BatteryChargeVoltage = BatteryChargeVoltage;
            InstrModel.BatteryChargeCurrent = BatteryChargeCurrent;
            InstrModel.BatteryCircleVoltage = BatteryCircleVoltage;
            InstrModel.BatteryCircle = BatteryCircle;
            InstrModel.BatteryStopVoltage = BatteryStopVoltage;
            InstrModel.BatteryStopCurrent = BatteryStopCurrent;
            InstrModel.BatteryStopTime = BatteryStopTime;
            InstrModel.BatteryStopCapacity = BatteryStopCapacity;

            return true;
        }

        public override bool RestoreCommandEntry()
        {
            if (InstrModel is null)
            {
                return false;
            }
            // Limits are loaded first and then the values; the limits stay strings exactly as the
            // model holds them, with no parsing or range check here.
            BatteryChargeVoltageMax = InstrModel.BatteryChargeVoltageMax;
            BatteryChargeVoltageMin = InstrModel.BatteryChargeVoltageMin;
            BatteryChargeCurrentMax = InstrModel.BatteryChargeCurrentMax;
            BatteryChargeCurrentMin = InstrModel.BatteryChargeCurrentMin;
            BatteryCircleVoltageMax = InstrModel.BatteryCircleVoltageMax;
            BatteryCircleVoltageMin = InstrModel.BatteryCircleVoltageMin;
            BatteryStopVoltageMax = InstrModel.BatteryStopVoltageMax;
            BatteryStopVoltageMin = InstrModel.BatteryStopVoltageMin;
            BatteryStopCurrentMax = InstrModel.BatteryStopCurrentMax;
            BatteryStopCurrentMin = InstrModel.BatteryStopCurrentMin;
            BatteryStopTimeMax = InstrModel.BatteryStopTimeMax;
            BatteryStopTimeMin = InstrModel.BatteryStopTimeMin;
            BatteryStopCapacityMax = InstrModel.BatteryStopCapacityMax;
            BatteryStopCapacityMin = InstrModel.BatteryStopCapacityMin;

            // The model's values are copied as they are, without being clamped to the Max/Min just
            // loaded, so an out-of-range stored value shows unchanged.
            BatteryChargeVoltage = InstrModel.BatteryChargeVoltage;
            BatteryChargeCurrent = InstrModel.BatteryChargeCurrent;
            BatteryCircleVoltage = InstrModel.BatteryCircleVoltage;
            BatteryCircle = InstrModel.BatteryCircle;
            BatteryStopVoltage = InstrModel.BatteryStopVoltage;
            BatteryStopCurrent = InstrModel.BatteryStopCurrent;
            BatteryStopTime = InstrModel.BatteryStopTime;
            BatteryStopCapacity = InstrModel.BatteryStopCapacity;

            return true;
        }

        #region 參數定義

        /// <summary>
        /// 充电电压恒压
        /// </summary>
        public double BatteryChargeVoltage { get => GetValue<double>(); set => SetValue(value); }
/// <summary>
/// 充电电流恒流
/// </summary>
public double BatteryChargeCurrent { get => GetValue<double>(); set => SetValue(value); }
/// <summary>
/// 充满循环电压
/// </summary>
public double BatteryCircleVoltage { get => GetValue<double>(); set => SetValue(value); }
/// <summary>
/// 充满自动循环
/// </summary>
public bool BatteryCircle { get => GetValue<bool>(); set => SetValue(value); }
/// <summary>
/// 截至电压恒流电压
/// </summary>
public double BatteryStopVoltage { get => GetValue<double>(); set => SetValue(value); }
/// <summary>
/// 截至电流恒流电流
/// </summary>
public double BatteryStopCurrent { get => GetValue<double>(); set => SetValue(value); }
/// <summary>
/// 截至时间
/// </summary>
public int BatteryStopTime { get => GetValue<int>(); set => SetValue(value); }
/// <summary>
/// 截至容量
/// </summary>
public double BatteryStopCapacity { get => GetValue<double>(); set => SetValue(value); }
/// <summary>
/// 充电电压恒压最大值
/// </summary>
public string BatteryChargeVoltageMax { get => GetValue<string>(); set => SetValue(value); }
/// <summary>
/// 充电电压恒压最小值
/// </summary>
public string BatteryChargeVoltageMin { get => GetValue<string>(); set => SetValue(value); }
/// <summary>
/// 充电电流恒流最大值
/// </summary>
public string BatteryChargeCurrentMax { get => GetValue<string>(); set => SetValue(value); }
/// <summary>
/// 充电电流恒流最小值
/// </summary>
public string BatteryChargeCurrentMin { get => GetValue<string>(); set => SetValue(value); }
/// <summary>
/// 充满循环电压最大值
/// </summary>
public string BatteryCircleVoltageMax { get => GetValue<string>(); set => SetValue(value); }
/// <summary>
/// 充满循环电压最小值
/// </summary>
public string BatteryCircleVoltageMin { get => GetValue<string>(); set => SetValue(value); }
/// <summary>
/// 截止电压恒压最大值
/// </summary>
public string BatteryStopVoltageMax { get => GetValue<string>(); set => SetValue(value); }
/// <summary>
/// 截止电压恒压最小值
/// </summary>
public string BatteryStopVoltageMin { get => GetValue<string>(); set => SetValue(value); }
/// <summary>
/// 截止电流恒流最大值
/// </summary>
public string BatteryStopCurrentMax { get => GetValue<string>(); set => SetValue(value); }
/// <summary>
/// 截止电流恒流最小值
/// </summary>
public string BatteryStopCurrentMin { get => GetValue<string>(); set => SetValue(value); }
/// <summary>
/// 截止时间最大值
/// </summary>
public string BatteryStopTimeMax { get => GetValue<string>(); set => SetValue(value); }
/// <summary>
/// 截止时间最小值
/// </summary>
public string BatteryStopTimeMin { get => GetValue<string>(); set => SetValue(value); }
/// <summary>
/// 截止容量最大值
/// </summary>
public string BatteryStopCapacityMax { get => GetValue<string>(); set => SetValue(value); }
/// <summary>
/// 截止容量最小值
/// </summary>
public string BatteryStopCapacityMin { get => GetValue<string>(); set => SetValue(value); }
        #endregion
    }
}
