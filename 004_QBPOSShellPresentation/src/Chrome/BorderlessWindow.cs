/*
 * A WPF window that draws its own chrome. A static constructor loads a default style from
 * Generic.xaml and substitutes it for a null Style. It also registers class-level handlers for
 * window-state changes and for thumb drags. When the template is applied, the named caption
 * buttons and the title-bar border are wired to close, minimize, maximize-toggle and drag actions.
 * A window-procedure hook is added, and the native style gains WS_POPUP and loses WS_DLGFRAME.
 * Edge thumbs resize the window through a clamped rectangle sent to SetWindowPos. The hook answers
 * WM_GETMINMAXINFO so a maximized window fills the monitor's work area.
 */
using System;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;


namespace QBPOSShell.Presentation.Chrome  {
    /// <summary>
    /// These parts are looked up by name in AttachToVisualTree and are each optional. PART_TitleBar
    /// and the PART_Size* thumbs are also found by name, though they are not declared here.
    /// </summary>
    [TemplatePart( Name = "PART_Minimize", Type = typeof( Button ) )]
    [TemplatePart( Name = "PART_Maximize", Type = typeof( Button ) )]
    [TemplatePart( Name = "PART_Close", Type = typeof( Button ) )]
    public class BorderlessWindow : Window  {
        //###############################################################################
        //## DEPENDENCY PROPERTIES ######################################################
        //###############################################################################
        public static readonly DependencyProperty TopBarContentProperty =
            DependencyProperty.Register( "TopBarContent", typeof( object ), typeof( BorderlessWindow ), new FrameworkPropertyMetadata( null ) );


        //###############################################################################
        //## STATIC FIELDS ##############################################################
        //###############################################################################
        private static readonly Style _style;


        //###############################################################################
        //## CONSTRUCTOR ################################################################
        //###############################################################################

        static BorderlessWindow() {
            // Load generic style dictionary
            ResourceDictionary rd = new ResourceDictionary()  {
                Source = new Uri( "/QBPOSShell.Presentation;component/Chrome/Generic.xaml", UriKind.Relative )
            };

            // Get style for our object from style dictionary
            _style = (Style)rd[ typeof( BorderlessWindow ) ];

            // Apply this style to all instances of this object
            FrameworkElement.StyleProperty.OverrideMetadata( typeof( BorderlessWindow ), new FrameworkPropertyMetadata( null, OnCoerceStyle ) );
            // Theme-style lookup for this type uses the type itself as the key.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata( typeof( BorderlessWindow ), new FrameworkPropertyMetadata( typeof( BorderlessWindow ) ) );
            // Default state is Normal. Each change runs HandleWindowStateChanged, which sets
            // ResizeMode to CanMinimize while maximized and CanResize otherwise.
            Window.WindowStateProperty.OverrideMetadata( typeof( BorderlessWindow ), new FrameworkPropertyMetadata( WindowState.Normal, FrameworkPropertyMetadataOptions.None, HandleWindowStateChanged ) );
            // Receives DragDelta bubbling from any Thumb inside the window. OnDragDelta uses the
            // thumb's Name to decide which edge or corner moves.
            EventManager.RegisterClassHandler( typeof( BorderlessWindow ), Thumb.DragDeltaEvent, new DragDeltaEventHandler( OnDragDelta ) );
        }


        //###############################################################################
        //## PROPERTIES #################################################################
        //###############################################################################
        public object TopBarContent {
            get {
                return (object)GetValue( TopBarContentProperty );
            }
            set {
                SetValue( TopBarContentProperty, value );
            }
        }


        //###############################################################################
        //## PRIVATE / FAMILY METHODS ###################################################
        //###############################################################################

        private static void HandleWindowStateChanged( DependencyObject d, DependencyPropertyChangedEventArgs e ) {
            ( (Window)d ).ResizeMode = ( (WindowState)e.NewValue == WindowState.Maximized ) ? ResizeMode.CanMinimize : ResizeMode.CanResize;
        }


        /// <summary>
        /// <see cref ="FrameworkElement.OnApplyTemplate"/>
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // hook up the vistual tree
            AttachToVisualTree();

            // hook a WindowProc so we can listen for windows messages
            IntPtr intPtrWndProc = new WindowInteropHelper(this).Handle;
            HwndSource hwndSourceWndProc = HwndSource.FromHwnd(intPtrWndProc);
            // Every window message now passes through WindowProc, which acts only on
            // WM_GETMINMAXINFO and leaves the rest unhandled.
            hwndSourceWndProc.AddHook(this.WindowProc);


            // A second lookup of the same handle. A null result skips only the style change below.
            HwndSource factivationtarget = HwndSource.FromHwnd(intPtrWndProc);
            if (factivationtarget == null)
                return;
            

            // The style bits are read, WS_POPUP is ORed in and WS_DLGFRAME is masked out, and all
            // other style bits are written back unchanged.
            uint style = NativeMethods.GetWindowLong(factivationtarget.Handle, NativeMethods.GWL_STYLE);
            // Add WS_POPUP and remove WS_DLGFRAME to have no overlaping animation when open minimized window
            NativeMethods.SetWindowLong(factivationtarget.Handle, NativeMethods.GWL_STYLE, (style | NativeMethods.WS_POPUP) & ~NativeMethods.WS_DLGFRAME);
        }

        /// <summary>
        /// Gets the child control.
        /// </summary>
        /// <typeparam name="T">Type of control.</typeparam>
        /// <param name="ctrlName">Name of the control.</param>
        /// <returns>Cast control.</returns>
        protected T GetChildControl<T>(string ctrlName) where T : DependencyObject{
            // The "as" cast yields null when the part is absent or of another type, so callers
            // must check the result.
            var item = GetTemplateChild(ctrlName) as T;
            return item;
        }

        /// <summary>
        /// Gets the template part.
        /// </summary>
        /// <param name="ctrlName">Name of the control.</param>
        /// <returns></returns>
        public DependencyObject GetTemplatePart(string ctrlName) {
            // Unlike GetChildControl, this returns the part uncast and is public, so code outside
            // the window can reach template parts.
            return GetTemplateChild(ctrlName);
        }

        /// <summary>
        /// Each part is optional. A missing or differently typed part just leaves that action
        /// unwired.
        /// </summary>
        private void AttachToVisualTree() {
            // get control box buttons
            var button = GetChildControl<Button>("PART_Close");
            if (button != null)
              button.Click += OnCloseButtonClick;

            button = GetChildControl<Button>("PART_Minimize");
            if (button != null)
                button.Click += OnMinimizeButtonClick;

            button = GetChildControl<Button>("PART_Maximize");
            if (button != null)
                button.Click += OnMaximizeButtonClick;
                   
          // The title bar must be a Border for dragging and double-click maximizing to be
          // attached.
          var titleBar = GetChildControl<Border>("PART_TitleBar");
          if (titleBar != null)
              titleBar.MouseLeftButtonDown += OnTitleBarMouseDown;


        }

        private void OnMaximizeButtonClick(object sender, RoutedEventArgs e) {
            ToggleMaximize();
        }

        private void ToggleMaximize() {
            // Maximized goes to Normal. Normal and Minimized both go to Maximized.
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void OnTitleBarMouseDown(object sender, MouseButtonEventArgs e) {
            // A double click toggles maximize. Any other left press, including the first press of
            // a double click, starts a native drag through DragMove.
            if (e.ClickCount == 2)
                ToggleMaximize();
            else
                DragMove();
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void OnMinimizeButtonClick(object sender, RoutedEventArgs e) {
            WindowState = WindowState.Minimized;
        }

        private static object OnCoerceStyle( DependencyObject o, object value ) {
            // An explicitly set style is kept. A null style is replaced by the one loaded from
            // Generic.xaml, so a window with no Style still gets the borderless template.
            return ( value != null ) ? value : _style;
        }

        private static void OnDragDelta( object sender, DragDeltaEventArgs e ) {
            // The class handler is registered for BorderlessWindow only, so the sender is always
            // the window itself.
            BorderlessWindow window = (BorderlessWindow)sender;
            Thumb thumb = e.OriginalSource as Thumb;

            /*
             * dont continue if the thumb is null or the window
             * isn't in its normal state
             */
            if( ( thumb == null ) || ( window.WindowState != WindowState.Normal ) )
                return;
            
            // Current position and size in device-independent units. Handlers that move the top or
            // left edge adjust rc and pass it to SetWindowVisualRect. The S, E and SE handlers
            // only set Width or Height.
            Rect rc = new Rect( window.Left, window.Top, window.ActualWidth, window.ActualHeight );

            // How far each dimension may shrink before hitting its minimum, floored at 0. Example:
            // ActualHeight 500 and MinHeight 300 give 200, so dragging the top edge down 250 moves
            // it only 200.
            double maxVerticalChange = Math.Max( 0, window.ActualHeight - window.MinHeight );
            double maxHorizontalChange = Math.Max( 0, window.ActualWidth - window.MinWidth );

            double verticalChange = e.VerticalChange;
            double horizontalChange = e.HorizontalChange;

            // south east resize
            if( thumb.Name.Equals( "PART_SizeSE" ) ) {
                // At the bottom-right corner, shrinking is a negative change, so changes are
                // clamped from below. Example: width 400, MinWidth 250, drag -200 is clamped to
                // -150, giving width 250.
                verticalChange = Math.Max( verticalChange, -maxVerticalChange );
                horizontalChange = Math.Max( horizontalChange, -maxHorizontalChange );

                window.Width = Math.Max( window.ActualWidth + horizontalChange, window.MinWidth );
                window.Height = Math.Max( window.ActualHeight + verticalChange, window.MinHeight );

            // north west resize
            } else if( thumb.Name.Equals( "PART_SizeNW" ) ) {
                // At the top-left corner, moving right or down shrinks the window, so positive
                // changes are capped. The origin moves by the change and the size drops by the
                // same amount, keeping the bottom-right corner fixed.
                horizontalChange = Math.Min( horizontalChange, maxHorizontalChange );
                verticalChange = Math.Min( verticalChange, maxVerticalChange );

                rc.Y += verticalChange;
                rc.X += horizontalChange;
                rc.Width -= horizontalChange;
                rc.Height -= verticalChange;

                window.SetWindowVisualRect( rc );

            // south west resize
            } else if(thumb.Name.Equals("PART_SizeSW")){
                // The vertical change is clamped as for the south edge and the horizontal change
                // as for the west edge. The left edge moves while the right edge stays put.
                verticalChange = Math.Max(verticalChange, -maxVerticalChange);
                horizontalChange = Math.Min(horizontalChange, maxHorizontalChange);

                rc.X += horizontalChange;
                rc.Width -= horizontalChange;
                rc.Height += verticalChange;

                window.SetWindowVisualRect( rc );

            // north east resize
            } else if(thumb.Name.Equals("PART_SizeNE")){
                // The top edge moves as for north, and the width grows or shrinks from the fixed
                // left edge as for east.
                verticalChange = Math.Min(verticalChange, maxVerticalChange);
                horizontalChange = Math.Max(horizontalChange, -maxHorizontalChange);

                rc.Y += verticalChange;
                rc.Height = window.ActualHeight - verticalChange;
                rc.Width = window.ActualWidth + horizontalChange;

                window.SetWindowVisualRect( rc );

            // north resize
            } else if(thumb.Name.Equals("PART_SizeN")){
                // Only the top edge moves. Height is recomputed from ActualHeight so the bottom
                // edge stays where it was.
                verticalChange = Math.Min(verticalChange, maxVerticalChange);

                rc.Y += verticalChange;
                rc.Height = window.ActualHeight - verticalChange;

                window.SetWindowVisualRect( rc );

            // south resize
            } else if(thumb.Name.Equals("PART_SizeS")){
                // Only the height changes. The clamp keeps it at or above MinHeight, and no
                // position change is needed.
                verticalChange = Math.Max(verticalChange, -maxVerticalChange);

                window.Height = window.ActualHeight + verticalChange;

            // west resize
            } else if(thumb.Name.Equals("PART_SizeW")){
                // Only the left edge moves. The width is recomputed so the right edge stays fixed.
                horizontalChange = Math.Min(horizontalChange, maxHorizontalChange);

                rc.X += horizontalChange;
                rc.Width = window.ActualWidth - horizontalChange;

                window.SetWindowVisualRect( rc );

            // east resize
            } else if(thumb.Name.Equals("PART_SizeE")){
                horizontalChange = Math.Max(horizontalChange, -maxHorizontalChange);

                window.Width = window.ActualWidth + horizontalChange;
            }
        }

        private void SetWindowVisualRect( Rect rect ) {

            // SetWindowVisualRect silently does nothing if the window has no HwndSource yet.
            IntPtr intPtr = new WindowInteropHelper(this).Handle;
            HwndSource hwndSource = HwndSource.FromHwnd(intPtr);
            if (hwndSource == null)
              return;

                // map out the size
            Point topLeft = hwndSource.CompositionTarget.TransformToDevice.Transform( rect.TopLeft );
            // Both corners are converted from WPF units to device pixels. At 150% scaling a
            // 100-unit width becomes 150 pixels. The int casts truncate any fraction, and Math.Abs
            // keeps the width and height non-negative.
            Point bottomRight = hwndSource.CompositionTarget.TransformToDevice.Transform( rect.BottomRight );
            // do the actaul resize
            NativeMethods.SetWindowPos(hwndSource.Handle, IntPtr.Zero, (int)topLeft.X, (int)topLeft.Y, (int)Math.Abs(bottomRight.X - topLeft.X), (int)Math.Abs(bottomRight.Y - topLeft.Y), 0);
        }

        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam) {
            // The system passes MINMAXINFO through lParam. It is copied out here, adjusted, and
            // written back at the end.
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // Adjust the maximizing for bound to working area (for have no taskbar overlaping)
            int MONITOR_DEFAULTTONEAREST = 0x00000002;
            // Uses the monitor the window mostly lies on, or the nearest one. If no monitor is
            // returned, the structure is written back unchanged.
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            if (monitor != IntPtr.Zero) {
                MONITORINFO monitorInfo = new MONITORINFO();
                GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                // ptMaxPosition is relative to the monitor's own origin, so it is the offset of
                // the work area inside the monitor. Example: a 40-pixel taskbar at the top of a
                // 1920x1080 monitor gives position (0,40) and size (1920,1040).
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
                // The minimum tracking size takes MinWidth and MinHeight as pixel counts without
                // DPI conversion, capped at the work-area size.
                mmi.ptMinTrackSize.x = Math.Min((int)MinWidth, mmi.ptMaxSize.x);
                mmi.ptMinTrackSize.y = Math.Min((int)MinHeight, mmi.ptMaxSize.y);
            }

            // The adjusted copy is written back into the caller's buffer.
            Marshal.StructureToPtr(mmi, lParam, true);
        }

        [DllImport("user32", CharSet = CharSet.Unicode)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        [DllImport("User32", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        /// <summary>
        /// Declared as a class so the marshaller passes it by reference and GetMonitorInfo can fill
        /// it in place. cbSize is preset to the marshalled size of this layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO {
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));

            public RECT rcMonitor = new RECT();

            public RECT rcWork = new RECT();

            public int dwFlags = 0;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT {
            public int  x;
            public int y;

            public POINT(int x,int y){
                this.x = x;
                this.y = y;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT{
            public static readonly RECT Empty = new RECT();


            public int left;
            public int top;
            public int right;
            public int bottom;
  

            public int Width {
                get{ 
                    return Math.Abs(right - left);  // Abs needed for BIDI OS
                }
            }

            public int Height{
                get{ return bottom - top; }
            }

            public RECT( int left, int top, int right, int bottom ) {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public RECT(RECT rcSrc) {
                left = rcSrc.left;
                top = rcSrc.top;
                right = rcSrc.right;
                bottom = rcSrc.bottom;
            }

            public bool IsEmpty {
                get {
                    // Width or height of zero or less counts as empty. For example, left 10 and
                    // right 10 is empty.
                    return left >= right || top >= bottom;
                }
            }
            public override string ToString() {
                if (this == Empty) {
                    return "RECT {Empty}";
                }
                return "RECT { left : " + left + " / top : " + top + " / right : " + right + " / bottom : " + bottom + " }";
            }

            public override bool Equals(object obj) {
                if (!(obj is RECT))
                    return false;
                return (this == (RECT)obj);
            }

            public override int GetHashCode() {
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }


            public static bool operator == (RECT rect1, RECT rect2) {
                return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom);
            }

            public static bool operator != (RECT rect1, RECT rect2) {
                return !(rect1 == rect2);
            }
        }

        /// <summary>
        /// Sequential layout matching the native structure's field order. ptReserved is kept only
        /// so the later fields land at the right offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        };

        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled){
            switch(msg){
                // The hook claims only this message, marks it handled and returns 0. All other
                // messages pass through unhandled.
                case 0x0024:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
            }

            return (IntPtr)0;
        }
    }
}
