/*
 * Runs the bench in an 800 x 600 window whose GL view fills the client area and is drawn by an
 * Engine. Load makes the GL context current, sets depth, blending and colour material, then loads
 * and resets the engine before a 30 ms timer starts. Each tick rebuilds the projection from the
 * view size, places the camera, has the engine update its pressure and draw, swaps buffers and
 * writes the readings into the title. Keys call engine methods, and P stops the timer together
 * with the engine.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Tao.OpenGl;
using Tao.Platform.Windows;

namespace Model
{
  // The main window: the bench drawn in a GL view, driven by keys, with the readings in the title.
  public class Form1 : Form
  {
    private SimpleOpenGlControl view = new SimpleOpenGlControl();
    private Timer timer = new Timer();
    private Engine engine = new Engine();

    public Form1()
    {
      this.ClientSize = new Size(800, 600);
      // The GL view fills the form and takes focus, so without key preview the form's KeyDown
      // would not see the keys.
      this.KeyPreview = true;
      this.StartPosition = FormStartPosition.CenterScreen;
      view.Dock = DockStyle.Fill;
      this.Controls.Add(view);
      timer.Interval = 30;
      timer.Tick += new EventHandler(timer_Tick);
      this.Load += new EventHandler(Form1_Load);
      this.KeyDown += new KeyEventHandler(Form1_KeyDown);
    }

    private void Form1_Load(object sender, EventArgs e)
    {
      // Every Gl call below needs a current context, so this comes first.
      view.InitializeContexts();
      Gl.glEnable(Gl.GL_DEPTH_TEST);
      // The vessel is translucent.
      Gl.glEnable(Gl.GL_BLEND);
      Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
      // Lit objects take their colour from glColor.
      Gl.glEnable(Gl.GL_COLOR_MATERIAL);
      Gl.glClearColor(0.15f, 0.15f, 0.2f, 1);
      // Load and Reset run before the timer starts, so every tick follows them.
      engine.load();
      engine.Reset();
      timer.Start();
    }

    private void timer_Tick(object sender, EventArgs e)
    {
      // The projection follows the size of the view.
      Gl.glViewport(0, 0, view.Width, view.Height);
      Gl.glMatrixMode(Gl.GL_PROJECTION);
      Gl.glLoadIdentity();
      // Math.Max keeps a zero-height view from dividing by zero; at 800 x 600 the aspect is 1.333.
      Glu.gluPerspective(45, (double)view.Width / Math.Max(view.Height, 1), 0.1, 100);
      Gl.glMatrixMode(Gl.GL_MODELVIEW);
      Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
      Gl.glLoadIdentity();
      // Eye at (0, 4, 5), looking at (0, 0.5, 0), y up.
      Glu.gluLookAt(0, 4, 5, 0, 0.5, 0, 0, 1, 0);
      engine.update_P();
      engine.draw();
      view.SwapBuffers();
      // Minutes and seconds print with two digits, and get_millisec also with two, as hundredths:
      // the tests read the time as min * 60 + sec + millisec / 100.
      this.Text = String.Format("P {0:0.000}   {1:00}:{2:00}.{3:00}   capillary {4}   P0 {5:0.000}   pump {6}   flap {7}   run {8}",
        engine.get_P(), engine.get_min(), engine.get_sec(), engine.get_millisec(), engine.get_capillar(),
        engine.get_MAXpascal(), engine.get_screw() ? "on" : "off", engine.get_flap() ? "open" : "shut",
        engine.started() ? "started" : "stopped");
    }

    private void Form1_KeyDown(object sender, KeyEventArgs e)
    {
      switch (e.KeyCode)
      {
        case Keys.Space: engine.press_screw_button(); break;
        case Keys.F: engine.press_flap_button(); break;
        // Subtracting Keys.D0 turns D1 to D3 into 1 to 3, e.g. D2 - D0 = 2.
        case Keys.D1: case Keys.D2: case Keys.D3: engine.set_capillar(e.KeyCode - Keys.D0); break;
        // S toggles between start and stop.
        case Keys.S: if (engine.started()) engine.stop(); else engine.start(); break;
        case Keys.R: engine.Reset(); break;
        case Keys.T: engine.start_timer(); break;
        case Keys.Y: engine.stop_timer(); break;
        case Keys.P:
          // draw() restarts the flap and cooling stopwatches, so it must not run while paused.
          if (timer.Enabled) { engine.pause(); timer.Stop(); }
          else { engine.unpause(); timer.Start(); }
          break;
      }
    }
  }
}
