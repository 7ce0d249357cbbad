// Host for the AlneLin lunar base game: starts in LunarMenu and reads commands from a file or standard input.
using System;
using System.IO;
using System.Text;

namespace LunarHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            Host.Start();
            using TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
            Host.Run(input, Console.Out);
        }
    }
}
