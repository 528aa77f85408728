using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace SollaZa.Model.Document
{
    /// <summary>
    /// One slide: a backdrop, the symbols placed on it and the presenter's script.
    /// </summary>
    public class Map
    {
        private static int lastId;

        private string script = "";
        private double symbolScale = 1.0;
        private MapBackdrop mapBackdrop;

        public event EventHandler ScriptChanged;
        public event EventHandler SymbolScaleChanged;
        public event EventHandler BackdropChanged;

        public Map(MapBackdrop backdrop)
        {
            Id = Interlocked.Increment(ref lastId);
            mapBackdrop = backdrop;
            SymbolInstances = new ObservableCollection<SymbolInstance>();
        }

        /// <summary>
        /// Unique among the maps of this run; the slide list's key.
        /// </summary>
        public int Id { get; private set; }

        public ObservableCollection<SymbolInstance> SymbolInstances { get; private set; }

        public string Script
        {
            get { return script; }
            set
            {
                script = value;
                Raise(ScriptChanged);
            }
        }

        public double SymbolScale
        {
            get { return symbolScale; }
            set
            {
                symbolScale = value;
                Raise(SymbolScaleChanged);
            }
        }

        public MapBackdrop MapBackdrop
        {
            get { return mapBackdrop; }
            set
            {
                mapBackdrop = value;
                Raise(BackdropChanged);
            }
        }

        /// <summary>
        /// A deep copy with its own Id: later edits of either map leave the other unchanged.
        /// Backdrops never change, so the copy shares this one.
        /// </summary>
        public Map Clone()
        {
            Map copy = new Map(mapBackdrop);
            copy.script = script;
            copy.symbolScale = symbolScale;
            foreach (SymbolInstance instance in SymbolInstances)
            {
                copy.SymbolInstances.Add(instance.Clone());
            }
            return copy;
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
