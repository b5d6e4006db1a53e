using System;
using BrariTro.Episode1;
using System.Threading;
using System.Globalization;
namespace BrariTro
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            using (GameBrariTro game = new GameBrariTro())
            {
                game.Run();
            }
        }
    }
}
