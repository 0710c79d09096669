// The phone program of the Android stand-in (see ../Phone.cs): starts the app and then reads
// typed commands from standard input, printing what the screen shows after each.
using System;
using System.IO;

namespace AndroidStandIn
{
    public static class Program
    {
        /// <summary>
        /// The one argument, optional, is the phone's data folder (default ~/.phone).
        /// </summary>
        public static void Main(string[] args)
        {
            string data = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".phone");
            var phone = new Phone(typeof(AndroidApplication.MainApplication).Assembly, data);
            phone.Start();
            Console.Write(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                Console.Write(phone.Execute(line));
            }
        }
    }
}
