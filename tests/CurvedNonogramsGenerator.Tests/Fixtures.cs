using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

// Program keeps its settings in statics: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CurvedNonogramsGenerator.Tests
{
    static class Fixtures
    {
        // a new folder holding the named drawings of data/
        public static string NewDir(params string[] drawings)
        {
            string dir = Path.Combine(Path.GetTempPath(), "cng-tests-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir);
            foreach (string drawing in drawings)
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, "data", drawing), dir + drawing);
            }
            return dir;
        }

        // the in-process settings that the program's parts read, as a run with seed= sets them
        public static string Reset(int seed, params string[] drawings)
        {
            return ResetIn(seed, NewDir(drawings));
        }

        public static string ResetIn(int seed, string dir)
        {
            Program.OUTPUTDIR = dir;
            Program.rand = new Random(seed);
            Program.nextId = 2000;
            Program.RESETFLAG = false;
            Program.ALLOWPOLYINTERSECTS = true;
            Program.ALLOWRECONNECTIONS = false;
            Program.FORCECONVERGENCE = false;
            Program.SNAPSHOTTIME = 0;
            return dir;
        }

        public static BezierArrangement Load(int seed, string drawing)
        {
            return SVGhandler.Load(Reset(seed, drawing) + drawing);
        }

        // starts the program itself in dir (indir=dir/) with the arguments; returns what it printed
        public static string Run(string dir, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(typeof(Program).Assembly.Location);
            start.ArgumentList.Add("indir=" + dir);
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Close();
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                bool ended = process.WaitForExit(120000);
                if (!ended)
                {
                    process.Kill(true);
                }
                Assert.True(ended, "the program did not end");
                return output.Result;
            }
        }

        private static Dictionary<string, string> runs = new Dictionary<string, string>();

        // runs the program on the drawing (once for the same arguments) and loads the arrangement it saved
        public static BezierArrangement RunAndLoad(string drawing, params string[] args)
        {
            string key = drawing + " " + string.Join(" ", args);
            if (!runs.ContainsKey(key))
            {
                runs[key] = NewDir(drawing);
                Run(runs[key], new[] { "file=" + drawing }.Concat(args).ToArray());
            }
            ResetIn(5, runs[key]);
            return XMLHandler.LoadFullArrangement(runs[key] + "saved.xml");
        }

        public static bool OnFrame(BezierArrangement arrangement, Point p)
        {
            return arrangement.dcel.boundingrect.BoundaryContains(p);
        }
    }
}
