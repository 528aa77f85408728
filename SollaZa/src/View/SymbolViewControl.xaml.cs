using SollaZa.Model.Document;
using SollaZa.MVVMLib;
using SollaZa.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaZa.View
{
    /// <summary>
    /// A placed symbol on the map: the frame's image at BaseHeight, its text, a rotate handle and
    /// in-place text editing, both going through the SymbolViewModel in DataContext.
    /// </summary>
    public partial class SymbolViewControl : UserControl
    {
        public static readonly DependencyProperty SymbolFrameProperty =
            DependencyProperty.Register("SymbolFrame", typeof(SymbolFrame), typeof(SymbolViewControl),
            new PropertyMetadata(null, (d, e) => ((SymbolViewControl)d).UpdateVisual()));

        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(Point), typeof(SymbolViewControl),
            new PropertyMetadata(new Point(0, 0), PositionChanged));

        private double baseHeight;
        private double dragStartMouseAngle;
        private double dragStartAngle;

        public SymbolFrame SymbolFrame
        {
            get { return (SymbolFrame)GetValue(SymbolFrameProperty); }
            set { SetValue(SymbolFrameProperty, value); }
        }

        public Point Position
        {
            get { return (Point)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public double BaseHeight
        {
            get { return baseHeight; }
            set
            {
                if (baseHeight != value)
                {
                    baseHeight = value;
                    UpdateVisual();
                }
            }
        }

        public bool IsEditing { get; private set; }
        public bool IsHandleHovered { get; private set; }
        public bool IsDraggingHandle { get; private set; }

        private SymbolViewModel ViewModel
        {
            get { return DataContext as SymbolViewModel; }
        }

        public SymbolViewControl()
        {
            InitializeComponent();

            MouseEnter += delegate { UpdateHandle(); };
            MouseLeave += delegate { UpdateHandle(); };
            MouseLeftButtonDown += SymbolViewControl_MouseLeftButtonDown;

            rotateHandle.MouseEnter += delegate { SetHandleHovered(true); };
            rotateHandle.MouseLeave += delegate
            {
                if (!IsDraggingHandle)
                {
                    SetHandleHovered(false);
                }
            };
            rotateHandle.MouseLeftButtonDown += rotateHandle_MouseLeftButtonDown;
            rotateHandle.MouseMove += rotateHandle_MouseMove;
            rotateHandle.MouseLeftButtonUp += delegate { rotateHandle.ReleaseMouseCapture(); };
            rotateHandle.LostMouseCapture += rotateHandle_LostMouseCapture;

            editBox.KeyDown += editBox_KeyDown;
            editBox.LostKeyboardFocus += delegate { EndEdit(true); };
        }

        // The map panel places its children by Position, so a new position re-arranges it.
        static void PositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapViewPanel panel = KVisualTreeHelper.FindAncestor<MapViewPanel>(d);
            if (panel != null)
            {
                panel.InvalidateArrange();
            }
        }

        /// <summary>
        /// Sizes the image and places the text for the current frame. A null frame (a symbol
        /// without a handle highlight) keeps the last one shown.
        /// </summary>
        private void UpdateVisual()
        {
            SymbolFrame frame = SymbolFrame;
            if (frame == null)
            {
                return;
            }

            Size imageSize = SymbolView.ImageSizeOf(frame, baseHeight);
            image.Source = SymbolView.ImageOf(frame);
            image.Width = imageSize.Width;
            image.Height = imageSize.Height;
            rotation.Angle = frame.Angle;

            label.Text = frame.Text;
            label.FontSize = SymbolView.TextSizeOf(frame, baseHeight);
            label.Foreground = SymbolView.TextBrushOf(frame);
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(label, SymbolView.TextOffset(frame.TextPosition, imageSize.Width, label.DesiredSize.Width));
            Canvas.SetTop(label, (imageSize.Height - label.DesiredSize.Height) / 2.0);

            UpdateHandle();
        }

        /// <summary>
        /// The handle is shown while the mouse is over a symbol that has one. Its point is given
        /// as a fraction of the image size and turns with the image.
        /// </summary>
        private void UpdateHandle()
        {
            SymbolViewModel vm = ViewModel;
            if (vm == null || !vm.RotateHandle.HasValue || !(IsMouseOver || IsDraggingHandle) || IsEditing)
            {
                rotateHandle.Visibility = Visibility.Collapsed;
                return;
            }
            Point handle = vm.RotateHandle.Value;
            Canvas.SetLeft(rotateHandle, handle.X * image.Width - rotateHandle.Width / 2.0);
            Canvas.SetTop(rotateHandle, handle.Y * image.Height - rotateHandle.Height / 2.0);
            rotateHandle.Visibility = Visibility.Visible;
        }

        private void SetHandleHovered(bool hovered)
        {
            IsHandleHovered = hovered;
            if (ViewModel != null)
            {
                ViewModel.HandleHovered = hovered;
            }
        }

        // Angle of the mouse around the image centre, in degrees clockwise like RotateTransform.
        private double MouseAngle(MouseEventArgs e)
        {
            Vector v = (Vector)e.GetPosition(this) - image.ImageCenter();
            return Math.Atan2(v.Y, v.X) * 180.0 / Math.PI;
        }

        void rotateHandle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            IsDraggingHandle = true;
            dragStartMouseAngle = MouseAngle(e);
            dragStartAngle = ViewModel.Angle;
            rotateHandle.CaptureMouse();
            e.Handled = true;
        }

        void rotateHandle_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsDraggingHandle && ViewModel != null)
            {
                ViewModel.Angle = dragStartAngle + MouseAngle(e) - dragStartMouseAngle;
            }
        }

        void rotateHandle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            IsDraggingHandle = false;
            if (!rotateHandle.IsMouseOver)
            {
                SetHandleHovered(false);
            }
            UpdateHandle();
        }

        void SymbolViewControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && ViewModel != null && !IsEditing)
            {
                BeginEdit();
                e.Handled = true;
            }
        }

        private void BeginEdit()
        {
            IsEditing = true;
            UpdateHandle();
            editBox.Text = ViewModel.Text;
            editBox.FontSize = label.FontSize;
            Canvas.SetLeft(editBox, Canvas.GetLeft(label));
            Canvas.SetTop(editBox, Canvas.GetTop(label));
            label.Visibility = Visibility.Hidden;
            editBox.Visibility = Visibility.Visible;
            editBox.Focus();
            editBox.SelectAll();
        }

        private void EndEdit(bool commit)
        {
            if (!IsEditing)
            {
                return;
            }
            IsEditing = false;
            editBox.Visibility = Visibility.Collapsed;
            label.Visibility = Visibility.Visible;
            if (commit && ViewModel != null && editBox.Text != ViewModel.Text)
            {
                ViewModel.Text = editBox.Text;
            }
        }

        void editBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                EndEdit(e.Key == Key.Enter);
                e.Handled = true;
            }
        }
    }
}
