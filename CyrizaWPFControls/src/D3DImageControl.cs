using System;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Security.Permissions;

namespace Cyriza
{
    /// <summary>
    /// This class is an System.Windows.Controls.Image element that uses a D3DImage
    /// surface to render a child ID3DScene's 
    /// </summary>
    public class D3DImageControl : Image
    {
        //-- Protected Members -------------------------------------------------
        protected ID3DScene _d3dScene;

        //-- Private Members ---------------------------------------------------
        private D3DImage _d3dImage;

        /// <summary>
        /// Zero means no back buffer is attached; UpdateScene renders nothing while it is zero.
        /// </summary>
        private IntPtr _sceneSurfacePtr = IntPtr.Zero;

        /// <summary>
        /// Measure always reports this fixed size, so the parent's arrange size decides the real
        /// size.
        /// </summary>
        private const int MIN_SIZE = 10;

        /// <summary>
        /// Constructor for the D3DImageControl.
        /// </summary>
        public D3DImageControl()
        {
            // If this flag is set, we are in VisualStudio Designer mode.  To avoid crashing the designer,
            // we must abort here before trying to create a D3DImage object.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // Create the D3DImage, which is the object that is actually rendering the D3D
            // surface.
            _d3dImage = new D3DImage();

            // Tell the Image this Image element is wrapping to use the D3DImage object
            // as its data.
            Source = _d3dImage;

            // Set a callback to get notified if the availability of the front-buffer
            // surface of our D3DImage changes state.  This allows us to pause and resume
            // rendering to prevent unnecessary GPU-hogging.
            _d3dImage.IsFrontBufferAvailableChanged += new DependencyPropertyChangedEventHandler(OnIsFrontBufferAvailableChanged);
        }

        /// <summary>
        /// Public method to tell the D3DImage wrapper object that it is going offline, and
        /// to de-reference the underlying ID3DScene.
        /// </summary>
        public void Shutdown()
        {
            StopRenderingScene();
            // Without a scene, a front buffer that becomes available again starts nothing.
            _d3dScene = null;
        }

        /// <summary>
        /// We override this method from the parent Image so we can return a minimal size -- this will
        /// allow this element to inherit the size of its parent.  (By default, Images will measure
        /// to a size based on the size of the image source bitmap, which we don't want to do here --
        /// we want this Image to be the same size as its parent.)
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Do not call the base class
            return new Size(MIN_SIZE, MIN_SIZE); // override Image's behaviour to "inherit" parent size
        }

        /// <summary>
        /// We override this method so we can resize the D3D objects at the same time  that
        /// our Image/D3D objects are being resized.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Do not call the base
            if ((ActualWidth == finalSize.Width) && (ActualHeight == finalSize.Height))
                return finalSize;

            // If we have a scene, and the size changed, then update the scene's size
            if (_d3dScene != null)
            {
                // Only reached when the arranged size differs from the current actual size, so the
                // scene is resized once per real size change.
                SetSceneSize(finalSize.Width, finalSize.Height);
            }

            return finalSize;
        }

        /// <summary>
        /// This allows another entity to set a new D3DScene to use for rendering.
        /// </summary>
        public virtual void SetScene(ID3DScene scene)
        {
            // Stops the old scene first so it is released and detached from the rendering event
            // before the field is replaced.
            StopRenderingScene();

            _d3dScene = scene;

            // A null scene leaves the control stopped with no scene.
            if (scene != null)
            {
                BeginRenderingScene();
            }
        }

        /// <summary>
        /// Private method to use to set this Image control's size-- this updates the child's
        /// scene size, too.
        /// </summary>
        private void SetSceneSize(double width, double height)
        {
            if (_d3dScene != null)
            {
                // Fractional sizes are truncated, e.g. 200.7 x 99.5 becomes 200 x 99.
                _d3dScene.SetSize((int)width, (int)height);
            }

            // A change in back buffer size means a change in Direct3D surface, which needs to be updated in the D3DImage b/c the old
            // back buffer will be destroyed and a new one created.
            UpdateSceneSurfacePointer(_d3dScene);
        }

        /// <summary>
        /// Private method to update a scene's render surface
        /// </summary>
        private void UpdateSceneSurfacePointer(ID3DScene d3dScene)
        {
            // Retrieve the Direct3D surface used as the render target
            _sceneSurfacePtr = d3dScene.GetRenderTarget();

            // Call locking prior to calling any setter/getter methods of D3DImage.
            _d3dImage.Lock();

            // SetBackBuffer requires a surface that has already been locked. This surface should not
            // be locked when you retrieve the pointer.
            _d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, _sceneSurfacePtr);
            // Unlock must follow every Lock, or the image stays locked.
            _d3dImage.Unlock();
        }

        /// <summary>
        /// Callback to handle when the front-buffer of our D3DImage is available.  This means we
        /// can begin rendering our image, so we do SetSize, which calls UpdateSceneSurfacePointer,
        /// to get our D3DImage primed to accept the render surface, and then we kick off the render
        /// loop.
        /// </summary>
        private void OnIsFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Rendering is resumed or stopped whenever the front buffer comes or goes, e.g. when
            // the device is lost.
            if (_d3dImage.IsFrontBufferAvailable)
            {
                BeginRenderingScene();
            }
            else
            {
                StopRenderingScene();
            }
        }

        private bool BeginRenderingScene()
        {
            if (_d3dImage.IsFrontBufferAvailable && _d3dScene != null)
            {
                // Initialize the scene
                long result = _d3dScene.InitializeScene();
                // A nonzero result means initialization failed; the rendering event is then not
                // subscribed and false is returned.
                if (result != 0)
                {
                    return false;
                }

                // Define the size of the scene that we show using our Image control.
                SetSceneSize(ActualWidth, ActualHeight);

                // Subscribe to the CompositionTarget.Rendering event, which allows us to render our scene
                CompositionTarget.Rendering += OnRendering;
            }
            // Also returns true when nothing was started because there is no scene or no front
            // buffer.
            return true;
        }

        private void StopRenderingScene()
        {
            // Removing a handler that was never added has no effect, so this is callable in any
            // state.
            CompositionTarget.Rendering -= OnRendering;
            
            if (null != _d3dScene)
            {
                _d3dScene.ReleaseScene();
                // Clearing the pointer makes UpdateScene skip rendering until a new back buffer is
                // set.
                _sceneSurfacePtr = IntPtr.Zero;
            }
        }

        private void OnRendering(object sender, EventArgs e)
        {
            UpdateScene();
        }

        private void UpdateScene()
        {
            // Rendering happens only with an available front buffer and a set back buffer; the
            // whole surface is then marked dirty so it is presented.
            if (_d3dImage.IsFrontBufferAvailable && _sceneSurfacePtr != IntPtr.Zero)
            {
                _d3dImage.Lock();

                _d3dScene.RenderScene();

                _d3dImage.AddDirtyRect(new Int32Rect(0, 0, _d3dImage.PixelWidth, _d3dImage.PixelHeight));

                _d3dImage.Unlock();
            }
        }
    }
}
