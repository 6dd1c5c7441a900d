/*
 * A WPF user control that shows one status icon, picked from a symbol kind and a color, and
 * publishes the chosen image's relative path through ImagePath with change notification. The
 * Symbol setter, the Color dependency property and the integer State dependency property all end
 * in SetPicture, which turns the current symbol and color pair into a path. State is first
 * translated into a Color, so writing State also rewrites Color, but writing Color never updates
 * State. The size properties resize the control itself and raise notifications for the sizes and
 * for the derived values two pixels smaller.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace PumpControl_UI.UserControls
{
    public partial class UCSymbol : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Kind of icon to show. Every value has its own case in SetPicture, so the outer default
        /// branch there is reached only by a value cast from an integer outside this list.
        /// </summary>
        public enum Symbols
        {
            Engine,
            Transmission,
            Pump,
            Hydraulic,
            Lockup,
            LockupActive,
            LockupInactive,
            LockupInhibit,
            Start,
            Stop,
            Settings,
            Flowmeter,
            FlowmeterTotal,
            Pressure,
            Speed,
            Down1,
            Down2,
            Up1,
            Up2,
            Power,
            Menu,
            Weight,
            RpmSync,
            Diagnostic,
            DataLogger,
            Extend,
            Temperature,
            FuelLevel,
            ITR,
            Battery,
            OilPressure,
            TransmissionTemperature,
            Internet,
            File,
            DB,
            Cloud,
            DataTransfer,
            X,
            Valve,
        }

        /// <summary>
        /// Visual state of the icon. No symbol uses every value: a color that a symbol's inner
        /// switch does not list falls to that symbol's own fallback image. State can produce every
        /// value here except NotInstalled, which can only be reached by setting Color directly.
        /// </summary>
        public enum Colors
        {
            Inactive,
            Gray,
            Green,
            Yellow,
            Red,
            White,
            Active,
            NotInstalled,
            Green2,
            Yellow2,
            Red2,
        }

        /// <summary>
        /// Backing field for Symbol, a plain CLR property rather than a dependency property. Symbol
        /// can therefore be set as a literal value in XAML, but it cannot be the target of a data
        /// binding and it raises no change notification of its own.
        /// </summary>
        Symbols _image = Symbols.Engine;

        /// <summary>
        /// Relative image paths chosen by SetPicture. Because they are public const, their values
        /// are copied into any assembly that uses them at compile time, so changing a path means
        /// rebuilding those callers as well.
        /// </summary>
        public const string ENGINE_INACTIVE = @"UCSymbolImages/EngineInactive36x36.png";
        public const string ENGINE_GRAY = @"UCSymbolImages/EngineGray36x36.png";
        public const string ENGINE_GREEN = @"UCSymbolImages/EngineGreen36x36.png";
        public const string ENGINE_YELLOW = @"UCSymbolImages/EngineYellow36x36.png";
        public const string ENGINE_RED = @"UCSymbolImages/EngineRed36x36.png";
        public const string ENGINE_WHITE = @"UCSymbolImages/EngineWhite36x36.png";

        public const string TRANSMISSION_INACTIVE = @"UCSymbolImages/TransmissionInactive36x36.png";
        public const string TRANSMISSION_GRAY = @"UCSymbolImages/TransmissionGray36x36.png";
        public const string TRANSMISSION_GREEN = @"UCSymbolImages/TransmissionGreen36x36.png";
        public const string TRANSMISSION_YELLOW = @"UCSymbolImages/TransmissionYellow36x36.png";
        public const string TRANSMISSION_RED = @"UCSymbolImages/TransmissionRed36x36.png";
        public const string TRANSMISSION_TEMPERATURE_WHITE = @"UCSymbolImages/TransmissionTemperatureWhite36x36.png";

        public const string HYDRAULIC_INACTIVE = @"UCSymbolImages/HydraulicInactive36x36.png";
        public const string HYDRAULIC_GRAY = @"UCSymbolImages/HydraulicGray36x36.png";
        public const string HYDRAULIC_GREEN = @"UCSymbolImages/HydraulicGreen36x36.png";
        public const string HYDRAULIC_YELLOW = @"UCSymbolImages/HydraulicYellow36x36.png";
        public const string HYDRAULIC_RED = @"UCSymbolImages/HydraulicRed36x36.png";

        public const string PUMP_INACTIVE = @"UCSymbolImages/PumpInactive36x36.png";
        public const string PUMP_GRAY = @"UCSymbolImages/PumpGray36x36.png";
        public const string PUMP_GREEN = @"UCSymbolImages/PumpGreen36x36.png";
        public const string PUMP_YELLOW = @"UCSymbolImages/PumpYellow36x36.png";
        public const string PUMP_RED = @"UCSymbolImages/PumpRed36x36.png";

        public const string LOCKUP_ACTIVE_GRAY = @"UCSymbolImages/LockupActiveGray36x36.png";
        public const string LOCKUP_ACTIVE_GREEN = @"UCSymbolImages/LockupActiveGreen36x36.png";
        public const string LOCKUP_ACTIVE_YELLOW = @"UCSymbolImages/LockupActiveYellow36x36.png";
        public const string LOCKUP_ACTIVE_RED = @"UCSymbolImages/LockupActiveRed36x36.png";

        public const string LOCKUP_INACTIVE_WHITE = @"UCSymbolImages/LockupInactiveWhite36x36.png";
        public const string LOCKUP_INACTIVE_GRAY = @"UCSymbolImages/LockupInactiveGray36x36.png";
        public const string LOCKUP_INACTIVE_GREEN = @"UCSymbolImages/LockupInactiveGreen36x36.png";
        public const string LOCKUP_INACTIVE_YELLOW = @"UCSymbolImages/LockupInactiveYellow36x36.png";
        public const string LOCKUP_INACTIVE_RED = @"UCSymbolImages/LockupInactiveRed36x36.png";

        public const string LOCKUP_INHIBIT_GRAY = @"UCSymbolImages/LockupInhibitGray36x36.png";
        public const string LOCKUP_INHIBIT_RED = @"UCSymbolImages/LockupInhibitRed36x36.png";
        public const string LOCKUP_INHIBIT_WHITE = @"UCSymbolImages/LockupInhibitWhite36x36.png";

        public const string LOCKUP_GREEN_2 = @"UCSymbolImages/LockupGreen2_36x36.png";
        public const string LOCKUP_YELLOW_2 = @"UCSymbolImages/LockupYellow2_36x36.png";
        public const string LOCKUP_RED_2 = @"UCSymbolImages/LockupRed2_36x36.png";

        public const string START_GREEN = @"UCSymbolImages/StartGreen36x36.png";
        public const string START_GRAY = @"UCSymbolImages/StartGray36x36.png";

        public const string STOP_RED = @"UCSymbolImages/StopRed36x36.png";
        public const string STOP_GRAY = @"UCSymbolImages/StopGray36x36.png";

        public const string SETTINGS_GRAY = @"UCSymbolImages/SettingsGray36x36.png";

        public const string FLOWMETER_GRAY = @"UCSymbolImages/FlowmeterGray36x36.png";
        public const string FLOWMETER_WHITE = @"UCSymbolImages/FlowmeterWhite36x36.png";

        /// <summary>
        /// Per their file names, these two images are 56x36 rather than square, while ImageSize
        /// always sets equal width and height.
        /// </summary>
        public const string FLOWMETER_TOTAL_GRAY = @"UCSymbolImages/FlowmeterTotalGray56x36.png";
        public const string FLOWMETER_TOTAL_WHITE = @"UCSymbolImages/FlowmeterTotalWhite56x36.png";

        public const string PRESSURE_GRAY = @"UCSymbolImages/PressureGray36x36.png";
        public const string PRESSURE_WHITE = @"UCSymbolImages/PressureWhite36x36.png";

        public const string SPEED_GRAY = @"UCSymbolImages/SpeedGray36x36.png";
        public const string SPEED_WHITE = @"UCSymbolImages/SpeedWhite36x36.png";

        public const string DOWN1_INACTIVE = @"UCSymbolImages/Down1Inactive36x36.png";
        public const string DOWN1_GRAY = @"UCSymbolImages/Down1Gray36x36.png";
        public const string  DOWN1_WHITE = @"UCSymbolImages/Down1White36x36.png";

        public const string DOWN2_INACTIVE = @"UCSymbolImages/Down2Inactive36x36.png";
        public const string DOWN2_GRAY = @"UCSymbolImages/Down2Gray36x36.png";
        public const string DOWN2_WHITE = @"UCSymbolImages/Down2White36x36.png";

        public const string UP1_INACTIVE = @"UCSymbolImages/Up1Inactive36x36.png";
        public const string UP1_GRAY = @"UCSymbolImages/Up1Gray36x36.png";
        public const string UP1_WHITE = @"UCSymbolImages/Up1White36x36.png";

        public const string UP2_INACTIVE = @"UCSymbolImages/Up2Inactive36x36.png";
        public const string UP2_GRAY = @"UCSymbolImages/Up2Gray36x36.png";
        public const string UP2_WHITE = @"UCSymbolImages/Up2White36x36.png";


        public const string POWER_INACTIVE = @"UCSymbolImages/PowerInactive36x36.png";
        public const string POWER_GREEN = @"UCSymbolImages/PowerGreen36x36.png";
        public const string POWER_RED = @"UCSymbolImages/PowerRed36x36.png";

        public const string MENU_GRAY = @"UCSymbolImages/MenuGray36x36.png";

        public const string WEIGHT_GRAY = @"UCSymbolImages/WeightGray36x36.png";
        public const string WEIGHT_WHITE = @"UCSymbolImages/WeightWhite36x36.png";

        public const string RPMSYNC_WHITE = @"UCSymbolImages/RPMSyncWhite36x36.png";

        public const string DIAGNOSTIC_RED = @"UCSymbolImages/DiagnosticRed.png";
        public const string DIAGNOSTIC_GREEN = @"UCSymbolImages/DiagnosticGreen36x36.png";

        public const string DATALOGGER_RED = @"UCSymbolImages/DataLoggerRed36x36.png";
        public const string DATALOGGER_GRAY = @"UCSymbolImages/DataLoggerGray36x36.png";
        public const string DATALOGGER_INACTIVE = @"UCSymbolImages/DataLoggerInactive36x36.png";

        public const string EXTEND = @"UCSymbolImages/Extend2_36x36.png";

        public const string TEMPERATURE_WHITE = @"UCSymbolImages/TemperatureWhite36x36.png";
        public const string FUEL_LEVEL_WHITE = @"UCSymbolImages/FuelLevelWhite36x36.png";

        /// <summary>
        /// The constant names and file names differ here: the NotInstalled constant points to the
        /// InactiveGray file and the Inactive constant points to the InactiveWhite file, so
        /// SetPicture's choice follows the constant, not the file name.
        /// </summary>
        public const string ITR_NOTINSTALLED = @"UCSymbolImages/ITRInactiveGray36x36.png";
        public const string ITR_INACTIVE = @"UCSymbolImages/ITRInactiveWhite36x36.png";
        public const string ITR_GREEN = @"UCSymbolImages/ITRGreen36x36.png";
        public const string ITR_RED = @"UCSymbolImages/ITRRed36x36.png";
        public const string ITR_WHITE = @"UCSymbolImages/ITRWhite36x36.png";
        public const string ITR_YELLOW = @"UCSymbolImages/ITRYellow36x36.png";
        public const string BATTERY_WHITE = @"UCSymbolImages/BatteryWhite36x36.png";

        public const string OIL_PRESSURE_WHITE = @"UCSymbolImages/OilPressureWhite36x36.png";

        public const string INTERNET_INACTIVE = @"UCSymbolImages/InternetInactive.png";
        public const string INTERNET_RED = @"UCSymbolImages/InternetRed.png";
        public const string INTERNET_GREEN = @"UCSymbolImages/InternetGreen.png";

        public const string FILE_INACTIVE = @"UCSymbolImages/FileInactive.png";
        public const string FILE_RED = @"UCSymbolImages/FileRed.png";
        public const string FILE_GREEN = @"UCSymbolImages/FileGreen.png";
        public const string FILE_GRAY = @"UCSymbolImages/FileGray.png";

        public const string DB_INACTIVE = @"UCSymbolImages/DBInactive.png";
        public const string DB_RED = @"UCSymbolImages/DBRed.png";
        public const string DB_GREEN = @"UCSymbolImages/DBGreen.png";
        public const string DB_GRAY = @"UCSymbolImages/DBGray.png";
        public const string DB_YELLOW = @"UCSymbolImages/DBYellow.png";
        public const string CLOUD_INACTIVE = @"UCSymbolImages/CloudInactive.png";
        public const string CLOUD_RED = @"UCSymbolImages/CloudRed.png";
        public const string CLOUD_GREEN = @"UCSymbolImages/CloudGreen.png";
        public const string CLOUD_GRAY = @"UCSymbolImages/CloudGray.png";
        public const string CLOUD_YELLOW = @"UCSymbolImages/CloudYellow.png";

        public const string DATA_TRANSFER_RED = @"UCSymbolImages/DataTransferRed.png";
        public const string DATA_TRANSFER_GREEN = @"UCSymbolImages/DataTransferGreen.png";

        public const string X_RED = @"UCSymbolImages/XRed.png";

        public const string VALVE_INACTIVE = @"UCSymbolImages/ValveInactive.png";
        public const string VALVE_CLOSED = @"UCSymbolImages/ValveClosed.png";
        public const string VALVE_UNKNOWN = @"UCSymbolImages/ValveUnknown.png";
        public const string VALVE_OPENED = @"UCSymbolImages/ValveOpened.png";

         /// <summary>
         /// Registered with no explicit default, so the value starts at default(Colors), which is
         /// Inactive. WPF calls the change callback only when the stored value actually changes, so
         /// assigning the same Color twice does not recompute the picture.
         /// </summary>
         private static readonly DependencyProperty ColorProperty =
             DependencyProperty.Register("Color", typeof(Colors), typeof(UCSymbol), new PropertyMetadata(ColorPropertyChangedCallback));

         /// <summary>
         /// Integer status code with a default of 0, which StatePropertyChangedCallback maps to
         /// Inactive, matching the Color default.
         /// </summary>
         private static readonly DependencyProperty StateProperty =
             DependencyProperty.Register("State", typeof(int), typeof(UCSymbol), new PropertyMetadata(StatePropertyChangedCallback));

        /// <summary>
        /// SetPicture is not called here. The initial ImagePath comes from its field initializer,
        /// which already agrees with the default Engine symbol and Inactive color.
        /// </summary>
        public UCSymbol()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting Symbol recomputes the picture using whatever Color is current at that moment. As
        /// a result, Symbol and Color can be assigned in either order and the final image is the
        /// same.
        /// </summary>
        public Symbols Symbol
        {
            get { return _image; }
            set
            {
                _image = value;
                SetPicture(Color);
            }
        }

        /// <summary>
        /// Reads and writes go through the dependency property system, so changes made by bindings,
        /// styles or direct code all reach ColorPropertyChangedCallback.
        /// </summary>
        public Colors Color
        {
            get { return (Colors)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// Write-only shortcut that makes the icon square. For example, assigning 48 sets both
        /// backing sizes and the control's Height and Width to 48, then notifies ImageHeight and
        /// ImageWidth.
        /// </summary>
        public double ImageSize
        {
            set
            {
                _imageHeight = value;
                _imageWidth = value;

                Height = _imageHeight;
                Width = _imageWidth;

                OnPropertyChanged(nameof(ImageHeight));
                OnPropertyChanged(nameof(ImageWidth));
            }
        }

        /// <summary>
        /// Default of 36 matches the 36x36 size in most image file names. The setter also resizes
        /// the control and notifies both this value and ImageHeightInt, which is derived from it.
        /// </summary>
        double _imageHeight = 36;
        public double ImageHeight
        {
            get { return _imageHeight; }
            set
            {
                _imageHeight = value;
                Height = _imageHeight;

                OnPropertyChanged(nameof(ImageHeight));
                OnPropertyChanged(nameof(ImageHeightInt));
            }
        }

        /// <summary>
        /// Computed on every read as two less than ImageHeight (36 gives 34), so it has no backing
        /// field and only needs a change notification whenever ImageHeight changes.
        /// </summary>
        double ImageHeightInt { get => ImageHeight - 2; }

        double _imageWidth = 36;
        /// <summary>
        /// Same pattern as ImageHeight, applied to the control's Width.
        /// </summary>
        public double ImageWidth
        {
            get { return _imageWidth; }
            set
            {
                _imageWidth = value;
                Width = _imageWidth;

                OnPropertyChanged(nameof(ImageWidth));
                OnPropertyChanged(nameof(ImageWidthInt));
            }
        }

        /// <summary>
        /// Two less than ImageWidth, computed on read, so 36 gives 34.
        /// </summary>
        double ImageWidthInt { get => ImageWidth - 2; }

        /// <summary>
        /// Status code translated into a Color by StatePropertyChangedCallback. Any value outside 0
        /// to 10, such as -1 or 11, ends up as Inactive.
        /// </summary>
        public int State
        {
            get { return (int)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts as the Engine/Inactive image so that the default Symbol and default Color agree
        /// with what is shown before any property is set.
        /// </summary>
        string imagePath = ENGINE_INACTIVE;
        /// <summary>
        /// Any value written here directly is replaced the next time Symbol, Color or State
        /// changes, because SetPicture overwrites it. The setter raises a notification on every
        /// write, even when the value is the same.
        /// </summary>
        public string ImagePath
        {
            get { return imagePath; }
            set { imagePath = value;
                OnPropertyChanged(nameof(ImagePath));
            }
        }

        /// <summary>
        /// Two-level lookup: the outer switch picks the symbol, and the inner switch picks the
        /// image for the given color. Each inner default supplies that symbol's fallback, so for
        /// example Engine with Active gives ENGINE_INACTIVE. Settings, Menu, RpmSync, Extend,
        /// Temperature, FuelLevel, Battery, OilPressure, TransmissionTemperature and X ignore the
        /// color entirely. The method always ends by assigning ImagePath.
        /// </summary>
        void SetPicture(Colors color)
        {
            string path;

            switch (_image)
            {
                case Symbols.Engine:
                    switch (color)
                    {
                        case Colors.Inactive: path = ENGINE_INACTIVE; break;
                        case Colors.Gray: path = ENGINE_GRAY; break;
                        case Colors.Green: path = ENGINE_GREEN; break;
                        case Colors.Yellow: path = ENGINE_YELLOW; break;
                        case Colors.Red: path = ENGINE_RED; break;
                        case Colors.White: path = ENGINE_WHITE; break;
                        default: path = ENGINE_INACTIVE; break;

                    }
                    break;

                // No White case exists here, so a Transmission with White color shows the inactive
                // image. The TransmissionTemperature white image belongs to a different symbol.
                case Symbols.Transmission:
                    switch (color)
                    {
                        case Colors.Inactive: path = TRANSMISSION_INACTIVE; break;
                        case Colors.Gray: path = TRANSMISSION_GRAY; break;
                        case Colors.Green: path = TRANSMISSION_GREEN; break;
                        case Colors.Yellow: path = TRANSMISSION_YELLOW; break;
                        case Colors.Red: path = TRANSMISSION_RED; break;
                        default: path = TRANSMISSION_INACTIVE; break;
                    }
                    break;

                case Symbols.Pump:
                    switch (color)
                    {
                        case Colors.Inactive: path = PUMP_INACTIVE; break;
                        case Colors.Gray: path = PUMP_GRAY; break;
                        case Colors.Green: path = PUMP_GREEN; break;
                        case Colors.Yellow: path = PUMP_YELLOW; break;
                        case Colors.Red: path = PUMP_RED; break;
                        default: path = PUMP_INACTIVE; break;
                    }
                    break;

                case Symbols.Hydraulic:
                    switch (color)
                    {
                        case Colors.Inactive: path = HYDRAULIC_INACTIVE; break;
                        case Colors.Gray: path = HYDRAULIC_GRAY; break;
                        case Colors.Green: path = HYDRAULIC_GREEN; break;
                        case Colors.Yellow: path = HYDRAULIC_YELLOW; break;
                        case Colors.Red: path = HYDRAULIC_RED; break;
                        default: path = HYDRAULIC_INACTIVE; break;
                    }
                    break;

                // The plain colors select LockupInactive images, Active selects the green
                // LockupActive image, and the three "2" colors select the separate Lockup*_2
                // images. Anything else, including Inactive and Gray, shows the white image.
                case Symbols.Lockup:
                    switch (color)
                    {
                        case Colors.White: path = LOCKUP_INACTIVE_WHITE; break;
                        case Colors.Yellow: path = LOCKUP_INACTIVE_YELLOW; break;
                        case Colors.Red: path = LOCKUP_INACTIVE_RED; break;
                        case Colors.Green: path = LOCKUP_INACTIVE_GREEN; break;
                        case Colors.Active: path = LOCKUP_ACTIVE_GREEN; break;
                        case Colors.Yellow2: path = LOCKUP_YELLOW_2; break;
                        case Colors.Red2: path = LOCKUP_RED_2; break;
                        case Colors.Green2: path = LOCKUP_GREEN_2; break;
                        default: path = LOCKUP_INACTIVE_WHITE; break;
                    }
                    break;

                // Colors not listed here, including Inactive, White and Active, fall back to the
                // gray image.
                case Symbols.LockupActive:
                    switch (color)
                    {
                        case Colors.Gray: path = LOCKUP_ACTIVE_GRAY; break;
                        case Colors.Green: path = LOCKUP_ACTIVE_GREEN; break;
                        case Colors.Yellow: path = LOCKUP_ACTIVE_YELLOW; break;
                        case Colors.Red: path = LOCKUP_ACTIVE_RED; break;
                        default: path = LOCKUP_ACTIVE_GRAY; break;
                    }
                        break;

                case Symbols.LockupInactive:
                    switch (color)
                    {
                        case Colors.Gray: path = LOCKUP_INACTIVE_GRAY; break;
                        case Colors.Green: path = LOCKUP_INACTIVE_GREEN; break;
                        case Colors.Yellow: path = LOCKUP_INACTIVE_YELLOW; break;
                        case Colors.Red: path = LOCKUP_INACTIVE_RED; break;
                        case Colors.White: path = LOCKUP_INACTIVE_WHITE; break;
                        default: path = LOCKUP_INACTIVE_GRAY; break;
                    }
                        break;

                // Inactive maps to the white image, and Active and Red share the red image. Any
                // other color shows the gray image.
                case Symbols.LockupInhibit:
                    switch (color)
                    {
                        case Colors.Inactive: path = LOCKUP_INHIBIT_WHITE; break;
                        case Colors.Gray: path = LOCKUP_INHIBIT_GRAY; break;
                        case Colors.Red: path = LOCKUP_INHIBIT_RED; break;
                        case Colors.Active: path = LOCKUP_INHIBIT_RED; break;
                        default: path = LOCKUP_INHIBIT_GRAY; break;
                    }
                    break;

                // Active and Green both show the green start image, and every other color shows
                // the gray one.
                case Symbols.Start:
                    switch (color)
                    {
                        case Colors.Gray: path = START_GRAY; break;
                        case Colors.Green: path = START_GREEN; break;
                        case Colors.Active: path = START_GREEN; break;
                        default: path = START_GRAY; break;
                    }
                    break;

                // Active and Red share the red stop image, and every other color shows the gray
                // one.
                case Symbols.Stop:
                    switch (color)
                    {
                        case Colors.Gray: path = STOP_GRAY; break;
                        case Colors.Red: path = STOP_RED; break;
                        case Colors.Active: path = STOP_RED; break;
                        default: path = STOP_GRAY; break;
                    }
                    break;

                case Symbols.Settings:
                    path = SETTINGS_GRAY; break;

                // This case and the Flowmeter, FlowmeterTotal, Speed and Weight cases accept only
                // Gray or White, and every other color falls back to gray.
                case Symbols.Pressure:
                    switch (color)
                    {
                        case Colors.Gray: path = PRESSURE_GRAY; break;
                        case Colors.White: path = PRESSURE_WHITE; break;
                        default: path = PRESSURE_GRAY; break;
                    }
                    break;

                case Symbols.Flowmeter:
                    switch (color)
                    {
                        case Colors.Gray: path = FLOWMETER_GRAY; break;
                        case Colors.White: path = FLOWMETER_WHITE; break;
                        default: path = FLOWMETER_GRAY; break;
                    }
                    break;

                case Symbols.FlowmeterTotal:
                    switch (color)
                    {
                        case Colors.Gray: path = FLOWMETER_TOTAL_GRAY; break;
                        case Colors.White: path = FLOWMETER_TOTAL_WHITE; break;
                        default: path = FLOWMETER_TOTAL_GRAY; break;
                    }
                    break;

                case Symbols.Speed:
                    switch (color)
                    {
                        case Colors.Gray: path = SPEED_GRAY; break;
                        case Colors.White: path = SPEED_WHITE; break;
                        default: path = SPEED_GRAY; break;
                    }
                    break;

                // This case and the other three arrow cases treat Active the same as White, and
                // any unlisted color (for example Green or Red) shows the inactive image.
                case Symbols.Down1:
                    switch (color)
                    {
                        case Colors.Inactive: path = DOWN1_INACTIVE; break;
                        case Colors.Gray: path = DOWN1_GRAY; break;
                        case Colors.White: path = DOWN1_WHITE; break;
                        case Colors.Active: path = DOWN1_WHITE; break;
                        default: path = DOWN1_INACTIVE; break;
                    }
                    break;


                case Symbols.Down2:
                    switch (color)
                    {
                        case Colors.Inactive: path = DOWN2_INACTIVE; break;
                        case Colors.Gray: path = DOWN2_GRAY; break;
                        case Colors.White: path = DOWN2_WHITE; break;
                        case Colors.Active: path = DOWN2_WHITE; break;
                        default: path = DOWN2_INACTIVE; break;
                    }
                    break;


                case Symbols.Up1:
                    switch (color)
                    {
                        case Colors.Inactive: path = UP1_INACTIVE; break;
                        case Colors.Gray: path = UP1_GRAY; break;
                        case Colors.White: path = UP1_WHITE; break;
                        case Colors.Active: path = UP1_WHITE; break;
                        default: path = UP1_INACTIVE; break;
                    }
                    break;

                case Symbols.Up2:
                    switch (color)
                    {
                        case Colors.Inactive: path = UP2_INACTIVE; break;
                        case Colors.Gray: path = UP2_GRAY; break;
                        case Colors.White: path = UP2_WHITE; break;
                        case Colors.Active: path = UP2_WHITE; break;
                        default: path = UP2_INACTIVE; break;
                    }
                    break;

                // Inactive and Green both show the green image, and Active and Red both show the
                // red image. POWER_INACTIVE is reached only for the other colors, for example
                // Gray, Yellow or White.
                case Symbols.Power:
                    switch (color)
                    {
                        case Colors.Inactive: path = POWER_GREEN; break;
                        case Colors.Green: path = POWER_GREEN; break;
                        case Colors.Red: path = POWER_RED; break;
                        case Colors.Active: path = POWER_RED; break;
                        default: path = POWER_INACTIVE; break;
                    }
                    break;

                case Symbols.Menu:
                    path = MENU_GRAY; break;

                case Symbols.Weight:
                    switch (color)
                    {
                        case Colors.Gray: path = WEIGHT_GRAY; break;
                        case Colors.White: path = WEIGHT_WHITE; break;
                        default: path = WEIGHT_GRAY; break;
                    }
                    break;

                case Symbols.RpmSync:
                    path = RPMSYNC_WHITE; break;

                // Inactive, Green and any unlisted color show the green image, and only Red and
                // Active show red.
                case Symbols.Diagnostic:
                    switch (color)
                    {
                        case Colors.Inactive: path = DIAGNOSTIC_GREEN; break;
                        case Colors.Green: path = DIAGNOSTIC_GREEN; break;
                        case Colors.Red: path = DIAGNOSTIC_RED; break;
                        case Colors.Active: path = DIAGNOSTIC_RED; break;
                        default: path = DIAGNOSTIC_GREEN; break;
                    }
                    break;

                // Active maps to the gray image here, not to a green one. Unlisted colors show the
                // inactive image.
                case Symbols.DataLogger:
                    switch (color)
                    {
                        case Colors.Red: path = DATALOGGER_RED; break;
                        case Colors.Gray: path = DATALOGGER_GRAY; break;
                        case Colors.Active: path = DATALOGGER_GRAY; break;
                        case Colors.Inactive: path = DATALOGGER_INACTIVE; break;
                        default: path = DATALOGGER_INACTIVE; break;
                    }
                    break;

                case Symbols.Extend:
                    path = EXTEND; break;

                case Symbols.Temperature:
                    path = TEMPERATURE_WHITE; break;

                case Symbols.FuelLevel:
                    path = FUEL_LEVEL_WHITE; break;

                // NotInstalled has its own image here. Gray, Active and the "2" colors fall to the
                // default and show green.
                case Symbols.ITR:
                    switch (color)
                    {
                        case Colors.NotInstalled: path = ITR_NOTINSTALLED; break;
                        case Colors.Inactive: path = ITR_INACTIVE; break;
                        case Colors.White: path = ITR_WHITE; break;
                        case Colors.Green: path = ITR_GREEN; break;
                        case Colors.Yellow: path = ITR_YELLOW; break;
                        case Colors.Red: path = ITR_RED; break;
                        default: path = ITR_GREEN; break;
                    }
                    break;

                case Symbols.Battery:
                    path = BATTERY_WHITE; break;

                case Symbols.OilPressure:
                    path = OIL_PRESSURE_WHITE; break;

                case Symbols.TransmissionTemperature:
                    path = TRANSMISSION_TEMPERATURE_WHITE; break;

                // The default is red, so any color other than Inactive, Active or Green, including
                // Gray and White, shows the red image.
                case Symbols.Internet:
                    switch (color)
                    {
                        case Colors.Inactive: path = INTERNET_INACTIVE; break;
                        case Colors.Active: path = INTERNET_GREEN; break;
                        case Colors.Green: path = INTERNET_GREEN; break;
                        default: path = INTERNET_RED; break;
                    }
                    break;

                case Symbols.File:
                    switch (color)
                    {
                        case Colors.Inactive: path = FILE_INACTIVE; break;
                        case Colors.Gray: path = FILE_GRAY; break;
                        case Colors.Active: path = FILE_GREEN; break;
                        case Colors.Green: path = FILE_GREEN; break;
                        case Colors.Red: path = FILE_RED; break;
                        default: path = FILE_INACTIVE; break;
                    }
                    break;

                // NotInstalled and Inactive share the inactive image. The Cloud case below uses
                // the same mapping with its own images.
                case Symbols.DB:
                    switch (color)
                    {
                        case Colors.Inactive: path = DB_INACTIVE; break;
                        case Colors.NotInstalled: path = DB_INACTIVE; break;
                        case Colors.Gray: path = DB_GRAY; break;
                        case Colors.Active: path = DB_GREEN; break;
                        case Colors.Green: path = DB_GREEN; break;
                        case Colors.Red: path = DB_RED; break;
                        case Colors.Yellow: path = DB_YELLOW; break;
                        default: path = DB_INACTIVE; break;
                    }
                    break;

                case Symbols.Cloud:
                    switch (color)
                    {
                        case Colors.Inactive: path = CLOUD_INACTIVE; break;
                        case Colors.NotInstalled: path = CLOUD_INACTIVE; break;
                        case Colors.Gray: path = CLOUD_GRAY; break;
                        case Colors.Green: path = CLOUD_GREEN; break;
                        case Colors.Active: path = CLOUD_GREEN; break;
                        case Colors.Red: path = CLOUD_RED; break;
                        case Colors.Yellow: path = CLOUD_YELLOW; break;
                        default: path = CLOUD_INACTIVE; break;
                    }
                    break;

                // Only Active and Green give the green image. Every other color, Inactive
                // included, shows red.
                case Symbols.DataTransfer:
                    switch (color)
                    {
                        case Colors.Active: path = DATA_TRANSFER_GREEN; break;
                        case Colors.Green: path = DATA_TRANSFER_GREEN; break;
                        default: path = DATA_TRANSFER_RED; break;
                    }
                    break;

                case Symbols.X:
                    path = X_RED; break;

                // Colors map to valve positions: Green is opened, Red is closed, and Yellow or any
                // unlisted color is unknown. Through State this means 4 gives opened, 1 or 2 gives
                // closed, 3 gives unknown, and 0 gives inactive.
                case Symbols.Valve:
                    switch (color)
                    {
                        case Colors.Inactive: path = VALVE_INACTIVE; break;
                        case Colors.Green: path = VALVE_OPENED; break;
                        case Colors.Yellow: path = VALVE_UNKNOWN; break;
                        case Colors.Red: path = VALVE_CLOSED; break;
                        default: path = VALVE_UNKNOWN; break;
                    }
                    break;

                // Reached only for a Symbols value outside the declared members, for example
                // (Symbols)99, and leaves ImagePath as an empty string.
                default:
                    path = "";
                    break;
            };

            // Assigning through the property, rather than the field, raises the ImagePath
            // notification so bindings pick up the new path.
            ImagePath = path;
        }

        /// <summary>
        /// Raises PropertyChanged with this control as the sender. The null check skips raising the
        /// event when nothing is subscribed.
        /// </summary>
        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs for every effective Color change, whether it comes from a direct assignment, a
        /// binding or StatePropertyChangedCallback. Reading ucsymbol.Color here returns the new
        /// value, because WPF invokes the callback after the value is stored.
        /// </summary>
        private static void ColorPropertyChangedCallback( DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is UCSymbol ucsymbol)
                ucsymbol.SetPicture(ucsymbol.Color);
        }

        /// <summary>
        /// Translates State into a Color and refreshes the picture. For example, State 2 gives Red,
        /// which for a Valve symbol selects VALVE_CLOSED and for an Engine selects ENGINE_RED.
        /// </summary>
        private static void StatePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is UCSymbol ucsymbol)
            {
                // Writing Color here triggers ColorPropertyChangedCallback whenever the mapped
                // color differs from the current one. States 1 and 2 both map to Red, so they look
                // the same.
                ucsymbol.Color = ucsymbol.State switch
                {
                    0 => Colors.Inactive,
                    1 or 2 => Colors.Red,
                    3 => Colors.Yellow,
                    4 => Colors.Green,
                    5 => Colors.White,
                    6 => Colors.Active,
                    7 => Colors.Gray,
                    8 => Colors.Red2,
                    9 => Colors.Yellow2,
                    10 => Colors.Green2,
                    _ => Colors.Inactive,
                };

                // Needed because the Color callback does not run when the mapped color equals the
                // current Color, for example when State changes from 1 to 2. When the color does
                // change, SetPicture runs twice with the same result.
                ucsymbol.SetPicture(ucsymbol.Color);
            }
        }
    }
}
