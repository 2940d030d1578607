using System;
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

    public static void prepare()
    {
      Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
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
