// Stand-in for Tao.Platform.Windows.SimpleOpenGlControl, whose Windows build calls user32 and gdi32.
// This one makes a GLX context current on the control's own X window, through Tao.Platform.X11.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Tao.Platform.X11;

namespace Tao.Platform.Windows
{
  public class SimpleOpenGlControl : UserControl
  {
    [DllImport("libX11.so.6")]
    private static extern IntPtr XOpenDisplay(IntPtr name);

    [DllImport("libX11.so.6")]
    private static extern int XDefaultScreen(IntPtr display);

    private IntPtr display;

    public SimpleOpenGlControl()
    {
      // GL draws the whole control, so WinForms paints no background over it.
      SetStyle(ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
    }

    public void InitializeContexts()
    {
      display = XOpenDisplay(IntPtr.Zero);
      int[] attributes = { Glx.GLX_RGBA, Glx.GLX_DOUBLEBUFFER, Glx.GLX_DEPTH_SIZE, 16, 0 };
      IntPtr visual = Glx.glXChooseVisual(display, XDefaultScreen(display), attributes);
      IntPtr context = Glx.glXCreateContext(display, visual, IntPtr.Zero, true);
      if (!Glx.glXMakeCurrent(display, Handle, context))
        throw new InvalidOperationException("glXMakeCurrent failed on the control's window");
    }

    public void SwapBuffers()
    {
      Glx.glXSwapBuffers(display, Handle);
    }
  }
}
