/*
 * Wraps one InstrModel for a DevExpress MVVM WPF view. The constructor picks a simulated or real
 * model, builds the display name, and creates the per-area child view models (output, protect,
 * system, list, home, battery), handing each this instance through SetInstrModel. Instrument
 * settings pass straight through to instrModel, while bindable state lives in the ViewModelBase
 * property bag through GetValue and SetValue. TryInitial opens the session once and then has each
 * child restore its settings; Dispose returns the instrument to local, closes the session and
 * raises closEvent. Many accessors catch instrument exceptions and return a fallback value instead
 * of throwing.
 */
using System;
using System.IO;
using System.Windows;

using RentaVex.Language;

using Ivi.Visa;

using ZENRORIX.Models;

using ZENRORIX;

using DevExpress.Mvvm;
using System.Windows.Threading;

using CYRETOR.ViewModels;

using CYRETOR.Models;

using RentaVex.Views;

using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using RentaVex.ViewModels;
using System.Security.Policy;
namespace RentaVex.ViewModels
{
    public class InstrViewModel : ViewModelBase
    {
        /// <summary>
        /// Main view model passed to the constructor; the same instance is also assigned to
        /// HomeViewModel.mainmodel.
        /// </summary>
        private MainViewModel m_main;
        public static int g_id;
        /// <summary>
        /// Plain public fields, not kept in the property bag, so changing them raises no change
        /// notification.
        /// </summary>
        public DateTime outputdt;
        public int outputtick;

        public DateTime lastsample;
        public double interval;
        public StreamWriter sw;
        public int recordct;

        public bool bdelay;
        public int bfirst;

        //list status
        public DateTime listdt;
        public ListStatus liststs;
        public double listonetime;

        /// <summary>
        /// Set by the constructor to "Simulate" for simulated models, otherwise to the name of the
        /// model's InterfaceType.
        /// </summary>
        public string ConnectName
        {
            get { return GetValue<string>("ConnectName"); }
            set { SetValue(value, "ConnectName"); }
        }

        /// <summary>
        /// Editable baud rate text, seeded from Baudrate in the constructor only when the interface
        /// is serial.
        /// </summary>
        public string BaudrateSet
        {
            get { return GetValue<string>("BaudrateSet"); }
            set { SetValue(value, "BaudrateSet"); }
        }
        /// <summary>
        /// Set to true only by the constructor, and only for a Serial interface; nothing in this
        /// class resets it.
        /// </summary>
        public bool bSerial
        {
            get { return GetValue<bool>("bSerial"); }
            set { SetValue(value, "bSerial"); }
        }

        public string Name
        {
            get { return GetValue<string>("Name"); }
            set { SetValue(value, "Name"); }
        }
        /// <summary>
        /// These read-only properties read instrModel on every get and raise no change notification
        /// of their own.
        /// </summary>
        public string Model
        {
            get { return instrModel.Model; }
        }
        public string Vendor
        {
            get { return instrModel.Vendor; }
        }
        public string Rsrc
        {
            get { return instrModel.Rsrc; }
        }
        /// <summary>
        /// Returns the same value as Model.
        /// </summary>
        public string Identifier
        {
            get { return instrModel.Model; }
        }
        public string Baudrate
        {
            // The null-conditional access gives an empty string when instrModel is null, because
            // string.Format renders a null argument as empty.
            get { return string.Format("{0}", instrModel?.Baudrate); }
        }
        public string SerialNumber
        {
            get { return instrModel.SerialNumber; }
        }

        public string FirmwareRevision
        {
            get { return instrModel.FirmwareRevision; }
        }
        public string MaxVolt
        { get { return instrModel.MaxVolt; } }
        public string MinVolt
        { get { return instrModel.MinVolt; } }
        public string MaxCurr
        { get { return instrModel.MaxCurr; } }
        public string MinCurr
        { get { return instrModel.MinCurr; } }
        public string MaxPow
        { get { return instrModel.MaxPow; } }
        public string MinPow
        { get { return instrModel.MinPow; } }

        /// <summary>
        /// String form of the constructor's numeric id, which is also the suffix of Name.
        /// </summary>
        public string id
        {
            get { return GetValue<string>("id"); }
            set { SetValue(value, "id"); }
        }
        public bool Connected
        {
            get { return GetValue<bool>("Connected"); }
            set { SetValue(value, "Connected"); }
        }
        public bool Outputed
        {
            get { return GetValue<bool>("Outputed"); }
            set { SetValue(value, "Outputed"); }
        }
        public bool ListState
        {
            get { return GetValue<bool>("ListState"); }
            set { SetValue(value, "ListState"); }

        }
        public bool BatteryState
        {
            get { return GetValue<bool>("BatteryState"); }
            set { SetValue(value, "BatteryState"); }
        }

        /// <summary>
        /// The value lives on the model, not in the property bag; the setter writes the model
        /// first, then calls SetValue so bound views are notified. Cache and FastSample follow the
        /// same pattern.
        /// </summary>
        public bool QueryInstrStatus
        {
            get
            {
                return InstrumentModel.QueryInstrStatus;
            }
            set
            {
                InstrumentModel.QueryInstrStatus = value;
                SetValue(value, "QueryInstrStatus");
            }
        }
        public bool Cache
        {
            get
            {
                return InstrumentModel.Cache;
            }
            set
            {
                InstrumentModel.Cache = value;
                SetValue(value, "Cache");
            }
        }

        public bool FastSample
        {
            get
            {
                return InstrumentModel.FastSample;
            }
            set
            {
                InstrumentModel.FastSample = value;
                SetValue(value, "FastSample");
            }
        }


        /// <summary>
        /// Initialize, GetRange and GetSettings run only while the model is not yet initialised; a
        /// later call just sets Connected to true. Any exception in these steps closes the session,
        /// sets Connected to false and returns false.
        /// </summary>
        public bool TryInitial()
        {
            try
            {
                if (!instrModel.Initialized)
                {
                    instrModel.Initialize(0);
                    instrModel.GetRange();

                    GetSettings();
                }
                Connected = true;
            }
            catch
            {
                instrModel.Close();
                Connected = false;
            }
            return Connected;
        }
        /// <summary>
        /// Has each child view model reload its values, starting with the home view. TryInitial
        /// calls this after the ranges have been read.
        /// </summary>
        public void GetSettings()
        {
            HomeViewModel.Restore();
            OutputViewModel.RestoreCommandEntry();
            SystemViewModel.RestoreCommandEntry();
            ProtectViewModel.RestoreCommandEntry();
            ListViewModel.RestoreCommandEntry();
            BatteryViewModel.RestoreCommandEntry();
        }
        /// <summary>
        /// Unlike TryInitial, this always reinitialises and closes any open session first. It does
        /// not read ranges, restore settings or change Connected.
        /// </summary>
        public bool TryReconnect()
        {
            bool conn = false;
            try
            {
                if (instrModel.Session != null)
                {
                    instrModel.Close();
                }
                instrModel.Initialize(0);
                conn = true;
            }
            catch
            {
                instrModel.Close();
                conn = false;
            }
            return conn;
        }
        /// <summary>
        /// The local switch and the close are wrapped separately, so a failure in the first still
        /// lets the session close. Connected is cleared and closEvent is raised with false even
        /// when no session exists.
        /// </summary>
        public void Dispose()
        {
            if (instrModel.Session != null)
            {
                try
                {
                    instrModel.Local();
                }
                catch
                {
                }
                try
                {
                    instrModel.Close();
                }
                catch
                {
                }
            }
            Connected = false;
            closEvent?.Invoke(this, false);
        }
        /// <summary>
        /// Raised only by Dispose, always with false as the argument.
        /// </summary>
        public event EventHandler<bool> closEvent;
        public InstrModel InstrumentModel
        {
            get { return instrModel; }
        }

        /// <summary>
        /// Returns 1 when output is on, 0 when it is off and -1 when the read throws. On failure ex
        /// holds the exception message; otherwise it is null.
        /// </summary>
        public int OutputEnable(out string ex)
        {
            ex = null;
            try
            {
                return instrModel.OutputEnabled ? 1 : 0;
            }
            catch (Exception ex1)
            {
                ex = ex1.Message;
                return -1;
            }
        }

        public int StatusOperation
        {
            get
            {
                return instrModel.StatusOperation;
            }
        }

        /// <summary>
        /// A failed read returns 0.0 instead of throwing. The setter notifies only if the write to
        /// the model did not throw. CurrentSet behaves the same way.
        /// </summary>
        public double VoltageSet
        {
            get
            {
                try
                {
                    return instrModel.VoltageSet;
                }
                catch
                {
                    return 0.0;
                }
            }
            set
            {
                instrModel.VoltageSet = value;
                SetValue(value, "VoltageSet");
            }
        }
        public double CurrentSet
        {
            get
            {
                try
                {
                    return instrModel.CurrentSet;
                }
                catch
                {
                    return 0.0;
                }
            }
            set
            {
                instrModel.CurrentSet = value;
                SetValue(value, "CurrentSet");
            }
        }
        /// <summary>
        /// Maps to instrModel.Power. Unlike VoltageSet and CurrentSet, read errors are not caught
        /// here.
        /// </summary>
        public double PowerSet
        {
            get
            {
                return instrModel.Power;
            }
            set
            {
                instrModel.Power = value;
                SetValue(value, "PowerSet");
            }
        }
        public double Resistance
        {
            get
            {
                return instrModel.Resistance;
            }
            set
            {
                instrModel.Resistance = value;
                SetValue(value, "Resistance");
            }
        }
        public string showText
        {
            get
            {
                return GetValue<string>("showText");
            }
            set
            {
                SetValue(value, "showText");
            }
        }

        /// <summary>
        /// Held in the property bag. The constructor always assigns a non-null model before the
        /// other properties are used.
        /// </summary>
        public ZENRORIX.Models.InstrModel instrModel
        {
            get { return GetValue<ZENRORIX.Models.InstrModel>("instrModel"); }
            set { SetValue(value, "instrModel"); }
        }
        public OutputViewModel OutputViewModel
        {
            get { return GetValue<OutputViewModel>("OutputViewModel"); }
            set { SetValue(value, "OutputViewModel"); }
        }
        public ProtectViewModel ProtectViewModel
        {
            get { return GetValue<ProtectViewModel>("ProtectViewModel"); }
            set { SetValue(value, "ProtectViewModel"); }
        }
        public SystemViewModel SystemViewModel
        {
            get { return GetValue<SystemViewModel>("SystemViewModel"); }
            set { SetValue(value, "SystemViewModel"); }
        }
        public ListViewModel ListViewModel
        {
            get { return GetValue<ListViewModel>("ListViewModel"); }
            set { SetValue(value, "ListViewModel"); }
        }
        public HomeViewModel HomeViewModel
        {
            get { return GetValue<HomeViewModel>("HomeViewModel"); }
            set { SetValue(value, "HomeViewModel"); }
        }
        public CYRETOR.ViewModels.BatteryViewModel BatteryViewModel
        {
            get { return GetValue<CYRETOR.ViewModels.BatteryViewModel>("BatteryViewModel"); }
            set { SetValue(value, "BatteryViewModel"); }
        }

        public bool bSetting
        {
            get { return GetValue<bool>("bSetting"); }
            set { SetValue(value, "bSetting"); }
        }

        /// <summary>
        /// Returns false instead of throwing when the model rejects the write. The bindable
        /// ListState property of this class is not changed.
        /// </summary>
        public bool setliststatus(bool a)
        {
            try
            {
                instrModel.ListState = a;
                return true;
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// A failed read is reported as false, which cannot be told apart from an actual off state.
        /// </summary>
        public bool getliststatus()
        {
            try
            {
                return instrModel.ListState;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Reads the current battery state first and writes only when it differs, so a repeated
        /// request leaves the model untouched. A failure in either the read or the write returns
        /// false.
        /// </summary>
        public bool setbatterystatus(bool a)
        {
            try
            {
                bool bstate = instrModel.BatteryState;
                if (a != bstate)
                {
                    instrModel.BatteryState = a;
                }
                return true;
            }
            catch
            {
            }
            return false;
        }
        public bool getbatterystatus()
        {
            try
            {
                return instrModel.BatteryState;
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// A null model is replaced by a new IT3140-family model and treated as simulated, as is
        /// any model whose Simulate flag is set. A simulated model is named with the localised
        /// simulate label plus id; otherwise the name is the model string plus id, so model M with
        /// id 3 gives "M_3".
        /// </summary>
        public InstrViewModel(InstrModel a, int id, MainViewModel mainv)
        {
            m_main = mainv;
            if ((a == null) || a.Simulate)
            {
                if (a == null)
                {
                    a = new InstrModel(SupportFamily.IT3140);
                }
                instrModel = a;
                ConnectName = "Simulate";
                // Both resources come from the application; the label text is chosen by the
                // converter's current language.
                XLanguageConvert lgconvert = Application.Current.FindResource("Lang_Converter") as XLanguageConvert;
                XLanguage lgx = Application.Current.FindResource("Lang_Simulate") as XLanguage;
                Name = string.Format("{0}_{1}", lgx.get(lgconvert.lang), id);
            }
            else
            {
                instrModel = a;
                Name = string.Format("{0}_{1}", a.Model, id);
                ConnectName = instrModel.InterfaceType.ToString();
                if (instrModel.InterfaceType == HardwareInterfaceType.Serial)
                {
                    bSerial = true;
                    BaudrateSet = Baudrate;
                }
            }
            // The display text starts as the model's serial number.
            showText = instrModel.SerialNumber;
            this.id = id.ToString();
            // The children are created last, so when SetInstrModel receives this instance, its
            // model, names and id are already set. HomeViewModel gets mainmodel before its
            // SetInstrModel call.
            OutputViewModel = new OutputViewModel();
            OutputViewModel.SetInstrModel(this);
            ProtectViewModel = new ProtectViewModel();
            ProtectViewModel.SetInstrModel(this);
            SystemViewModel = new SystemViewModel();
            SystemViewModel.SetInstrModel(this);
            ListViewModel = new ListViewModel();
            ListViewModel.SetInstrModel(this);
            HomeViewModel = new HomeViewModel();
            HomeViewModel.mainmodel = mainv;
            HomeViewModel.SetInstrModel(this);
            BatteryViewModel = new BatteryViewModel();
            BatteryViewModel.SetInstrModel(this);
        }

    }
}
