using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Windows;
using SollaZa.NewRecordingStudio.Controllers;
using SollaZa.NewRecordingStudio.MediaCapture;
using SollaZa.NewRecordingStudio.View;
using SollaZa.Model.Document;

namespace SollaZa.NewRecordingStudio {
    /// <summary>
    /// Entry point for the recording studio window; Run blocks until the modal window closes.
    /// </summary>
    public static class RecordingStudioMain {
        public const int CaptureBufferSize = 8;
        public const int CountdownDuration = 5;

        public static void Run(Window parent, Project project) {
            var state = new RecordingState();

            // This is hacky.. ideally there'll be a data service the RS is connected to which will just give it an IEnumerable<string>
            state.setupAutocueText.Value = GetSetupAutocueText();
            // The maps are deep-copied so edits made while recording do not touch the project's
            // own maps until the caller decides otherwise.
            state.projectAndMaps.SetValue(new Tuple<Project, IList<Map>>(project, CloneMaps(project)));

            // One token governs the lifetime of everything the controller wires up; cancelling it
            // disposes the capture and detaches listeners.
            var lifetimeSource = new System.Threading.CancellationTokenSource();

            var view = new RSWindow();
            view.Owner = parent;

            var capture = new Capture2();
            // Registered before the controller starts so the capture is disposed on cancel even if
            // setup later fails.
            lifetimeSource.Token.Register(capture.Dispose);
            try {
                new RSWindowController(view, lifetimeSource.Token, state, capture);

                view.ShowDialog();
            } finally {
                // Cancel only after ShowDialog returns, that is once the window has closed, so
                // nothing is torn down while the window is still in use; also when either throws.
                lifetimeSource.Cancel();
            }
        }

        /// <summary>
        /// Performs a deep-copy of the project's maps.
        /// </summary>
        private static IList<Map> CloneMaps(Project project) {
            List<Map> maps = new List<Map>();
            // A null project yields an empty list rather than an exception.
            if (project != null) {
                foreach (Map map in project.Maps) {
                    maps.Add(map.Clone());
                }
            }
            return maps;
        }

        private static IEnumerable<Tuple<string, string>> GetSetupAutocueText() {

            ResourceManager resourceManager = new ResourceManager(@"SollaZa.View.StringTable", Assembly.GetExecutingAssembly());
            string title = resourceManager.GetString("autocueExampleTitle");
            string content = resourceManager.GetString("autocueExampleText");
            // The resource text uses a {0} placeholder for line breaks, which is filled with "\n"
            // here.
            content = string.Format(content,"\n");
            var titles = new List<Tuple<string, string>>();
            // The same sample slide is added three times so the autocue has several slides to
            // scroll through.
            for (int i = 0; i < 3; i++) {
                titles.Add(new Tuple<string, string>(title, content));
            }
            return titles;
        }
    }

    /// <summary>
    /// A helper to manage a reference counted object.
    ///
    /// Although this is a helper for managing scarce resources, it assumes that no reference cycles
    /// may exist using it, so a full garbage collector is not needed.
    /// </summary>
    public class RefCounted<T> where T : IDisposable {
        public readonly T Value;
        public RefCounted(T value) {
            this.Value = value;
        }
        public void AddRef() {
            lock (sentinel) {
                if (refCount == 0) {
                    throw new ObjectDisposedException("refcounted value");
                }
                refCount += 1;
            }
        }
        public void Release() {
            lock (sentinel) {
                if (refCount == 0) {
                    throw new ObjectDisposedException("refcounted value");
                }
                refCount -= 1;
                if (refCount == 0) {
                    this.Value.Dispose();
                }
            }
        }
        /// <summary>
        /// The lock object is static, so all instances of a given T share one lock; this serialises
        /// them but keeps each count separate.
        /// </summary>
        private static object sentinel = new object();
        private int refCount = 1;
    }

    public static class RefCountExtensions {
        public static RefCounted<T> RefCount<T>(this T value) where T : IDisposable {
            return new RefCounted<T>(value);
        }
    }

    /// <summary>
    /// Just in case we are not running on .Net 4.0
    /// </summary>
    public class Tuple<T> {
        public T Item1 { get; set; }
        public Tuple(T first) {
            Item1 = first;
        }
    }
    public class Tuple<T, T2> : Tuple<T> {
        public T2 Item2 { get; set; }
        public Tuple(T first, T2 second) : base(first) {
            Item2 = second;
        }
    }
    public class Tuple<T, T2, T3> : Tuple<T, T2> {
        public T3 Item3 { get; set; }
        public Tuple(T first, T2 second, T3 third) : base(first, second) {
            Item3 = third;
        }
    }
    public class Tuple<T, T2, T3, T4> : Tuple<T, T2, T3> {
        public T4 Item4 { get; set; }
        public Tuple(T first, T2 second, T3 third, T4 fourth) : base(first, second, third) {
            Item4 = fourth;
        }
    }

    /// <summary>
    /// A type which, like void, carries no information.
    /// </summary>
    public struct Unit : IEquatable<Unit> {
        /// <summary>
        /// Every Unit is equal to every other, so Equals, == and the hash code are constant.
        /// </summary>
        private static readonly Unit value = new Unit();
        public static Unit Value {
            get { return value; }
        }
        public override string ToString() {
            return "unit";
        }
        public bool Equals(Unit other) {
            return true;
        }
        public override bool Equals(object obj) {
            return obj is Unit;
        }
        public override int GetHashCode() {
            return 0;
        }
        public static bool operator ==(Unit first, Unit second) {
            return true;
        }
        public static bool operator !=(Unit first, Unit second) {
            return false;
        }
    }
}
