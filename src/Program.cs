using System;
using System.Windows.Forms;

namespace Model
{
  static class Program
  {
    [STAThread]
    static void Main()
    {
      // The splash comes first; the main window opens when it closes.
      Application.Run(new Form2());
      Application.Run(new Form1());
    }
  }
}
