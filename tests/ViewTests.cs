/*
 * Runs the splash and main windows under a real message loop, checking when they close, how they
 * take keys and what the title shows. It then draws a loaded model into the Bench GL context and
 * reads back pixels to see where it landed. Every test waits for the X display first.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Tao.OpenGl;
using Timer = System.Windows.Forms.Timer;
using Xunit;

namespace Model.Tests
{
  public class ViewTests
  {
    public ViewTests()
    {
      Bench.wait_for_display();
    }

    // Keys reach the forms' KeyDown handlers as WinForms raises them.
    class Splash : Form2
    {
      /// <summary>
      /// OnKeyDown raises KeyDown, so the handlers the forms attach themselves are reached.
      /// </summary>
      public void press(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
    }

    class Main : Form1
    {
      public void press(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
    }

    [Fact]
    public void splash_closes_by_itself_after_ten_seconds()
    {
      Stopwatch shown = Stopwatch.StartNew();
      Application.Run(new Form2());
      // Application.Run returns only once the splash closes, so this measures how long it stayed
      // open.
      Assert.InRange(shown.ElapsedMilliseconds, 9500, 13000);
    }

    [Fact]
    public void splash_key_closes_it_only_once_faded_in()
    {
      Splash splash = new Splash();
      int early = 0;
      bool open = true;
      Timer poll = new Timer();
      poll.Interval = 50;
      poll.Tick += (s, e) =>
      {
        // While the splash fades in, Space must leave it open; open stays true only if it was
        // visible after every early press. Once opacity reaches 1, Return closes it.
        if (splash.Opacity < 1) { splash.press(Keys.Space); early++; open &= splash.Visible; }
        else splash.press(Keys.Return);
      };
      poll.Start();
      Stopwatch shown = Stopwatch.StartNew();
      Application.Run(splash);
      poll.Dispose();
      Assert.True(early > 0 && open);
      // It must close well before the ten seconds after which it closes by itself.
      Assert.True(shown.ElapsedMilliseconds < 9000);
    }

    [Fact]
    public void main_window_draws_and_shows_readings()
    {
      string before = null, after = null;
      // Its own thread, so the window's GLX context is current there only.
      Thread ui = new Thread(() =>
      {
        Main main = new Main();
        Timer t = new Timer();
        t.Interval = 1000;
        t.Tick += (s, e) =>
        {
          // The first tick, after 1 s, saves the title and turns the pump on; the second saves the
          // title again and closes the form, which ends Application.Run and the thread.
          if (before == null) { before = main.Text; main.press(Keys.Space); }
          else { after = main.Text; main.Close(); }
        };
        t.Start();
        Application.Run(main);
      });
      ui.Start();
      ui.Join();
      // The readings right after load and Reset.
      Assert.StartsWith("P 0.010   00:00.00   capillary 1   P0 0.000   pump off", before);
      Assert.Contains("pump on", after);
    }

    [Fact]
    public void model_draws_its_triangles_lit_by_their_normals_where_the_object_places_it()
    {
      Bench.prepare();
      anModelLoader model = new anModelLoader();
      // The path is relative to the output folder set by Bench.prepare.
      model.LoadModel("data/square.ase");
      Object square = new Object();
      square.set_model(model);
      square.set_color(1, 0, 0, 1);
      square.set_coord(0.2f, 0, 0);
      Gl.glEnable(Gl.GL_COLOR_MATERIAL);
      Gl.glClearColor(0, 0, 0, 1);
      Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
      square.draw();
      // Drawing must be finished before pixels are read back.
      Gl.glFinish();
      // Lit red where the shifted triangles are, black where they were before the shift.
      Assert.Equal(255, red(0.1, 0));
      Assert.Equal(255, red(0.9, 0.25));
      Assert.Equal(0, red(-0.45, 0));
      Assert.Equal(0, red(0.6, 0.2));
    }

    // The red of the back buffer's pixel at x, y from -1 to 1.
    private static int red(double x, double y)
    {
      byte[] pixel = new byte[4];
      Gl.glReadBuffer(Gl.GL_BACK);
      // Maps -1..1 onto the 100-pixel window, e.g. x = 0.1 gives column 55 and y = 0 gives row 50.
      Gl.glReadPixels((int)((x + 1) * 50), (int)((y + 1) * 50), 1, 1, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, pixel);
      return pixel[0];
    }
  }
}
