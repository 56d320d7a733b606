/*
 * Keeps one instrument's home screen in step with that instrument: setpoints, limits, display
 * precision, protection flags, a run-time string and the live chart buffers. SetInstrModel binds
 * the instrument and calls Restore, which reads limits and setpoints back from it. Apply pushes
 * the edited Voltage and Current to the instrument. Each batch passed to onsample updates the
 * latest sample, decodes its status word into the protection flags and the red banner text, and
 * appends the batch to two size-capped chart collections. Starting and stopping list or battery
 * runs is handed to mainmodel, which must be assigned from outside before EnableList or
 * outputchange run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using DevExpress.Mvvm;
using ZENRORIX.Models;
using DevExpress.Mvvm.POCO;
using ZENRORIX.Utils;
using DevExpress.Mvvm.DataAnnotations;
using ZENRORIX.Enums;
using System.Windows;
using DevExpress.Mvvm.UI;
using RentaVex.Language;
using System.Windows.Media;
using NationalInstruments.Visa;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using RentaVex.Views;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Docking;
using DevExpress.XtraPrinting;
using System.Drawing.Imaging;
using System.IO;
using CYRETOR.ViewModels;
using CYRETOR.Models;
using CYRETOR.Views;

namespace RentaVex.ViewModels
{
    public class HomeViewModel : ViewModelBase
    {
        /// <summary>
        /// Never assigned in this class; EnableList and outputchange dereference it, so the owner
        /// must set it first.
        /// </summary>
        public MainViewModel mainmodel;
        /// <summary>
        /// Upper bound on SampleModels; onsample drops the oldest points to stay within it.
        /// </summary>
        private readonly int m_maxpoint = 50000;
        /// <summary>
        /// Smaller bound used for MultiChannelSampleModels, which gets the same samples but keeps a
        /// shorter history.
        /// </summary>
        private readonly int m_maxmultipoint = 5000;

        public InstrModel InstrModel { get { return GetValue<InstrModel>(); } set { SetValue(value); } }
        public InstrViewModel InstrViewModel { get { return GetValue<InstrViewModel>(); } set { SetValue(value); } }

        /// <summary>
        /// Resolved again on every access through the DevExpress service lookup rather than cached.
        /// </summary>
        private IDispatcherService DispatcherService { get { return this.GetRequiredService<IDispatcherService>(); } }
        public IMessageBoxService MessageBoxService { get { return this.GetRequiredService<IMessageBoxService>("DXMessageBoxService"); } }

        public List<IndicatorViewModel> Indicators { get { return GetValue<List<IndicatorViewModel>>(); } set { SetValue(value); } }
        public RealTimeDataCollection<SampleModel> SampleModels { get { return GetValue<RealTimeDataCollection<SampleModel>>(); } set { SetValue(value); } }
        public RealTimeDataCollection<SampleModel> MultiChannelSampleModels { get { return GetValue<RealTimeDataCollection<SampleModel>>(); } set { SetValue(value); } }
        public IndicatorViewModel VoltageIndicator { get { return GetValue<IndicatorViewModel>(); } set { SetValue(value); } }
        public IndicatorViewModel CurrentIndicator { get { return GetValue<IndicatorViewModel>(); } set { SetValue(value); } }
        public IndicatorViewModel PowerIndicator { get { return GetValue<IndicatorViewModel>(); } set { SetValue(value); } }
        public IndicatorViewModel AhourIndicator { get { return GetValue<IndicatorViewModel>(); } set { SetValue(value); } }
        public IndicatorViewModel WhourIndicator { get { return GetValue<IndicatorViewModel>(); } set { SetValue(value); } }

        public double Voltage { get { return GetValue<double>(); } set { SetValue(value); } }
        public double Current { get { return GetValue<double>(); } set { SetValue(value); } }
        /// <summary>
        /// Selects the run type: 1 means list and 2 means battery in both EnableList and edit. Any
        /// other value makes both methods do nothing.
        /// </summary>
        public int mode { get { return GetValue<int>(); } set { SetValue(value); } }

        /// <summary>
        /// Decimal places for display, copied from the instrument by Restore.
        /// </summary>
        public int VPrec { get { return GetValue<int>(); } set { SetValue(value); } }
        public int IPrec { get { return GetValue<int>(); } set { SetValue(value); } }
        public int PPrec { get { return GetValue<int>(); } set { SetValue(value); } }
        public int CPrec { get { return GetValue<int>(); } set { SetValue(value); } }

        /// <summary>
        /// Range limits kept as strings; the constructor sets defaults that Restore replaces with
        /// the instrument's values.
        /// </summary>
        public string MaxVolt { get { return GetValue<string>(); } set { SetValue(value); } }
        public string MinVolt { get { return GetValue<string>(); } set { SetValue(value); } }
        public string MaxCurr { get { return GetValue<string>(); } set { SetValue(value); } }
        public string MinCurr { get { return GetValue<string>(); } set { SetValue(value); } }
        public string buttonlabel { get { return GetValue<string>(); } set { SetValue(value); } }
        /// <summary>
        /// Set by Load; SetVisualRange reads through it, so Load has to run first.
        /// </summary>
        HomeView m_view;
        [Command]
        public void Load(EventToCommand a)
        {
            // If the event source is not a HomeView, m_view ends up null.
            HomeView v = a.Source as HomeView;
            m_view = v;
        }
        public void SetVisualRange()
        {
            // The X axis is read as DateTime and the visible window is pinned to the last 30
            // seconds of the whole range. For example, a maximum of 12:00:30 shows 12:00:00 to
            // 12:00:30.
            AxisX2D axisX = (m_view.chartControl.Diagram as XYDiagram2D).ActualAxisX;
            axisX.StickToEdge = true;
            DateTime MaxValue = (DateTime)axisX.ActualWholeRange.ActualMaxValue;
            axisX.ActualVisualRange.AutoSideMargins = axisX.ActualWholeRange.AutoSideMargins = true;
            axisX.ActualVisualRange.SetMinMaxValues(MaxValue.AddSeconds(-30), MaxValue);
        }
        public HomeViewModel()
        {
            // Created up front so bindings to SampleData have an object before the first onsample.
            SampleData = new SampleModel();

            SampleModels = new RealTimeDataCollection<SampleModel>();
            MultiChannelSampleModels = new RealTimeDataCollection<SampleModel>();

            Indicators = new List<IndicatorViewModel>();

            // If the converter resource is missing, the ?. short-circuits the whole
            // Convert(...).ToString() chain, and each indicator Name becomes null instead of
            // throwing.
            XLanguageConvert xcon = Application.Current.FindResource("Lang_Converter") as XLanguageConvert;
            object voltagelabel = Application.Current.FindResource("Lang_Voltage");
            object currentlabel = Application.Current.FindResource("Lang_Current");
            object powerlabel = Application.Current.FindResource("Lang_Power");
            object capacitylabel = Application.Current.FindResource("Lang_Capacity");
            
            // Each indicator is stored in its named property and added to Indicators. The list
            // order is voltage, current, power, capacity, and only the first two start visible.
            Indicators.Add(VoltageIndicator = new IndicatorViewModel { Name = xcon?.Convert(voltagelabel, null, null, null).ToString(), LineColor = Color.FromRgb(0x81, 0x93, 0xC6), LineWidth = 1, Visible = true });
            Indicators.Add(CurrentIndicator = new IndicatorViewModel { Name = xcon?.Convert(currentlabel, null, null, null).ToString(), LineColor = Color.FromRgb(0x28, 0x9F, 0xB8), LineWidth = 1, Visible = true });
            Indicators.Add(PowerIndicator = new IndicatorViewModel { Name = xcon?.Convert(powerlabel, null, null, null).ToString(), LineColor = Colors.LightGreen, LineWidth = 1, Visible = false });
            Indicators.Add(AhourIndicator = new IndicatorViewModel { Name = xcon?.Convert(capacitylabel, null, null, null).ToString(), LineColor = Colors.YellowGreen, LineWidth = 1, Visible = false });
            // Placeholder limits shown until Restore reads the instrument's values.
            MaxVolt = "1200";
            MaxCurr = "150";
            MinVolt = MinCurr = "0";

            // Setting OptionMode runs changcallback through the SetValue overload.
            OptionMode = false;
            // Starts the run-time display at "00:00:00".
            ontime(TimeSpan.Zero);
        }
        public void SetInstrModel(InstrViewModel a)
        {
            // A null argument clears both properties, and Restore then returns at once.
            InstrModel = a?.instrModel;
            InstrViewModel = a;
            Restore();
        }
        [Command]
        public void Apply()
        {
            // Without a bound instrument nothing is sent and buttonlabel keeps its old text.
            if (InstrModel == null)
                return;
            // Both resources are looked up in the application dictionary; xcon.lang picks the
            // language passed to each XLanguage.get.
            XLanguage xl = Application.Current.FindResource("Lang_Apply") as XLanguage;
            XLanguageConvert xcon = Application.Current.FindResource("Lang_Converter") as XLanguageConvert;
            try
            {
                // While a list is running, the setpoints are not written and the label reports
                // failure instead.
                if (!InstrViewModel.ListState)
                {
                    // Remote is called before each write to the instrument, here and in ClearProt
                    // and Trigger.
                    InstrModel.Remote();
                    InstrModel.VoltageSet = Voltage;
                    InstrModel.CurrentSet = Current;
                    XLanguage xs = Application.Current.FindResource("Lang_Success") as XLanguage;
                    // Label text is the localized "apply" word, a space, then the localized result
                    // word.
                    buttonlabel = xl.get(xcon.lang) + " " + xs.get(xcon.lang);
                }
                else
                {
                    XLanguage xs = Application.Current.FindResource("Lang_Fail") as XLanguage;
                    buttonlabel = xl.get(xcon.lang) + " " + xs.get(xcon.lang);
                }
            }
            catch (Exception e)
            {
                // On any exception, the message is logged and shown after the "apply" word in the
                // button label rather than in a dialog.
                string w = e.Message ?? "";
                Logger.LogWarn("Exception:" + w);
                buttonlabel = xl.get(xcon.lang) + " " + w;
            }
        }
        [Command]
        public void ClearProt()
        {
            if (InstrModel == null)
                return;

            try
            {
                InstrModel.Remote();
                // Sends the SCPI protection-clear command. The local flags are reset only if the
                // write did not throw.
                InstrModel.Printf("PROT:CLE\n");
                clearprotect();
            }
            catch (Exception e)
            {
                Logger.LogWarn("Exception:" + e.Message);
            }
        }
        [Command]
        public void Trigger()
        {
            if (InstrModel == null)
                return;

            try
            {

                // Triggering only does anything in list state; otherwise the command is a no-op.
                if (InstrViewModel.ListState)
                {
                    // The hardware path is used only for a real, non-simulated instrument whose
                    // list is in run mode; every other list case sets bTriggerLocal for the list
                    // view model to act on.
                    if (!InstrModel.Simulate && InstrViewModel.ListViewModel.ListRunMode)
                    {
                        InstrModel.Remote();
                        // The trigger source is switched to Bus before TRIG is sent, so the
                        // instrument accepts the trigger from the interface.
                        InstrModel.TriggerSource = TriggerSourceEnum.Bus;
                        InstrModel.Printf("TRIG");
                    }
                    else
                    {
                        InstrViewModel.ListViewModel.bTriggerLocal = true;
                    }
                }
            }
            catch (Exception e)
            {
                string w = e.Message ?? "";
                Logger.LogWarn("Exception:" + w);
                MessageBoxService.ShowMessage(w, "Error", MessageButton.OK, MessageIcon.Error);
            }
        }
        [Command]
        public void Restore()
        {
            if (InstrModel == null)
                return;

            try
            {
                // In list state the screen values are left untouched.
                if (InstrViewModel.ListState)
                    return;

                // Specifications are reloaded before the precisions and limits that depend on them
                // are read.
                InstrModel.InitializeSpecifications();
                VPrec = InstrModel.voltagePrec;
                IPrec = InstrModel.currentPrec;
                PPrec = InstrModel.powerPrec;
                CPrec = InstrModel.capacityPrec;

                MaxVolt = InstrModel.MaxVolt;
                MaxCurr = InstrModel.MaxCurr;
                MinVolt = InstrModel.MinVolt;
                MinCurr = InstrModel.MinCurr;

                // The edit fields are reloaded from the instrument's current setpoints, so unsent
                // edits are discarded.
                Voltage = InstrModel.VoltageSet;
                Current = InstrModel.CurrentSet;
            }
            catch (Exception e)
            {
                string w = e.Message ?? "";
                Logger.LogWarn("Exception:" + w);
                MessageBoxService.ShowMessage(w, "Error", MessageButton.OK, MessageIcon.Error);
            }
        }
        [Command]
        public void SaveImage(System.Windows.Controls.ContextMenu a)
        {
            // An "Image" folder under the application base directory is created if missing and
            // offered as the dialog's starting folder.
            string imagePath = AppDomain.CurrentDomain.BaseDirectory + @"Image";

            if (!Directory.Exists(imagePath))
            {
                Directory.CreateDirectory(imagePath);
            }

            // The context menu's placement target is taken as the chart to export.
            ChartControl c = a.PlacementTarget as ChartControl;
            ISaveFileDialogService dialog = GetService<ISaveFileDialogService>();
            dialog.Filter = "Image files (*.jpg)|*.jpg";
            // The default name embeds the local time as yyyyMMdd_HHmmss, so repeated saves get
            // distinct names down to the second.
            dialog.DefaultFileName = string.Format("IT3140Image_{0:yyyyMMdd_HHmmss}.jpg", DateTime.Now);
            dialog.DefaultExt = "jpg";
            // saveFile is true only when the user confirms; any other result skips the export.
            bool? saveFile = dialog?.ShowDialog(null, imagePath, dialog.DefaultFileName);
            if (saveFile == true)
            {
                string path = dialog.File.GetFullName();
                c.ExportToImage(path, new ImageExportOptions(ImageFormat.Jpeg));
            }
        }
        public void LimitZoom(XYDiagram2DBeforeZoomEventArgs e)
        {
        }
        public SampleModel SampleData { get { return GetValue<SampleModel>(); } set { SetValue(value); } }

        public bool OVPEnabled { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool OCPEnabled { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool UCPEnabled { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool UVPEnabled { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool OTPEnabled { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool OPPEnabled { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool SREnabled { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool FBEnabled { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool PTEnabled { get { return GetValue<bool>(); } set { SetValue(value); } }
        /// <summary>
        /// Unlike the other properties, a change here also invokes changcallback.
        /// </summary>
        public bool OptionMode { get { return GetValue<bool>(); } set { SetValue(value, changcallback); } }
        public void clearprotect()
        {
            // Resets all nine flags, turns the banner brush transparent and clears its text. The
            // next sample with a nonzero status sets them again.
            PTEnabled = SREnabled = FBEnabled = OPPEnabled = OTPEnabled = UVPEnabled = UCPEnabled = OCPEnabled = OVPEnabled = false;
            color = Brushes.Transparent;
            colortag = null;
        }
        private void changcallback()
        {
        }
        public void SizeChanged(HomeView v)
        {
            v.dockmg.Width = v.ActualWidth;
        }
        /// <summary>
        /// A zero status changes nothing, so flags raised earlier stay set until clearprotect runs.
        /// Bits 0–7 each set one flag and add one word; any bit above them sets PTEnabled and
        /// "Other". For example, 0x05 gives "OV OP Protect!" and 0x102 gives "OC Other Protect!".
        /// </summary>
        private void setstatus(int status)
        {
            // The cast to uint lets a negative status keep its high bits for the shift below.
            uint value = (uint)status;
            if(value!=0)
            {
                color = Brushes.Red;
                StringBuilder sb = new StringBuilder(100);
                if ((value & 0x00000001) > 0)
                {
                    OVPEnabled = true;
                    sb.Append("OV ");
                }
                if ((value & 0x00000002) > 0)
                {
                    OCPEnabled = true;
                    sb.Append("OC ");
                }
                if ((value & 0x00000004) > 0)
                {
                    OPPEnabled = true;
                    sb.Append("OP ");
                }
                if ((value & 0x00000008) > 0)
                {
                    UVPEnabled = true;
                    sb.Append("UV ");
                }
                if ((value & 0x00000010) > 0)
                {
                    OTPEnabled = true;
                    sb.Append("OT ");
                }
                if ((value & 0x00000020) > 0)
                {
                    UCPEnabled = true;
                    sb.Append("UC ");
                }
                if ((value & 0x00000040) > 0)
                {
                    SREnabled = true;
                    sb.Append("Sense ");
                }
                if ((value & 0x00000080) > 0)
                {
                    FBEnabled = true;
                    sb.Append("Foldback ");
                }
                // After shifting out the eight known bits, any remaining nonzero value means at
                // least one other protection bit was set.
                value = value >> 8;
                if (value > 0)
                {
                    PTEnabled = true;
                    sb.Append("Other ");
                }
                sb.Append("Protect!");
                colortag = sb.ToString();
            }
        }
        public void OnRecvMessage(SimpleMessage message)
        {
        }
        public void onsample(List<SampleModel> data)
        {
            // Null or empty batches are ignored and leave SampleData and the flags as they were.
            if (data == null || data.Count <= 0)
                return;
            // Only the newest sample in the batch updates SampleData and has its status decoded.
            SampleData = data.Last();
            setstatus(SampleData.status);
            // Locking on the collection serializes this append with any other code that locks the
            // same object.
            lock (SampleModels)
            {
                // Number of oldest points to drop so the total stays at the cap. For example,
                // 49,990 held plus 20 new minus 50,000 means 10 are removed.
                int x = SampleModels.Count + data.Count - m_maxpoint;
                if(x>0)
                {
                    SampleModels.RemoveRangeAt(0, x);
                }
                SampleModels.AddRange(data);
            }
            // The same batch goes to both collections, trimmed here against the smaller
            // 5,000-point cap.
            lock(MultiChannelSampleModels)
            {
                int x = MultiChannelSampleModels.Count + data.Count - m_maxmultipoint;
                if (x > 0)
                {
                    MultiChannelSampleModels.RemoveRangeAt(0, x);
                }
                MultiChannelSampleModels.AddRange(data);
            }
        }       
        public void ontime(TimeSpan sp)
        {
            string str = null;
            // Spans of a day or more include days, e.g. 1 day 2 h 3 m 4 s gives "01.02:03:04".
            // Shorter spans give "hh:mm:ss".
            if (sp.TotalDays >= 1)
                str = sp.ToString(@"dd\.hh\:mm\:ss");
            else
                str = sp.ToString(@"hh\:mm\:ss");
            // The property is only assigned when the text actually changes.
            if (runtime != str)
                runtime = str;
        }
        public void EnableList()
        {
            try
            {
                // Acts as a toggle: if a list or battery run is active, it stops whichever is
                // active (both if both are). Otherwise it starts the run chosen by mode.
                if (InstrViewModel.ListState || InstrViewModel.BatteryState)
                {
                    if (InstrViewModel.ListState)
                        mainmodel.stoplist(InstrViewModel);
                    if (InstrViewModel.BatteryState)
                        mainmodel.stopbattery(InstrViewModel);
                }
                else
                {
                    if (mode == 1)
                        mainmodel.runlist(InstrViewModel);
                    else if (mode == 2)
                        mainmodel.runbattery(InstrViewModel);
                }
            }
            catch (Exception e)
            {
                string w = e.Message ?? "";
                Logger.LogWarn("Exception:" + w);
                MessageBoxService.ShowMessage(w, "Error", MessageButton.OK, MessageIcon.Error);
            }
        }
        public void MouseDown(System.Windows.Controls.DockPanel sender, MouseButtonEventArgs e)
        {
        }
        [Command]
        public void Setting(LayoutPanel sender)
        {
            // Flips between the normal and option layouts and runs changcallback on each change.
            OptionMode = !OptionMode;
        }
        public void outputchange()
        {
            // Output switching is handled by the main view model for the bound instrument.
            mainmodel.outputchange(InstrViewModel);
        }
        public string runtime { get => GetValue<string>(); set => SetValue(value); }
        public Brush color { get => GetValue<Brush>(); set => SetValue(value); }
        public string colortag { get => GetValue<string>(); set => SetValue(value); }
        public void functioncheck(int a)
        {
        }
        public void edit()
        {
            // Opens the list or battery editor as a modal window owned by the main window, bound
            // to the matching child view model.
            if (mode == 1)
            {
                ListView view = new ListView();
                view.DataContext = InstrViewModel.ListViewModel;
                var wind = new RentaVex.DXWindow1(view);
                wind.Owner = MainWindow.m_window;
                wind.Title = "List";
                // The list view model holds a reference to its view only while the dialog is open;
                // it is cleared once ShowDialog returns.
                InstrViewModel.ListViewModel.m_view = view;
                wind.ShowDialog();
                InstrViewModel.ListViewModel.m_view = null;
            }
            else if (mode == 2)
            {
                BatteryView view = new BatteryView();
                view.DataContext = InstrViewModel.BatteryViewModel;
                var wind = new RentaVex.DXWindow1(view);
                wind.Owner = MainWindow.m_window;
                wind.Title = "Battery";
                wind.ShowDialog();
            }
        }
    }
}
