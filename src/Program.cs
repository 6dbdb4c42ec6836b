/*
 * Turns command-line settings into a run of a curved-nonogram generator: it parses the arguments
 * into static fields, loads a Bezier arrangement from SVG or XML, creates and resolves ECEs, and
 * optionally links curves with a chosen connector. It then optimizes the result by simulated
 * annealing and pairwise optimization, saves the arrangement, and writes SVG images. Main drives
 * RunProgram in a loop controlled by the shared RESETFLAG, so any step that sets the flag makes
 * RunProgram return early and the whole pipeline run again from argument parsing. All settings
 * live in public static fields that other classes can read, and the shared timer logs the duration
 * and score of each stage.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;

namespace CurvedNonogramsGenerator 
{
    class Program 
    {
        /// <summary>
        /// Culture used for every double parse and format of threshold, ratio and temperature
        /// values, so '.' is the decimal separator whatever the machine's locale is.
        /// </summary>
        public static System.Globalization.CultureInfo cult=System.Globalization.CultureInfo.CreateSpecificCulture("en-GB");
        /// <summary>
        /// Main sets this back to 2000 before each run, so a restarted run hands out the same ids
        /// again.
        /// </summary>
        public static int nextId = 2000;
        public static int SEED = 0;
        /// <summary>
        /// Seeded from the clock by default; a nonzero "seed" argument replaces it with a seeded
        /// Random so runs can be repeated.
        /// </summary>
        public static Random rand = new Random();


        /// <summary>
        /// Built by HandleThresholdString from THRESHOLDSTRING and the arrangement's bounding
        /// rectangle, and passed to the scorer in place of the raw string.
        /// </summary>
        public static string RELATIVETHRESHOLDSTRING;
        public static string[] ARGS;
        public static string INPUTDIR = "";
        public static string OUTPUTDIR = "";
        public static string OUTFILE = "output.svg";
        public static string INFILE = "";

        /// <summary>
        /// 0 loads through SVGhandler, 1 loads a saved arrangement through XMLHandler; any other
        /// value leaves the arrangement null.
        /// </summary>
        public static int LOADMODE = 0;

        public static bool MAKEECES = false;
        public static double CONNECTRATIO = 0.0;
        /// <summary>
        /// Holds one of "RANDOM", "GREED" or "SEMI", the values that RunProgram compares against to
        /// pick a connector.
        /// </summary>
        public static string CONNECTSTRAT = "SEMI";



        public static string SAVEFILE = "saved.xml";
        public static string BASEFILE = "";
        public static int RANDATTEMPTS = 10;
        public static int SAFETYRANDATTEMPTS = 10;

        public static string WEIGHTSTRING = "0,0,0,0,0,0,0";
        /// <summary>
        /// Seven comma-separated values; HandleThresholdString scales entries 0 and 4 by the
        /// smaller side of the bounding box and entry 2 by its area, and passes the rest through
        /// unchanged.
        /// </summary>
        public static string THRESHOLDSTRING = "0.02,20,0.001,0.025,2.5,5,3.5";
        public static string SPLITSTRING = "12,20,20,12";
        public static bool ALLOWPOLYINTERSECTS = true;
        public static bool RESOLVEECES = true;
        public static double CURVATUREDISTANCE = 5.0;

        /// <summary>
        /// Annealing only runs when this is above 1, so "temp=1" or lower skips it.
        /// </summary>
        public static double TEMPERATURE = 72.0;
        public static double COOLRATE = 0.97;
        public static int PAIRITERATIONS = 0;
        public static int SNAPSHOTTIME = 0;
        public static Timer timer = new Timer();

        public static int IMAGE = 1;

        public static int RESETITS = 0;
        /// <summary>
        /// Starts true so that Main enters its loop at least once; RunProgram clears it at the
        /// start of each run.
        /// </summary>
        public static bool RESETFLAG = true;
        public static bool ALLOWRECONNECTIONS = false;
        public static bool RESTARTONCRASH = false;
        public static bool SPLITINPUTCURVES = false;
        public static bool SHARPENECES = false;
        public static bool FORCECONVERGENCE = false;
        public static bool DEBUGFLAG = false;
        public static BezierArrangement DEBUGstashedarrange = null;

        public static bool FRACTUREBEZIERS = true;
        public static bool INCLUDECOLORINFO = false;
        public static bool CURATEDDEBUGMODE = false;
        /// <summary>
        /// Repeats RunProgram for as long as RESETFLAG is true. A normal run clears the flag, so
        /// the loop ends unless some stage sets it again or a crash happens with RESTARTONCRASH on.
        /// </summary>
        static void Main(string[] args)
        {
            ARGS = args;
            while (RESETFLAG)
            {
                Console.WriteLine("Starting in release mode");
                try
                {
                    // Ids restart at the same value on every attempt.
                    nextId = 2000;
                    RunProgram(ARGS);
                }
                catch (Exception e)
                {
                    
                    // Logs how long the crashed attempt ran and the exception message, using an
                    // empty score bundle and -1 as a placeholder temperature.
                    double dt = timer.GetMillisecondsSinceLastChecked();
                    timer.Log(dt, "Program crashed with Exception: "+e.Message, new ScoreBundle(new List<(string,double)>()), -1);
                    // The crash log name combines the current hour, minute, day and month, so two
                    // crashes in the same minute write to the same file.
                    timer.WriteLog(OUTPUTDIR+"crashlog"+DateTime.Now.Hour+"h"+DateTime.Now.Minute+"m"+DateTime.Now.Day+"-"+DateTime.Now.Month+".xml");

                    
                    Console.WriteLine("Program crashed");
                    // Without -roc the flag is still false, as RunProgram set it, and the loop
                    // ends after the crash.
                    if (RESTARTONCRASH)
                    {
                        RESETFLAG = true;
                    }
                }
            }
        }
        /// <summary>
        /// Runs one full pass of the pipeline: parse the arguments, load and check the arrangement,
        /// make and resolve ECEs, anneal, optimize pairs, then save and draw. Each timed stage
        /// restarts the timer afterwards, so each GetMillisecondsSinceStart call measures only its
        /// own stage. The method returns early wherever RESETFLAG has been set, which leaves Main
        /// to start over.
        /// </summary>
        private static void RunProgram(string[] args)
        {
            timer.Reset();
            // Cleared before any work, so only a flag set during this run causes a restart.
            RESETFLAG = false;
            BezierArrangement arrange = null;
            
            
            try
            {
                ParseCommandLineArguments(args);
                Console.WriteLine("succesfully parsed command line arguments");
                // Split parameters are passed to BezierArrangement before loading, so they are set
                // by the time the curves are read.
                BezierArrangement.HandleSplitString(SPLITSTRING);
                // Resets the timer a second time so the load-time entry does not include the time
                // spent parsing arguments.
                timer.Reset();
                

                switch (LOADMODE)
                {
                    case 0:
                        arrange = SVGhandler.Load(INPUTDIR + INFILE);
                        break;
                    case 1:
                        arrange = XMLHandler.LoadFullArrangement(INPUTDIR + INFILE);
                        break;
                }
                // The pipeline cannot go on without an arrangement, because later steps read
                // arrange.dcel directly.
                if (arrange == null)
                {
                    Console.WriteLine("Could not load arrangement");
                    ExceptionLogger.LogException(new Exception("unable to load arrangement"));
                }

                IntegrityChecker.CheckEverything(arrange, true);

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                foreach (string sargument in ARGS)
                {
                    Console.WriteLine(sargument);
                }
                Console.ReadLine();
                return;
            }
            // Thresholds are made relative to the input size. For example, with the defaults and
            // an 800×600 bounding box, "0.02,20,0.001,0.025,2.5,5,3.5" becomes
            // "12,20,480,0.025,1500,5,3.5".
            RELATIVETHRESHOLDSTRING = HandleThresholdString(THRESHOLDSTRING, arrange.dcel.boundingrect);
            ComboScorer comboScorer = ComboScorer.FromStrings(RELATIVETHRESHOLDSTRING, WEIGHTSTRING);

            
            double stepOneTime = timer.GetMillisecondsSinceStart();
            timer.Log(stepOneTime, "time to load", new ScoreBundle(new List<(string, double)>()), -1);
            timer.Restart();
            if (MAKEECES)
            {
                Console.WriteLine("Making ECEs...");
                arrange.unresolvedECEs = BezierArrangement.makeUniformECEs(arrange);
                // Distinct removes repeated (bezier id, point) pairs, so each ECE location is
                // resolved only once.
                arrange.unresolvedECEs = arrange.unresolvedECEs.Distinct().ToList();


                List <(string, Point)> splitEces = new List<(string, Point)>();
                if (SPLITINPUTCURVES)
                {
                    // Split points are returned through splitEces and inserted at the front of the
                    // list, so the resolve loop below handles them before the uniform ECEs.
                    arrange = BezierArrangement.findSplitECEs(arrange, 5.0, arrange.unresolvedECEs, out splitEces);
                    arrange.unresolvedECEs.InsertRange(0, splitEces);
                }
                if (SHARPENECES)
                {
                    // Sharpening and color setup only run when ECEs are generated in this run, not
                    // for a loaded arrangement whose ECEs already exist.
                    arrange = arrange.SharpenECEs(arrange, arrange.unresolvedECEs);
                }
                if (INCLUDECOLORINFO)
                {
                    arrange.SetupColorInfo(arrange.colorpoints);
                }

                Console.WriteLine("Succesfully made ECEs");
            }
            if (RESOLVEECES)
            {
                // Connecting happens only for a positive ratio; ParseCommandLineArguments limits
                // cratio to the range 0 to 1.
                if (CONNECTRATIO>0)
                {
                    Console.WriteLine("Connecting beziers");
                    CurveConnector connector = null;
                    // Exactly one of these three string checks matches when CONNECTSTRAT holds one
                    // of the values set by the parser or its default "SEMI".
                    if (CONNECTSTRAT == "RANDOM")
                    {
                        connector = new RandomCurveConnector();
                    }
                    if (CONNECTSTRAT == "GREED")
                    {
                        connector = new GreedyCurveConnector(comboScorer);
                    }
                    if (CONNECTSTRAT == "SEMI")
                    {
                        connector = new SemiGreedyCurveConnector(comboScorer);
                    }
                    
                    arrange= connector.MakeConnectedArrangement(arrange, CONNECTRATIO);
                    // The connector can ask for a restart by setting RESETFLAG; when it does, the
                    // partly connected arrangement is thrown away and Main runs everything again.
                    if (RESETFLAG)
                    {
                        return;
                    }
                    
                    Console.WriteLine("Finished connecting beziers");
                }
                
                // Handles the list as a queue: it always takes the first entry, resolves it, then
                // removes that exact (id, location) pair. The loop ends only after every entry has
                // been removed.
                while (arrange.unresolvedECEs.Count > 0)
                {
                    var (ece1id, ece1loc) = arrange.unresolvedECEs[0];
                    // ECEs refer to their curve by id, so the Bezier is looked up again in the
                    // current arrangement, which may be a new object returned by an earlier
                    // resolve step.
                    Bezier bez1 = arrange.findBezier(ece1id);
                    if (bez1 == null)
                    {
                        ExceptionLogger.LogException(new Exception("bezier not found"));
                    }
                    string beziername = bez1.Name;
                    // Resolution returns the arrangement to use from here on, so the result is
                    // assigned back to arrange before the entry is removed.
                    arrange = BezierArrangement.ResolveECEsingle(arrange, bez1, ece1loc);
                    if (RESETFLAG)
                    {
                        return;
                    }

                    // The pair is removed by value after resolving, so the resolve step must not
                    // change the id or location stored in the list.
                    arrange.unresolvedECEs.Remove((ece1id, ece1loc));
                    
                }
                Console.WriteLine("ECEs handled succesfully");
            }
            double stepTwoTime = timer.GetMillisecondsSinceStart();
            // The score after ECE resolution is logged together with the starting temperature,
            // which gives the baseline that annealing begins from.
            ScoreBundle DEBUGSCORE = comboScorer.Score(arrange);
            timer.Log(stepTwoTime, "time to resolve eces", DEBUGSCORE, TEMPERATURE);
            timer.Restart();

            if (TEMPERATURE>1)
            {
                
                // ProportionalCurveGetter decides which curves annealing works on; the result
                // replaces the arrangement only when annealing runs.
                arrange = Optimizer.SimulatedAnnealing(arrange, TEMPERATURE, COOLRATE, comboScorer, new ProportionalCurveGetter());
            }
            

            // Annealing is the only step between this check and the one after connecting that
            // could set the flag, so a restart requested there skips saving and output.
            if (RESETFLAG)
            {
                return;
            }

            
            double stepThreeTime = timer.GetMillisecondsSinceStart();
            timer.Log(stepThreeTime, "time to optimize", comboScorer.Score(arrange), 1);
            timer.Restart();


            if (PAIRITERATIONS>0)
            {
                // BreakArrangement gives name pairs for pairwise optimization; with an empty list
                // the arrangement is left as it is, but both timing entries are still logged.
                List<Tuple<string, string>> pairs = arrange.BreakArrangement(comboScorer);
                double stepFourTime = timer.GetMillisecondsSinceStart();
                timer.Log(stepFourTime, "time to break arrangement", new ScoreBundle(new List<(string, double)>()), -1);
                timer.Restart();

                if (pairs.Count > 0)
                {
                    arrange = Optimizer.OptimizePairs(arrange, pairs, PAIRITERATIONS, comboScorer);
                }
                double stepFiveTime = timer.GetMillisecondsSinceStart();
                timer.Log(stepFiveTime, "time for pair-optimization", comboScorer.Score(arrange), 1);


            }


            // The full arrangement is saved as XML before any color processing, so the saved file
            // does not depend on whether -col was given.
            XMLHandler.SaveFullArrangement(OUTPUTDIR + SAVEFILE, arrange);
            if (INCLUDECOLORINFO)
            {
                timer.Restart();
                arrange.GetFaceColorMarkers();
                // Creates the line descriptions of the nonogram, written beside the output, which
                // the solver below checks the arrangement against.
                var descriptions = arrange.GenerateDescriptions(OUTPUTDIR + "descriptions" + OUTFILE);
                

                    // First tries to solve with the last flag false; the log entry for failure
                    // says "doubles needed", and only then is the solve tried again with the flag
                    // true. Each outcome logs the time since the previous check.
                    if (LineSolver.CheckSimple(arrange, descriptions, false))
                    {
                        Console.WriteLine("Nonogram is supersimple");
                        
                    timer.Log(timer.GetMillisecondsSinceLastChecked(), "nonogram is supersimple", new ScoreBundle(new List<(string, double)>()), -1);
                }
                    else
                    {
                    timer.Log(timer.GetMillisecondsSinceLastChecked(), "doubles needed for solving", new ScoreBundle(new List<(string, double)>()), -1);
                    if (LineSolver.CheckSimple(arrange, descriptions, true))
                        {
                            Console.WriteLine("Nonogram is simple");
                        timer.Log(timer.GetMillisecondsSinceLastChecked(), "nonogram is simple", new ScoreBundle(new List<(string, double)>()), -1);
                    }
                    else
                        {
                            Console.WriteLine("Nonogram is not simple");
                        timer.Log(timer.GetMillisecondsSinceLastChecked(), "nonogram is not simple", new ScoreBundle(new List<(string, double)>()), -1);
                    }
                    }
                double stepSixTime = timer.GetMillisecondsSinceStart();
                timer.Log(stepSixTime, "time for solving the nonogram", new ScoreBundle(new List<(string, double)>()), -1);
                Markers solvedmarkers = new Markers();
                // After solving, each face's ColorInfo is turned into a fill for the "solved" SVG:
                // Black shows as gray, White as white and Unknown as yellow. Faces with no outer
                // boundary are skipped, as in a DCEL only the unbounded outer face lacks one.
                foreach (Face f in arrange.dcel.FaceList)
                {
                    if (f.OuterComponent!=null)
                    {
                        switch (f.ColorInfo)
                        {
                            case HalfEdgeAttributes.ColorInfo.Black:
                                solvedmarkers.markedfaces.Add((f, "gray"));
                                break;
                            case HalfEdgeAttributes.ColorInfo.White:
                                solvedmarkers.markedfaces.Add((f, "white"));
                                break;
                            case HalfEdgeAttributes.ColorInfo.Unknown:
                                solvedmarkers.markedfaces.Add((f, "yellow"));
                                break;
                        }
                    }
                }
                
                SVGhandler.Output(OUTPUTDIR + "solved" + OUTFILE, arrange, solvedmarkers, true, null, -1, 7.0);
            }
            // The times log goes to "times" followed by the save file name in the output
            // directory.
            timer.WriteLog(OUTPUTDIR + "times" + SAVEFILE);
            // The final arrangement is scored once more right before the marked SVG, which reads
            // comboScorer.GetMarkers().
            comboScorer.Score(arrange);
            // Writes two images: the plain arrangement, and a copy prefixed "marked" that shows
            // the scorer's markers.
            SVGhandler.Output(OUTPUTDIR + OUTFILE, arrange, new Markers(), true, null, -1, 7.0);
            SVGhandler.Output(OUTPUTDIR+"marked" + OUTFILE, arrange, comboScorer.GetMarkers(), true, null, -1, 7.0);
            
        }
        
        /// <summary>
        /// Turns a seven-part relative threshold string into absolute values for the given bounding
        /// box. Entries 0 and 4 are multiplied by min(width, height) and entry 2 by width × height;
        /// entries 1, 3, 5 and 6 are copied as text. Fewer than seven entries causes an index
        /// error, and any entries after the seventh are dropped.
        /// </summary>
        public static string HandleThresholdString(string thresholdstring, Xml_Rect boundingrect)
        {

            double smallerdim = Math.Min(boundingrect.width, boundingrect.height);
            string[] thresholdparams = thresholdstring.Split(',');
            List<string> newstrings = new List<string>
            {
                (smallerdim*Double.Parse(thresholdparams[0], cult)).ToString(cult),
                thresholdparams[1],
            };
            double area = boundingrect.width * boundingrect.height;
            double arearatio = Double.Parse(thresholdparams[2], cult);
            double absoluteareathreshold = area * arearatio;
            newstrings.Add(absoluteareathreshold.ToString(cult));
            newstrings.Add(thresholdparams[3]);
            // With the defaults and a 400×300 box, entry 4 becomes 300 × 2.5 = 750.
            newstrings.Add((smallerdim * Double.Parse(thresholdparams[4], cult)).ToString(cult));
            newstrings.Add(thresholdparams[5]);

            newstrings.Add(thresholdparams[6]);
            // Joins the tokens with a trailing comma, then removes it, so the result has no empty
            // last entry.
            string result = "";
            foreach(string token in newstrings)
            {
                result = result + token + ",";
            }
            return result.TrimEnd(',');

        }


        /// <summary>
        /// Reads each argument as either a bare flag such as "-me" or a "name=value" pair, and sets
        /// the matching static field. Some handlers depend on earlier arguments: "outdir" needs
        /// "indir" (or "-af") first, while "-am" and "-af" need "file" first, so they are checked
        /// in the order given. Missing "indir" or "file" is reported once every argument has been
        /// read.
        /// </summary>
        public static void ParseCommandLineArguments(string[] args)
        {
            bool indirset = false;
            bool fileset = false;
            for (int i = 0; i < args.Count(); i++)
            {
                // Only the text between the first and second '=' is used as the value; anything
                // after a second '=' is dropped.
                string[] splitarg = args[i].Split('=');
                string commandLine = splitarg[0].Trim();
                string arg = "";
                if (splitarg.Count() > 1)
                {
                    // Surrounding quotes and spaces are stripped from the value, so indir="my dir"
                    // gives my dir.
                    arg = splitarg[1].Trim(new char[] { '"', ' ' });
                    
                }
                switch (commandLine)
                {
                    case "-help":
                        Console.WriteLine("Displaying help");
                        
                        Console.WriteLine("Possible command line arguments:");
                        Console.WriteLine("Required arguments:");
                        Console.WriteLine("indir=[string]: sets the directory to look in for the input file");
                        Console.WriteLine("file=[string]: sets the input file.");
                        Console.WriteLine("");
                        Console.WriteLine("Scoring arguments:");
                        Console.WriteLine("thresholds=[double,double,double,double]: sets the thresholds of the different kinds of arrangement scoring that use a threshold. Default is '11, 20, 55, 0.025'");
                        Console.WriteLine("weights=[double,double,double,double,double]: sets the weights for the different partial scores. Any 0 values turns that kind of scoring off. Default is '0,0,0,0,0'");
                        Console.WriteLine("The four metrics are respectively: Vertex Distance, Intersection Angle, Face Area, Face Compactness, Straight/Curved-Distance");
                        Console.WriteLine("");
                        Console.WriteLine("Optional arugments:");
                        Console.WriteLine("splstr=[double,double,double,double]: Sets parameters for determining if curves are G1-continuous. The four values are the threshold angle, the length threshold to deem curves short, the threshold angle for short curves and the threshold angle when splitting picture curves. Default value is '12,20,20,12'");
                        Console.WriteLine("outfile=[string]: sets the output file. Default is 'output.svg'");
                        Console.WriteLine("mode={0,1}: sets the mode to load in the file. Default is 0.  0=> create a new arrangement by loading a .svg file. 1=> load an existing arrangement from an .xml file");
                        Console.WriteLine("seed=[int]: sets the seed for the RNG. 0 = random seed. Defaults to a random seed");
                        Console.WriteLine("outdir=[string]: sets the directory to place the output file");
                        Console.WriteLine("cratio=[double(0.0-1.0)]: sets the ratio of eces that should be connected to each other. Only works if -me is set. Default is 0");
                        Console.WriteLine("cstrat={\"g\",\"r\",\"s\"}: sets the strategy for interconnecting ECEs. g=greedy, r=random, s=semi-greedy. Default is semi-greedy.");
                        
                        Console.WriteLine("temp=[double]: sets the starting temperature for the simulated annealing. Default is 72");
                        Console.WriteLine("coolrate=[double(0.0-1.0)]: sets the cooling rate of the temperature during simulated annealing. Default is 0.97");
                        Console.WriteLine("pairits=[int]: sets the number of iterations to run pairwise optimization after simulated annealing. Default is 0");
                        Console.WriteLine("ras=[int]: sets the maximum number of attempts to try extending or connecting a curve before restarting the entire program. Default is 0, meaning infinite attempts.");
                        Console.WriteLine("savefile=[string]: sets the file to save the full arrangement to. Default is 'arrangement.xml'");
                        Console.WriteLine("rattempts=[int]: sets the maximum number of attempts for randomizing a curve. Default is 10, set to 0 for infinite attempts");
                        Console.WriteLine("sirattempts=[int]: sets the maximum number of attempts when randomizing a curve with polybezier self-intersections banned before making an exception for the curve and allowing it to intersect the polybezier. Default is 10, set to 0 for infinite attempts");
                        Console.WriteLine("snap=[int]:sets the number of iterations between snapshots. 0 = no snapshots. Default is 0");
                        Console.WriteLine("-dd: include to set the input directory to be the same as the output directory (this is already the default case)");
                        Console.WriteLine("-me: include to set the program to generate new ECEs in the arrangement");
                        Console.WriteLine("-dre: include to prohibit resolving unresolved ECEs that are found");
                        Console.WriteLine("-am: include to let the load mode be chosen automatically");
                        Console.WriteLine("-af: include to automatically split the input file and directory names, replaces the indir command");
                        Console.WriteLine("-wone: include to set all weights to 1");
                        Console.WriteLine("-npsi: include to disallow self-intersecting polybezier chains");
                        Console.WriteLine("-roc: include to set the program to automatically restart in case of a crash");
                        Console.WriteLine("-rc: include to allow ECEs to be connected and disconnected during optimization.");
                        Console.WriteLine("-sic: include to allow input beziers to be split to increase the number of eces");
                        Console.WriteLine("-sharp: include to sharpen ECEs");
                        Console.WriteLine("-fc: include to make SA keep optimizing until the solution has converged, keeping the temperature close to 0");
                        Console.WriteLine("-col: include to process the color information of the nonogram and determine if it is simple");
                        Console.WriteLine("-dbg: turn on certain debug features");
                        // After printing help, the parser reports it through the exception logger,
                        // the same path it uses for invalid input.
                        ExceptionLogger.LogException(new Exception("displayed help"));
                        break;
                        
                    case "file":
                        INFILE = arg;
                        fileset = true;
                        break;
                    
                    case "outfile":
                        OUTFILE = arg;
                        break;
                    case "mode":
                        // Integer values use Int32.Parse without the fixed culture, while double
                        // values use cult.
                        LOADMODE = Int32.Parse(arg);
                        break;
                    case "seed":
                        SEED = Int32.Parse(arg);
                        // Seed 0 keeps the clock-seeded generator already in rand.
                        if (SEED != 0)
                        {
                            rand = new Random(SEED);
                        }
                        break;
                    case "indir":
                        INPUTDIR = arg;
                        // Setting indir also sets the output directory, so an "outdir" given
                        // earlier would be overwritten; this is why outdir must come after.
                        OUTPUTDIR = INPUTDIR;
                        indirset = true;
                        break;
                    case "outdir":
                        if (!indirset) { Console.WriteLine("invalid ordering of arguments"); ExceptionLogger.LogException(new Exception("Invalid ordering of arguments")); }
                        OUTPUTDIR = arg;
                        break;
                    case "cratio":
                        CONNECTRATIO = Double.Parse(arg, cult);
                        if (CONNECTRATIO<0 || CONNECTRATIO>1)
                        {
                            Console.WriteLine("invalid value for argument cratio"); 
                            ExceptionLogger.LogException(new Exception("invalid value"));
                        }
                        break;
                    case "cstrat":
                        // The short codes g, r and s map to the strategy strings that RunProgram
                        // compares against.
                        if (arg=="g")
                        {
                            CONNECTSTRAT = "GREED";
                        }
                        else if (arg=="r")
                        {
                            CONNECTSTRAT = "RANDOM";
                        }
                        else if (arg=="s")
                        {
                            CONNECTSTRAT = "SEMI";
                        }
                        else
                        {
                            Console.WriteLine("invalid value for argument cstrat");
                            ExceptionLogger.LogException(new Exception("invalid value"));
                        }
                        break;
                    case "-rc":
                        ALLOWRECONNECTIONS = true;
                        break;
                    case "temp":
                        TEMPERATURE = Double.Parse(arg, cult);
                        break;
                    case "coolrate":
                        COOLRATE = Double.Parse(arg, cult);
                        if (COOLRATE<0 || COOLRATE>1)
                        {
                            Console.WriteLine("invalid value for argument coolrate");
                            ExceptionLogger.LogException(new Exception("invalid value"));
                        }
                        break;
                    case "pairits":
                        PAIRITERATIONS = Int32.Parse(arg, cult);
                        break;
                    case "savefile":
                        SAVEFILE = arg;
                        break;
                    
                    case "ras":
                        RESETITS = Int32.Parse(arg);
                        break;
                    case "rattempts":
                        RANDATTEMPTS = Int32.Parse(arg);
                        break;
                    case "sirattempts":
                        SAFETYRANDATTEMPTS = Int32.Parse(arg);
                        break;
                    case "thresholds":
                        THRESHOLDSTRING = arg;
                        break;
                    case "weights":
                        WEIGHTSTRING = arg;
                        break;
                    case "splstr":
                        SPLITSTRING = arg;
                        break;
                    case "snap":
                        SNAPSHOTTIME = Int32.Parse(arg);
                        break;
                    case "-dd":
                        // Copies whatever OUTPUTDIR holds at this point, so the result depends on
                        // where -dd sits relative to indir and outdir.
                        INPUTDIR = OUTPUTDIR;
                        break;
                    case "-me":
                        MAKEECES = true;
                        break;
                    case "-am":
                        if (!fileset) { Console.WriteLine("invalid ordering of arguments"); ExceptionLogger.LogException(new Exception("Invalid ordering of arguments")); }
                        // The file extension decides the load mode, for example "pic.svg" gives 0
                        // and "arr.xml" gives 1. The comparison is case-sensitive, so ".SVG" falls
                        // into the error branch.
                        string extension = System.IO.Path.GetExtension(INFILE).TrimStart('.').Trim();
                        if (extension=="svg")
                        {
                            LOADMODE = 0;
                        }
                        else if (extension=="xml")
                        {
                            LOADMODE = 1;
                        }
                        else
                        {
                            Console.WriteLine("Unable to use automode for this file");
                            ExceptionLogger.LogException(new Exception("invalid file type"));
                            
                        }
                        
                        break;
                    case "-af":
                        if (!fileset) { Console.WriteLine("invalid ordering of arguments"); ExceptionLogger.LogException(new Exception("Invalid ordering of arguments")); }
                        // Splits a path given in "file" into name and directory, accepting either
                        // slash. For example "data/in/pic.svg" gives INFILE "pic.svg" and INPUTDIR
                        // and OUTPUTDIR "data/in/"; a bare name gives an empty directory.
                        string[] slashsplit = INFILE.Split(new char[] { '/', '\\' });
                        INFILE = slashsplit[slashsplit.Count() - 1].Trim();
                        INPUTDIR = "";
                        for (int counter = 0; counter < slashsplit.Count()-1; counter++)
                        {
                            INPUTDIR = INPUTDIR + slashsplit[counter] + "/";
                        }
                        OUTPUTDIR = INPUTDIR;
                        // Counts as setting the input directory, so a later "outdir" passes its
                        // ordering check and the final indir check also passes.
                        indirset = true;
                        break;
                    case "-wone":
                        // Sets seven weights, one for each entry expected in the threshold string.
                        WEIGHTSTRING = "1,1,1,1,1,1,1";
                        break;
                    case "-npsi":
                        ALLOWPOLYINTERSECTS = false;
                        break;
                    case "-dre":
                        RESOLVEECES = false;
                        break;
                    case "-roc":
                        RESTARTONCRASH = true;
                        break;
                    case "-sic":
                        SPLITINPUTCURVES = true;
                        break;
                    case "-sharp":
                        SHARPENECES = true;
                        break;
                    case "-fc":
                        FORCECONVERGENCE = true;
                        break;
                    case "-col":
                        INCLUDECOLORINFO = true;
                        break;
                    case "-dbg":
                        CURATEDDEBUGMODE = true;
                        break;
                    // Any unknown name is reported by name along with a pointer to -help, and is
                    // then passed to the exception logger.
                    default:
                        Console.WriteLine("Invalid command line argument: "+commandLine);
                        Console.WriteLine("For a list of valid command line arguments, use the argument -help");
                        ExceptionLogger.LogException(new Exception("invalid argument"));
                        break;

                }


            }
            if (!indirset)
            {
                Console.WriteLine("Missing argument: indir");
                Console.WriteLine("Use -help for more information");
                ExceptionLogger.LogException(new Exception("missing argument"));
                
            }
            if(!fileset)
            {
                Console.WriteLine("Missing argument: file");
                Console.WriteLine("Use -help for more information");
                ExceptionLogger.LogException(new Exception("missing argument"));
                
            }

        }
    }
}
