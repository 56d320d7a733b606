/*
 * Turns card-view and toolbar actions into calls on a shared MainViewModel or on the
 * InstrViewModel behind a card. Whole-group actions go to m_main, which is assigned from outside.
 * Per-card actions unwrap the CardData row to an InstrViewModel and forward to its HomeViewModel.
 * CardRow derives RowCount from a size value passed in by the view.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using System;
using System.Linq;
using System.Windows;

namespace RentaVex.ViewModels
{
    public class MultiChannelViewModel:ViewModelBase
    {
        /// <summary>
        /// Set from outside the class; the All* commands do nothing while it is null because of the
        /// null-conditional calls.
        /// </summary>
        public MainViewModel m_main { get => GetValue<MainViewModel>(); set => SetValue(value); }
        IDispatcherService DispatcherService { get { return this.GetRequiredService<IDispatcherService>(); } }
        public int RowCount { get => GetValue<int>(); set => SetValue(value); }
        public MultiChannelViewModel() : base()
        {
        }

        #region Command 
        [Command]
        public void AllConnect()
        {
            m_main?.allcon();
        }
        [Command]
        public void AllDisConnect()
        {
            m_main?.alldiscon();
        }
        [Command]
        public void AllOutput(Boolean a)
        {
            if(a)
            {
                m_main?.allon();
            }
            else
            {
                m_main?.alloff();
            }
        }
        [Command]
        public void AllTrigger()
        {
            // Null when m_main is unset; otherwise each channel's HomeViewModel is triggered in
            // collection order.
            var a = m_main?.InstrViewModels;
            if (a == null)
            {
                return;
            }
            if (a.Count < 1)
            {
                return;
            }
            foreach(var ch in a)
            {
                ch.HomeViewModel.Trigger();
            }
        }
        [Command]
        public void Setting(CardData a)
        {
            // A null card or a row that is not an InstrViewModel is ignored; otherwise bSetting is
            // flipped, so a second call restores it.
            var b = a?.Row as InstrViewModel;
            if (b == null) return;
            b.bSetting = !b.bSetting;

        }
        [Command]
        public void Connect(InstrViewModel a)
        {
            if (a == null) return;
            // Chooses by current state: a connected channel is disconnected and any other is
            // connected, both through m_main.
            if(a.Connected)
            {
               m_main.Disconnect(a);
            }
            else
            {
                m_main.Connect(a);
            }
            
            
        }
        [Command]
        public void Output(InstrViewModel a)
        {
            m_main.outputchange(a);
        }
        
        [Command]
        public void Apply(CardData a)
        {
            if (a == null) return;
            // Apply, Restore, Trigger and ClearProt unwrap the card the same way: a null card or a
            // row of another type returns without action.
            var b = a.Row as InstrViewModel;
            if (b == null) return;
            b.HomeViewModel.Apply();
        }

        [Command]
        public void Restore(CardData a)
        {
            if (a == null) return;
            var b = a.Row as InstrViewModel;
            if (b == null) return;
            b.HomeViewModel.Restore();
        }
        [Command]
        public void Trigger(CardData a)
        {
            if (a == null) return;
            var b = a.Row as InstrViewModel;
            if (b == null) return;
            b.HomeViewModel.Trigger();
        }
        [Command]
        public void ClearProt(CardData a)
        {
            if (a == null) return;
            var b = a.Row as InstrViewModel;
            if (b == null) return;
            b.HomeViewModel.ClearProt();
        }
        [Command]
        public void CardRow(int a)
        {
            int rowCount;
            // Integer division by 328 with a floor of 3: a=1400 gives 4, a=1000 gives 3 (984 fits
            // once for each 328), a=700 gives 2 and is raised to 3.
            rowCount = a / (320+8);
            if (rowCount < 3)
            {
                rowCount = 3;
            }
            this.RowCount = rowCount;
        }
        #endregion
    }
}
