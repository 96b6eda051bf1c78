// The host program: plays the browser plug-in (it starts a part's App) and the editor that loads the
// plug-ins, then reads the user's input, one command a line, and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SilverlightStandIn;

namespace Host
{
    public static class Program
    {
        /// <summary>The parts the host can start, each by the name given on the command line.</summary>
        private static readonly Dictionary<string, Func<Options, Session>> Parts = new Dictionary<string, Func<Options, Session>>
        {
            ["menuwheel"] = o => Session.InBrowser(o, new Lego.Obladex.Prototypes.SL.MenuWheel.App()),
            ["deepzoom"] = o => Session.InBrowser(o, new Lego.Obladex.Prototypes.SL.DeepZoom.App()),
            ["guide"] = o => new GuideSession(o, typeof(Lego.Obladex.Prototypes.SL.ProgramGuide.ProgramGuideControl).Assembly),
            ["animation"] = o => new GuideSession(o, typeof(Lego.Obladex.Prototypes.SL.ProgramAnimation.ProgramAnimationControl).Assembly),
            ["lobby"] = o => LobbySession.InBrowser(o),
            ["lobbyplugin"] = o => new LobbySession(o),
        };

        public static int Main(string[] args)
        {
            if (args.Length == 0 || !Parts.ContainsKey(args[0]))
            {
                Console.Error.WriteLine("usage: Host <" + string.Join("|", Parts.Keys) + "> [options]");
                return 2;
            }
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var options = Options.Parse(args.Skip(1).ToArray());
            Screen.Width = options.Width;
            Screen.Height = options.Height;
            var session = Parts[args[0]](options);
            Clock.Run();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                if (line == "quit")
                    break;
                try { Execute(line, session); }
                catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is IndexOutOfRangeException)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
            }
            session.Quit();
            return Report.Errors.Count == 0 ? 0 : 1;
        }

        /// <summary>Splits a command line into words; a quoted word may hold spaces.</summary>
        private static List<string> Words(string line)
        {
            var words = new List<string>();
            int i = 0;
            while (i < line.Length)
            {
                if (char.IsWhiteSpace(line[i])) { i++; continue; }
                if (line[i] == '"')
                {
                    int end = line.IndexOf('"', i + 1);
                    if (end < 0) end = line.Length;
                    words.Add(line.Substring(i + 1, end - i - 1));
                    i = end + 1;
                }
                else
                {
                    int end = i;
                    while (end < line.Length && !char.IsWhiteSpace(line[end])) end++;
                    words.Add(line.Substring(i, end - i));
                    i = end;
                }
            }
            return words;
        }

        private static double? Number(List<string> w, int i)
        {
            return w.Count > i ? double.Parse(w[i], CultureInfo.InvariantCulture) : (double?)null;
        }

        private static void Execute(string line, Session session)
        {
            var w = Words(line);
            switch (w[0])
            {
                case "show":
                    Console.Write(Printer.Describe());
                    break;
                case "click":
                    Input.Click(w[1], Number(w, 2), Number(w, 3));
                    break;
                case "rclick":
                    Input.RightClick(w[1]);
                    break;
                case "dblclick":
                    Input.DoubleClick(w[1], Number(w, 2), Number(w, 3));
                    break;
                case "key":
                    Input.Key((Key)Enum.Parse(typeof(Key), w[1], true));
                    break;
                case "wheel":
                    Input.Wheel(w[1], int.Parse(w[2], CultureInfo.InvariantCulture));
                    break;
                case "type":
                    Input.Type(w[1], string.Join(" ", w.Skip(2)));
                    break;
                case "check":
                    Input.Check(w[1]);
                    break;
                case "wait":
                    Clock.Advance(int.Parse(w[1], CultureInfo.InvariantCulture));
                    break;
                default:
                    if (!session.Execute(w))
                        Console.WriteLine("error: unknown command " + w[0]);
                    break;
            }
        }
    }
}
