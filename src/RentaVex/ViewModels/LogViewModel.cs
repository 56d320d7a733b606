/*
 * Polls the shared logger on a background task, moves each batch of entries onto the UI
 * dispatcher, and keeps two bounded lists. One is a cache of recent entries and the other is a
 * visible collection holding only entries that pass the text and level filters. EnableLogService
 * starts or cancels the polling loop, Filter rebuilds the visible collection from the cache, and
 * ClearLogs empties both. The cache is locked wherever it is read or changed, because Filter and
 * ClearLogs can run while dispatched batches are still adding to it.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using ZENRORIX.Enums;
using ZENRORIX.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RentaVex.ViewModels
{
    public class LogViewModel : ViewModelBase
    {
        #region properties


        /// <summary>
        /// Setting this list runs Filter through the SetValue change callback, so the visible
        /// collection is rebuilt at once. IsVisibleLog casts each item to LoggerLevelEnum, so an
        /// item of any other type makes that cast throw.
        /// </summary>
        public List<object> LogLevelFilters { get => GetValue<List<object>>(); set => SetValue(value, Filter); }
        /// <summary>
        /// Copied into ActiveFilterString only when Filter runs, so editing this text alone does
        /// not change what is shown.
        /// </summary>
        public string LogStringFilter { get => GetValue<string>(); set => SetValue(value); }
        public string ActiveFilterString { get => GetValue<string>(); set => SetValue(value); }
        public ObservableCollection<LogModel> LogModels { get => GetValue<ObservableCollection<LogModel>>(); set => SetValue(value); }
        public List<LogModel> LogModelsCache { get; set; }

        public System.Threading.CancellationTokenSource cancelTokenSource { get; set; }
        private Task LogService { get; set; }
        /// <summary>
        /// The cap is applied separately to the cache and to the visible collection. With 1000,
        /// adding a 1001st entry removes the oldest one.
        /// </summary>
        public int MaxLines { get => GetValue<int>(); set => SetValue(value); }
        public bool LogEnabled { get => GetValue<bool>(); set => SetValue(value); }

        #endregion properties

        #region constructor

        public LogViewModel()
        {
            this.MaxLines = 1000;
            this.LogStringFilter = "";
            this.ActiveFilterString = "";
            this.LogLevelFilters = new List<object>()
            {
                LoggerLevelEnum.Info,
                LoggerLevelEnum.Warnning,
                LoggerLevelEnum.Error,
            };
            this.LogModels = new ObservableCollection<LogModel>();
            this.LogModelsCache = new List<LogModel>();
        }

        ~LogViewModel()
        {
            StopLogService();
        }
        #endregion constructor

        #region commands
        public void LoglevelFilterCallBack() { }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Filter()
        {
            if (this.LogModelsCache == null)
            {
                return;
            }

            ActiveFilterString = LogStringFilter;
            // Builds a new collection rather than clearing the old one, so bound views get one
            // property change for the replaced collection instead of one change per item.
            lock (LogModelsCache)
            {
                this.LogModels = new ObservableCollection<LogModel>(
                    LogModelsCache.Select(m => m)
                    .Where(m => IsVisibleLog(m))); 
            }
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void EnableLogService(bool enabled)
        {
            if (enabled)
            {
                StartLogService();
            }
            else
            {
                StopLogService();
            }

        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void ClearLogs()
        {
            // Cleared under the lock because dispatched batches add to the cache. The visible
            // collection is cleared afterwards on the calling thread.
            lock (LogModelsCache)
            {
                LogModelsCache.Clear();
            }
            LogModels.Clear();
        }


        #endregion commands

        void StartLogService()
        {
            // A new token source is made on each start, because a cancelled source cannot be
            // reset. The loop in LogServiceEntry reads this property on every pass.
            cancelTokenSource = new System.Threading.CancellationTokenSource();
            LogService = Task.Factory.StartNew(LogServiceEntry, cancelTokenSource.Token);
        }

        void StopLogService()
        {
            cancelTokenSource?.Cancel();
        }

        /// <summary>
        /// Fetches pending entries on the polling thread, then queues their insertion on the UI
        /// dispatcher because LogModels is bound to the view. Errors, including a missing
        /// dispatcher service, are swallowed so that one failed poll does not end the loop.
        /// </summary>
        void LogServiceProc()
        {

            if (ZENRORIX.Models.Logger.LogModels == null)
            {
                return;
            }

            List<LogModel> logModels;

            try
            {
                IDispatcherService dispatherService = this.GetRequiredService<IDispatcherService>();
                logModels = ZENRORIX.Models.Logger.GetLogs();
                dispatherService.BeginInvoke(() =>
                {
                    foreach (var item in logModels)
                    {
                        lock (LogModelsCache)
                        {
                            LogModelsCache.Add(item);

                            // Trims oldest-first, so the cache keeps only the last MaxLines
                            // entries in arrival order.
                            if (LogModelsCache.Count > MaxLines)
                            {
                                LogModelsCache.RemoveAt(0);
                            }
                        }

                        // Only entries that match the current filters reach the visible list,
                        // which is trimmed the same way. Under a narrow filter, that list can keep
                        // entries the cache has already dropped, and a later Filter call would
                        // then lose them.
                        if (IsVisibleLog(item))
                        {

                            LogModels.Add(item);
                            if (LogModels.Count > MaxLines)
                            {
                                LogModels.RemoveAt(0);

                            }
                        }
                    }
                });
            }
            catch
            {
            }
        }

        void LogServiceEntry()
        {
            try
            {
                LogEnabled = true;
                // Polls every 300 ms until cancellation is requested. The sleep is not
                // interrupted, so stopping can take up to one interval.
                while (!cancelTokenSource.IsCancellationRequested)
                {

                    LogServiceProc();
                    Thread.Sleep(TimeSpan.FromMilliseconds(300));
                }
            }
            catch (Exception ex)
            {
                ZENRORIX.Models.Logger.LogWarn("Exception:" + ex.Message + "!");
            }
            finally
            {
                // One last poll after the loop ends, so entries logged just before cancellation
                // are still picked up.
                LogEnabled = false;
                LogServiceProc();
            }
        }

        /// <summary>
        /// An entry is visible when its message contains the active text and its level equals one
        /// of the selected levels. A null level list hides every entry.
        /// </summary>
        bool IsVisibleLog(LogModel logModel)
        {
            if (logModel.Message.Contains(ActiveFilterString))
            {
                if (LogLevelFilters != null)
                {
                    foreach (var item in LogLevelFilters)
                    {
                        if (logModel.Level == (LoggerLevelEnum)item)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


    }
}
