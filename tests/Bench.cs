using System;
using System.Runtime.InteropServices;
using System.Threading;
using Tao.FreeGlut;
using Xunit;

// The engine and the meter times depend on real time, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Model.Tests
{
  // What the program has when it runs: the output folder as working folder, where the models lie,
  // and a current GL context (a FreeGlut window of 100 x 100 for each thread that draws).
  static class Bench
  {
    private static bool glut_ready = false;
    [ThreadStatic] private static int window;
    private static IntPtr display = IntPtr.Zero;

    [DllImport("libX11.so.6")]
    private static extern IntPtr XOpenDisplay(IntPtr name);

    // WinForms opens the display once and fails for good if the X server does not answer yet, so
    // wait for it (up to 10 s) and hold a connection open for the whole run.
    public static void wait_for_display()
    {
      for (int tries = 0; display == IntPtr.Zero && tries < 100; tries++)
      {
        display = XOpenDisplay(IntPtr.Zero);
        if (display == IntPtr.Zero) Thread.Sleep(100);
      }
    }

    public static void prepare()
    {
      Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
      wait_for_display();
      if (!glut_ready)
      {
        Glut.glutInit();
        Glut.glutInitDisplayMode(Glut.GLUT_RGBA | Glut.GLUT_DOUBLE | Glut.GLUT_DEPTH);
        Glut.glutInitWindowSize(100, 100);
        glut_ready = true;
      }
      if (window == 0) window = Glut.glutCreateWindow("tests");
    }
  }
}
