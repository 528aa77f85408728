/*
 * Wraps one Map for binding: its symbol instances appear as SymbolViewModels through a proxy
 * collection, and the map's backdrop and symbol-scale events are raised again as property changes.
 * A DispatcherTimer drives animation by handing one shared time to every symbol on each tick.
 * StartAnimating and StopAnimating switch the timer, and so do the DisableAnimation and
 * EnableAnimation mediator messages. Each symbol view model gets this object as its Parent, which
 * MainWindowViewModel's drag code passes along as the dragged data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Windows.Threading;
using WeatherMap;
using SollaZa.MVVMLib;
using SollaZa.Model.Document;
using SollaZa.Model.Commands;

namespace SollaZa.ViewModel
{
    public class MapViewModel : ViewModelBase
    {
        private Map map;
        private DispatcherTimer timer;
        ReadOnlyCollectionProxy<SymbolInstance, SymbolViewModel> symbols;

        public MapViewModel(Map map, Mediator mediator)
        {
            this.map = map;
            // The proxy builds a SymbolViewModel for each SymbolInstance through the factory
            // lambda, and those view models start with no Parent, so the loop below and
            // symbols_CollectionChanged fill it in.
            symbols = new ReadOnlyCollectionProxy<SymbolInstance, SymbolViewModel>(
                map.SymbolInstances, param => new SymbolViewModel(param));

            symbols.CollectionChanged += symbols_CollectionChanged;

            foreach (SymbolViewModel symbol in symbols)
            {
                symbol.Parent = this;
            }

            map.BackdropChanged += map_BackdropChanged;
            map.SymbolScaleChanged += map_SymbolScaleChanged;

            // The timer starts disabled, so nothing animates until StartAnimating or an
            // EnableAnimation message; at 30 ms it ticks about 33 times a second.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(30);
            timer.Tick += timer_Tick;

            if (mediator != null)
            {
                mediator.Register("DisableAnimation", a => timer.IsEnabled = false);
                mediator.Register("EnableAnimation", a => timer.IsEnabled = true);
            }
        }

        public void StartAnimating()
        {
            timer.IsEnabled = true;
        }

        public void StopAnimating()
        {
            timer.IsEnabled = false;
        }

        public Map Map
        {
            get
            {
                return map;
            }
        }

        public IEnumerable<SymbolViewModel> Symbols
        {
            get
            {
                return symbols;
            }
        }

        public MapBackdrop Backdrop
        {
            get
            {
                return map.MapBackdrop;
            }
        }

        public double SymbolScale
        {
            get
            {
                return map.SymbolScale;
            }
        }

        private void symbols_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions need a Parent, so every other action is ignored.
            if (e.Action != NotifyCollectionChangedAction.Add)
            {
                return;
            }

            foreach (SymbolViewModel symbol in e.NewItems)
            {
                symbol.Parent = this;
            }
        }

        public void AddSymbol(Symbol symbol, Point position)
        {
            SymbolInstance newInstance = new SymbolInstance(symbol);

            newInstance.Position = position;
            // Adding goes through the command buffer so the placement can be undone.
            App.Current.CommandBuffer.Apply(new AddSymbolCommand(map, newInstance));
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // The time is read once per tick so every symbol on the map is drawn for the same
            // moment.
            int now = TickCount.AsNonNegative;

            foreach (SymbolViewModel svm in Symbols)
            {
                svm.SetTime(now);
               
            }
        }

        private void map_SymbolScaleChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("SymbolScale");
        }

        private void map_BackdropChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Backdrop");
        }
    }
}
