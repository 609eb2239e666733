/*
 * Creates one Window and calls each of its jobs once, printing a labelled line for every result.
 * The shown window is read first so that its Video address can be checked by IsVimeoVideo at the
 * end. The GetAllWindows call for a given script runs only when a command-line argument is
 * supplied.
 */
using System;
using System.Collections.Generic;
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
            PrintAll("GetAllWindows", window.GetAllWindows());
            if (args.Length > 0)
            {
                // args[0] is passed through unchanged and is also echoed in the printed heading.
                PrintAll("GetAllWindows(" + args[0] + ")", window.GetAllWindows(args[0]));
            }
            Console.WriteLine("IsVimeoVideo: " + window.IsVimeoVideo(shown.Video));
        }

        static void PrintAll(string title, List<WindowItem> items)
        {
            Console.WriteLine(title + ":");
            foreach (WindowItem item in items)
            {
                Console.WriteLine("  " + item.Video + " | " + item.Author + " | " + item.Location);
            }
        }
    }
}
