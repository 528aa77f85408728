/*
 * Shows a map's backdrop and symbols and lets the user move a symbol, or drop a new one from a
 * palette, by dragging with the left button. A press records the symbol under the pointer. The
 * first move after that press, or a call to BeginDrag for a palette symbol, starts a drag that
 * shows a floating copy in an adorner and captures the mouse. On release the copy is removed, and
 * the code either sets the existing symbol's Position or asks the MapViewModel to add the palette
 * symbol, in coordinates converted by the MapViewPanel. The fields below carry this state from one
 * mouse event to the next.
 */
using SollaZa.Model.Document;
using SollaZa.MVVMLib;
using SollaZa.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace SollaZa.View
{
    /// <summary>
    /// Interaction logic for MapViewControl.xaml
    /// </summary>
    public partial class MapViewControl : UserControl
    {
        #region Properties

        /// <summary>
        /// Symbol control under the last left press, and its view model. vm stays null for a
        /// palette drag, which is how MouseUp tells a move from an add.
        /// </summary>
        private SymbolViewControl clickedElement;
        private SymbolViewModel vm;

        private bool isDragging;
        /// <summary>
        /// dragOffset is the vector from the grab point to the image center, and it is zero for
        /// palette drags. centerOffset is the image center of the drag preview.
        /// </summary>
        private Vector dragOffset;
        private Vector centerOffset;

        private ElementAdorner dragAdorner;
        private Symbol paletteSymbol;

        /// <summary>
        /// The mouse handlers below do nothing unless this is true, and the constructor starts it
        /// as false.
        /// </summary>
        public bool IsEditable { get; set; }

        #endregion

        #region Methods

        public MapViewControl()
        {
            InitializeComponent();
            this.IsEditable = false;

            DataContextChanged += MapViewControl_DataContextChanged;
        }

        void MapViewControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooks the old context before hooking the new one, so only the current view model's
            // Backdrop changes reach this control.
            if (e.OldValue != null && e.OldValue is INotifyPropertyChanged)
            {
                (e.OldValue as INotifyPropertyChanged).PropertyChanged -= MapViewControl_PropertyChanged;
            }

            if (e.NewValue != null && e.NewValue is INotifyPropertyChanged)
            {
                (e.NewValue as INotifyPropertyChanged).PropertyChanged += MapViewControl_PropertyChanged;
            }

            // Loads the backdrop image at once, because a new context raises no PropertyChanged
            // for the Backdrop it already has.
            if (DataContext is MapViewModel)
            {
                backdrop.Source = (DataContext as MapViewModel).Backdrop.GetImage4to3();
            }
        }

        void MapViewControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reads the Backdrop from the current DataContext rather than from sender.
            if (e.PropertyName == "Backdrop" && DataContext is MapViewModel)
            {
                backdrop.Source = (DataContext as MapViewModel).Backdrop.GetImage4to3();
            }
        }
        public void BeginDrag(Symbol symbol)
        {

            // Ignored while a drag is already running, so a second call cannot replace the
            // preview.
            if (!this.isDragging)
            {
                paletteSymbol = symbol;
                clickedElement = null;
                // Clearing both of these marks the drag as a palette drag for MouseUp.
                vm = null;


                isDragging = true;
                // A zero offset keeps the preview's image center under the pointer.
                dragOffset = new Vector(0, 0);

                AdornerLayer aLayer = AdornerLayer.GetAdornerLayer(this);
                MapViewPanel panel = KVisualTreeHelper.FindVisualChild<MapViewPanel>(itemsControl);

                //Create a dummy element to show while dragging.
                SymbolViewControl svc = new SymbolViewControl();
                svc.SymbolFrame = symbol.GetFrame(false, 0, symbol.DefaultText);
                svc.BaseHeight = panel.BaseHeight;
                dragAdorner = new ElementAdorner(this, svc);
                aLayer.Add(dragAdorner);

                // Lays out the preview right away, before its image center is read, instead of
                // waiting for a layout pass.
                svc.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                svc.Arrange(new Rect(0, 0, svc.DesiredSize.Width, svc.DesiredSize.Height));

                centerOffset = svc.image.ImageCenter();

                // With the mouse captured, the following moves and the release come here even when
                // the pointer leaves the control.
                this.CaptureMouse();
            }
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press only records the symbol that was hit. Dragging begins in MouseMove.
            if (!IsEditable || e.ChangedButton != MouseButton.Left) return;

            // Containers are hit-tested in item order, and the first hit wins.
            foreach (object symbol in itemsControl.ItemsSource)
            {
                UIElement r = (UIElement)itemsControl.ItemContainerGenerator.ContainerFromItem(symbol);
                
                //Check if mouse press was in one of the items

                HitTestResult result = VisualTreeHelper.HitTest(r, e.GetPosition(r));
                if (result != null)
                {
                    //Find the SymbolViewControl embedded in this template
                    clickedElement = KVisualTreeHelper.FindVisualChild<SymbolViewControl>(r);
                    vm = symbol as SymbolViewModel;
                    // Lets the event keep routing after the hit is recorded.
                    e.Handled = false;
                    break;
                }
            }
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsEditable) return;
            // Any move after a press starts a drag, unless the symbol is being edited or its
            // handle is hovered or being dragged.
            if (clickedElement != null && !this.isDragging && !this.clickedElement.IsEditing && !this.clickedElement.IsHandleHovered && !this.clickedElement.IsDraggingHandle)
            {
                this.isDragging = true;

                Vector centerOffset = clickedElement.image.ImageCenter();

                // Example: an image center of (30,40) and a press at (10,20) in the element give a
                // dragOffset of (20,20).
                this.dragOffset = centerOffset - (Vector)e.GetPosition(clickedElement);
                this.centerOffset = centerOffset;

                AdornerLayer aLayer = AdornerLayer.GetAdornerLayer(this);

                //Create a dummy element to show while dragging.
                SymbolViewControl svc = new SymbolViewControl();
                // The preview binds SymbolFrame from the same view model, which is set as its
                // DataContext below.
                svc.SetBinding(SymbolViewControl.SymbolFrameProperty, new Binding("SymbolFrame"));

                MapViewPanel panel = KVisualTreeHelper.FindVisualChild<MapViewPanel>(itemsControl);

                svc.BaseHeight = panel.BaseHeight;

                svc.DataContext = vm;
                this.dragAdorner = new ElementAdorner(this, svc);
                aLayer.Add(this.dragAdorner);

                // Hidden, unlike Collapsed, keeps the original's layout slot, so only the preview
                // is visible.
                clickedElement.Visibility = Visibility.Hidden;

                this.CaptureMouse();
            }
            else if (isDragging)
            {
                // Places the preview's top-left corner. With the numbers above and the pointer at
                // (200,100), X is 200-30+20 = 190, so the original grab point stays under the
                // pointer.
                dragAdorner.XOffset = e.GetPosition(this).X - this.centerOffset.X + this.dragOffset.X;
                dragAdorner.YOffset = e.GetPosition(this).Y - this.centerOffset.Y + this.dragOffset.Y;

            }
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsEditable) return;

            if (isDragging)
            {
                this.ReleaseMouseCapture();

                AdornerLayer aLayer = AdornerLayer.GetAdornerLayer(this);
                aLayer.Remove(dragAdorner);

                dragAdorner = null;

                if (clickedElement != null)
                {
                    clickedElement.Visibility = Visibility.Visible;
                }

                MapViewPanel panel = KVisualTreeHelper.FindVisualChild<MapViewPanel>(itemsControl);
                if (panel != null)
                {
                    this.isDragging = false;

                    //The point is the mouse point, plus the dragOffset (it's relative to the dragged element).
                    Point coords = panel.ViewToNormalizedCoords(e.GetPosition(panel) + this.dragOffset);

                    // Adding dragOffset turns the pointer position into the image center, which is
                    // the point ArrangeOverride places on Position. A non-null vm means an
                    // existing symbol was moved.
                    if(vm != null)
                    {
                        vm.Position = coords; //Reposition it.
                    }
                    else
                    {
                        //Clone!
                        (this.DataContext as MapViewModel).AddSymbol(paletteSymbol, coords);
                    }
                }
            }
            // Also reset after a click with no movement, so a later move cannot start a drag from
            // a stale press.
            clickedElement = null;
            this.isDragging = false;
        }
        #endregion
    }
}
