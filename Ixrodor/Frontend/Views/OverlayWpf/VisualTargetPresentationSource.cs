using System;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows;

namespace Ixrodor.Frontend.Views.OverlayWpf
{
    /// <summary>
    /// Simple implementation of a PresentationSource wrapping
    /// a HostVisual, HwndSource and other relevant types.
    /// </summary>
    public class VisualTargetPresentationSource : PresentationSource, IDisposable
    {
        /// <summary>
        /// Constructs a VisualTargetPresentationSource instance using the host visual.
        /// </summary>
        /// <param name="hostVisual">HostVisual.</param>
        public VisualTargetPresentationSource(HostVisual hostVisual)
        {
            _visualTarget = new VisualTarget(hostVisual);

            // Registers this source with WPF so elements under the root visual can resolve their
            // PresentationSource.
            AddSource();
        }

        /// <summary>
        /// Disposes the VisualTargetPresentation source.
        /// </summary>
        public void Dispose()
        {
            // The source is unregistered before IsDisposed starts reporting true.
            RemoveSource();
            _isDisposed = true;
        }

        /// <summary>
        /// Implementation of the IsDisposed property.
        /// </summary>
        public override bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Accessor to the PresentationSource's content DesiredSize.
        /// </summary>
        public Size DesiredSize { get; private set; }

        /// <summary>
        /// Implementation of PresentationSource.CompositionTarget.
        /// </summary>
        protected override CompositionTarget GetCompositionTargetCore()
        {
            return _visualTarget;
        }

        /// <summary>
        /// Overrides <see cref="PresentationSource.RootVisual" />.
        /// </summary>
        public override Visual RootVisual
        {
            get
            {
                return _visualTarget.RootVisual;
            }
            set
            {
                Visual oldRoot = _visualTarget.RootVisual;
                // Set the root visual of the VisualTarget.  This visual will
                // now be used to visually compose the scene.
                _visualTarget.RootVisual = value;

                // Tell the PresentationSource that the root visual has
                // changed.  This kicks off a bunch of stuff like the
                // Loaded event.
                RootChanged(oldRoot, value);

                // Kickoff layout...
                UIElement rootElement = value as UIElement;
                if (rootElement != null)
                {
                    // Measuring with unbounded space lets the root take its natural size; it is
                    // then arranged at that size at the origin.
                    rootElement.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    rootElement.Arrange(new Rect(rootElement.DesiredSize));
                    DesiredSize = rootElement.DesiredSize;
                }
                else
                {
                    // A null or non-UIElement root has no layout, so it reports an empty size.
                    DesiredSize = new Size(0, 0);
                }
            }
        }

        private VisualTarget _visualTarget;
        private bool _isDisposed = false;

    }
}
