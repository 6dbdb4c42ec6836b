/*
 * Writes an arrangement, its DCEL and its curves to an XML file and rebuilds them from such a
 * file, using the XML_ classes below as serializable copies. Every link between half-edges,
 * vertices, faces, curves and supercurves is saved as the target's Name and resolved on load
 * through name-keyed dictionaries. Loading runs in phases: first every object is created, then all
 * links are wired, then the DCEL and a new arrangement are assembled from them. Both methods share
 * the static SVGhandler.WIDTH and HEIGHT, and loading also sets Program.nextId above every loaded
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;

namespace CurvedNonogramsGenerator
{
    class XMLHandler
    {
        public static CultureInfo cult = CultureInfo.CreateSpecificCulture("en-GB");

        /// <summary>Saves the whole arrangement in a xml that can be loaded by this program.</summary>
        public static void SaveFullArrangement(string path, BezierArrangement arrangement)
        {
            // The serializer handles only the XML_ mirror types, so the live objects are copied
            // into them first.
            XmlSerializer ser = new XmlSerializer(typeof(XML_BezierArrangement));

            XML_BezierArrangement xmlarrangement = new XML_BezierArrangement();
            // Canvas size is taken from the static SVGhandler values so Load can restore them.
            xmlarrangement.width = SVGhandler.WIDTH;
            xmlarrangement.height = SVGhandler.HEIGHT;

            var xml_halfs = new List<XML_HalfEdge>();
            // Keyed by boundary name so a boundary shared by many half-edges is written only once.
            var xml_bounds = new Dictionary<string, XML_Boundary>();
            var xml_verts = new List<XML_Vertex>();
            var xml_faces = new List<XML_Face>();
            var xml_curves = new List<XML_Bezier>();
            var xml_supers = new List<XML_SuperCurve>();

            var xml_ECEpts = new List<XML_Point>();
            var xml_colorpts = new List<XML_Point>();
            var xml_uresECE = new List<XML_AttrEleTuple<string, XML_Point>>();
            var xml_brokenscs = new List<string>();

            foreach (var half in arrangement.dcel.getHalfEdges())
            {
                XML_HalfEdge h = new XML_HalfEdge();
                h.bezieraligned = half.Attributes.bezierAligned;
                // The boundary is named after its first half-edge, so every half-edge whose
                // Boundary list starts with the same edge refers to one entry; an empty Boundary
                // list throws here.
                h.boundary = "bound" + half.Attributes.Boundary[0].Name;
                if(!xml_bounds.ContainsKey(h.boundary)) //serializes boundaries in a xml sub-element of its own
                {
                    var bound = new XML_Boundary();
                    var names = new List<string>();
                    foreach(var e in half.Attributes.Boundary)
                    {
                        names.Add(e.Name);
                    }
                    bound.halfedges = names.ToArray();
                    bound.name = h.boundary;
                    xml_bounds.Add(bound.name, bound);
                }
                h.boundarytype = (int)half.Attributes.boundaryType;
                // A missing curve is written as the literal string "null", which Load tests for
                // before looking the name up.
                if (half.Attributes.CorrespondingBezier != null)
                    h.correspondingbezier = half.Attributes.CorrespondingBezier.Name;
                else
                    h.correspondingbezier = "null";
                h.directionpoint = new XML_Point();
                h.directionpoint.x = half.Attributes.directionpoint.x;
                h.directionpoint.y = half.Attributes.directionpoint.y;
                // IncedentFace, Next, Origin, Prev and Twin must all be set, since each is
                // dereferenced for its Name.
                h.incedentface = half.IncedentFace.Name;
                h.name = half.Name;
                h.next = half.Next.Name;
                h.origin = half.Origin.Name;
                h.prev = half.Prev.Name;
                h.twin = half.Twin.Name;
                // Enums are stored as their int values and cast back in Load, so saved files
                // depend on those numeric values staying the same.
                h.colorinfo = (int)half.Attributes.ColorInformation;
                xml_halfs.Add(h);
            }
            foreach (var vert in arrangement.dcel.vertices.Values)
            {
                XML_Vertex v = new XML_Vertex();
                // Every vertex needs an IncedentEdge; a null one throws here.
                v.incedentedge = vert.IncedentEdge.Name;
                v.index = vert.index;
                v.pos = new XML_Point();
                v.pos.x = vert.Pos.x;
                v.pos.y = vert.Pos.y;
                v.name = vert.Name;
                xml_verts.Add(v);
            }
            foreach (var face in arrangement.dcel.FaceList)
            {
                XML_Face f = new XML_Face();
                f.index = face.index;
                var innern = new List<string>();
                foreach(var e in face.InnerComponents)
                {
                    innern.Add(e.Name);
                }
                f.innercomponents = innern.ToArray();
                f.name = face.Name;
                // A face without an outer component gets the same "null" marker as a missing
                // curve.
                if (face.OuterComponent != null)
                    f.outerComponent = face.OuterComponent.Name;
                else
                    f.outerComponent = "null";
                xml_faces.Add(f);
            }
            foreach(var curve in arrangement.curves)
            {
                var xmlcrv = new XML_Bezier();
                var cp = new List<XML_Point>();
                // Control points are saved without their nullpoint flag; Load rebuilds them with
                // false.
                foreach(var pt in curve.copyControlPoints())
                {
                    var conv = new XML_Point();
                    conv.x = pt.x;
                    conv.y = pt.y;
                    cp.Add(conv);
                }
                xmlcrv.controlpoints = cp.ToArray();
                var halfs = new List<string>();
                foreach(var e in curve.halfedges)
                {
                    halfs.Add(e.Name);
                }
                xmlcrv.halfedges = halfs.ToArray();
                xmlcrv.id = curve.id;
                // Unlike control points, the G1 vectors keep their nullpoint flag through
                // fromPoint.
                xmlcrv.G1vec1 = XML_Point.fromPoint(curve.G1Vector1);
                xmlcrv.G1vec2 = XML_Point.fromPoint(curve.G1Vector2);
                xmlcrv.name = curve.Name;
                // Each curve must belong to a PolyBezier; Load looks this name up among the
                // supercurves and throws if it is absent.
                xmlcrv.supercurve = curve.PolyBezier.Name;
                xmlcrv.polyselfisectexcept = curve.polyselfisectexcepted;
                xml_curves.Add(xmlcrv);
            }
            foreach(var sup in arrangement.polybeziers)
            {
                var xmlsup = new XML_SuperCurve();
                var curves = new List<string>();
                foreach(var e in sup.getCurves())
                {
                    curves.Add(e.Name);
                }
                xmlsup.curves = curves.ToArray();
                xmlsup.id = sup.id;
                xmlsup.name = sup.Name;
                xml_supers.Add(xmlsup);
            }

            foreach (var ece in arrangement.ECEpoints)
            {
                var p = new XML_Point();
                p.x = ece.x;
                p.y = ece.y;
                xml_ECEpts.Add(p);
            }
            foreach (var c in arrangement.colorpoints)
            {
                var p = new XML_Point();
                p.x = c.x;
                p.y = c.y;
                xml_colorpts.Add(p);
            }
            foreach (var tuple in arrangement.unresolvedECEs)
            {
                var xml = new XML_AttrEleTuple<string, XML_Point>();
                xml.Item1 = tuple.Item1;
                var pt = new XML_Point();
                pt.x = tuple.Item2.x;
                pt.y = tuple.Item2.y;
                xml.Item2 = pt;
                xml_uresECE.Add(xml);
            }
            foreach (var brksc in arrangement.brokenscs)
            {
                xml_brokenscs.Add(brksc);
            }

            xmlarrangement.boundaries = xml_bounds.Values.ToArray();

            // The DCEL's rectangle object is stored as is, with its half-edges given as names in
            // halfs so Load can resolve them.
            xmlarrangement.boundingrect = arrangement.dcel.boundingrect;
            var brelements = new List<string>();
            foreach(var e in arrangement.dcel.boundingrect.halfedges)
            {
                brelements.Add(e.Name);
            }
            xmlarrangement.boundingrect.halfs = brelements.ToArray();
            xmlarrangement.faces = xml_faces.ToArray();
            xmlarrangement.halfedges = xml_halfs.ToArray();
            xmlarrangement.vertices = xml_verts.ToArray();
            xmlarrangement.curves = xml_curves.ToArray();
            xmlarrangement.brokenscs = xml_brokenscs.ToArray();
            xmlarrangement.colorpoints = xml_colorpts.ToArray();
            // Curves in optimcurves and the Bezier intersection vertices are stored by name only;
            // Load finds them among the saved curves and vertices.
            var copt = new List<string>();
            foreach(var o in arrangement.optimcurves)
            {
                copt.Add(o.Name);
            }
            xmlarrangement.optimcurves = copt.ToArray();
            xmlarrangement.supercurves = xml_supers.ToArray();
            var bezints = new List<string>();
            foreach (var v in arrangement.BezierIntersections)
            {
                bezints.Add(v.Name);
            }
            xmlarrangement.bezierintersections = bezints.ToArray();
            xmlarrangement.ECEpoints = xml_ECEpts.ToArray();
            xmlarrangement.unresolvedECEs = xml_uresECE.ToArray();

            // FileMode.Create overwrites any existing file at path.
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                ser.Serialize(fs, xmlarrangement);
            }
        }

        /// <summary>Loads the arrangement from previously saved xml-file.</summary>
        public static BezierArrangement LoadFullArrangement(string path)
        {
            // Highest id or index seen across vertices, faces, supercurves and curves; half-edges
            // carry none and are not counted.
            int largestId = 0;
            //load file
            XmlSerializer ser = new XmlSerializer(typeof(XML_BezierArrangement));
            FileStream fs;
            // Only opening the file is guarded: any failure there prints a message and returns
            // null, so callers must handle null, while malformed XML throws from Deserialize.
            try
            {
                fs = new FileStream(path, FileMode.Open);
            } catch (Exception)
            {
                Console.WriteLine("file could not be opened, is the filename correct?");
                return null;
            }
            // The reader rejects any DTD and resolves no external resources.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            XML_BezierArrangement xmlarrangement;
            using (fs)
            {
                xmlarrangement = (XML_BezierArrangement)ser.Deserialize(XmlReader.Create(fs, settings));
            }

            // Overwrites the global canvas size with the saved strings before anything else is
            // rebuilt.
            SVGhandler.WIDTH = xmlarrangement.width;
            SVGhandler.HEIGHT = xmlarrangement.height;

            // Name-keyed lookups used to turn the saved names back into object references.
            var vertices = new Dictionary<string, Vertex>();
            var halfs = new Dictionary<string, HalfEdge>();
            var faces = new Dictionary<string, Face>();
            var curves = new Dictionary<string, Bezier>();
            var supercurves = new Dictionary<string, PolyBezier>();
            var bounds = new Dictionary<string, List<HalfEdge>>();

            // First pass creates bare objects so later passes can link to any of them regardless
            // of their order in the file.
            foreach(var xmlvert in xmlarrangement.vertices) //initialise vertices
            {
                // Vertex positions are always rebuilt with nullpoint false.
                var pt = new Point(xmlvert.pos.x, xmlvert.pos.y, false);
                if (xmlvert.index > largestId)
                    largestId = xmlvert.index;
                vertices.Add(xmlvert.name, new Vertex(pt, xmlvert.index));
            }
            foreach (var xmlhalf in xmlarrangement.halfedges) //initialise halfs
            {
                halfs.Add(xmlhalf.name, new HalfEdge());
            }
            foreach (var xmlface in xmlarrangement.faces) //initialise faces
            {
                if (xmlface.index > largestId)
                    largestId = xmlface.index;
                faces.Add(xmlface.name, new Face(xmlface.index));
            }
            // Supercurves must exist before curves, because each Bezier is constructed with its
            // PolyBezier.
            foreach (var xmlsuper in xmlarrangement.supercurves) //initialise supercurves
            {
                if (xmlsuper.id > largestId)
                    largestId = xmlsuper.id;
                supercurves.Add(xmlsuper.name, new PolyBezier(xmlsuper.id));
            }
            foreach (var xmlcrv in xmlarrangement.curves) //initialise curves
            {
                if (xmlcrv.id > largestId)
                    largestId = xmlcrv.id;

                var pts = new List<Point>();
                foreach(var pt in xmlcrv.controlpoints)
                {
                    pts.Add(new Point(pt.x, pt.y, false));
                }
                var p1 = new Point(xmlcrv.G1vec1.x, xmlcrv.G1vec1.y, xmlcrv.G1vec1.nullpoint);
                var p2 = new Point(xmlcrv.G1vec2.x, xmlcrv.G1vec2.y, xmlcrv.G1vec2.nullpoint);
                // A curve whose supercurve name is not among the saved supercurves throws
                // KeyNotFoundException here.
                curves.Add(xmlcrv.name, new Bezier(pts, supercurves[xmlcrv.supercurve], xmlcrv.id, p1, p2, null, false));
            }
            // Boundaries are resolved after all half-edges exist; one list object is shared by
            // every half-edge naming that boundary.
            foreach (var xmlbound in xmlarrangement.boundaries)
            {
                var bound = new List<HalfEdge>();
                foreach(var e in xmlbound.halfedges)
                {
                    bound.Add(halfs[e]);
                }
                bounds.Add(xmlbound.name, bound); //save in a name to halfedge-polygon association
            }
            // Second pass wires the links saved as names; any name not found throws, except where
            // checked below.
            foreach (var xmlvert in xmlarrangement.vertices) //inside this to insert references of other objects
            {
                vertices[xmlvert.name].IncedentEdge = (halfs[xmlvert.incedentedge]);
            }
            foreach (var xmlhalf in xmlarrangement.halfedges) //inside this to insert references of other objects
            {
                var half = halfs[xmlhalf.name];
                half.Twin = halfs[xmlhalf.twin];
                half.Prev = halfs[xmlhalf.prev];
                half.Next = halfs[xmlhalf.next];
                half.Origin = vertices[xmlhalf.origin];
                half.IncedentFace = faces[xmlhalf.incedentface];
                half.Attributes.bezierAligned = xmlhalf.bezieraligned;
                half.Attributes.boundaryType = (HalfEdgeAttributes.BoundaryType)xmlhalf.boundarytype;
                // The "null" marker from Save leaves CorrespondingBezier unset.
                if (xmlhalf.correspondingbezier != "null")
                    half.Attributes.CorrespondingBezier = curves[xmlhalf.correspondingbezier];
                half.Attributes.Boundary = bounds[xmlhalf.boundary];
                half.Attributes.directionpoint = new Point(xmlhalf.directionpoint.x, xmlhalf.directionpoint.y, false);
                half.Attributes.ColorInformation = (HalfEdgeAttributes.ColorInfo)xmlhalf.colorinfo;
                //boundary is done in the boundary-paragraph further above
            }
            foreach (var xmlface in xmlarrangement.faces) //inside this to insert references of other objects
            {
                var face = faces[xmlface.name];
                if(xmlface.outerComponent != "null")
                    face.OuterComponent = (halfs[xmlface.outerComponent]);
                foreach (var e in xmlface.innercomponents)
                {
                    // Unknown inner-component names are skipped rather than thrown on.
                    if (halfs.ContainsKey(e)) //safety
                        face.AddInnerComponent(halfs[e]);
                }
            }
            foreach (var xmlcrv in xmlarrangement.curves) //inside this to insert references of other objects
            {
                var crv = curves[xmlcrv.name];
                foreach(var e in xmlcrv.halfedges)
                {
                    // Half-edges are appended in saved order, which Save took from
                    // curve.halfedges.
                    crv.halfedges.Add(halfs[e]);
                }
                crv.polyselfisectexcepted = xmlcrv.polyselfisectexcept;
            }
            foreach (var xmlsupcurve in xmlarrangement.supercurves) //inside this to insert references of other objects
            {
                var super = supercurves[xmlsupcurve.name];
                foreach (var e in xmlsupcurve.curves)
                {
                    // Curves are added in saved order, which Save took from getCurves.
                    super.AddCurve(curves[e]);
                }
            }

            //dcel creation
            var rect = new Xml_Rect();
            // A new rectangle is built from the saved fields, and its half-edges are resolved from
            // their names.
            rect.id = xmlarrangement.boundingrect.id;
            rect.x = xmlarrangement.boundingrect.x;
            rect.y = xmlarrangement.boundingrect.y;
            rect.width = xmlarrangement.boundingrect.width;
            rect.height = xmlarrangement.boundingrect.height;
            rect.style = xmlarrangement.boundingrect.style;
            foreach (var e in xmlarrangement.boundingrect.halfs)
                rect.halfedges.Add(halfs[e]);

            // The arrangement passed to the DCEL constructor is replaced by the one returned,
            // through dcel.arry below.
            var dcel = new DCEL(new BezierArrangement());
            dcel.boundingrect = rect;
            // The unbounded face must be named f0; if no face has that name this throws.
            dcel.unboundedface = faces["f0"];
            // Vertices are keyed by position; Dictionary.Add throws if two positions compare equal
            // under Point's equality.
            var dict = new Dictionary<Point, Vertex>();
            foreach (var v in vertices.Values)
                dict.Add(v.Pos, v);
            dcel.vertices = dict;
            dcel.setHalfEdges(halfs.Values.ToList());
            dcel.FaceList = faces.Values.ToList();

            var arry = new BezierArrangement();
            dcel.arry = arry;

            // XmlSerializer leaves an array field null when none of its elements are present, so
            // these optional sections are guarded.
            if(xmlarrangement.unresolvedECEs != null)
                foreach(var xml_tuple in xmlarrangement.unresolvedECEs)
                {
                    arry.unresolvedECEs.Add((xml_tuple.Item1, new Point(xml_tuple.Item2.x, xml_tuple.Item2.y, false)));
                }
            arry.dcel = dcel;
            var pts1 = new List<Point>();
            if(xmlarrangement.ECEpoints != null)
                foreach(var pt in xmlarrangement.ECEpoints)
                {
                    pts1.Add(new Point(pt.x, pt.y, false));
                }
            arry.ECEpoints = pts1;
            var pts2 = new List<Point>();
            if (xmlarrangement.colorpoints != null)
                foreach(var pt in xmlarrangement.colorpoints)
                {
                    pts2.Add(new Point(pt.x, pt.y, false));
                }
            arry.colorpoints = pts2;
            arry.curves = curves.Values.ToList();
            arry.polybeziers = supercurves.Values.ToList();

            // Skips the intersection list when it is empty or its first entry is an empty name.
            if (xmlarrangement.bezierintersections.Count() > 0 && xmlarrangement.bezierintersections[0] != "")
                foreach (var vs in xmlarrangement.bezierintersections)
                {
                    arry.BezierIntersections.Add(vertices[vs]);
                }
            foreach (var c in xmlarrangement.optimcurves)
            {
                // Empty names are skipped; any other name must match a saved curve.
                if(c != "")
                    arry.optimcurves.Add(curves[c]);
            }
            if(xmlarrangement.brokenscs != null)
                foreach(var brk in xmlarrangement.brokenscs)
                {
                    arry.brokenscs.Add(brk);
                }

            // New objects get ids after every loaded one; for example, largest ids of 12 among
            // vertices and 40 among curves give nextId 41.
            Program.nextId = largestId + 1;
            Console.WriteLine("Finished Loading");
            return arry;
        }
    }

    /// <summary>
    /// Root of the saved file: arrays marked XmlElement become repeated child elements, while
    /// string arrays marked XmlAttribute are written as one whitespace-separated attribute, so
    /// names in them must not contain spaces.
    /// </summary>
    [XmlRoot("bezierarrangement")]
    public class XML_BezierArrangement
    {
        /// <summary>
        /// Kept as strings and copied straight to and from SVGhandler.
        /// </summary>
        [XmlAttribute("width")] public string width;
        [XmlAttribute("height")] public string height;

        [XmlElement("halfedge")] public XML_HalfEdge[] halfedges;
        [XmlElement("boundary")] public XML_Boundary[] boundaries;
        [XmlElement("vertex")] public XML_Vertex[] vertices;
        [XmlElement("face")] public XML_Face[] faces;
        [XmlElement("boundingrect")] public Xml_Rect boundingrect;
        [XmlElement("curve")] public XML_Bezier[] curves;
        [XmlAttribute("optimcurves")] public string[] optimcurves;
        [XmlElement("supercurve")] public XML_SuperCurve[] supercurves;
        [XmlAttribute("bezierintersections")] public string[] bezierintersections;
        [XmlElement("ECEpoint")] public XML_Point[] ECEpoints;
        [XmlElement("colorpoint")] public XML_Point[] colorpoints;
        [XmlElement("unresolvedECE")] public XML_AttrEleTuple<string, XML_Point>[] unresolvedECEs;
        [XmlElement("brokensc")] public string[] brokenscs;
    }
    /// <summary>
    /// Copy of a half-edge in which every link is the Name of another saved object.
    /// </summary>
    public class XML_HalfEdge
    {
        [XmlAttribute("origin")] public string origin;
        [XmlAttribute("twin")] public string twin;
        [XmlAttribute("incedentface")] public string incedentface;
        [XmlAttribute("next")] public string next;
        [XmlAttribute("prev")] public string prev;
        [XmlAttribute("name")] public string name;
        [XmlAttribute("boundary")] public string boundary;
        /// <summary>
        /// Int value of HalfEdgeAttributes.BoundaryType.
        /// </summary>
        [XmlAttribute("boundarytype")] public int boundarytype;
        /// <summary>
        /// Curve name, or "null" when the half-edge has no curve.
        /// </summary>
        [XmlAttribute("correspondingbezier")] public string correspondingbezier;
        [XmlAttribute("bezieraligned")] public bool bezieraligned;
        [XmlElement("directionpoint")] public XML_Point directionpoint;
        /// <summary>
        /// Int value of HalfEdgeAttributes.ColorInfo.
        /// </summary>
        [XmlAttribute("colorinfo")] public int colorinfo;
    }
    public class XML_Boundary
    {
        [XmlAttribute("name")] public string name;
        [XmlAttribute("halfedges")] public string[] halfedges;
    }
    public class XML_Vertex
    {
        [XmlElement("pos")] public XML_Point pos;
        [XmlAttribute("incedentedge")] public string incedentedge;
        [XmlAttribute("index")] public int index;
        [XmlAttribute("name")] public string name;
    }
    public class XML_Face
    {
        /// <summary>
        /// Face name of the outer component's half-edge, or "null" when the face has none.
        /// </summary>
        [XmlAttribute("outercomponent")] public string outerComponent;
        [XmlAttribute("innercomponents")] public string[] innercomponents;
        [XmlAttribute("index")] public int index;
        [XmlAttribute("name")] public string name;
    }
    public class XML_Bezier
    {
        [XmlElement("controlpoint")] public XML_Point[] controlpoints;
        [XmlAttribute("supercurve")] public string supercurve;
        [XmlAttribute("halfedge")] public string[] halfedges;
        [XmlAttribute("id")] public int id;
        [XmlElement("G1vec1")] public XML_Point G1vec1;
        [XmlElement("G1vec2")] public XML_Point G1vec2;
        [XmlAttribute("name")] public string name;
        [XmlAttribute("polyselfisectexcept")] public bool polyselfisectexcept;
    }
    /// <summary>
    /// nullpoint is set only through fromPoint; points copied field by field keep its default
    /// false.
    /// </summary>
    public class XML_Point
    {
        [XmlAttribute("x")] public double x;
        [XmlAttribute("y")] public double y;
        [XmlAttribute("nullpoint")] public bool nullpoint;
        public static XML_Point fromPoint(Point pt)
        {
            var pt_ = new XML_Point();
            pt_.x = pt.x;
            pt_.y = pt.y;
            pt_.nullpoint = pt.nullpoint;
            return pt_;
        }
    }
    public class XML_SuperCurve
    {
        [XmlAttribute("id")] public int id;
        [XmlAttribute("curve")] public string[] curves;
        [XmlAttribute("name")] public string name;
    }
    /// <summary>
    /// Item1 becomes an attribute, so T must be a type XmlSerializer can write as one; Item2
    /// becomes a child element.
    /// </summary>
    public class XML_AttrEleTuple<T, U>
    {
        [XmlAttribute("Item1")] public T Item1;
        [XmlElement("Item2")] public U Item2;
    }
}
