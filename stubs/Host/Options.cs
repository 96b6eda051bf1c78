// The host's command-line options: they point the editor stand-in at this machine's folders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Host
{
    public class Options
    {
        public double Width = 1024, Height = 768;
        /// <summary>The folder the in-browser App is served from (Host.Source points into it).</summary>
        public string Source = Directory.GetCurrentDirectory();
        public string ResourcesRoot = Directory.GetCurrentDirectory();
        public string Language = "en-US";
        public bool Teacher;
        public bool Datalogging;
        /// <summary>Whether the guided help's third-party controls may be edited (off with --locked).</summary>
        public bool Editable = true;
        public List<string> Recent = new List<string>();
        public string Media;
        public string Lesson;

        public static Options Parse(string[] args)
        {
            var o = new Options();
            for (int i = 0; i < args.Length; i++)
            {
                string Next() { return i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value"); }
                switch (args[i])
                {
                    case "--size":
                        var parts = Next().Split('x');
                        o.Width = double.Parse(parts[0], CultureInfo.InvariantCulture);
                        o.Height = double.Parse(parts[1], CultureInfo.InvariantCulture);
                        break;
                    case "--source": o.Source = Path.GetFullPath(Next()); break;
                    case "--resources": o.ResourcesRoot = Path.GetFullPath(Next()); break;
                    case "--language": o.Language = Next(); break;
                    case "--teacher": o.Teacher = true; break;
                    case "--datalogging": o.Datalogging = true; break;
                    case "--locked": o.Editable = false; break;
                    case "--recent": o.Recent.Add(Path.GetFullPath(Next())); break;
                    case "--media": o.Media = Path.GetFullPath(Next()); break;
                    case "--lesson": o.Lesson = Path.GetFullPath(Next()); break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            return o;
        }
    }
}
