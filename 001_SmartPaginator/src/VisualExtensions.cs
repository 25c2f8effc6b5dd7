/*
 * Visual helpers: shallow and deep cloning of ContainerVisual trees, replaying a DrawingVisual's
 * drawing, comparing doubles within a small tolerance, and drawing a visual's whole subtree into
 * one DrawingContext. ShallowClone copies visual-level properties and lets IShallowCloneable types
 * copy their own state; DeepClone builds on it recursively.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SmartPaginator
{
    public static class VisualExtensions
    {
        public static T ShallowClone<T>(this T original, bool isForSplitting) where T : ContainerVisual, new()
        {
            // Created from the runtime type, so subclasses stay subclasses; that type needs a
            // public parameterless constructor.
            var copy = Activator.CreateInstance(original.GetType()) as T; 

            copy.CacheMode = original.CacheMode;
            copy.Clip = original.Clip;
            copy.Effect = original.Effect;
            copy.Offset = original.Offset;
            copy.Opacity = original.Opacity;
            copy.OpacityMask = original.OpacityMask;
            copy.Transform = original.Transform;
            copy.XSnappingGuidelines = original.XSnappingGuidelines;
            copy.YSnappingGuidelines = original.YSnappingGuidelines;

            // Types implementing IShallowCloneable copy their own state, told whether the copy is
            // made for splitting.
            if (typeof (IShallowCloneable).IsAssignableFrom(original.GetType()))
            {
                ((IShallowCloneable) copy).ShallowClone(original, isForSplitting);
            }

            return copy;
        }

        public static T DeepClone<T>(this T original) where T : ContainerVisual, new()
        {
            var copy = original.ShallowClone(isForSplitting: false);

            if (original is DrawingVisual)
                CopyDrawing(copy as DrawingVisual, original as DrawingVisual);

            // Only ContainerVisual children are cloned; other child visuals are not carried over.
            foreach (var child in original.Children)
            {
                var container = child as ContainerVisual;
                if (container != null)
                {
                    copy.Children.Add(container.DeepClone());
                    continue;
                }

            }
            return copy;
        }

        public static void CopyDrawing(DrawingVisual copy, DrawingVisual original)
        {
            if (original.Drawing != null)
            {
                using (var dc = copy.RenderOpen())
                {
                    dc.DrawDrawing(original.Drawing);
                }
            }
        }

        /// <summary>
        /// True only when v1 exceeds v2 by more than the tolerance: 100.002 against 100 is not
        /// greater, 100.004 is.
        /// </summary>
        public static bool IsGreaterThan(double v1, double v2)
        {
            var diff = v1 - v2;
            return (diff > 0 && Math.Abs(diff) > 0.0033333333333333335);
        }

        public static bool AreEqual(double v1, double v2)
        {
            return Math.Abs(v1 - v2) < 0.0033333333333333335;
        }

        public static void Draw(this Visual visual, DrawingContext drawingContext)
        {
            Draw(visual, drawingContext, visual);
        }

        /// <summary>
        /// Depth-first: each visual's drawing is placed with its transform to the root reference,
        /// so nested offsets end up in root coordinates. If that transform is not a Transform, the
        /// drawing is emitted untransformed.
        /// </summary>
        private static void Draw(Visual visual, DrawingContext drawingContext, Visual reference)
        {
            var drawing = VisualTreeHelper.GetDrawing(visual);
            if (drawing != null)
            {
                var transform = visual.TransformToAncestor(reference) as Transform;
                if (transform != null) drawingContext.PushTransform(transform);
                drawingContext.DrawDrawing(drawing);
                if (transform != null) drawingContext.Pop();
            }

            var count = VisualTreeHelper.GetChildrenCount(visual);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(visual, i) as Visual;
                if (child != null) Draw(child, drawingContext, reference);
            }
        }

        public interface IShallowCloneable
        {
            void ShallowClone(object original, bool isForSplitting);
        }

    }

}
