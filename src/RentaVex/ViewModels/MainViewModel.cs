/*
 * Keeps the list of instruments shown in the window and runs one long-lived background loop that,
 * about every 10 ms, drives program-run lists and takes readings from each connected instrument.
 * UI commands add instruments (simulated or found on an interface), connect and disconnect them,
 * switch output, start and stop lists or battery runs, and start or stop CSV recording. The loop
 * copies the connected instruments under a lock on InstrViewModels and posts UI state changes back
 * through the dispatcher service. CSV lines are written on the loop thread under a lock on each
 * instrument, which Record and stoprecord also take. allexit cancels the loop and closes any open
 * record files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CommonServiceLocator;
using CYRETOR;
using CYRETOR.Models;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using ZENRORIX.Enums;
using ZENRORIX.Models;

namespace RentaVex.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Cancelled only by allexit. SampleEntry checks it once per pass, so the loop ends after
        /// the pass in progress.
        /// </summary>
        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();

        public ObservableCollection<InstrViewModel> InstrViewModels { get => GetValue<ObservableCollection<InstrViewModel>>(); set => SetValue(value); }
        /// <summary>
        /// 查找仪器的接口
        /// </summary>
        public InterfaceTypeEnum InterfaceType { get => GetValue<InterfaceTypeEnum>(); set => SetValue(value); }

        IDispatcherService DispatcherService { get { return this.GetRequiredService<IDispatcherService>(); } }

        public MainViewModel()
        {
            InstrViewModels = new ObservableCollection<InstrViewModel>();
            InterfaceType = InterfaceTypeEnum.Any;
            // Stores this instance in the m_main field of the MultiChannelViewModel resolved from
            // the service locator.
            ServiceLocator.Current.GetInstance<MultiChannelViewModel>().m_main = this;
            // The sampling loop starts on its own long-running task as soon as the view model is
            // built, and it runs until allexit cancels the token.
            Task.Factory.StartNew(SampleEntry, TaskCreationOptions.LongRunning);
        }

        #region instruments
        /// <summary>
        /// Each new instrument starts with a 1 second sampling interval. The add happens under the
        /// same lock SampleEntry takes when it copies the connected instruments.
        /// </summary>
        private void add(InstrViewModel a)
        {
            a.interval = 1;
            lock (InstrViewModels)
            {
                InstrViewModels.Add(a);
            }
        }
        [Command]
        public void AddSimulate()
        {
            var w = new SimulteSet { Owner = MainWindow.m_window };
            if (w.ShowDialog() == true)
            {
                // Pre-incrementing the shared static counter gives each new view model the next
                // id.
                add(new InstrViewModel(new InstrModel(w.family), ++InstrViewModel.g_id, this));
            }
        }
        [Command]
        public void Find()
        {
            foreach (var rsrc in InstrModel.FindRsrcs(InterfaceType))
            {
                // Resources already in the list are skipped, so running Find again adds only new
                // ones. A resource is added only if CanInitialize succeeds.
                if (InstrViewModels.Any(p => p.Rsrc == rsrc))
                    continue;
                var m = new InstrModel(rsrc);
                if (m.CanInitialize())
                {
                    add(new InstrViewModel(m, ++InstrViewModel.g_id, this));
                }
            }
        }
        [Command]
        public void Rename(InstrViewModel a)
        {
            var w = new NameWindow(a.Name, a.instrModel.getDefaultName()) { Owner = MainWindow.m_window };
            if (w.ShowDialog() == true)
            {
                a.Name = w.m_name;
            }
        }
        [Command]
        public void Sample(InstrViewModel a)
        {
            var w = new SampleWindow(a.interval) { Owner = MainWindow.m_window };
            // Only a positive time is taken; 0 or less keeps the old interval. Resetting bfirst to
            // 0 makes the next sample set up fast sampling again with the new interval when
            // FastSample is on.
            if (w.ShowDialog() == true && w.m_time > 0)
            {
                a.interval = w.m_time;
                a.bfirst = 0;
            }
        }
        public bool Connect(InstrViewModel a)
        {
            if (a == null) return false;
            if (a.Connected) return true;
            // For serial instruments the typed baud rate is applied before initialising. Text that
            // does not parse as an int leaves the current rate.
            if (a.bSerial && int.TryParse(a.BaudrateSet, out int baud))
                a.instrModel.setbaud(baud);
            if (!a.TryInitial())
            {
                Logger.LogWarn($"Connect {a.Name} failed.");
                return false;
            }
            // After a successful init, the UI flags are read back from the instrument. Setting
            // bfirst to 0 makes the first sample set up fast sampling again.
            a.Outputed = a.OutputEnable(out _) == 1;
            a.outputdt = DateTime.Now;
            a.ListState = a.getliststatus();
            a.BatteryState = a.getbatterystatus();
            a.bfirst = 0;
            Logger.LogInfo($"Connect {a.Name}.");
            return true;
        }
        public void Disconnect(InstrViewModel a)
        {
            if (a == null) return;
            // Any open record file is closed and program-run list state is dropped before the
            // instrument is disposed.
            stoprecord(a);
            a.liststs = null;
            a.Dispose();
            a.Outputed = a.ListState = a.BatteryState = false;
            Logger.LogInfo($"Disconnect {a.Name}.");
        }
        public void allcon()
        {
            foreach (var a in InstrViewModels.ToList())
                Connect(a);
        }
        public void alldiscon()
        {
            foreach (var a in InstrViewModels.Where(p => p.Connected).ToList())
                Disconnect(a);
        }
        #endregion

        #region output, list, battery
        public void outputchange(InstrViewModel a)
        {
            if (a == null || !a.Connected) return;
            try
            {
                // This requests the opposite of the displayed state, then reads the real state
                // back. outputdt, the origin of the on-time passed to ontime, is reset only on an
                // off-to-on change.
                a.instrModel.OutputEnabled = !a.Outputed;
                bool on = a.OutputEnable(out string ex) == 1;
                if (on && !a.Outputed)
                    a.outputdt = DateTime.Now;
                a.Outputed = on;
                if (ex != null)
                    Logger.LogWarn("Exception:" + ex);
            }
            catch (Exception e)
            {
                Logger.LogWarn("Exception:" + e.Message);
            }
        }
        public void allon()
        {
            // ToList takes a snapshot, because outputchange changes Outputed, which this filter
            // reads.
            foreach (var a in InstrViewModels.Where(p => p.Connected && !p.Outputed).ToList())
                outputchange(a);
        }
        public void alloff()
        {
            foreach (var a in InstrViewModels.Where(p => p.Connected && p.Outputed).ToList())
                outputchange(a);
        }
        public void runlist(InstrViewModel a)
        {
            // A list cannot start while a list or a battery run is active, and runbattery in turn
            // refuses while a list runs.
            if (a == null || !a.Connected || a.ListState || a.BatteryState) return;
            a.ListViewModel.bTriggerLocal = false;
            a.listonetime = a.ListViewModel.getlistonetime();
            a.listdt = DateTime.Now;
            // Simulated instruments, and any instrument with ListRunMode off, are run by the
            // program: a fresh ListStatus makes runlocal wait for bTriggerLocal, which was cleared
            // above so that an earlier trigger does not start it at once. Otherwise the instrument
            // runs the list itself.
            if (a.instrModel.Simulate || !a.ListViewModel.ListRunMode)
            {
                a.liststs = new ListStatus();
                a.ListState = true;
            }
            else
            {
                a.setliststatus(true);
                a.ListState = a.getliststatus();
            }
        }
        public void stoplist(InstrViewModel a)
        {
            if (a == null) return;
            // Whether liststs is set decides which kind of run is stopped. A program run just
            // drops its status; an instrument run is stopped by command and its state read back.
            if (a.liststs != null)
            {
                a.liststs = null;
                a.ListState = false;
            }
            else
            {
                a.setliststatus(false);
                a.ListState = a.getliststatus();
            }
        }
        public void runbattery(InstrViewModel a)
        {
            if (a == null || !a.Connected || a.ListState) return;
            a.setbatterystatus(true);
            a.BatteryState = a.getbatterystatus();
        }
        public void stopbattery(InstrViewModel a)
        {
            if (a == null) return;
            a.setbatterystatus(false);
            a.BatteryState = a.getbatterystatus();
        }
        /// <summary>
        /// 由程序执行 List: 触发后按时间 (每步 slew + width) 设置电压或电流, 执行 ListRepeat 次后停止
        /// </summary>
        private void runlocal(InstrViewModel a, DateTime now)
        {
            var sts = a.liststs;
            var list = a.ListViewModel;
            if (sts == null) return;
            // Until triggered, nothing is set. The trigger is consumed once, and both the time
            // origin listdt and the one-pass length are taken at that moment.
            if (!sts.Triggered)
            {
                if (!list.bTriggerLocal) return;
                list.bTriggerLocal = false;
                sts.Triggered = true;
                a.listdt = now;
                a.listonetime = list.getlistonetime();
            }
            // While paused, the pause start is kept from the first paused pass (via ??). On
            // resume, listdt moves forward by the pause length so elapsed time leaves it out; a 3
            // s pause adds 3 s to listdt.
            if (list.ListPause)
            {
                sts.Paused = sts.Paused ?? now;
                return;
            }
            if (sts.Paused != null)
            {
                a.listdt += now - sts.Paused.Value;
                sts.Paused = null;
            }
            double t = (now - a.listdt).TotalSeconds;
            var steps = list.ListSource.ToList();
            // The run stops after ListRepeat full passes. It also stops at once with no steps or a
            // non-positive pass length, which would otherwise divide by zero below.
            if (steps.Count == 0 || a.listonetime <= 0 || t >= a.listonetime * list.ListRepeat)
            {
                stoplist(a);
                return;
            }
            // Reduces t to the time within the current pass. With a 10 s pass and t = 23.5,
            // floor(2.35) = 2, so t = 23.5 - 20 = 3.5.
            t -= Math.Floor(t / a.listonetime) * a.listonetime;
            int step = 0;
            // Subtracts each step's slew + width in turn, and the last step takes any remainder.
            // With steps of 1+2 s and 1+4 s and t = 3.5, step 0 is passed (3.5 >= 3, leaving 0.5),
            // so step 1 is chosen.
            while (step < steps.Count - 1 && t >= steps[step].Slew + steps[step].Width)
            {
                t -= steps[step].Slew + steps[step].Width;
                step++;
            }
            // The instrument is written only when the step changes, not on every 10 ms pass. Step
            // starts at -1, so the first step is always written.
            if (step == sts.Step) return;
            sts.Step = step;
            // CC lists set current; any other mode sets voltage.
            if (list.ListMode == SourceFunctionEnum.CC)
                a.instrModel.CurrentSet = steps[step].Current;
            else
                a.instrModel.VoltageSet = steps[step].Voltage;
        }
        #endregion

        #region sample and record
        [Command]
        public void Record(InstrViewModel a)
        {
            if (a == null) return;
            // Record toggles, so a second call closes the open file.
            if (a.sw != null)
            {
                stoprecord(a);
                return;
            }
            try
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory + "Record";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // The name holds the instrument name and start time. FileMode.Create overwrites a
                // file of the same name, and a name that is not valid in a path throws into the
                // catch.
                string file = Path.Combine(dir, string.Format("Record_{0}_{1:yyyyMMdd_HHmmss}.csv", a.Name, DateTime.Now));
                var sw = new StreamWriter(new FileStream(file, FileMode.Create));
                sw.WriteLine("Time,Voltage,Current,Power,Capacity");
                // The writer is set under the instance lock that record and stoprecord take, so
                // the loop thread never sees a half-set or closed writer.
                lock (a)
                {
                    a.recordct = 0;
                    a.sw = sw;
                }
                Logger.LogInfo("Record " + file);
            }
            catch (Exception e)
            {
                Logger.LogWarn("Exception:" + e.Message);
            }
        }
        private void stoprecord(InstrViewModel a)
        {
            lock (a)
            {
                a.sw?.Close();
                a.sw = null;
            }
        }
        private void record(InstrViewModel a, List<SampleModel> data)
        {
            lock (a)
            {
                if (a.sw == null) return;
                foreach (var s in data)
                {
                    // InvariantCulture keeps '.' as the decimal separator, so commas appear only
                    // between columns.
                    a.sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff},{1},{2},{3},{4}", s.Time, s.Voltage, s.Current, s.Power, s.Capacity));
                }
                // Flushed after each batch, so the file holds every sample written so far.
                a.sw.Flush();
                a.recordct += data.Count;
            }
        }
        private void SampleEntry()
        {
            while (!m_cancel.IsCancellationRequested)
            {
                InstrViewModel[] all;
                // A snapshot taken under the lock add uses, so the UI thread can add instruments
                // while the loop iterates.
                lock (InstrViewModels)
                {
                    all = InstrViewModels.Where(p => p.Connected).ToArray();
                }
                var now = DateTime.Now;
                foreach (var a in all)
                {
                    try
                    {
                        runlocal(a, now);
                        // The interval is in seconds and checked on each pass, so the actual
                        // spacing rounds up to the next pass.
                        if ((now - a.lastsample).TotalSeconds >= a.interval)
                        {
                            a.lastsample = now;
                            sample(a, now);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarn("Exception:" + e.Message);
                    }
                }
                // The 10 ms pause also sets the time resolution of program-run list steps.
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// 取一次读数, 更新界面并记录
        /// </summary>
        private void sample(InstrViewModel a, DateTime now)
        {
            var m = a.instrModel;
            var data = new List<SampleModel>();
            bool ok = true;
            try
            {
                int status = m.StatusQuestion;
                // bfirst records whether fast sampling was set up (1) or not (0). When it
                // disagrees with FastSample, the mode is set up again and recorded, so this
                // happens once per change or after bfirst is reset.
                if (m.FastSample != (a.bfirst != 0))
                {
                    m.EnableFastSample(m.FastSample, a.interval);
                    a.bfirst = m.FastSample ? 1 : 0;
                }
                if (m.FastSample)
                {
                    m.FetchTraceArray(out List<double> V, out List<double> I);
                    for (int i = 0; i < V.Count; i++)
                    {
                        // Spreads the trace points back from now in proportion to their position,
                        // with the last one at now.
                        var t = now.AddSeconds(-a.interval * (V.Count - 1 - i) / V.Count);
                        data.Add(new SampleModel { Time = t, Voltage = V[i], Current = I[i], Power = V[i] * I[i] });
                    }
                }
                else
                {
                    // Only this single-read path reports failure through ok; the trace path counts
                    // as failed only if it throws.
                    ok = m.Fetch(out double v, out double c, out double p, out double ah);
                    data.Add(new SampleModel { Time = now, Voltage = v, Current = c, Power = p });
                }
                if (ok && data.Count > 0)
                {
                    bool battery = a.getbatterystatus();
                    double cap = battery ? m.BatteryCapactiy : 0;
                    foreach (var s in data)
                    {
                        s.status = status;
                        s.Capacity = cap;
                    }
                    bool outputed = a.OutputEnable(out _) == 1;
                    // These are read on this thread. The dispatcher callback only copies them into
                    // UI state, and it does nothing if the instrument was disconnected in the
                    // meantime.
                    bool list = a.liststs != null || a.getliststatus();
                    DispatcherService.BeginInvoke(() =>
                    {
                        if (!a.Connected) return;
                        if (outputed && !a.Outputed)
                            a.outputdt = now;
                        a.Outputed = outputed;
                        a.ListState = list;
                        a.BatteryState = battery;
                        a.HomeViewModel.onsample(data);
                        if (outputed)
                            a.HomeViewModel.ontime(now - a.outputdt);
                    });
                    // Recording happens on the loop thread right after the UI update is posted,
                    // not after it has run.
                    record(a, data);
                }
            }
            catch (Exception e)
            {
                Logger.LogWarn("Exception:" + e.Message);
                ok = false;
            }
            // On any failure a real instrument gets one reconnect attempt; if that fails,
            // Disconnect is posted to the UI thread. Simulated instruments are never disconnected
            // here.
            if (!ok && !m.Simulate && !a.TryReconnect())
            {
                DispatcherService.BeginInvoke(() => Disconnect(a));
            }
        }
        public void allexit()
        {
            // Cancelling stops the loop after its current pass. A sample still in progress that
            // reaches record afterwards finds sw null and writes nothing.
            m_cancel.Cancel();
            foreach (var a in InstrViewModels)
                stoprecord(a);
        }
        #endregion
    }
}
