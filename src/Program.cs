/*
 * Picks one of three contexts from the first argument, initializes and starts it, and prints the
 * command list. Each line of standard input then goes to Execute until input ends or quit is
 * typed, and the context is stopped. Execute uses only its arguments and writes through the output
 * callback, so a caller can run commands against a context and capture the reply text.
 */
using System;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Contexts;

namespace DRAVEVIA.CIU
{
    /// <summary>
    /// The start: `Ciu cms|console|qcms` runs that context and takes typed commands on standard input.
    /// </summary>
    public static class Program
    {
        public const string Usage = "Commands: start NAME, stop NAME, dumpsys, force INDEX VALUE, loggertest NAME, quit.";

        public static int Main(string[] args)
        {
            // A missing argument passes null, which CreateContext treats like any unknown name, so
            // the program exits with code 1 before anything starts.
            var context = CreateContext(args.Length > 0 ? args[0] : null);
            if (context == null)
            {
                Console.WriteLine("Unknown context; use cms, console or qcms.");
                return 1;
            }

            context.Initialize();
            context.Start();
            Console.WriteLine(Usage);

            string line;
            // ReadLine returns null at end of input, so closing standard input ends the loop just
            // as quit does, and the context is stopped either way.
            while ((line = Console.ReadLine()) != null && Execute(context, line, Console.WriteLine))
            {
            }

            context.Stop();
            return 0;
        }

        public static BaseContext CreateContext(string kind)
        {
            switch (kind?.ToLowerInvariant())
            {
                case "cms": return new CmsContext();
                case "console": return new ConsoleContext();
                case "qcms": return new QcmsContext();
                default: return null;
            }
        }

        /// <summary>
        /// Runs one typed command; false once the command is quit. A bad command, channel name or
        /// number writes one line and leaves the context running.
        /// </summary>
        public static bool Execute(BaseContext context, string line, Action<string> output)
        {
            // A null separator array splits on any whitespace, and RemoveEmptyEntries drops the
            // empty pieces, so "  stop   X " gives the two words stop and X.
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "quit":
                        return false;
                    case "dumpsys":
                        output(context.Dumpsys());
                        break;
                    // The when guards demand the exact word count, so start with no name or with
                    // extra words falls to default and prints the usage.
                    case "start" when words.Length == 2:
                        context.StartChannel(words[1]);
                        output($"Start {words[1]}.");
                        break;
                    case "stop" when words.Length == 2:
                        context.StopChannel(words[1]);
                        output($"Stop {words[1]}.");
                        break;
                    case "loggertest" when words.Length == 2:
                        output(context.LoggerTest(words[1]) ?? $"Unknown logger {words[1]}.");
                        break;
                    case "force" when words.Length == 3:
                        // INDEX must fit a short and VALUE an int, so force 40000 1 is answered
                        // here and never reaches the context.
                        if (!short.TryParse(words[1], out var index) || !int.TryParse(words[2], out var value))
                        {
                            output("force takes a whole number INDEX and VALUE.");
                            break;
                        }
                        context.Force(index, value);
                        output($"Force {index} {value}.");
                        break;
                    default:
                        output($"Unknown command: {line.Trim()}. {Usage}");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Whatever the context throws becomes one output line and Execute still returns
                // true, so one bad command does not end the loop.
                output(ex.Message);
            }
            return true;
        }
    }
}
