using System;
using WindowSwap;

namespace WindowSwap.Example
{
    // Calls each job of Window and prints what comes back. The optional argument is a script
    // address for GetAllWindows(scriptURL).
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Window window = new Window();

            WindowItem shown = window.GetWindow();
            Console.WriteLine("GetWindow: " + shown.Video + " | " + shown.Author + " | " + shown.Location);
            Console.WriteLine("GetStaticJavascriptUsed: " + window.GetStaticJavascriptUsed());
            Console.WriteLine("GetStaticJavascriptList: " + string.Join(", ", window.GetStaticJavascriptList()));
            Console.WriteLine("GetAllWindows:");
            foreach (WindowItem item in window.GetAllWindows())
            {
                Console.WriteLine("  " + item.Video + " | " + item.Author + " | " + item.Location);
            }
            if (args.Length > 0)
            {
                Console.WriteLine("GetAllWindows(" + args[0] + "):");
                foreach (WindowItem item in window.GetAllWindows(args[0]))
                {
                    Console.WriteLine("  " + item.Video + " | " + item.Author + " | " + item.Location);
                }
            }
            Console.WriteLine("IsVimeoVideo: " + window.IsVimeoVideo(shown.Video));
        }
    }
}
