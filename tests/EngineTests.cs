/*
 * Drives an Engine without a window, the way Form1 does. Bench.prepare gives each test the output
 * folder and a current GL context, and the engine is loaded and reset in the constructor. The
 * tests then run frames of update_P and draw, about 30 ms apart, and check the pump, the flap, the
 * capillary, the stopwatch and how the pressure falls.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace Model.Tests
{
  // The engine as Form1 joins it: load, Reset, then update_P and draw each frame.
  public class EngineTests
  {
    /// <summary>
    /// xUnit builds a new instance for each test, so each test starts from its own loaded and reset
    /// engine.
    /// </summary>
    private Engine engine = new Engine();

    public EngineTests()
    {
      Bench.prepare();
      engine.load();
      engine.Reset();
    }

    private void frame()
    {
      engine.update_P();
      engine.draw();
    }

    // Frames as Form1's timer draws them, about every 30 ms.
    private void frames(int milliseconds)
    {
      // The loop is bounded by wall-clock time, so the number of frames depends on how long each
      // one takes.
      for (Stopwatch w = Stopwatch.StartNew(); w.ElapsedMilliseconds < milliseconds; Thread.Sleep(30)) frame();
    }

    // The pump adds pressure frame by frame, so it runs without waiting until it stops.
    private void pump()
    {
      // The 5000-frame cap ends the loop if the pump never stops; the test then fails on
      // get_screw.
      for (int i = 0; i < 5000 && engine.get_screw(); ++i) frame();
    }

    private float stopwatch()
    {
      // Readings in seconds, e.g. 1 min, 2 s and 50 give 62.5.
      return engine.get_min() * 60 + engine.get_sec() + engine.get_millisec() / 100f;
    }

    [Fact]
    public void pump_stops_by_itself_at_the_target_and_then_refuses()
    {
      engine.press_screw_button();
      pump();
      Assert.False(engine.get_screw());
      Assert.InRange(engine.get_P(), 10f, 11f);
      engine.press_screw_button();
      Assert.False(engine.get_screw());
    }

    [Fact]
    public void flap_refused_while_pumping_and_while_cooling()
    {
      engine.press_screw_button();
      // One frame, so the pump is running when the flap is pressed.
      frame();
      engine.press_flap_button();
      Assert.False(engine.get_flap());
      pump();
      // 300 ms after pumping is still inside the cooling, so the flap stays shut.
      frames(300);
      engine.press_flap_button();
      Assert.False(engine.get_flap());
    }

    [Fact]
    public void capillary_ignored_while_started_and_kept_by_stop()
    {
      engine.set_capillar(2);
      engine.start();
      engine.set_capillar(3);
      Assert.Equal(2, engine.get_capillar());
      engine.stop();
      Assert.False(engine.started());
      Assert.Equal(2, engine.get_capillar());
    }

    [Fact]
    public void stopwatch_runs_and_stop_freezes_the_shown_time()
    {
      engine.start_timer();
      frames(300);
      engine.stop_timer();
      float shown = stopwatch();
      // The range leaves room for timer and frame granularity around 0.3 s.
      Assert.InRange(shown, 0.2f, 1f);
      frames(100);
      // Exact equality, since a stopped stopwatch shows the same numbers on every frame.
      Assert.Equal(shown, stopwatch());
    }

    [Fact]
    public void meter_draws_every_pressure_it_can_show()
    {
      meter digits = new meter();
      digits.load_models();
      // Pressures from 0.010 (i = 10) to 99.999 (i = 99999) in steps of 0.001; the test passes
      // when none of them throws.
      for (int i = 10; i < 100000; ++i)
      {
        digits.set_P(i / 1000f);
        digits.draw_P();
      }
    }

    [Fact]
    public void whole_run_falls_at_the_rate_of_the_capillary_it_started_with()
    {
      // A reset during cooling leaves none of that cooling behind.
      engine.press_screw_button();
      pump();
      frames(1000);
      engine.Reset();
      frames(3000);
      // Started first, so set_capillar(3) is ignored and the decay is checked against tau(1, 6).
      engine.start();
      engine.set_capillar(3);
      engine.press_screw_button();
      pump();
      // Cooling takes 62 s; until then the flap stays shut.
      Stopwatch cooling = Stopwatch.StartNew();
      // The flap is pressed about every 30 ms until it opens or 70 s pass.
      while (!engine.get_flap() && cooling.ElapsedMilliseconds < 70000)
      {
        frames(30);
        engine.press_flap_button();
      }
      Assert.InRange(cooling.ElapsedMilliseconds, 61000, 66000);
      frame();
      // P0 is read one frame after the flap opened.
      float P0 = engine.get_MAXpascal();
      frames(3000);
      float t = stopwatch();
      Assert.InRange(t, 2.9f, 3.5f);
      // Measured P over P0 * exp(-t / tau) must lie within 0.5 percent of 1.
      Assert.InRange(engine.get_P() / (P0 * Math.Exp(-t / engine.tau(1, 6))), 0.995, 1.005);
      // While paused the stopwatch stands still.
      engine.pause();
      Thread.Sleep(1000);
      engine.unpause();
      frame();
      // The second of pause must add at most 0.2 s to the shown time.
      Assert.InRange(stopwatch() - t, 0f, 0.2f);
      engine.Reset();
      // 0.01 is the pressure Reset sets, the P 0.010 of a fresh title.
      Assert.Equal(0.01f, engine.get_P());
      Assert.False(engine.get_flap());
    }
  }
}
