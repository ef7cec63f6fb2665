// The device as a console program: prints each screen and reads the user's commands from standard
// input ("tap N", "type N text", "enter N", "back", "scan FILE", "scroll N", "pull N", "quit").
using System;
using System.Text;

namespace Android.Host
{
    public static class Program
    {
        public static int Main()
        {
            Console.OutputEncoding = Encoding.UTF8;
            var phone = new Phone();
            Console.WriteLine(phone.Start());
            string line;
            while (!phone.Closed && (line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                    Console.WriteLine(phone.Do(line));
            }
            return 0;
        }
    }
}
