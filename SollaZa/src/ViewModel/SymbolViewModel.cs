/*
 * Adapts one SymbolInstance for display and editing. Edits to Position, Angle and Text become
 * commands on App.Current.CommandBuffer so they can be undone, while the instance's change events
 * raise the matching properties. SetTime stores an animation time and rebuilds the frame to draw,
 * and MapViewModel's timer calls it on each tick. SymbolFrame gives the view either that animated
 * frame or, while HandleHovered is set, the rotate-handle highlight frame.
 */
using SollaZa.Model.Commands;
using SollaZa.Model.Document;
using SollaZa.MVVMLib;
using System.Windows;

namespace SollaZa.ViewModel
{
    public class SymbolViewModel : ViewModelBase
    {
        SymbolInstance symbolInstance;
        SymbolFrame symbolFrame;
        int milliseconds;
        SymbolFrame hoverFrame;
        bool handleHovered;

        /// <summary>
        /// Set by MapViewModel after construction; a drag started on a symbol carries this parent
        /// as its data.
        /// </summary>
        public MapViewModel Parent { get; set; }

        public Point Position
        {
            get
            {
                return symbolInstance.Position;
            }
            set
            {
                App.Current.CommandBuffer.Apply(new MoveSymbolCommand(symbolInstance, value));
                OnPropertyChanged("Position");
            }
        }

        public double Angle
        {
            get
            {
                return symbolInstance.Angle;
            }
            set
            {
                // The command receives both the current angle and the new one.
                Command newCommand = new RotateSymbolCommand(symbolInstance, symbolInstance.Angle, value);

                // Successive rotations are merged into one block so that a large rotation
                // such as 360 or 720 degrees undoes correctly in a single step.
                if (App.Current.CommandBuffer.Peek() is RotateSymbolCommand) // If the last undo was a rotate command, append to it.
                {
                    App.Current.CommandBuffer.AppendBlock();
                    App.Current.CommandBuffer.Apply(newCommand);
                    App.Current.CommandBuffer.EndBlock();
                }
                else
                {
                    App.Current.CommandBuffer.Apply(newCommand);
                }
                OnPropertyChanged("Angle");
                // The frame is rebuilt here because the AngleChanged handler only raises Angle.
                UpdateFrame();
            }
        }

        public Point? RotateHandle
        {
            get
            {
                return symbolInstance.Symbol.RotateHandle;
            }
        }

        public SymbolFrame SymbolFrame
        {
            get
            {
                if (!handleHovered)
                {
                    return symbolFrame;
                }

                // hoverFrame can be null when the symbol has no handle highlight, so this getter
                // can return null while hovered.
                return hoverFrame;
            }
        }
        public string Text
        {
            get
            {
                return symbolInstance.Text;
            }
            set
            {
                App.Current.CommandBuffer.Apply(new SetSymbolTextCommand(symbolInstance, value));
                OnPropertyChanged("Text");
            }
        }

        public bool HandleHovered
        {
            get
            {
                return handleHovered;
            }
            set
            {
                // No HandleHovered change is raised; UpdateFrame raises SymbolFrame, so the
                // getter's switch between the two frames is picked up.
                handleHovered = value;
                UpdateFrame();
            }
        }

        public SymbolViewModel(SymbolInstance symbolInstance)
        {
            this.symbolInstance = symbolInstance;
            symbolInstance.PositionChanged += symbolInstance_PositionChanged;
            symbolInstance.TextChanged += symbolInstance_TextChanged;
            symbolInstance.AngleChanged += symbolInstance_AngleChanged;

            // Both frames are built at time zero so SymbolFrame has a value before the first timer
            // tick.
            SetTime(0);
        }

        void symbolInstance_AngleChanged(object sender, SymbolInstanceEventArgs e)
        {
            OnPropertyChanged("Angle");
        }

        void symbolInstance_TextChanged(object sender, SymbolInstanceEventArgs e)
        {
            OnPropertyChanged("Text");
        }

        void symbolInstance_PositionChanged(object sender, SymbolInstanceEventArgs e)
        {
            OnPropertyChanged("Position");
        }

        private void UpdateFrame()
        {
            symbolFrame = symbolInstance.Symbol.GetFrame(true, milliseconds, symbolInstance.Text);
            // The frame's own angle is offset by the instance's rotation; for example, a frame at
            // 10 degrees on an instance rotated 45 is drawn at 55.
            symbolFrame.Angle += symbolInstance.Angle;
            hoverFrame = symbolInstance.Symbol.GetHandleHighlight(symbolInstance.Text);
            if (hoverFrame != null)
            {
                hoverFrame.Angle += symbolInstance.Angle;
            }

            OnPropertyChanged("SymbolFrame");
        }

        public void SetTime(int milliseconds)
        {
            this.milliseconds = milliseconds;
            UpdateFrame();
        }
    }
}
