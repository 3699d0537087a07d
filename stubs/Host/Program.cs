// Stands in for launching the app on the Android phone (the launcher's intent to MainActivity,
// with the "pushType" extra of a notification tap): starts the stand-in phone, prints its
// screen, then reads one touch command a line from standard input and prints the screen after
// each, until "quit" or the end of input.
//   dotnet run --project stubs/Host -- --push None [--settle MS] [--max-wait MS] < script.txt
using System;
using System.Text;
using MinnanoMeishi;

namespace StandIn.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            Console.InputEncoding = new UTF8Encoding(false);
            // Android ends the app on an exception nobody catches; say so before the process ends.
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                Console.WriteLine("! the app crashed: " + e.ExceptionObject);
            var push = PushNotificationManager.PushType.None;
            var phone = Phone.Instance;
            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (arg)
                {
                    case "--push":
                        // As the intent extra: a name or its number (0 when absent).
                        if (value == null || !Enum.TryParse(value, true, out push))
                        {
                            Console.Error.WriteLine("--push takes " + string.Join("|", Enum.GetNames(typeof(PushNotificationManager.PushType))));
                            return 2;
                        }
                        i++;
                        break;
                    case "--settle":
                        if (!int.TryParse(value, out var settle) || settle < 0) return Usage();
                        phone.SettleMs = settle;
                        i++;
                        break;
                    case "--max-wait":
                        if (!int.TryParse(value, out var max) || max < 0) return Usage();
                        phone.MaxWaitMs = max;
                        i++;
                        break;
                    case "-h":
                    case "--help":
                        Usage();
                        return 0;
                    default:
                        return Usage();
                }
            }

            try
            {
                phone.Start(push);
            }
            catch (Exception e)
            {
                Console.WriteLine("! the app failed to start: " + e);
                return 1;
            }
            Console.Write(phone.Do("screen"));
            Console.Out.Flush();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                Console.Write(phone.Do(line));
                Console.Out.Flush();
                if (phone.QuitRequested) break;
            }
            // The phone's browser (the WebViews' Chromium) ends with the run.
            phone.Close();
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: Host [--push None|Torvelia] [--settle MS] [--max-wait MS] < commands");
            return 2;
        }
    }
}
