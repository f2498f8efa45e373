// The example host: does the CAD host's part for the plug-ins, and no more.
//   Host.exe <SubassemblyClass> [Name=Value ...]   sets up the corridor state and the drawing, runs
//       the host's call sequence (GetLogicalNames, GetInputParameters, GetOutputParameters, the
//       user's values, Draw) and prints the section.
//   Host.exe Kolej                                 creates the proxy subassembly and calls its four methods.
//   Host.exe <CommandName>                         loads the LISP loader plug-in and runs the command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Runtime;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// Numbers on the command line are parsed with the invariant culture, so a decimal point is
        /// always '.', whatever the machine's locale.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static int Main(string[] args)
        {
            // With no arguments the exit code is 2; otherwise it is 0, and any exception from the
            // runs below propagates out of Main.
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Host.exe <SubassemblyClass|Kolej|CommandName> [Name=Value ...]");
                return 2;
            }
            // Splitting into at most 2 parts keeps "A=b=c" as name A with value "b=c"; an argument
            // without '=' gives a one-element array, which every later filter on Length == 2
            // drops.
            var options = args.Skip(1).Select(a => a.Split(new[] { '=' }, 2)).ToList();
            // Assembly.GetType returns null for an unknown name, so a subassembly class is tried
            // first, and "Kolej" or a command name is reached only when no class of that name
            // exists.
            Type subassembly = typeof(C3DCzechSubassembly.SubassemblyBase).Assembly.GetType("C3DCzechSubassembly." + args[0]);
            if (subassembly != null)
                Print(RunSubassembly(subassembly, options));
            else if (args[0] == "Kolej")
                RunKolej();
            else
                RunCommand(args[0]);
            return 0;
        }

        private static double Num(string text) => double.Parse(text, Inv);

        /// <summary>Sets up the drawing and the corridor state, then runs the host's call sequence on one subassembly.</summary>
        public static CorridorState RunSubassembly(Type type, List<string[]> options)
        {
            // A lookup keeps every value given for a name; the single-valued options below take
            // the last one, while Arc and SE use all of theirs.
            var values = options.Where(o => o.Length == 2).ToLookup(o => o[0], o => o[1]);
            // A fresh drawing and corridor state are installed as the global working ones, which
            // is where the subassembly finds them.
            var db = new Database();
            HostApplicationServices.WorkingDatabase = db;
            var cs = new CorridorState();
            CivilApplication.ActiveDocument.CorridorState = cs;
            // Without Mode=Design no alignment or station is set up, and Target., Point. and
            // Ground options fall through to the parameter checks below, where they throw unless a
            // parameter has that exact name.
            if (values["Mode"].LastOrDefault() == "Design")
            {
                cs.Mode = CorridorMode.Design;
                // Each Arc=start:end:radius gives one arc; the alignment runs from 0 to 1000
                // unless AlignmentStart or AlignmentEnd is given.
                var arcs = values["Arc"].Select(a => a.Split(':').Select(Num).ToArray());
                var alignment = new Alignment(Num(values["AlignmentStart"].DefaultIfEmpty("0").Last()),
                    Num(values["AlignmentEnd"].DefaultIfEmpty("1000").Last()), arcs);
                foreach (var se in values["SE"])
                    alignment.SuperelevationCriticalStations.Add(CriticalStation(se.Split(':')));
                // The one alignment serves as both the current alignment and the baseline.
                cs.CurrentAlignmentId = cs.CurrentBaselineId = db.Add(alignment);
                cs.CurrentStation = Num(values["Station"].DefaultIfEmpty("0").Last());
                cs.CurrentOffset = Num(values["Offset"].DefaultIfEmpty("0").Last());
                cs.CurrentElevation = Num(values["Elevation"].DefaultIfEmpty("0").Last());
            }

            var sa = (C3DCzechSubassembly.SubassemblyBase)Activator.CreateInstance(type);
            sa.GetLogicalNames();
            // Taken right after GetLogicalNames and before GetInputParameters, so it holds only
            // the logical names and their types, which tells targets and surfaces apart from long
            // input parameters.
            var logicalNames = cs.ParamsLong.ToDictionary(p => p.Key, p => p.Value);
            sa.GetInputParameters();
            sa.GetOutputParameters();

            foreach (var kv in options.Where(o => o.Length == 2))
            {
                string name = kv[0], value = kv[1];
                if (name.StartsWith("Target.") && cs.Mode == CorridorMode.Design)
                {
                    // Substring(7) drops "Target.", so Target.X=3.5 binds logical name X to an
                    // offset target at 3.5 when X was registered as an offset target.
                    string logical = name.Substring(7);
                    int kind;
                    // An unknown name leaves kind at 0, which ends in the exception unless 0 is
                    // the value of one of the two target types.
                    logicalNames.TryGetValue(logical, out kind);
                    if (kind == (int)ParamLogicalNameType.OffsetTarget)
                        cs.ParamsOffsetTarget.Add(logical, new WidthOffsetTarget(Num(value)));
                    else if (kind == (int)ParamLogicalNameType.ElevationTarget)
                        cs.ParamsElevationTarget.Add(logical, new SlopeElevationTarget(Num(value)));
                    else
                        throw new ArgumentException(logical + " is not an offset or elevation target of " + type.Name);
                }
                else if (name.StartsWith("Point.") && cs.Mode == CorridorMode.Design)
                    cs.ParamsPoint.Add(name.Substring(6), value.Split(':').Select(Num).ToArray());
                else if (name == "Ground" && cs.Mode == CorridorMode.Design)
                {
                    // Ground is a list of offset:elevation pairs, such as -10:100,10:102; the one
                    // surface is bound to every logical name of the surface type.
                    var section = value.Split(',').Select(p => p.Split(':'))
                        .Select(p => new KeyValuePair<double, double>(Num(p[0]), Num(p[1])));
                    ObjectId ground = db.Add(new Surface(section));
                    foreach (var logical in logicalNames.Where(l => l.Value == (int)ParamLogicalNameType.Surface))
                        cs.ParamsSurface.Add(logical.Key, ground);
                }
                else if (cs.ParamsDouble.Any(p => p.Key == name))
                    cs.ParamsDouble.Add(name, Num(value));
                else if (cs.ParamsLong.Any(p => p.Key == name) && !logicalNames.ContainsKey(name))
                    cs.ParamsLong.Add(name, int.Parse(value, Inv));
                else if (cs.ParamsString.Any(p => p.Key == name))
                    cs.ParamsString.Add(name, value);
                else if (!new[] { "Mode", "Station", "Offset", "Elevation", "AlignmentStart", "AlignmentEnd", "Arc", "SE" }.Contains(name))
                    throw new ArgumentException(type.Name + " has no parameter " + name);
            }

            // Draw runs last so it sees every value bound above.
            sa.Draw();
            return cs;
        }

        /// <summary>SE=station:StationType:leftLane:rightLane[:leftShoulder:rightShoulder] (inside and outside alike).</summary>
        private static SuperelevationCriticalStation CriticalStation(string[] se)
        {
            // For SE=100:StartTransition:-2:2, -2 is set as both the inside and outside left lane
            // slope and 2 as both right lane slopes; parts 4 and 5 fill the left and right
            // shoulders the same way, and a bad type name makes Enum.Parse throw.
            var station = new SuperelevationCriticalStation(Num(se[0]), (SECriticalStationType)Enum.Parse(typeof(SECriticalStationType), se[1]));
            for (int i = 2; i < se.Length; i++)
            {
                string part = i == 2 || i == 4 ? "Left" : "Right";
                string segment = i < 4 ? "LaneCrossSlope" : "ShoulderCrossSlope";
                foreach (string inOut in new[] { "In", "Out" })
                    station.CrossSlopes[(SuperelevationCrossSegmentType)Enum.Parse(typeof(SuperelevationCrossSegmentType), part + inOut + segment)] = Num(se[i]);
            }
            return station;
        }

        private static void Print(CorridorState cs)
        {
            // A point or link whose code array is null prints as [].
            Func<IEnumerable<string>, string> codes = c => "[" + string.Join(",", c ?? new string[0]) + "]";
            Console.WriteLine("Points:");
            foreach (var p in cs.Points)
                Console.WriteLine(string.Format(Inv, "  {0,3} {1,-40} offset {2,10:0.0000} elevation {3,10:0.0000}", p.Index, codes(p.Codes), p.Offset, p.Elevation));
            Console.WriteLine("Links:");
            foreach (var l in cs.Links)
                Console.WriteLine(string.Format(Inv, "  {0,3} {1,-40} points {2} -> {3}", l.Index, codes(l.Codes), l.Points[0].Index, l.Points[1].Index));
            Console.WriteLine("Shapes:");
            foreach (var s in cs.Shapes)
                Console.WriteLine("  " + s.Code + " links " + string.Join(" ", s.Links.Select(l => l == null ? "-" : l.Index.ToString(Inv))));
            Console.WriteLine("Output parameters:");
            // Outputs are the parameters whose access is not Input.
            foreach (var p in cs.ParamsDouble.Where(p => p.Access != ParamAccessType.Input))
                Console.WriteLine(string.Format(Inv, "  {0} ({1}) = {2:0.0000}", p.Key, p.DisplayName, p.Value));
            foreach (var p in cs.ParamsLong.Where(p => p.Access != ParamAccessType.Input))
                Console.WriteLine(string.Format(Inv, "  {0} ({1}) = {2}", p.Key, p.DisplayName, p.Value));
            Console.WriteLine("Errors:");
            foreach (var e in cs.Errors)
                Console.WriteLine("  " + e.Level + " " + e.Error + ": " + e.Message);
        }

        /// <summary>Creates the internal proxy subassembly as the host does (by reflection) and calls its four methods.</summary>
        public static void RunKolej()
        {
            // The assembly is loaded by name and the type looked up with throwOnError, so a
            // missing assembly or type throws here.
            Type kolej = Assembly.Load("Subassembly").GetType("Subassembly.Kolej", true);
            // nonPublic true lets a non-public parameterless constructor be used.
            object instance = Activator.CreateInstance(kolej, true);
            // Each method is called in the host's order with no arguments; the results are
            // discarded and nothing is printed.
            foreach (string method in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
                kolej.GetMethod(method).Invoke(instance, null);
        }

        /// <summary>Loads the plug-in, runs the method registered under the command name and prints what it queued.</summary>
        public static List<string> RunCommand(string commandName)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Cleared first so only what this command queues is printed and returned.
            doc.Queued.Clear();
            Assembly plugin = typeof(Lisploader.Hypsometrie).Assembly;
            // First throws when no type in the plug-in implements IExtensionApplication;
            // Initialize runs before the command and Terminate after it.
            var app = (Autodesk.AutoCAD.Runtime.IExtensionApplication)Activator.CreateInstance(
                plugin.GetTypes().First(t => typeof(Autodesk.AutoCAD.Runtime.IExtensionApplication).IsAssignableFrom(t)));
            app.Initialize();
            // Only public methods are searched, and GlobalName must equal the argument exactly,
            // case included.
            MethodInfo command = plugin.GetTypes().SelectMany(t => t.GetMethods())
                .FirstOrDefault(m => m.GetCustomAttributes<Autodesk.AutoCAD.Runtime.CommandMethodAttribute>().Any(a => a.GlobalName == commandName));
            if (command == null)
                throw new ArgumentException("Unknown command " + commandName);
            // An instance command is invoked on the extension application object, so it has to be
            // declared on that object's type.
            command.Invoke(command.IsStatic ? null : app, null);
            foreach (string queued in doc.Queued)
                Console.WriteLine("Queued: " + queued);
            app.Terminate();
            return doc.Queued.ToList();
        }
    }
}
