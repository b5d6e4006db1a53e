using System;
using System.Linq;
using BrariTro.Episode1;
using System.Threading;
using System.Globalization;
using CyviTia.XNA.RemoteController;
using Microsoft.Xna.Framework.Input.Touch;
namespace BrariTro
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // The invariant culture keeps number parsing and formatting independent of the
            // machine's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // the game opens its data files relative to the working directory
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            if (args.Contains("--remote-gamepad"))
            {
                // The first argument not starting with "--" is the address; without one, the
                // built-in default is used.
                using (RemoteGamepad pad = new RemoteGamepad(args.Contains("--arrows"), args.FirstOrDefault(a => !a.StartsWith("--")) ?? "224.64.32.8"))
                {
                    pad.Run();
                }
                // In remote gamepad mode the game itself never starts.
                return;
            }
            using (GameBrariTro game = new GameBrariTro())
            {
                // the mouse stands in for a touch panel: player 0 plays with the on-screen gamepad
                TouchPanel.EnableMouseTouchPoint = args.Contains("--touch");
                game.Run();
            }
        }
    }
}
