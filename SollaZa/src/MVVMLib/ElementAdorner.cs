using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace SollaZa.MVVMLib
{

/// <summary>
/// The ElementAdorner is essentially a dummy class that allows you to place
/// an element on a complete different place in the visual tree.
/// Intended to be used as class for spawning controls near ScrollViewers.
/// For more info, see http://www.wpfwiki.com/overview.aspx?title=Spawning+Controls+with+Adorners.
/// </summary>
/// 

    public class ElementAdorner : Adorner
    {
        // Variables
        private FrameworkElement child;
        /// <summary>
        /// These offsets are applied as a translation ahead of the adorned element's own transform;
        /// see GetDesiredTransform.
        /// </summary>
        private double xOffset;
        private double yOffset;


        /// <summary>
        /// Determines the number of visual child elements for a parent element.
        /// </summary>
        protected override int VisualChildrenCount { get { return 1; } }

        /// <summary>
        /// Gets or sets the x offset. This property is required for animating. 
        /// </summary>
        public double XOffset
        {
            get { return this.xOffset; }
            // Setting an offset asks the adorner layer to refresh, so the new position shows
            // without a new layout pass of the adorned element.
            set { this.xOffset = value; this.UpdatePosition(); }
        }
        /// <summary>
        /// Gets or sets the y offset.
        /// </summary>
        public double YOffset
        {
            get { return this.yOffset; }
            set { this.yOffset = value; this.UpdatePosition(); }
        }


        /// <summary>
        /// Creates a new ElementAdorner object for a given UIElement which gets adorned bij the child control. 
        /// </summary>
        /// <param name="adornedElement">Element to adorn by the adorner.</param>
        /// <param name="child">Element used for adorning.</param>
        public ElementAdorner(UIElement adornedElement, FrameworkElement child)
            : base(adornedElement)
        {
            this.child = child;
            this.AddLogicalChild(child);
            this.AddVisualChild(child);
        }

        /// <summary>
        /// Overrides the GetVisualChild method. Returns the position of the child element in the tree.
        /// </summary>
        /// <param name="index">Index of child element in the tree.</param>
        /// <returns>Visual of child element at specified index.</returns>
        protected override Visual GetVisualChild(int index)
        {
            // The index is ignored because VisualChildrenCount is always 1.
            return child;
        }

        /// <summary>
        /// Overrided MeasureOverride method
        /// </summary>
        /// <param name="constraint">Available size.</param>
        /// <returns>The size of the adorner.</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            this.child.Measure(constraint);
            return this.child.DesiredSize;
        }

        /// <summary>
        /// Overrided ArrangeOverride method. Updates all visual children of an element.
        /// </summary>
        /// <param name="finalSize">Size of childs.</param>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The child is placed at the adorner's origin at its desired size, ignoring finalSize.
            // Placement comes only from the offsets.
            this.child.Arrange(new Rect(0, 0, this.child.DesiredSize.Width, this.child.DesiredSize.Height));
            return this.child.DesiredSize;
        }

        /// <summary>
        /// Overrides the GetDesiredTransform method.
        /// </summary>
        /// <param name="transform">Current transformation of the adorned element.</param>
        /// <returns>General transform to use for the adorner's desired transform.</returns>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup group = new GeneralTransformGroup();
            // The offset translation comes first, so it is in the child's local space before the
            // adorned element's transform applies. For example, XOffset 10 with the element
            // translated by 100 puts the child at 110.
            group.Children.Add(new TranslateTransform(this.xOffset, this.yOffset));
            group.Children.Add(base.GetDesiredTransform(transform));
            return group;
        }


        /// <summary>
        /// Updates the position.
        /// </summary>
        private void UpdatePosition()
        {
            // Before the adorner is added to an AdornerLayer, Parent is null and the refresh is
            // skipped. The stored offset is still used once it is laid out.
            AdornerLayer adorner = this.Parent as AdornerLayer;
            if (adorner != null)
            {
                adorner.Update(this.AdornedElement);
            }
        }

    }
}
