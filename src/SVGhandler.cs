/*
 * Reads an SVG drawing into a BezierArrangement and writes an arrangement back out as SVG. Load
 * deserializes the file and finds a red-stroked rect or path to use as the frame. It scales and
 * shifts coordinates so the frame's longer side spans 1000 units from the origin. It then walks
 * the group tree: black-stroked or unstyled paths are tokenized and replayed command by command
 * into curve pieces handed to a curve flusher, while blue-stroked rects, paths and circles give
 * color points. Transforms are linked chains that grow by appending each group's and element's
 * transform to a copy of the parent's chain. Output builds one translated layer holding the frame,
 * either marker overlays or randomly filled faces, and every curve, then serializes it; it falls
 * back on the WIDTH and HEIGHT left by the last Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using static CurvedNonogramsGenerator.GeomOperations;
using System.Text.RegularExpressions;
using System.Drawing;

namespace CurvedNonogramsGenerator
{
    //a serialized answer for inkscape, some assumptions must be made in other code because this only supports one monochromatical colorset
    class SVGhandler
    {
        public static SVGhandler handler = new SVGhandler();

        /// <summary>
        /// Fixed culture used for every number parsed from or written to SVG here, so decimals use
        /// a point whatever the machine's locale; 1.5 is written as "1.5".
        /// </summary>
        public static CultureInfo cult = CultureInfo.CreateSpecificCulture("en-GB");

        /// <summary>
        /// Cleared at the start of each Load; nothing else in this file reads or fills it.
        /// </summary>
        public static List<Point> initverts = new List<Point>();

        /// <summary>
        /// Set by Load to the scaled frame width and height as strings, e.g. "1000" and "500".
        /// Output uses them only when the arrangement has no bounding rectangle, so they reflect
        /// the most recent Load.
        /// </summary>
        public static string WIDTH = "";

        public static string HEIGHT= "";

        public static double BEZIERLENGTHTHRESHOLD = 2.5;

        public static double CPTSNAPDISTANCE = 0.02;

        /// <summary>
        /// Returns null only when the file cannot be opened. A malformed document, or one without a
        /// red-stroked rect or path, makes it throw instead. It also overwrites the static WIDTH
        /// and HEIGHT, so successive calls are not independent.
        /// </summary>
        public static BezierArrangement Load(string path)
        {
            initverts.Clear();

            
            XmlSerializer serializer = new XmlSerializer(typeof(Xml_SVG));
            
            //sometimes when debugging, the file wont close, just timeout until it works
            FileStream fs;
            // Any exception from opening, such as a missing or locked file, is reported on the
            // console and becomes a null result.
            try
            {
                fs = new FileStream(path, FileMode.Open);
            }
            catch (Exception)
            {
                System.Console.WriteLine("file " + path + " could not be opened, is the filename correct?");
                return null;
            }

            Xml_SVG SVGfile;
            using (fs)
            {
                SVGfile = (Xml_SVG)serializer.Deserialize(fs);
            }

            // Identity start of the chain. Once the scale and shift links are placed in front of
            // it, it is the last link, and element transforms are appended after it.
            Transform usedtransform = Transform.Identity;
            // The search starts from an identity chain and returns it grown by the frame's group
            // and element transforms. The document root is passed where a group is expected, so
            // its transform and children are searched the same way.
            var coords = findBoundingRect(SVGfile, Transform.Identity);
            if(coords.Item1 == null)
            {
                throw new Exception("Couldn't find bounding rectangle");
            }

            Transform ctransform = coords.Item2;
            Xml_Rect red = coords.Item1;

            // Both corners go through the frame's full chain, so they are in top-level document
            // coordinates.
            Point topleft = new Point(red.x, red.y, false);
            Point bottomright = new Point(red.x + red.width, red.y + red.height, false);
            Point mincorner = ctransform.ApplyTransforms(topleft);
            Point maxcorner = ctransform.ApplyTransforms(bottomright);
            // A flip or rotation in the chain can swap which corner is smaller, so min and max are
            // taken per axis to rebuild a proper top-left and bottom-right.
            double max_x = Math.Max(mincorner.x, maxcorner.x);
            double min_x = Math.Min(mincorner.x, maxcorner.x);
            double max_y = Math.Max(mincorner.y, maxcorner.y);
            double min_y = Math.Min(mincorner.y, maxcorner.y);
            mincorner = new Point(min_x, min_y, false);
            maxcorner = new Point(max_x, max_y, false);
            double xfactor = maxcorner.x - mincorner.x;
            double yfactor = maxcorner.y - mincorner.y;
            // The longer side sets a single scale for both axes, so the aspect ratio is kept.
            double absolutefactor = Math.Max(xfactor, yfactor);

            // Example: a frame 200 wide and 100 tall gives scalefactor 5, so after scaling it
            // spans 1000 by 500.
            double scalefactor = 1000 / absolutefactor;
            //thought this might get rid of small differences/errors, but as good as it gets
            Transform roundingtransform = new Transform(scalefactor, 0, 0, scalefactor, 0, 0);

            // The chain built here is the scale, then a shift by the negated top-left corner, then
            // the identity start; every element's own transforms are appended below that later.
            Transform normalizetransform = new Transform(1, 0, 0, 1, -1 * mincorner.x, -1 * mincorner.y);
            normalizetransform.subtransform = usedtransform;
            roundingtransform.subtransform = normalizetransform;
            usedtransform = roundingtransform;

            //make sure that the last transform is the preceeding one
            if (ctransform.subtransform != null)
            {
                // ctransform's head is the identity the search began from, so its subtransform
                // holds only the frame's group and element transforms. Those are applied to the
                // frame first, then the scale-and-shift chain.
                red.Transform(ctransform.subtransform.Copy());
            }
            red.Transform(usedtransform.Copy());

            // Formatted with the fixed culture so Output can write them straight into the width
            // and height attributes.
            WIDTH = (xfactor * scalefactor).ToString(cult);
            HEIGHT = (yfactor * scalefactor).ToString(cult);

            // curves receives each cubic read from the paths, and S and s commands read it back.
            // polylist is handed to every path's curve flusher, and only its PolyBezier parts
            // reach the arrangement.
            List<Bezier> curves = new List<Bezier>();
            List<Bezier> optimcurves = new List<Bezier>();
            List<ValueTuple<PolyBezier, ValueTuple<Point, Point>>> polylist = new List<ValueTuple<PolyBezier, ValueTuple<Point, Point>>>();
            List<Point> colors = new List<Point>();
            // The walk gets a copy, so appending group transforms never alters usedtransform
            // itself.
            _handleG(SVGfile, polylist, curves, optimcurves, red, usedtransform.Copy(), colors);

            //get rid of the rect*, the arrangement also returns the rect one last time!
            red.transform = null;

            List<PolyBezier> bvec = new List<PolyBezier>();
            foreach (ValueTuple<PolyBezier, ValueTuple<Point, Point>> t in polylist)
            {
                bvec.Add(t.Item1);
            }
            // The frame passed here is already in the scaled and shifted space.
            var arrangement = BezierArrangement.fromCurves(red, bvec, optimcurves);
            
            //for debug reasons
            arrangement.optimcurves.AddRange(optimcurves);
            // Color points come from blue-stroked rects, paths and circles found during the walk.
            arrangement.colorpoints = colors;
            return arrangement;
        }
        
        /// <summary>
        /// Walks one group depth-first. transform is mutated by appending this group's transform,
        /// so callers pass a copy; each element and child group then gets a further copy, so
        /// siblings don't pick up each other's transforms. The frame rect is skipped by reference,
        /// and a frame found as a path is dropped by the black-stroke filter below, since its
        /// stroke is red.
        /// </summary>
        private static void _handleG(Xml_G g, List<ValueTuple<PolyBezier, ValueTuple<Point, Point>>> polylist, List<Bezier> beziers, List<Bezier> optimcurves, Xml_Rect boundingrect, Transform transform, List<Point> colorpoints)
        {
            if(g.transform != null)
            {
                transform.Tail.subtransform = Transform.fromString(g.transform);
            }
            
            if(g.rects != null)
            {
                foreach (Xml_Rect rect in g.rects)
                {
                    if(rect != boundingrect)
                    {
                        Transform localtransform = transform.Copy();
                        if(rect.transform != null)
                        {
                            localtransform.Tail.subtransform = Transform.fromString(rect.transform);
                        }
                        // Every other rect is transformed in place, whatever its color, before its
                        // stroke is checked.
                        rect.Transform(localtransform);

                        // A blue-stroked rect contributes its top-left corner, read after the
                        // transform, as a color point. Rects with no style or another stroke
                        // contribute nothing.
                        if(rect.style != null)
                        {
                            Color stroke = ParseCssColor(GetPropertyFromStyle(rect.style, "stroke"));
                            if (stroke.ToArgb().Equals(Color.Blue.ToArgb()))
                            {
                                colorpoints.Add(new Point(rect.x, rect.y, false));
                            }
                        }
                    }
                }
            }

            if(g.paths != null)
            {
                foreach (Xml_Path p in g.paths)
                {
                    // Built with its own copy of the group transform; _handlePath swaps in a
                    // path-level transform if the path has one.
                    LoadArrangementCurveFlusher curveflusher = new LoadArrangementCurveFlusher(polylist, boundingrect, transform.Copy());

                    
                    // Paths with no style skip the color checks and are always read as curves.
                    if (p.style != null)
                    {
                        Color stroke = ParseCssColor(GetPropertyFromStyle(p.style, "stroke"));
                        
                        if (stroke.ToArgb().Equals(Color.Blue.ToArgb()))
                        {
                            Transform localtransform = transform.Copy();
                            if(p.transform != null)
                            {
                                localtransform.Tail.subtransform = Transform.fromString(p.transform);
                            }

                            // cmds[0] is the first command letter, so cmds[1] and cmds[2] are the
                            // first coordinate pair. They are used as given, relative or not, and
                            // then put through the path's transform; e.g. "M 5,7 L ..." yields
                            // (5,7) before transforming.
                            List<string> cmds = _HomogenizePath(p);
                            try
                            {
                                double x = double.Parse(cmds[1], cult);
                                double y = double.Parse(cmds[2], cult);
                                Point pp = new Point(x, y, false);
                                Point transformedp = localtransform.ApplyTransforms(pp);
                                colorpoints.Add(transformedp);
                            }
                            catch (Exception)
                            {
                                // Too few tokens, or a non-number there, ends the whole load with
                                // this exception.
                                throw new Exception("Invalid blue path prefix");
                            }
                        }
                        
                        // Only black strokes go on to become curves. Blue paths give just a color
                        // point, and red or any other color are left out.
                        if (!stroke.ToArgb().Equals(Color.Black.ToArgb()))
                        {
                            continue;
                        }
                    }

                    _handlePath(p, transform.Copy(), curveflusher, beziers);
                }
            }

            if(g.circles != null)
            {
                foreach(Xml_Circle c in g.circles)
                {
                    // Unlike rects, a circle with no style counts. One with a style counts only
                    // when its stroke is blue, and only its center is kept.
                    if(c.style != null)
                    {
                        Color stroke = ParseCssColor(GetPropertyFromStyle(c.style, "stroke"));

                        if (!stroke.ToArgb().Equals(Color.Blue.ToArgb()))
                        {
                            continue;
                        }
                    }

                    Point p = new Point(c.x, c.y, false);
                    // Only the group chain is applied to the center.
                    Point transformedp = transform.Copy().ApplyTransforms(p);
                    colorpoints.Add(transformedp);
                }
            }

            if(g.gs != null)
            {
                foreach (Xml_G inner in g.gs)
                {
                    // Each child gets a copy, so a child's transform never reaches later siblings.
                    _handleG(inner, polylist, beziers, optimcurves, boundingrect, transform.Copy(), colorpoints);
                }
            }

            
        }

        /// <summary>
        /// Writes the arrangement to filepath. With mark set, the markers decide the overlays, and
        /// faces are filled only when listed in markers.markedfaces. Without mark, markers is not
        /// read and every face with an outer boundary gets a random fill from r, or from
        /// Program.rand when r is null. A monoid other than -1 becomes the suffix of the layer id
        /// and of every circle id, in place of the next Program.nextId.
        /// </summary>
        public static void Output(string filepath, BezierArrangement arrangement, Markers markers, bool mark = true, Random r=null, int monoid = -1, double padding = 7)
        {
            Xml_SVG output = new Xml_SVG();
            if(arrangement.dcel.boundingrect != null)
            {
                // Example: a 1000 by 500 frame with the default padding of 7 gives an SVG 1007 by
                // 507. With no frame, the sizes from the last Load are used with no padding.
                output.height = (arrangement.dcel.boundingrect.height + padding).ToString(cult);
            }
            else
            {
                output.height = HEIGHT;
            }
            
            output.id = "svg";
            
            if(arrangement.dcel.boundingrect != null)
            {
                output.width = (arrangement.dcel.boundingrect.width + padding).ToString(cult);
            }
            else
            {
                output.width = WIDTH;
            }

            if (r == null)
            {
                r = Program.rand;
            }

            List<Bezier> curves = arrangement.curves;

            XmlSerializer serializer = new XmlSerializer(typeof(Xml_SVG));
            List<Xml_G> gs = new List<Xml_G>();

            //the other stuff
            Xml_G outputg = new Xml_G();
            if (arrangement.dcel.boundingrect != null)
            {
                // Shifts the content so the frame's top-left lands at padding/2 on each axis; a
                // frame at (0,0) with padding 7 gives translate(3.5,3.5), centering it in the
                // padded size.
                outputg.transform = "translate(" + (-1 * arrangement.dcel.boundingrect.x + padding / 2).ToString(cult) + "," + (-1 * arrangement.dcel.boundingrect.y + padding / 2).ToString(cult) + ")";
            }

            if (monoid == -1)
            {
                // Program.nextId is shared and incremented here, so ids stay distinct across
                // calls.
                outputg.id = "layer" + Program.nextId++;
            }
            else
            {
                outputg.id = "layer" + monoid;
            }
            
            
            gs.Add(outputg);

            // The array holds only this one group; the element lists built below are attached to
            // it at the end.
            output.gs = gs.ToArray();

            List<Xml_Path> paths = new List<Xml_Path>();
            List<Xml_Rect> rects = new List<Xml_Rect>();
            List<Xml_Circle> circles = new List<Xml_Circle>();
            List<Xml_text> texts = new List<Xml_text>();
            // Style for plain curves: 1px black stroke, no fill.
            string beziercsscolor = "fill:none; stroke:#000000;stroke-width:1px;stroke-linecap:butt;stroke-linejoin:miter;stroke-opacity:1";


            if (arrangement.dcel.boundingrect != null)
            {
                // Mutates the arrangement's own frame object, so the style persists after this
                // call. The frame is drawn at 2px, twice the curve width.
                arrangement.dcel.boundingrect.style = "fill:none; stroke:#000000;stroke-width:2px;stroke-linecap:butt;stroke-linejoin:miter;stroke-opacity:1";
            }
            // Added even when there is no frame, in which case the list holds null.
            rects.Add(arrangement.dcel.boundingrect);



            if (mark)
            {
                // Text markers become text elements at their position, with color and pixel size
                // set through inline style.
                foreach (TextMarker tm in markers.text)
                {
                    Point p = tm.pos;
                    string name = tm.text;
                    Xml_text xmltext = new Xml_text();
                    xmltext.x = p.x;
                    xmltext.y = p.y;
                    xmltext.value = name;
                    xmltext.style = "fill:" + tm.color + "; font-size:" + tm.size + "px";
                    texts.Add(xmltext);
                }
            }

            if (mark)
            {
                // Each marked vertex becomes a circle of radius 4 filled with the given color.
                foreach (ValueTuple<Vertex, String> tuple in markers.markedvertices)
                {
                    Vertex v = tuple.Item1;
                    Xml_Circle ellipse = new Xml_Circle();
                    ellipse.x = v.Pos.x;
                    ellipse.y = v.Pos.y;
                    if (monoid == -1)
                    {
                        ellipse.id = "circle" + Program.nextId++;
                    }
                    else
                    {
                        ellipse.id = "circle" + monoid;
                    }
                    ellipse.r = 4;
                    ellipse.style = "fill:" + tuple.Item2 + ";stroke:#000000;stroke-width:1px;stroke-linecap:butt;stroke-linejoin:miter;stroke-opacity:1;";
                    circles.Add(ellipse);
                }
            }


            if (mark)
            {
                foreach(ValueTuple<Face, string> tuple in markers.markedfaces)
                {
                    Face f = tuple.Item1;
                    // The face named f0 is not drawn.
                    if(f.Name == "f0")
                    {
                        continue;
                    }
                    string stylecolor = tuple.Item2;

                    //colored path output, for debug purposes
                        Xml_Path path1 = new Xml_Path();
                        path1.id = "pathf" + f.index;
                        path1.style = "fill:" + stylecolor + "; stroke:#000000;stroke-width:1px;stroke-linecap:butt;stroke-linejoin:miter;stroke-opacity:1;";
                        List<string> dpoints1 = new List<string>();
                        HalfEdge he1reset;
                        HalfEdge he1;
                        // Traces the outer boundary by following Next from OuterComponent and
                        // joins the half-edge origins with straight segments, so curved edges
                        // appear as chords.
                        he1reset = he1 = f.OuterComponent;
                        dpoints1.Add("M");
                        dpoints1.Add(he1.Origin.Pos.x.ToString(cult) + "," + he1.Origin.Pos.y.ToString(cult));
                        var usedHEs1 = new List<HalfEdge>();
                        while (he1.Next != he1reset)
                        {
                            he1 = he1.Next;
                            usedHEs1.Add(he1);
                            dpoints1.Add("L");
                            dpoints1.Add(he1.Origin.Pos.x.ToString(cult) + "," + he1.Origin.Pos.y.ToString(cult));
                        // Stops early when the next half-edge was already visited, so a cycle that
                        // never returns to the start cannot loop forever. The start itself is not
                        // in usedHEs1; the while test covers that case.
                        if (usedHEs1.Contains(he1.Next))
                        {
                            break;
                        }
                        }
                        // Z closes the outline back to the first vertex.
                        dpoints1.Add("Z");
                        path1.d = dpoints1.ToArray();
                        paths.Add(path1);
                }
            }
            
            
            else
            {
                foreach(Face f in arrangement.dcel.FaceList)
                {
                    if(f.OuterComponent != null)
                    {
                        //colored path output, for debug purposes
                        Xml_Path path1 = new Xml_Path();
                        path1.id = "pathf" + f.index;
                        // A random 24-bit value printed as six hex digits, e.g. 16746496 becomes
                        // #FF8800 and 255 becomes #0000FF.
                        int argb = r.Next(1 << 24);
                        string stylecolor = "#" + argb.ToString("X6");
                        path1.style = "fill:" + stylecolor + "; stroke:#000000;stroke-width:1px;stroke-linecap:butt;stroke-linejoin:miter;stroke-opacity:1;";
                        List<string> dpoints1 = new List<string>();
                        HalfEdge he1reset;
                        HalfEdge he1;
                        he1reset = he1 = f.OuterComponent;
                        dpoints1.Add("M");
                        dpoints1.Add(he1.Origin.Pos.x.ToString(cult) + "," + he1.Origin.Pos.y.ToString(cult));
                        while (he1.Next != he1reset)
                        {
                            he1 = he1.Next;
                            dpoints1.Add("L");
                            dpoints1.Add(he1.Origin.Pos.x.ToString(cult) + "," + he1.Origin.Pos.y.ToString(cult));
                            // Each vertex adds two entries, so this logs once a boundary passes
                            // about 2500 vertices.
                            if (dpoints1.Count > 5000)
                            {
                                ExceptionLogger.LogException(new Exception("boundary overflow"));
                            }
                        }

                        dpoints1.Add("Z");
                        path1.d = dpoints1.ToArray();
                        paths.Add(path1);
                    }
                }
            }

            // Every curve is written from its control points: the first after M, then L for fewer
            // than three points, Q for three and C otherwise, followed by the rest. Example: four
            // points give "M x0,y0 C x1,y1 x2,y2 x3,y3".
            for (int curveindex = 0; curveindex < curves.Count(); curveindex++)
            {
                Bezier item = curves[curveindex];
                Xml_Path path = new Xml_Path();
                path.id = "pathbez" + item.id;
                path.style = beziercsscolor;
                List<string> d = new List<string>();
                d.Add("M");
                d.Add(item.getControlPoint(0).x.ToString(cult) + "," + item.getControlPoint(0).y.ToString(cult));
                if(item.Number_of_control_points < 3)
                {
                    d.Add("L");
                }
                else
                {
                    d.Add(item.Number_of_control_points == 3 ? "Q" : "C");
                }
                
                for (int i = 1; i < item.Number_of_control_points; i++)
                {
                    d.Add(item.getControlPoint(i).x.ToString(cult) + "," + item.getControlPoint(i).y.ToString(cult));
                }
                path.d = d.ToArray();
                paths.Add(path);
            }
            
            if (mark)
            {
                // Marked curves are drawn again over the plain ones, at 2px in their marker color.
                // Here two points give L, three give Q, and any other count gives C.
                foreach( ValueTuple<Bezier,string> tuple in markers.markedbeziers)
                {
                    Xml_Path path = new Xml_Path();
                    Bezier item = tuple.Item1;
                    path.id = "pathbez" + item.id;
                    path.style = "fill:none; stroke:" + tuple.Item2 + ";stroke-width:2px;stroke-linecap:butt;stroke-linejoin:miter;stroke-opacity:1";
                    List<string> d = new List<string>();
                    d.Add("M");
                    d.Add(item.getControlPoint(0).x.ToString(cult) + "," + item.getControlPoint(0).y.ToString(cult));
                    if (item.Number_of_control_points == 3)
                    {
                        d.Add("Q");
                    }
                    else if(item.Number_of_control_points == 2)
                    {
                        d.Add("L");
                    }
                    else
                    {
                        d.Add("C");
                    }
                    
                    for (int i = 1; i < item.Number_of_control_points; i++)
                    {
                        d.Add(item.getControlPoint(i).x.ToString(cult) + "," + item.getControlPoint(i).y.ToString(cult));
                    }
                    path.d = d.ToArray();
                    paths.Add(path);
                }
                
                // A marked half-edge is drawn as a straight line from its origin to its target.
                foreach(ValueTuple<HalfEdge, string> tuple in markers.markedhalfedges)
                {
                    HalfEdge h = tuple.Item1;
                    Xml_Path path = new Xml_Path();
                    path.style = "fill:none; stroke:"+ tuple.Item2 + ";stroke-width:1px;stroke-linecap:butt;stroke-linejoin:miter;stroke-opacity:1;";
                    path.id = "path" + h.Name;
                    List<string> lcoords = new List<string>();
                    lcoords.Add("M");
                    lcoords.Add(h.Origin.Pos.x.ToString(cult) + "," + h.Origin.Pos.y.ToString(cult));
                    lcoords.Add("L");
                    lcoords.Add(h.Target.Pos.x.ToString(cult) + "," + h.Target.Pos.y.ToString(cult));
                    path.d = lcoords.ToArray();
                    paths.Add(path);
                }
                
                // Marked circles keep their own radius and are outlined only, not filled.
                foreach (ValueTuple<ValueTuple<Point, double>, string> tuple in markers.markedcircles)
                {
                    ValueTuple<Point, double> circle = tuple.Item1;
                    var color = tuple.Item2;
                    Xml_Circle ellipse = new Xml_Circle();
                    ellipse.x = circle.Item1.x;
                    ellipse.y = circle.Item1.y;
                    if (monoid == -1)
                    {
                        ellipse.id = "circle" + Program.nextId++;
                    }
                    else
                    {
                        
                        ellipse.id = "circle" + monoid;
                    }
                    ellipse.r = circle.Item2;
                    ellipse.style = "fill:none;stroke:" + color + ";stroke-width:1px;stroke-linecap:butt;stroke-linejoin:miter;stroke-opacity:1;";
                    circles.Add(ellipse);

                }
                
              
            }
            
            
            // Every collected element goes into the single layer. Paths keep the order faces,
            // curves, marked curves, half-edges, so later ones paint over earlier ones.
            output.gs[0].paths = paths.ToArray();
            output.gs[0].rects = rects.ToArray();
            output.gs[0].circles = circles.ToArray();
            output.gs[0].texts = texts.ToArray();
            
            // FileMode.Create replaces any existing file at filepath.
            using (FileStream fs = new FileStream(filepath, FileMode.Create))
            {
                serializer.Serialize(fs, output);
            }
        }

        /// <summary>
        /// Splits the path data into a flat list of command letters and number strings. Commas
        /// become spaces. The pattern then takes any single letter except E and e as a command, so
        /// exponents stay inside numbers, and takes numbers with optional sign, fraction and
        /// exponent. A sign or a second point starts a new number, so packed data splits correctly:
        /// "M10,20L30-5" gives M, 10, 20, L, 30, -5, and "1.5.5" gives 1.5 and .5.
        /// </summary>
        private static List<string> _HomogenizePath(Xml_Path p)
        {
            List<string> cmds = new List<string>();
            foreach (string str in p.d)
            {
                string spaced = str.Replace(',', ' ');
                var matches = Regex.Matches(spaced, @"([A-DF-Za-df-z])|([-+]?([0-9]+(\.[0-9]*)?|\.[0-9]+)([eE][-+]?[0-9]+)?)");
                foreach (var item in matches)
                {
                    cmds.Add(item.ToString());
                }
            }
            return cmds;
        }

        /// <summary>
        /// Replays the path's commands as curve pieces: a line becomes two points, a quadratic
        /// three, a cubic four, and an arc whatever GetControlPointsFromArc returns. Each piece
        /// goes to curveflusher.FlushCurve. Points stay in the path's own coordinates; the
        /// transform reaches a LoadArrangementCurveFlusher only through its transform field. Cubics
        /// from C, c, S and s are also appended to beziers.
        /// </summary>
        private static void _handlePath(Xml_Path p, Transform transform, ICurveFlusher curveflusher, List<Bezier> beziers)
        {
            // transform is the caller's copy. The path transform is appended to it, and for the
            // load flusher it replaces that flusher's own copy, which was made before this append.
            if (p.transform != null)
            {
                transform.Tail.subtransform = Transform.fromString(p.transform);
                //support inline transformations atleast atm :)
                if (curveflusher is LoadArrangementCurveFlusher)
                {
                    (curveflusher as LoadArrangementCurveFlusher).transform = transform;
                }
            }

            // lastpoint is the current point. Both points start at the origin, so a leading
            // relative m is measured from (0,0).
            Point lastpoint = new Point(0, 0, false);
            Point startingpoint = new Point(0, 0, true);
            // "null" means no command has been seen yet; number tokens before any letter hit that
            // case and are each logged and skipped.
            string lastcmd = "null";
            List<string> cmds = _HomogenizePath(p);

            for (int i = 0; i < cmds.Count; i++)
            {
                Point p1 = new Point(0, 0, true);
                //variable command should always come first
                string cmd = cmds[i];
                // A token with no letter is an implicit repeat of the last command, so i stays on
                // it as the first argument. A letter moves i forward to its first argument. Each
                // case reads further arguments with ++i, and the for-increment steps past the last
                // one.
                if (!Regex.Match(cmd, @"[A-Za-z]+").Success)
                {
                    cmd = lastcmd;
                }
                else
                {
                    i++;
                }

                // Checked before lastcmd is overwritten. chsmooth is true when S or s does not
                // follow a cubic, including right after a move, because a move leaves lastcmd as a
                // line command.
                bool chsmooth = false;
                if (cmd == "S" || cmd == "s")
                {
                    if (!(lastcmd == "S" || lastcmd == "s" || lastcmd == "C" || lastcmd == "c"))
                    {
                        chsmooth = true;
                    }
                }

                lastcmd = cmd;
                switch (cmd)
                {
                    
                    case "null":
                        ExceptionLogger.LogException(new Exception("Invalid SVG path"));
                        continue;
                    case "m":
                        // A relative move adds to the current point. Setting lastcmd to l turns
                        // further pairs into line-tos: "m 10 10 5 0" moves to (10,10), then draws
                        // to (15,10).
                        lastpoint = AddPoints(lastpoint, new Point(double.Parse(cmds[i], cult), double.Parse(cmds[++i], cult), false));
                        startingpoint = lastpoint;
                        lastcmd = "l";
                        continue;
                    case "M":
                        p1 = new Point(double.Parse(cmds[i], cult), double.Parse(cmds[++i], cult), false);
                        lastpoint = p1;
                        startingpoint = lastpoint;
                        // An absolute move likewise turns extra pairs into absolute line-tos.
                        lastcmd = "L";
                        continue;
                    case "h":
                        // Horizontal and vertical commands take one number and keep the other
                        // coordinate from the current point.
                        p1 = AddPoints(lastpoint, new Point(double.Parse(cmds[i], cult), 0, false));
                        List<Point> data1h = new List<Point>();
                        data1h.Add(lastpoint);
                        data1h.Add(p1);
                        lastpoint = p1;
                        curveflusher.FlushCurve(data1h);
                        continue;
                    case "H":
                        p1 = new Point(double.Parse(cmds[i], cult), lastpoint.y, false);
                        List<Point> data1H = new List<Point>();
                        data1H.Add(lastpoint);
                        data1H.Add(p1);
                        lastpoint = p1;
                        curveflusher.FlushCurve(data1H);
                        continue;
                    case "l":
                        p1 = AddPoints(lastpoint, new Point(double.Parse(cmds[i], cult), double.Parse(cmds[++i], cult), false));
                        List<Point> data1 = new List<Point>();
                        data1.Add(lastpoint);
                        data1.Add(p1);
                        lastpoint = p1;
                        curveflusher.FlushCurve(data1);
                        continue;
                    case "L":
                        p1 = new Point(double.Parse(cmds[i], cult), double.Parse(cmds[++i], cult), false);
                        List<Point> data = new List<Point>();
                        data.Add(lastpoint);
                        data.Add(p1);
                        lastpoint = p1;
                        curveflusher.FlushCurve(data);
                        continue;
                    case "v":
                        p1 = AddPoints(lastpoint, new Point(0, double.Parse(cmds[i], cult), false));
                        List<Point> data2 = new List<Point>();
                        data2.Add(lastpoint);
                        data2.Add(p1);
                        lastpoint = p1;
                        curveflusher.FlushCurve(data2);
                        continue;
                    case "V":
                        p1 = new Point(lastpoint.x, double.Parse(cmds[i], cult), false);
                        List<Point> list1 = new List<Point>();
                        list1.Add(lastpoint);
                        list1.Add(p1);
                        lastpoint = p1;
                        curveflusher.FlushCurve(list1);
                        continue;
                    case "Z":
                    case "z":
                        // Closing draws back to the start of the current subpath, but only when
                        // the gap exceeds 0.3 units in path coordinates. A smaller gap is dropped
                        // and the current point is left where it was.
                        p1 = startingpoint;
                        List<Point> list2 = new List<Point>();
                        list2.Add(lastpoint);
                        list2.Add(p1);
                        
                        if (PointDistance(list2[0], list2[1]) > 0.3)
                        {
                            lastpoint = p1;
                            curveflusher.FlushCurve(list2);
                        }
                       
                        // Z takes no argument, yet i was already moved past it. Stepping back lets
                        // the for-increment land on the next token instead of skipping it.
                        i--;
                        continue;
                    case "c":
                        List<Point> data3 = new List<Point>();

                        data3.Add(lastpoint);

                        // In a relative cubic, all three points are offsets from this segment's
                        // start, not from each other; start (10,10) with c 0,5 5,5 5,0 ends at
                        // (15,10).
                        data3.Add(AddPoints(lastpoint, new Point(double.Parse(cmds[i], cult), double.Parse(cmds[++i], cult), false)));
                        data3.Add(AddPoints(lastpoint, new Point(double.Parse(cmds[++i], cult), double.Parse(cmds[++i], cult), false)));
                        data3.Add(AddPoints(lastpoint, new Point(double.Parse(cmds[++i], cult), double.Parse(cmds[++i], cult), false)));


                        lastpoint = data3[3];
                        // Recorded so a following S or s can reflect its second control point.
                        beziers.Add(new Bezier(data3, null, 0, new Point(0, 0, true), new Point(0, 0, true), null, false));
                        curveflusher.FlushCurve(data3);
                        continue;
                    case "C":
                        List<Point> data4 = new List<Point>();
                        data4.Add(lastpoint);
                        data4.Add(new Point(double.Parse(cmds[i], cult), double.Parse(cmds[++i], cult), false));
                        data4.Add(new Point(double.Parse(cmds[++i], cult), double.Parse(cmds[++i], cult), false));
                        data4.Add(new Point(double.Parse(cmds[++i], cult), double.Parse(cmds[++i], cult), false));
                        lastpoint = data4[3];
                        beziers.Add(new Bezier(data4, null, 0, new Point(0, 0, true), new Point(0, 0, true), null, false));
                        curveflusher.FlushCurve(data4);
                        continue;
                    case "q":
                        List<Point> data6 = new List<Point>();
                        data6.Add(lastpoint);
                        // Quadratics are not added to beziers; an S right after one gets chsmooth
                        // and never reads that list.
                        data6.Add(AddPoints(lastpoint, new Point(double.Parse(cmds[i], cult), double.Parse(cmds[++i], cult), false)));
                        data6.Add(AddPoints(lastpoint, new Point(double.Parse(cmds[++i], cult), double.Parse(cmds[++i], cult), false)));
                        lastpoint = data6[2];
                        curveflusher.FlushCurve(data6);
                        continue;
                    case "Q":
                        List<Point> data5 = new List<Point>();
                        data5.Add(lastpoint);
                        data5.Add(new Point(double.Parse(cmds[i], cult), double.Parse(cmds[++i], cult), false));
                        data5.Add(new Point(double.Parse(cmds[++i], cult), double.Parse(cmds[++i], cult), false));
                        lastpoint = data5[2];
                        curveflusher.FlushCurve(data5);
                        continue;
                    case "a":
                        double radiusxa = double.Parse(cmds[i], cult);
                        double radiusya = double.Parse(cmds[++i], cult);
                        double anglea = double.Parse(cmds[++i], cult);
                        // Flags are parsed as integers, and only 1 counts as set. The endpoint is
                        // relative to the current point, while the radii and angle are not.
                        bool largearca = int.Parse(cmds[++i], cult) == 1;
                        bool sweepfa = int.Parse(cmds[++i], cult) == 1;
                        p1 = AddPoints(lastpoint, new Point(double.Parse(cmds[++i], cult), double.Parse(cmds[++i], cult), false));
                        List<Point> data8 = GetControlPointsFromArc(lastpoint, radiusxa, radiusya, anglea, largearca, sweepfa, p1);
                        lastpoint = p1;
                        curveflusher.FlushCurve(data8);
                        continue;
                    case "A":
                        double radiusx = double.Parse(cmds[i], cult);
                        double radiusy = double.Parse(cmds[++i], cult);
                        double angle = double.Parse(cmds[++i], cult);
                        bool largearc = int.Parse(cmds[++i], cult) == 1;
                        bool sweepf = int.Parse(cmds[++i], cult) == 1;
                        p1 = new Point(double.Parse(cmds[++i], cult), double.Parse(cmds[++i], cult), false);
                        List<Point> data7 = GetControlPointsFromArc(lastpoint, radiusx, radiusy, angle, largearc, sweepf, p1);
                        lastpoint = p1;
                        curveflusher.FlushCurve(data7);
                        continue;
                    case "s":
                        // without a cubic before it, the first handle is the current point
                        List<Point> pts = new List<Point>();
                        pts.Add(lastpoint);
                        // After a cubic, the first handle is MirrorPoint of the previous cubic's
                        // second control point around the current point. beziers is shared by
                        // every path in the load, so Last is the most recently recorded cubic.
                        Point mirrored = chsmooth ? lastpoint : MirrorPoint(beziers.Last().getControlPoint(2), lastpoint);
                        pts.Add(mirrored);
                        // Both given points are offsets from this segment's start point.
                        Point p50 = AddPoints(lastpoint, new Point(double.Parse(cmds[i], cult), double.Parse(cmds[++i], cult), false));
                        Point p51 = AddPoints(lastpoint, new Point(double.Parse(cmds[++i], cult), double.Parse(cmds[++i], cult), false));
                        lastpoint = p51;
                        pts.Add(p50);
                        pts.Add(p51);
                        beziers.Add(new Bezier(pts, null, 0, new Point(0, 0, true), new Point(0, 0, true), null, false));
                        curveflusher.FlushCurve(pts);
                        continue;
                    case "S":
                        List<Point> ptsS = new List<Point>();
                        ptsS.Add(lastpoint);
                        Point ms = chsmooth ? lastpoint : MirrorPoint(beziers.Last().getControlPoint(2), lastpoint);
                        ptsS.Add(ms);
                        Point p50S = new Point(double.Parse(cmds[i], cult), double.Parse(cmds[++i], cult), false);
                        Point p51S = new Point(double.Parse(cmds[++i], cult), double.Parse(cmds[++i], cult), false);
                        lastpoint = p51S;
                        ptsS.Add(p50S);
                        ptsS.Add(p51S);
                        beziers.Add(new Bezier(ptsS, null, 0, new Point(0, 0, true), new Point(0, 0, true), null, false));
                        curveflusher.FlushCurve(ptsS);
                        continue;
                    default:
                        // Unsupported commands, such as T, are logged. break leaves the switch
                        // with i on the first argument, so each of its argument tokens is then
                        // read as a repeat of this command and logged again.
                        ExceptionLogger.LogException(new NotImplementedException());
                        break;
                }

            }
        }
        
        /// <summary>
        /// Finds the frame depth-first. Within a group, a red-stroked rect wins over a red-stroked
        /// path, and both win over anything in child groups, which are searched in order. Returns
        /// the element with transform grown by every group transform on the way down and by the
        /// element's own transform, or (null, null) when no red stroke exists. The passed transform
        /// is mutated, so each child search gets a copy.
        /// </summary>
        private static ValueTuple<Xml_Rect, Transform>  findBoundingRect(Xml_G g, Transform transform)
        {
            if (g.transform != null)
            {
                transform.Tail.subtransform = Transform.fromString(g.transform);
            }
            
            if(g.rects != null)
            {
                foreach(Xml_Rect r in g.rects)
                {
                    // Rects and paths with no style are never taken as the frame.
                    if (r.style == null)
                    {
                        continue;
                    }
                    Color stroke = ParseCssColor(GetPropertyFromStyle(r.style, "stroke"));
                    // Colors are compared by ARGB value, so "red", "#ff0000" and "rgb(255,0,0)"
                    // all match.
                    if (stroke.ToArgb().Equals(Color.Red.ToArgb()))
                    {
                        if (r.transform != null)
                        {
                            transform.Tail.subtransform = Transform.fromString(r.transform);
                        }
                        return (r, transform);
                    }
                }
            }

            if (g.paths != null)
            {
                foreach (Xml_Path p in g.paths)
                {
                    if (p.style == null)
                    {
                        continue;
                    }
                    Color stroke = ParseCssColor(GetPropertyFromStyle(p.style, "stroke"));
                    if (stroke.ToArgb().Equals(Color.Red.ToArgb()))
                    {
                        if (p.transform != null)
                        {
                            transform.Tail.subtransform = Transform.fromString(p.transform);
                        }

                        // A path frame is reduced to the box around its control points, computed
                        // without any transform; its transform goes into the returned chain
                        // instead.
                        return (_XmlRectFromPath(p), transform);
                    }
                }
            }

            if (g.gs != null)
            {
                foreach (Xml_G inner in g.gs)
                {
                    var found = findBoundingRect(inner, transform.Copy());
                    // A failed child search returns (null, null); any other result stops the
                    // search.
                    if(!found.Equals((null, null)))
                    {
                        return found;
                    }
                    
                }
            }
            
            //return something to know that there is nothing
            return (null,null);
        }

        /// <summary>
        /// Builds a rect by replaying the path through a NaiveCurveFlusher, with the identity
        /// transform and a fresh curve list, then taking min and max over the control points of the
        /// curves in bezlist. Control points bound their curves, so the box contains the outline.
        /// For "M0,0 H10 V5 H0 Z", with one curve per flushed piece, it is x 0, y 0, width 10,
        /// height 5. If no curves result, the list is empty and Max throws.
        /// </summary>
        private static Xml_Rect _XmlRectFromPath(Xml_Path p)
        {
            NaiveCurveFlusher curveFlusher = new NaiveCurveFlusher();
            _handlePath(p, Transform.Identity, curveFlusher, new List<Bezier>());
            List<Point> pointlist = new List<Point>();
            foreach(Bezier b in curveFlusher.bezlist)
            {
                pointlist.AddRange(b.copyControlPoints());
            }

            foreach(Point poin in pointlist)
            {
                // Each collected point is also printed to the console.
                System.Console.WriteLine(poin.x + "  " + poin.y);
            }
            
            double xmax = pointlist.Max(poin => poin.x);
            double xmin = pointlist.Min(poin => poin.x);
            double ymax = pointlist.Max(poin => poin.y);
            double ymin = pointlist.Min(poin => poin.y);

            return new Xml_Rect { x = xmin, y = ymin, width = xmax - xmin, height = ymax - ymin, id = "rect0"};
        }

        /// <summary>
        /// Splits on both ':' and ';' so names and values alternate, then returns the trimmed token
        /// after the first token equal to property. Example: "fill:none; stroke:#ff0000" splits
        /// into fill, none, stroke, #ff0000 and gives "#ff0000" for stroke. Matching is exact after
        /// trimming, so "stroke-width" is never taken for "stroke".
        /// </summary>
        private static string GetPropertyFromStyle(string style, string property)
        {
            string[] splitted = style.Split(new char[] { ':', ';' });
            for(int pn = 0; pn < splitted.Count(); pn++)
            {
                if (splitted[pn].Trim() == property)
                {
                    return splitted[pn + 1].Trim();
                    
                }
            }

            return "none"; // an unset stroke or fill is none
        }



        /// <summary>
        /// Accepts four forms, tried in this order: a bare color name, rgb() with three decimal
        /// numbers, a six-digit hex code, and rgb() with three percentages. Anything else,
        /// including spaces inside rgb() or a three-digit hex code, throws. Only the name pattern
        /// is anchored, so the others may match inside a longer string.
        /// </summary>
        public static Color ParseCssColor(string css)
        {
            string textpattern = @"^[A-Za-z]+$";
            string rgbdecimal = @"rgb\([0-9]{1,3}\,[0-9]{1,3}\,[0-9]{1,3}\)";
            string hex = @"#[0-9a-fA-F]{6}";
            string rgbpercent = @"rgb\([0-9]{1,3}%\,[0-9]{1,3}%\,[0-9]{1,3}%\)";
            string numberpattern = @"([0-9]{1,3})";
            var matchtextcolor = Regex.Match(css, textpattern);
            var matchrgbcolor = Regex.Match(css, rgbdecimal);
            var matchhexcolor = Regex.Match(css, hex);
            var matchrgbpercentcolor = Regex.Match(css, rgbpercent);

            if (matchtextcolor.Success) // ^[A-Za-z]+$
            {
                // Any all-letter string, including the "none" returned for a missing property,
                // goes to Color.FromName.
                return Color.FromName(css);
            }
            else if (matchrgbcolor.Success)
            {
                // The digit pattern picks the channel values out of the text: rgb(255,0,0) gives
                // 255, 0, 0. A value such as 300 passes the pattern, but Color.FromArgb rejects
                // channels above 255.
                MatchCollection mc = Regex.Matches(css, numberpattern);
                if (mc.Count != 3)
                {
                    throw new Exception("Error during color parsing, are the input colors correctly formatted?");
                }
                return Color.FromArgb(int.Parse(mc[0].Value), int.Parse(mc[1].Value), int.Parse(mc[2].Value));
            }
            else if (matchhexcolor.Success)
            {
                return ColorTranslator.FromHtml(css);
            }
            else if (matchrgbpercentcolor.Success)
            {
                MatchCollection mp = Regex.Matches(css, numberpattern);
                if (mp.Count != 3)
                {
                    throw new Exception("Error during color parsing, are the input colors correctly formatted?");
                }
                // Percentages are scaled by 2.55 and rounded up, so 50% becomes 128. This branch
                // parses with Program.cult rather than cult.
                int rfl = (int)Math.Ceiling(double.Parse(mp[0].Value, Program.cult) * 2.55);
                int gfl = (int)Math.Ceiling(double.Parse(mp[1].Value, Program.cult) * 2.55);
                int bfl = (int)Math.Ceiling(double.Parse(mp[2].Value, Program.cult) * 2.55);
                return Color.FromArgb(rfl, gfl, bfl);
            }

            throw new Exception("Color format not supported");
        }
       
    }


}
