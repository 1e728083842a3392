namespace NeuraviewWPF
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Media;
    using Cyriza;
    

    /// <summary>
    /// TimelineDataD3DImageControl is our specific D3DImageControl that extends the baseclass to plot timeline data
    /// in our neuraview application.
    /// </summary>
    public class TimelineDataD3DImageControl : D3DImageControl, INotifyPropertyChanged
    {
        private bool _isLoading = false;
        private Color _dataColor = new Color();
        /// <summary>
        /// TimelineDataD3DImageControl Default Ctor
        /// </summary>
        public TimelineDataD3DImageControl()
        {
            // Every instance starts with a concrete D3DScene, so the casts below succeed unless a
            // caller later swaps in another ID3DScene.
            this.SetScene(new D3DScene());
        }

        /// <summary>
        /// the INotifyPropertyChanged Member.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Helper function that invokes the PropertyChanged Event if it is not null
        /// </summary>
        /// <param name="name">the name of the invoked property change</param>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the MaxVisibleYAxisValue, Calls into the scene
        /// </summary>
        public float MaxVisibleYAxisValue
        {
            get
            {
                if (this._d3dScene != null)
                {
                    return this._d3dScene.GetMaxVisibleYAxisValue();
                }

                return 0f;
            }

            set
            {
                if (this._d3dScene != null)
                {
                    // Compares against the scene's current value, so setting the same value raises
                    // no notification.
                    if (this.MaxVisibleYAxisValue != value)
                    {
                        this._d3dScene.SetMaxVisibleYAxisValue(value);
                        this.OnPropertyChanged("MaxVisibleYAxisValue");
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating the MaxYAxisValue, Calls into the scene. Being readonly it does not
        /// call OnPropertyChanged.
        /// </summary>
        public float MaxYAxisValue
        {
            get
            {
                if (this._d3dScene != null)
                {
                    return this._d3dScene.GetMaxYAxisValue();
                }

                return 0f;
            }
        }

        /// <summary>
        /// Gets a value indicating the DataUnitsString, Calls into the scene
        /// </summary>
        public string DataUnitsString
        {
            get
            {
                if (this._d3dScene != null)
                {
                    return this._d3dScene.GetDataUnitsString();
                }

                return "";
            }
        }

        /// <summary>
        /// Gets a value indicating whether is loading
        /// </summary>
        public bool IsLoading
        {
            get
            {
                D3DScene scene = this._d3dScene as D3DScene;
                if (scene != null)
                {
                    // Caches the scene's flag, so the last known value is still returned if the
                    // scene is not a D3DScene.
                    this._isLoading = scene.IsLoading;
                }
                
                return this._isLoading;
            }
        }

        public Color DataColor
        {
            get
            {
                return _dataColor;
            }
            set
            {
                // The scene colour is set before the field, so a throw from the scene leaves this
                // control's colour unchanged.
                if (value != _dataColor)
                {
                    D3DScene scene = this._d3dScene as D3DScene;
                    if (scene != null)
                    {
                        scene.DataPlotColor = value;
                    }
                    _dataColor = value;
                    OnPropertyChanged("DataColor");
                }
            }
        }

        /// <summary>
        /// Sets the time Window, calls into the scene
        /// </summary>
        /// <param name="startTime">ulong startTime</param>
        /// <param name="stopTime">ulong stopTime</param>
        public void SetVisibleTime(ulong startTime, ulong stopTime)
        {
            if (this._d3dScene != null)
            {
                this._d3dScene.SetVisibleTime(startTime, stopTime);
            }
        }

        /// <summary>
        /// Gets the plotted point info at the given x coordinate, calls into the scene
        /// </summary>
        public List<MPlottedPointInfo> GetPlotInfoAtXCoordinate(int xCoord)
        {
            if (this._d3dScene  != null)
            {
                return this._d3dScene.GetPlotInfoAtXCoordinate(xCoord);
            }
            // Returns an empty list with no scene, so callers can iterate without a null check.
            return new List<MPlottedPointInfo>();
        }

        /// <summary>
        /// Adds a new data source to the scene
        /// </summary>
        /// <param name="newDataSource">new DataSourceInfo</param>
        public void AddDataSource(IDataSourceInfo newDataSource)
        {
            D3DScene scene = this._d3dScene as D3DScene;
            if (scene != null)
            {
                scene.AddDataSource(newDataSource);
            }

            // A null property name tells bindings that every property may have changed, since a
            // new source can alter axis values and units.
            this.OnPropertyChanged(null);
        }

        /// <summary>
        /// SetScene override to wire up the concrete events
        /// </summary>
        /// <param name="scene">New Scene</param>
        public override void SetScene(ID3DScene scene)
        {
            D3DScene oldScene = this._d3dScene as D3DScene;
            if (oldScene != null)
            {
                oldScene.IsLoadingChanged -= this.concreteScene_IsLoadingChanged;
            }
            base.SetScene(scene);
            // Notifies all properties because every scene-backed getter now reads from the new
            // scene.
            this.OnPropertyChanged(null);
            D3DScene modScene = scene as D3DScene;
            if (modScene != null)
            {
                // Removed again above when another scene replaces this one.
                modScene.IsLoadingChanged += this.concreteScene_IsLoadingChanged;
                // Goes through the property so bindings are notified. Because the scene already
                // holds this colour, writing it back changes nothing there.
                DataColor = modScene.DataPlotColor;  
            }
        }

        /// <summary>
        /// IsLoadingChanged handler
        /// </summary>
        /// <param name="isLoading">true if loadings</param>
        /// <returns>our retcode</returns>
        private int concreteScene_IsLoadingChanged(
            bool isLoading)
        {
            // Only raises the notification; IsLoading's getter reads the actual value back from
            // the scene.
            this.OnPropertyChanged("IsLoading");
            return 0;
        }
    }
}   
