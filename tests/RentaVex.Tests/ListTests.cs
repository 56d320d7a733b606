using System;
using System.Linq;
using System.Threading;
using RentaVex.ViewModels;
using Xunit;
using ZENRORIX.Enums;
using ZENRORIX.Models;
using Item = RentaVex.ViewModels.ListViewModel.ListItem;

namespace RentaVex.Tests
{
    [Collection("instruments")]
    public class ListTests
    {
        readonly Instruments instr;
        public ListTests(Instruments instr) { this.instr = instr; }

        /// <summary>
        /// RestoreCommandEntry must succeed before the steps are swapped in, and ListSource is
        /// cleared first so that only the given steps remain.
        /// </summary>
        ListViewModel Editor(InstrModel m, params Item[] steps)
        {
            var vm = new ListViewModel { InstrModel = m };
            Assert.True(vm.RestoreCommandEntry());
            vm.ListSource.Clear();
            foreach (var s in steps) vm.ListSource.Add(s);
            return vm;
        }

        static (double, double, double, double)[] Steps(ListViewModel vm) =>
            vm.ListSource.Select(s => (s.Voltage, s.Current, s.Width, s.Slew)).ToArray();

        [Fact]
        public void List_WritesStepsAndReadsThemBack()
        {
            var m = instr.Connect();
            m.GetRange();
            var vm = Editor(m, new Item { Voltage = 9, Current = 1.5, Width = 2, Slew = 0.5 }, new Item { Current = 2.5, Width = 3, Slew = 0.2 });
            (vm.ListMode, vm.ListRepeat, vm.ListTerminateMode) = (SourceFunctionEnum.CC, 3, ListTerminateEnum.Last);
            Assert.True(vm.write());
            var b = new ListViewModel { InstrModel = m };
            b.RestoreCommandEntry();
            Assert.Equal((SourceFunctionEnum.CC, 3, ListTerminateEnum.Last), (b.ListMode, b.ListRepeat, b.ListTerminateMode));
            // After a CC list, each step's voltage reads back as 0.0, including the 9 given for
            // the first step.
            Assert.Equal(new[] { (0.0, 1.5, 2.0, 0.5), (0.0, 2.5, 3.0, 0.2) }, Steps(b));
            // One pass is each step's width plus its slew: (2 + 0.5) + (3 + 0.2) = 5.7 s; the
            // repeat count of 3 does not enter.
            Assert.Equal(5.7, b.getlistonetime(), 9);
            m.Close();
        }

        // Limits from the instrument: 1..65535 passes, 1..100 steps, width up to 1000 s.
        [Theory]
        [InlineData(0, 2, 1)]
        [InlineData(65536, 2, 1)]
        [InlineData(1, 0, 1)]
        [InlineData(1, 101, 1)]
        [InlineData(1, 2, 1001)]
        public void List_PastItsLimits_IsRefused(int repeat, int count, double width)
        {
            var m = instr.Connect();
            m.GetRange();
            // Each case breaks one limit and keeps the others valid; count identical steps are
            // built, so a count of 0 gives an empty list.
            var vm = Editor(m, Enumerable.Range(0, count).Select(_ => new Item { Voltage = 1, Width = width, Slew = 1 }).ToArray());
            vm.ListRepeat = repeat;
            Assert.False(vm.write());
            Assert.Equal(1, m.ListCount);
            m.Close();
        }

        [Fact]
        public void List_SaveThenRecallFromMemory()
        {
            var m = instr.Connect();
            var vm = Editor(m, new Item { Voltage = 4, Width = 1, Slew = 0.5 }, new Item { Voltage = 8, Width = 2, Slew = 0.5 });
            Assert.True(vm.write());
            m.ListSave(2, true); // ListViewModel.Save's own path; its ApplyCommandEntry names WPF's Application
            var other = Editor(m, new Item { Voltage = 1, Width = 5, Slew = 1 });
            Assert.True(other.write());
            // Recalling slot 2 replaces the single step with the two saved ones; their Current is
            // 0.0 because those steps never set it.
            other.Recall(2);
            Assert.Equal(new[] { (4.0, 0.0, 1.0, 0.5), (8.0, 0.0, 2.0, 0.5) }, Steps(other));
            m.Close();
        }

        // The waveform follows the steps (slew then width each), the list mode and an edited step.
        [Fact]
        public void Waveform_FollowsStepsModeAndEdits()
        {
            var m = instr.Connect();
            var vm = Editor(m, new Item { Voltage = 5, Current = 1, Width = 2, Slew = 1 }, new Item { Voltage = 10, Current = 3, Width = 1, Slew = 0.5 });
            // Points are time,value pairs starting at 0,0: a 1 s slew reaches 5 at 1, the 2 s
            // width holds it until 3, a 0.5 s slew reaches 10 at 3.5 and the 1 s width ends at
            // 4.5.
            Wait(vm, "0,0 1,5 3,5 3.5,10 4.5,10");
            vm.ListMode = SourceFunctionEnum.CC;
            Wait(vm, "0,0 1,1 3,1 3.5,3 4.5,3");
            // Editing a step's Current moves the waveform without another write.
            vm.ListSource[1].Current = 4;
            Wait(vm, "0,0 1,1 3,1 3.5,4 4.5,4");
            m.Close();
        }

        /// <summary>
        /// Polls up to 200 times, 25 ms apart (about 5 s); the sleep follows each check, so a
        /// waveform that is already right passes at once.
        /// </summary>
        static void Wait(ListViewModel vm, string expected)
        {
            string seen = null;
            for (int n = 0; n < 200 && seen != expected; n++, Thread.Sleep(25))
                seen = string.Join(" ", vm.WaveformData.Select(p => FormattableString.Invariant($"{p.X},{p.Y}")));
            Assert.Equal(expected, seen);
        }
    }
}
