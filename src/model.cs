/*
 * Runs a 3D OpenGL scene in which a simulated pressure value rises while a screw runs, eases down
 * over a hold period, then decays exponentially once a flap is opened. Object draws one loaded
 * mesh with its own color, scale, position and rotation about a pivot. Engine owns the list of
 * these Objects and updates pressure, stopwatches and part poses once per draw call before drawing
 * them. meter draws the time and the pressure as green digit meshes. load must run before draw,
 * Reset or set_capillar, because the model list is built there. Form2 is a borderless window that
 * fades in and closes itself.
 */
using System;
using System.Media;
using AxWMPLib;
using System.Drawing;
using Tao.FreeGlut;
using Tao.OpenGl;
using Tao.Platform.Windows;
using Tao.DevIl;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Model
{
  public class Object
  {
    /// <summary>
    /// Stays null until set_model is called; draw then skips the geometry.
    /// </summary>
    private anModelLoader model;
    private float r, g, b, alpha;
    private float x, y, z;
    /// <summary>
    /// Pivot point that set_rot rotates around, set through set_r.
    /// </summary>
    private float r_x, r_y, r_z;
    private float rot_x, rot_y, rot_z;
    private float scale_x, scale_y, scale_z;

    /// <summary>
    /// Scale starts at 1 so an unscaled object keeps its size; every other field starts at 0.
    /// </summary>
    public Object()
    {
      scale_x = scale_y = scale_z = 1;
    }

    public void draw()
    {
      // Only fully opaque objects are lit, so translucent ones keep their flat glColor. The
      // matching disable below restores the state for the next object.
      if (alpha == 1)
      {
        Gl.glEnable(Gl.GL_LIGHTING);
        Gl.glEnable(Gl.GL_LIGHT0);
      }
      if (model == null) return;
      Gl.glColor4f(r, g, b, alpha);
      Gl.glPushMatrix();
      // Scale is applied first, so it also scales the translation and the pivot offsets that
      // follow.
      Gl.glScalef(scale_x, scale_y, scale_z);
      Gl.glTranslatef(x, y, z);
      // Moving to the pivot, rotating and moving back makes the X, Y and Z rotations turn the mesh
      // about (r_x, r_y, r_z) rather than the origin.
      Gl.glTranslatef(r_x, r_y, r_z);
      Gl.glRotatef(rot_x, 1.0f, 0.0f, 0.0f);
      Gl.glRotatef(rot_y, 0.0f, 1.0f, 0.0f);
      Gl.glRotatef(rot_z, 0.0f, 0.0f, 1.0f);
      Gl.glTranslatef(-r_x, -r_y, -r_z);
      model.DrawModel();
      Gl.glPopMatrix();
      if (alpha == 1)
      {
        Gl.glDisable(Gl.GL_LIGHTING);
        Gl.glDisable(Gl.GL_LIGHT0);
      }
    }

    public void set_model(anModelLoader n)
    {
      model = n;
    }

    public void set_color(float _r, float _g, float _b, float _a)
    {
      r = _r;
      g = _g;
      b = _b;
      alpha = _a;
    }

    public void set_coord(float _x, float _y, float _z)
    {
      x = _x;
      y = _y;
      z = _z;
    }

    public void set_rot(float x, float y, float z)
    {
      rot_x = x;
      rot_y = y;
      rot_z = z;
    }

    public void set_scale(float x, float y, float z)
    {
      scale_x = x;
      scale_y = y;
      scale_z = z;
    }

    public void set_r(float x, float y, float z)
    {
      r_x = x;
      r_y = y;
      r_z = z;
    }
  }

  public class Engine
  {
    /// <summary>
    /// Simulated pressure. It starts at 0.01, and set_P never lets it drop below 0.005.
    /// </summary>
    private float P = 0.01f;
    private meter time = new meter();
    /// <summary>
    /// Fixed order from load: 0 scene, 1 tinted body, 2 textured part, 3 propeller, 4 flap button,
    /// 5 screw button, 6 to 8 the three springs, 9 flap.
    /// </summary>
    private List<Object> models;

    bool screw_on = false;
    bool flap_open = false;
    bool start_f = false;

    bool filled = false;
    bool P_normaized = false;
    int num_capillar = 1;
    /// <summary>
    /// Milliseconds left in the hold period. It is reloaded with 62000, and pressure only falls
    /// during its last 60000.
    /// </summary>
    int time_norm = 0;

    float MAXpascal = 0;
    
    Stopwatch timer1 = new Stopwatch();
    Stopwatch cooling_timer = new Stopwatch();
    long last_time = 0;
    Stopwatch flap_timer = new Stopwatch();

    float speed = 0;
    float angle = 0;
    /// <summary>
    /// Random target pressure for the screw, chosen once in [10, 11) by screw_upd while it is 0.
    /// </summary>
    float sP = 0;

    /// <summary>
    /// Decay time constant in seconds for the active capillary, set by set_capillar through tau.
    /// </summary>
    float Tau;

    /// <summary>
    /// Advances the whole simulation one frame and then draws it, so the speed of every per-frame
    /// change depends on how often this is called.
    /// </summary>
    public void draw()
    {
      // The body grows more opaque as pressure rises, for example P = 7.5 gives alpha 0.5.
      models[1].set_color(1, 1, 1, P / 15);

      if (timer1.IsRunning)
      {
        if (timer1.ElapsedMilliseconds > 324000000) stop_timer();
        // Splits the stopwatch into minutes, seconds and hundredths. For example 125678 ms gives
        // 2, 5 and 67.
        int min = (int)timer1.ElapsedMilliseconds / 60000;
        int sec = (int)(timer1.ElapsedMilliseconds - min * 60000) / 1000;
        int millisec = (int)(timer1.ElapsedMilliseconds - min * 60000 - sec * 1000) / 10;
        time.set_time(min, sec, millisec);
      }

      // While the hold counter is idle at 0 and pressure is below 6, this re-arms a full 62 s hold
      // and clears filled.
      if (P < 6 && time_norm == 0)
      {
        filled = false;
        time_norm = 62 * 1000;
      }

      if (screw_on)
      {
        Random rnd = new Random();
        // Below 8 each frame adds 0.040 to 0.059. Above 8 the step is multiplied by the gap to sP,
        // so P slows as it approaches the target.
        if (P < 8) P += 0.04f + (float)(rnd.Next(20) / 1000.0);
        else P += (0.04f + (float)(rnd.Next(20) / 1000.0)) * (sP - P); 
      }

      screw_upd();

      if (filled && time_norm > 0)
      {
        if (!cooling_timer.IsRunning) cooling_timer.Start();
        // Milliseconds since the previous frame. pause stores last_time so the time spent paused
        // is not counted.
        long d = cooling_timer.ElapsedMilliseconds - last_time;
        if (time_norm <= 60 * 1000)
        {
          Random rnd = new Random();
          // Each step removes up to 0.002 × P/9 × d/30. For example P = 9, d = 30 and a roll of 2
          // gives 0.002. In the final 6 s the step is also scaled by time_norm/3000 to taper it.
          if (time_norm > 6 * 1000)
            P -= (rnd.Next(3) / 1000.0f) * (P / 9) * (d / 30.0f);
          else
            P -= (rnd.Next(3) / 1000.0f) * (P / 9) * (time_norm / 3000.0f) * (d / 30.0f); 
        }
        last_time = cooling_timer.ElapsedMilliseconds;
        time_norm -= (int)d;
      }
      // When the hold ends, pressure counts as settled, which is the condition press_flap_button
      // waits for.
      if (time_norm <= 0) { P_normaized = true; time_norm = 0; last_time = 0; cooling_timer.Stop(); cooling_timer.Reset(); }

      if (flap_open)
      {
        // The pressure when the flap opens is captured once and used as the start of the decay
        // curve.
        if (MAXpascal == 0) MAXpascal = P;

        models[4].set_rot(0, 0, 180);
        if (flap_timer.IsRunning == false) flap_timer.Start();
        // P = MAXpascal·e^(−t/Tau) with t in ms. After one Tau, P has fallen to about 37% of its
        // start.
        set_P((float)(MAXpascal * Math.Exp(-flap_timer.ElapsedMilliseconds / (Tau * 1000.0))));
      }
      else
      {
        // Closing the flap zeroes the decay clock and the captured start pressure, so the next
        // opening starts a new curve.
        flap_timer.Reset();
        flap_timer.Stop();
        models[4].set_rot(0, 0, 0);
        MAXpascal = 0;
      }



      foreach (Object m in models)
      {
        m.draw();
      }
      time.draw_P();
      time.draw_time();
    }

    public float get_MAXpascal()
    {
      return MAXpascal;
    }

    public int get_capillar()
    {
      return num_capillar;
    }

    public bool get_flap()
    {
      return flap_open;
    }

    /// <summary>
    /// Stops all three stopwatches. Saving last_time keeps the next cooling delta from including
    /// the paused interval.
    /// </summary>
    public void pause()
    {
      flap_timer.Stop();
      last_time = cooling_timer.ElapsedMilliseconds;
      cooling_timer.Stop();
      timer1.Stop();
    }

    /// <summary>
    /// Only stopwatches that have already run are restarted, so ones that were never started stay
    /// idle.
    /// </summary>
    public void unpause()
    {
      if (cooling_timer.ElapsedMilliseconds != 0) cooling_timer.Start();
      if (flap_timer.ElapsedMilliseconds != 0) flap_timer.Start();
      if (timer1.ElapsedMilliseconds != 0) timer1.Start();
    }

    /// <summary>
    /// Stops the screw once P comes within 0.01 of sP. Its speed ramps by 0.5 per frame up to 20 or
    /// down to 0, and speed is added to the propeller angle.
    /// </summary>
    private void screw_upd()
    {
      if (sP == 0) { Random rnd = new Random(); sP = 10 + rnd.Next(1000) / 1000.0f; }
      if (sP - P < 0.01f) { screw_on = false; filled = true;  }
      models[3].set_rot(0, angle, 0);
      // The angle is wrapped after being applied, so one frame may use a value slightly above 360.
      if (angle > 360) angle -= 360;
      if (screw_on)
      {
        if (speed < 20) speed += 0.5f;
        models[5].set_rot(0, 0, 180);
      }
      else 
      {
        if (speed > 0) speed -= 0.5f;
        models[5].set_rot(0, 0, 0);
      }
      angle += speed;
    }

    public float get_screw_speed()
    {
      return speed;
    }

    public bool get_screw()
    {
      return screw_on;
    }

    public int get_min()
    {
      return time.get_min();
    }
    public int get_sec()
    {
      return time.get_sec();
    }
    public int get_millisec()
    {
      return time.get_millisec(); 
    }


    /// <summary>
    /// Returns every flag, stopwatch and counter to its starting value and redraws the zeroed
    /// displays. The capillary goes back to 1 only if the run is not started.
    /// </summary>
    public void Reset()
    {
      flap_open = screw_on = start_f = filled = P_normaized = false;
      time_norm = 62 * 1000;

      timer1.Reset();
      cooling_timer.Reset();
      last_time = 0;
      P = 0.01f;
      speed = angle = 0;
      time.set_time(0, 0, 0);
      time.draw_time();
      time.set_P(0.01f);
      sP = 0;
      time.draw_P();
      set_capillar(1);
    }

    /// <summary>
    /// The button is ignored while the flap is open or once filling is done. Switching the screw
    /// off with P above 6 counts as filled and begins the hold.
    /// </summary>
    public void press_screw_button()
    {
      if (flap_open || filled) return;
      if (screw_on)
      {
        screw_on = !screw_on;
        if (P > 6) filled = true;
      }
      else screw_on = !screw_on;
    }

    /// <summary>
    /// Moves the old spring out of view at z = 20 and puts the chosen one at z = 0. Only the values
    /// 1 to 3 set Tau; any other value leaves it unchanged.
    /// </summary>
    public void set_capillar(int num)
    {
      models[5 + num_capillar].set_coord(0, 0, 20);
      // While a run is started the choice is locked, and the current spring is just put back in
      // place.
      if (!start_f) num_capillar = num;
      models[5 + num_capillar].set_coord(0, 0, 0);
      switch (num_capillar)
      {
        case 1:
          Tau = tau(1, 6);
          break;
        case 2:
          Tau = tau(2.5f, 6);
          break;
        case 3:
          Tau = tau(3.5f, 10);
          break;
      }
    }

    public void press_flap_button()
    {
      // Opening needs the screw off and pressure settled. Once open, the flap cannot be closed
      // here; only Reset closes it.
      if (screw_on || flap_open || !P_normaized) return;
      flap_open = !flap_open;
      if (flap_open)
        timer1.Start();
    }

    public bool flap_is_open()
    {
      return flap_open;
    }

    public void update_P()
    {
      time.set_P(P);
    }

    public void start() { start_f = true; }
    /// <summary>
    /// Reset would force capillary 1 now that start_f is false, so the previous choice is saved and
    /// restored afterwards.
    /// </summary>
    public void stop()
    {
      start_f = false;
      int num = num_capillar;
      Reset();
      set_capillar(num);
    }

    public float get_P() { return P; }
    public void add(Object n) { models.Add(n); }
    /// <summary>
    /// Values below 0.005 are ignored, which stops the exponential decay from ever reaching zero.
    /// </summary>
    public void set_P(float x) { if (x < 0.005f) return; P = x; time.set_P(x); }
    public bool started() { return start_f; }

    public void start_timer()
    {
      timer1.Start();
    }
    public void stop_timer()
    {
      timer1.Stop();
      timer1.Reset();
    }
    /// <summary>
    /// The order of the Add calls fixes the indices that draw, screw_upd and set_capillar rely on.
    /// The two button meshes are loaded separately so each can take its own pose.
    /// </summary>
    public void load()
    {
      time.load_models();
      time.set_P(0.01f);
      models = new List<Object>();
      Object dot = new Object();
      anModelLoader m = new anModelLoader();
      m.LoadModel("scene.ASE");
      dot.set_model(m);
      dot.set_color(0.5f, 0.5f, 0.5f, 1.0f);
      models.Add(dot);

      dot = new Object();
      m = new anModelLoader();
      m.LoadModel("123.ase");
      dot.set_model(m);
      dot.set_color(0, 0.5f, 1, 0.8f);
      dot.set_scale(0.85f, 0.85f, 0.9f);
      dot.set_coord(-0.1f, 0.15f, 0.15f);
      dot.set_r(-0.55f, 0.85f, 0);
      models.Add(dot);

      dot = new Object();
      m = new anModelLoader();
      m.LoadModel("tex.ase");
      dot.set_model(m);
      dot.set_color(0.5f, 0.5f, 0.5f, 0.7f);
      models.Add(dot);

      dot = new Object();
      m = new anModelLoader();
      m.LoadModel("propp.ase");
      dot.set_model(m);
      dot.set_coord(1.52f, 1.77f, 0.405f);
      dot.set_color(0, 0, 0, 1);
      models.Add(dot);

      dot = new Object();
      m = new anModelLoader();
      m.LoadModel("button.ase");
      dot.set_model(m);
      dot.set_coord(-1.795f, 0.853f, 0.2f);
      dot.set_color(1, 0.86f, 0.39f, 1);
      dot.set_r(0.04f, 0, 0);
      models.Add(dot);

      dot = new Object();
      m = new anModelLoader();
      m.LoadModel("button.ase");
      dot.set_model(m);
      dot.set_coord(1.47f, 1.72f, 0.7f);
      dot.set_color(1, 0.86f, 0.39f, 1);
      dot.set_r(0.04f, 0, 0);
      models.Add(dot);

      dot = new Object();
      m = new anModelLoader();
      m.LoadModel("spring1.ase");
      dot.set_model(m);
      dot.set_color(1, 1, 1, 1);
      models.Add(dot);
   
      dot = new Object();
      m = new anModelLoader();
      m.LoadModel("spring2.ase");
      dot.set_model(m);
      dot.set_color(1, 1, 1, 1);
      dot.set_coord(0, 0, 20);
      models.Add(dot);

      
      dot = new Object();
      m = new anModelLoader();
      m.LoadModel("spring3.ase");
      dot.set_model(m);
      dot.set_color(1, 1, 1, 1);
      dot.set_scale(1, 1, 1);
      dot.set_coord(0, 0, 20);
      models.Add(dot);

      dot = new Object();
      m = new anModelLoader();
      m.LoadModel("flap.ase");
      dot.set_model(m);
      dot.set_color(1, 1, 1, 1);
      models.Add(dot);
    }

    /// <summary>
    /// The result grows linearly with l and falls with the fourth power of radius. Capillary 3
    /// (3.5, 10) gives 3.5 × 0.6⁴ ≈ 0.45 times the Tau of capillary 1 (1, 6).
    /// </summary>
    public float tau(float l, float radius) 
    {
      double Cp = 6.41;
      double C = 12;
      double nu = 98125;
      double S = 29;
      double v = 8310;
      double m = 1.2;
      double T = 293;
      return (float)(8 * Math.Sqrt(8) * m * Cp * Math.Sqrt(v * T) * C * l / (3 * Math.PI * Math.Sqrt(Math.PI) * nu * Math.Sqrt(S) * Math.Pow(radius, 4)) * 1000 * 100);
    }
  }

  /// <summary>
  /// Holds the last time and pressure handed to it and draws them with one mesh per decimal digit.
  /// </summary>
  public class meter
  {
    anModelLoader [] models = new anModelLoader[10];
    int min = 0;
    int sec = 0;
    int millisec = 0;

    float P = 0;

    /// <summary>
    /// Mesh i is loaded from "i.ase", so a digit's value is its index in models.
    /// </summary>
    public void load_models()
    {
      for (int i = 0; i < 10; ++i)
      {
        models[i] = new anModelLoader();
        models[i].LoadModel(i.ToString() + ".ase");
      }
    }

    public void set_P(float x)
    {
      if (P > 99999) return;
      P = x;
    }

    public void set_time(int min, int sec, int millisec)
    {
      // Minutes above 99 are ignored, keeping each digit in the 0 to 9 range the mesh array
      // covers.
      if (min > 99) return;
      this.min = min;
      this.sec = sec;
      this.millisec = millisec;
    }

    public int get_min()
    {
      return min;
    }

    public int get_sec()
    { 
      return sec;
    }

    public int get_millisec()
    {
      return millisec;
    }

    /// <summary>
    /// Digits are drawn from least to most significant, each 0.2 further along x, so the highest
    /// digit ends up at the far end.
    /// </summary>
    public void draw_time()
    {
      int min0 = min / 10;
      int min1 = min - min0 * 10;
      int sec0 = sec / 10;
      int sec1 = sec - sec0 * 10;
      int millisec0 = millisec / 10;
      int millisec1 = millisec - millisec0 * 10;
      Gl.glPushMatrix();
      Gl.glColor4f(0, 1, 0, 0.99f);
      Gl.glTranslatef(0, 0.0001f, -0.37f);
      models[millisec1].DrawModel();
      Gl.glTranslatef(0.2f, 0, 0);
      models[millisec0].DrawModel();
    
      Gl.glTranslatef(0.2f, 0, 0);
      models[sec1].DrawModel();
      Gl.glTranslatef(0.2f, 0, 0);
      models[sec0].DrawModel();
      Gl.glTranslatef(0.2f, 0, 0);
      models[min1].DrawModel();
      
      Gl.glTranslatef(0.2f, 0, 0);
      models[min0].DrawModel();
      Gl.glPopMatrix();
    }

    public void draw_P()
    {
      // The five digits are tens, ones, tenths, hundredths and thousandths. For example, 12.345
      // gives 1, 2, 3, 4, 5. Each digit indexes models, so P must stay below 100.
      // All five come from one count of thousandths, so rounding cannot push a digit to 10.
      int n = (int)(P * 1000);
      int s0 = n / 10000;
      int s1 = n / 1000 % 10;
      int s2 = n / 100 % 10;
      int s3 = n / 10 % 10;
      int s4 = n % 10;

      Gl.glPushMatrix();
      Gl.glColor4f(0, 1, 0, 0.99f);
      Gl.glTranslatef(0, 0.0001f, 0.08f);
      models[s4].DrawModel();
      Gl.glTranslatef(0.2f, 0, 0);
      models[s3].DrawModel();
      Gl.glTranslatef(0.2f, 0, 0);
      models[s2].DrawModel();
      Gl.glTranslatef(0.2f, 0, 0);
      models[s1].DrawModel();
      Gl.glTranslatef(0.2f, 0, 0);
      models[s0].DrawModel();
      Gl.glPopMatrix();
    }
  }

  /// <summary>
  /// Borderless, topmost window that fades in and then closes after 10 s, or earlier on a click or
  /// on Enter or Space once it is opaque.
  /// </summary>
  public class Form2 : Form
  {
    private Timer timer1;
    private System.ComponentModel.IContainer components = null;

    public Form2()
    {
      InitializeComponent();
      // Adding the timer to components lets Dispose release it together with the form.
      Timer t = new Timer(this.components);
      t.Interval = 10000;
      t.Start();
      t.Tick += new EventHandler(t_Tick);
      timer1.Start();
      this.Opacity = 0;

      // Raises opacity by 0.005 per tick, so it takes 200 ticks to reach full opacity.
      Timer timer = new Timer();
      timer.Tick += (object sender, EventArgs e) =>
      {
        this.Opacity += 0.005;
        if (this.Opacity == 1 && this.Enabled)
        {
          timer.Stop();
        }
      };
      timer.Interval = 1;
      timer.Start();
    }

    private void t_Tick(object sender, EventArgs e)
    {
      this.Close();
    }
    
    private void Form2_Load(object sender, EventArgs e)
    {
           
    }

    private void timer1_Tick(object sender, EventArgs e)
    {
    
    }

    private void Form2_MouseClick(object sender, MouseEventArgs e)
    {
      // Clicks made while the form is still fading in are ignored.
      if (this.Opacity >= 1) this.Close();
    }

    private void Form2_Deactivate(object sender, EventArgs e)
    {
     
    }

    private void Form2_KeyDown(object sender, KeyEventArgs e)
    {
       if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space)
         if (this.Opacity == 1) this.Close();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form2));
      this.timer1 = new Timer(this.components);
      this.SuspendLayout();
      this.timer1.Interval = 20;
      this.timer1.Tick += new EventHandler(this.timer1_Tick);
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackgroundImage = (Image)resources.GetObject("$this.BackgroundImage");
      this.BackgroundImageLayout = ImageLayout.Stretch;
      this.ClientSize = new Size(766, 411);
      this.DoubleBuffered = true;
      this.FormBorderStyle = FormBorderStyle.None;
      this.KeyPreview = true;
      this.Name = "Form2";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "Form2";
      this.TopMost = true;
      this.Deactivate += new EventHandler(this.Form2_Deactivate);
      this.Load += new EventHandler(this.Form2_Load);
      this.KeyDown += new KeyEventHandler(this.Form2_KeyDown);
      this.MouseClick += new MouseEventHandler(this.Form2_MouseClick);
      this.ResumeLayout(false);
    }
  }
}
