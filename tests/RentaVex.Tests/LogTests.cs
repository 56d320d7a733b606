/*
 * Checks two paths through logging: the log view filtering its cached entries by message text and
 * by level, and the static Logger handing over its queued entries and emptying itself on each
 * GetLogs call.
 */
using System.Collections.Generic;
using System.Linq;
using RentaVex.ViewModels;
using Xunit;
using ZENRORIX.Enums;
using ZENRORIX.Models;

namespace RentaVex.Tests
{
    [Collection("instruments")]
    public class LogTests
    {
        [Fact]
        public void LogView_FiltersByTextAndLevel()
        {
            var vm = new LogViewModel();
            // Of these four entries, only the CURR one lacks "VOLT", so the text filter alone
            // keeps three of them, in their original order.
            vm.LogModelsCache.AddRange(new[] {
                new LogModel { Level = LoggerLevelEnum.Info, Message = "VOLT 5" },
                new LogModel { Level = LoggerLevelEnum.Error, Message = "VOLT 99 => -222" },
                new LogModel { Level = LoggerLevelEnum.Error, Message = "CURR 99 => -222" },
                new LogModel { Level = LoggerLevelEnum.Warnning, Message = "Exception:VOLT" },
            });
            vm.LogStringFilter = "VOLT";
            vm.Filter();
            Assert.Equal(new[] { "VOLT 5", "VOLT 99 => -222", "Exception:VOLT" }, vm.LogModels.Select(l => l.Message));
            // Setting the level filter refreshes LogModels without another Filter() call, and the
            // text filter still applies. Only the Error entry that also contains "VOLT" is left.
            vm.LogLevelFilters = new List<object> { LoggerLevelEnum.Error };
            Assert.Equal(new[] { "VOLT 99 => -222" }, vm.LogModels.Select(l => l.Message));
        }

        [Fact]
        public void Logger_GetLogsHandsOverAndEmpties()
        {
            // Logger is static and shared across tests, so this call drains entries left by
            // earlier tests before "a" and "b" are logged.
            Logger.GetLogs();
            Logger.LogInfo("a");
            Logger.LogError("b");
            Assert.Equal(new[] { (LoggerLevelEnum.Info, "a"), (LoggerLevelEnum.Error, "b") }, Logger.GetLogs().Select(l => (l.Level, l.Message)));
            // After GetLogs the queue is empty, and a second call returns nothing.
            Assert.Empty(Logger.LogModels);
            Assert.Empty(Logger.GetLogs());
        }
    }
}
