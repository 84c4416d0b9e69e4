// Stand-in for the RFSPA and Prelauncher apps: it only shows that it was started, on its console and in a file 'started' beside it.
using System;
using System.IO;

namespace App
{
    internal class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("The app has started.");
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "started", "started");
        }
    }
}
