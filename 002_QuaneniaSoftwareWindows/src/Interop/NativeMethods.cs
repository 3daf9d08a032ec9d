namespace QuaneniaSoftware.Windows.Interop
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Interop;
	using System.Windows.Media;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Provides access to native Windows API methods that provide platform invoke functions.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// Sent with the command id returned by the system menu so the window carries it out.
		/// </summary>
		internal const Int32 WM_SYSCOMMAND = 0x0112;
		internal const Int32 WM_DWMCOMPOSITIONCHANGED = 0x031E;

		private const Int32 GWL_EXSTYLE = -20;
		private const Int32 GWL_STYLE = -16;
		private const Int32 SWP_NOSIZE = 0x0001;
		private const Int32 SWP_NOMOVE = 0x0002;
		private const Int32 SWP_NOZORDER = 0x0004;
		private const Int32 SWP_FRAMECHANGED = 0x0020;
		private const Int32 TPM_RETURNCMD = 0x0100;
		private const Int32 WS_EX_DLGMODALFRAME = 0x00000001;
		private const Int32 WTA_NONCLIENT = 1;
		private const UInt32 WTNCA_NODRAWCAPTION = 0x00000001;
		private const UInt32 WTNCA_NODRAWICON = 0x00000002;
		private const UInt32 WTNCA_NOSYSMENU = 0x00000004;
		private const UInt32 WTNCA_NOMIRRORHELP = 0x00000008;
		
		[DllImport("dwmapi.dll", CharSet = CharSet.Auto)]
		private static extern void DwmExtendFrameIntoClientArea(IntPtr hWnd, ref MARGINS pMargins);
		[DllImport("dwmapi.dll", CharSet = CharSet.Auto)]
		private static extern void DwmIsCompositionEnabled([MarshalAs(UnmanagedType.Bool)] ref Boolean isEnabled);
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr GetSystemMenu(IntPtr hWnd, [MarshalAs(UnmanagedType.Bool)] Boolean bRevert);
		
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, IntPtr wParam, IntPtr lParam);
		[DllImport("uxtheme.dll")]
		[SuppressMessage("Microsoft.Interoperability", "CA1400:PInvokeEntryPointsShouldExist")]
		private static extern Int32 SetWindowThemeAttribute(IntPtr hWnd, WindowThemeAttributeType wtype, ref WTA_OPTIONS attributes, UInt32 size); 
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern Int32 TrackPopupMenu(IntPtr hMenu, UInt32 uFlags, Int32 x, Int32 y, Int32 nReserved, IntPtr hWnd, IntPtr prcRect);

		/// <summary>
		/// Configures the specified window within a glass frame.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
		internal static void ConfigureGlassFrame(Window window, Thickness thickness)
		{
			IntPtr windowHandle = new WindowInteropHelper(window).Handle;
			// A window with no source yet has a zero handle; nothing is configured until it has
			// been shown.
			if (windowHandle == IntPtr.Zero)
				return;

			// Reset the background of the source
			HwndSource source = HwndSource.FromHwnd(windowHandle);
			// The composition target must be transparent as well as the window background, or the
			// extended glass area renders as an opaque fill instead of showing the frame.
			source.CompositionTarget.BackgroundColor = Colors.Transparent;

			// Invoke the call to extend the glass frame
			MARGINS margins = new MARGINS(thickness);
			NativeMethods.DwmExtendFrameIntoClientArea(windowHandle, ref margins);
			// Set after extending the frame so the client area lets the glass show through; both
			// transparent settings are needed together.
			window.Background = Brushes.Transparent;
		}
		
		/// <summary>
		/// Configures the non-client area of the specified window.
		/// </summary>
		/// <param name="window">The window to configure.</param>
		/// <param name="isIconVisible"><see langword="true"/> if the icon is visible in the non-client area; otherwise, <see langword="false"/>.</param>
		/// <param name="isTitleVisible"><see langword="true"/> if the title is visible in the non-client area; otherwise, <see langword="false"/>.</param>
		[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "QuaneniaSoftware.Windows.Interop.NativeMethods.SetWindowThemeAttribute(System.IntPtr,QuaneniaSoftware.Windows.Interop.NativeMethods+WindowThemeAttributeType,QuaneniaSoftware.Windows.Interop.NativeMethods+WTA_OPTIONS@,System.UInt32)")]
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
		internal static void ConfigureNonClientArea(Window window, Boolean isIconVisible, Boolean isTitleVisible)
		{
			IntPtr windowHandle = new WindowInteropHelper(window).Handle;
			if (windowHandle == IntPtr.Zero)
				return;
				
			// uxtheme's SetWindowThemeAttribute is only called on major version 6 or later; on
			// earlier systems the method does nothing.
			if (NativeMethods.IsWindowsVista)
			{
				// Remove the icon and/or title
				WTA_OPTIONS wtaOptions = new WTA_OPTIONS {
					Flags = (UInt32)((isTitleVisible ? default(UInt32) : WTNCA_NODRAWCAPTION) | (!isIconVisible ? WTNCA_NODRAWICON : default(UInt32))),
					Mask = (UInt32)(WTNCA_NODRAWCAPTION | WTNCA_NODRAWICON)
				};
				// The mask always covers both the icon and title bits, so a visible icon or title
				// clears its bit and is drawn again. When both are visible, the flags are zero and
				// both are shown.
				NativeMethods.SetWindowThemeAttribute(windowHandle, WindowThemeAttributeType.WTA_NONCLIENT, ref wtaOptions,(UInt32)Marshal.SizeOf(typeof(WTA_OPTIONS)));
			}
		}

		/// <summary>
		/// Configures the specified window outside of a glass frame.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
		internal static void ConfigureNonGlassFrame(Window window)
		{
			IntPtr windowHandle = new WindowInteropHelper(window).Handle;
			if (windowHandle == IntPtr.Zero)
				return;

			// Clear the background to reference the style or Black directly
			window.ClearValue(Control.BackgroundProperty);

			// Reset the background of the source
			HwndSource source = HwndSource.FromHwnd(windowHandle);
			// Restores an opaque target so the window no longer shows through once the glass
			// margins are removed.
			source.CompositionTarget.BackgroundColor = Colors.Black;

      // Remove the glass for a solid appearance
      if (NativeMethods.IsWindowsVista) {
  			// Zero margins on every side undo any earlier extension made by ConfigureGlassFrame.
  			MARGINS margins = new MARGINS(new Thickness(0));
	  		NativeMethods.DwmExtendFrameIntoClientArea(windowHandle, ref margins);           
      }
		}

		/// <summary>
		/// Gets a value indicating whether desktop composition is enabled.
		/// </summary>
		internal static Boolean IsAeroCompositionEnabled
		{
			get
			{
        // dwmapi.dll only exists from major version 6 on, so this check must come before the
        // native call.
        if (!IsWindowsVista)
          return false;

				// Browser-hosted content has no top-level window of its own to extend, so
				// composition is reported as off there.
				if (System.Windows.Interop.BrowserInteropHelper.IsBrowserHosted)
					return false;

				Boolean isEnabled = false;
				// If the call leaves the value untouched, the false set above is returned.
				DwmIsCompositionEnabled(ref isEnabled);
				return isEnabled;
			}
		}
		
		/// <summary>
		/// Gets a value indicating the underlying operating system is Windows Vista.
		/// </summary>
		internal static Boolean IsWindowsVista
		{
      // Major version 6 or higher covers Vista and every later release, not Vista alone.
      get { return Environment.OSVersion.Version.Major >= 6; }
		}
		
		/// <summary>
		/// Shows the system menu at the bottom left corner of the specified element.
		/// </summary>
		internal static void ShowSystemMenu(FrameworkElement element)
		{
			// Height as the y coordinate puts the menu's top-left corner at the element's
			// bottom-left corner.
			ShowSystemMenu(element, new Point(0, element.RenderSize.Height));
		}

		/// <summary>
		/// Shows the system menu at the specified element and point.
		/// </summary>
		internal static void ShowSystemMenu(FrameworkElement element, Point point)
		{
			// Get the window and reference the actual handle
			Window window = Window.GetWindow(element);
			if (window != null)
			{
				// Get the window handle
				IntPtr hwnd = new WindowInteropHelper(window).Handle;

				// Show the menu
				point = element.PointToScreen(point);
				// The point is now in screen coordinates, which TrackPopupMenu expects.
				ShowSystemMenu(hwnd, point);
			}
		}

		/// <summary>
		/// Shows the system menu for the specified window at the given point.
		/// </summary>
		private static void ShowSystemMenu(IntPtr hwnd, Point point)
		{
			IntPtr hmenu = NativeMethods.GetSystemMenu(hwnd, false);
			// TPM_RETURNCMD makes TrackPopupMenu return the chosen command id instead of posting
			// it, so the window does not act on the choice unless it is forwarded below.
			Int32 cmd = NativeMethods.TrackPopupMenu(hmenu, TPM_RETURNCMD, (Int32)point.X, (Int32)point.Y, 0, hwnd, IntPtr.Zero);

			// Zero means the menu was dismissed without a choice, so nothing is sent.
			if (cmd != 0)
				NativeMethods.SendMessage(hwnd, WM_SYSCOMMAND, new IntPtr(cmd), IntPtr.Zero);
		}

		/// <summary>
		/// Defines the width of the left, right, top, and bottom borders to use when extending the glass frame.
		/// </summary>
		internal struct MARGINS
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="MARGINS"/> structure
			/// </summary>
			public MARGINS(Thickness t)
			{
				// The unmanaged type that this structure attempts to mimic has Int32 members so we need to cast
				// Fractional Thickness members are truncated to whole numbers
				this.Left = (Int32)t.Left;
				// For example, a Thickness left of 8.7 becomes 8, and -1.5 becomes -1.
				this.Right = (Int32)t.Right;
				this.Top = (Int32)t.Top;
				this.Bottom = (Int32)t.Bottom;
			}
			
			/// <summary>
			/// The width, in pixels, of the left border to use when extending the glass frame.
			/// </summary>
			public Int32 Left;
			
			/// <summary>
			/// The width, in pixels, of the right border to use when extending the glass frame.
			/// </summary>
			public Int32 Right;
			
			/// <summary>
			/// The height, in pixels, of the top border to use when extending the glass frame.
			/// </summary>
			public Int32 Top;
			
			/// <summary>
			/// The height, in pixels, of the bottom border to use when extending the glass frame.
			/// </summary>
			public Int32 Bottom;
		}

		/// <summary>
		/// Defines the options for a window theme attribute.
		/// </summary>
		internal struct WTA_OPTIONS
		{
			/// <summary>
			/// Flags holds the values to set; Mask selects which bits of Flags are applied.
			/// </summary>
			public UInt32 Flags;
			public UInt32 Mask;
		}
		
		/// <summary>
		/// Defines the OS attributes that can be set with the <see cref="NativeMethods.SetWindowThemeAttribute"/> method.
		/// </summary>
		public enum WindowThemeAttributeType : int
		{
			/// <summary>
			/// Attributes that are applied to the window's non client area such as the titlebar and frame.
			/// </summary>
			WTA_NONCLIENT = 1
		}
	}
}
