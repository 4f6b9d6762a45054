// Stands in for the phone's launcher: starts the app as the Android platform project would, then
// takes the user's commands from standard input: show, tap N, type N TEXT, toggle N, pull N, back,
// tab NAME, pin N, zoom LEVEL, yes, no, set NAME VALUE, quit (N is a number that show prints).
using System;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main()
        {
            Phone.Start();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                Phone.Execute(line);
        }
    }
}
