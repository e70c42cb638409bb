/*
 * Parses a SWMM input file into domain objects for nodes, links, cross sections, transects,
 * catchment outlines, curves and special nodes. It also keeps option values and the raw pattern,
 * time-series and inflow lines. The constructor reads the whole file into one string and then runs
 * one reader per section; each reader cuts its section out with a bracket-keyword regex, drops
 * comment lines and splits the rest with the shared helpers. Call order matters, because later
 * readers look up nodes, pipes and curves that earlier ones stored, and link geometry is built
 * last. Any load failure surfaces as a single InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using CalviNor.HydraulicStructures.Domain;
using CalviNor.HydraulicStructures.Domain.StormWater;
using CalviNor.Shared.Business;
using CalviNor.Shared.Domain;
using DotSpatial.Projections;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;

using CrossSection = CalviNor.HydraulicStructures.Domain.StormWater.CrossSection;
namespace CalviNor.Models.Swmm.Utils
{
    /// <summary>
    /// An instance is fully loaded once its constructor returns. The list properties expose the
    /// collections that the readers fill, and the public helpers below re-scan text without
    /// changing those lists.
    /// </summary>
    public class SwmmDataFileReader
    {
        /// <summary>
        /// Points read from the COORDINATES section. Every reader that needs a node looks it up
        /// here by name, so this list must be filled before any of them runs.
        /// </summary>
        private IList<Node> _nodes;
        private IList<Pipe> _pipes;
        /// <summary>
        /// One named point per VERTICES entry, named after the link it bends; a link name repeats
        /// once for each of its bend points.
        /// </summary>
        private IList<NamedGeometry> _vertices;
        private IList<Catchment> _catchments;
        private IList<Junction> _junctions;
        private IList<OutFall> _outFalls;
        private IList<StromWaterDataCurve> _dataCurves;
        private IList<StorageUnit> _storageUnits;
        private IList<Divider> _divider;
        private IList<Pump> _pumps;
        private IList<Weir> _weir;
        private IList<Outlet> _outlets;
        private IList<Orifice> _orifices;
        private IList<string> _pollutants;
        /// <summary>
        /// Link name mapped to its bend points in file order. It is filled from the VERTICES
        /// section and read when link line strings are built.
        /// </summary>
        private Dictionary<string, IList<Coordinate>> _linkCoordinates;
        private IList<string> _titleLines;
        private IList<CrossSection> _crossSections;
        private IList<Transect> _transects;
        private IList<string> _patternLines;
        private IList<string> _timeSeriesLines;
        private IList<string> _inflowLines;
        /// <summary>
        /// The whole decoded file. Every section reader searches this same string afresh, so no
        /// reader depends on another having consumed text.
        /// </summary>
        private string _fileText;

        public IList<Node> Nodes
        {
            get { return _nodes; }
        }

        public IList<Pipe> Pipes
        {
            get { return _pipes; }
        }

        public IList<NamedGeometry> Vertices
        {
            get { return _vertices; }
        }

        public IList<Catchment> Catchments
        {
            get { return _catchments; }
        }

        public IList<Junction> Junctions
        {
            get { return _junctions; }
        }

        public IList<OutFall> OutFalls
        {
            get { return _outFalls; }
        }

        public IList<StorageUnit> StorageUnits
        {
            get { return _storageUnits; }
        }

        public IList<Divider> Dividers
        {
            get { return _divider; }
        }

        public IList<Pump> Pumps
        {
            get { return _pumps; }
        }

        public IList<Weir> Weirs
        {
            get { return _weir; }
        }

        public IList<Outlet> Outlets
        {
            get { return _outlets; }
        }

        public IList<Orifice> Orifices
        {
            get { return _orifices; }
        }


        public IList<string> Pollutants
        {
            get { return _pollutants; }
        }

        public IList<CrossSection> CrossSections
        {
            get { return _crossSections; }
        }

        public IList<Transect> Transects
        {
            get { return _transects; }
        }

        public IList<StromWaterDataCurve> DataCurves
        {
            get { return _dataCurves; }
        }

        /// <summary>
        /// These option strings are set from the OPTIONS section only when the matching key
        /// appears; otherwise they stay null.
        /// </summary>
        public string FlowUnits { get; set; }
        public string LinkOffsets { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        /// <summary>
        /// Taken from the MAP DIMENSIONS line as lower-left x, y and then upper-right x, y; both
        /// stay null when that line is absent.
        /// </summary>
        public Coordinate MapLowerLeft { get; set; }
        public Coordinate MapUpperRight { get; set; }
        public string MapUnits { get; set; }

        public IList<string> TitleLines
        {
            get { return _titleLines; }
        }

        /// <summary>
        /// Pattern, time-series and inflow data are kept as unparsed text lines without the section
        /// header, and inline trailing comments remain. Each list stays empty when its section is
        /// absent.
        /// </summary>
        public IList<string> PatternLines
        {
            get { return _patternLines; }
        }

        public IList<string> TimeSeriesLines
        {
            get { return _timeSeriesLines; }
        }

        public IList<string> InflowLines
        {
            get { return _inflowLines; }
        }

        /// <summary>
        /// Set from MIN_SURFAREA in OPTIONS; it keeps the default 0 when that key is missing.
        /// </summary>
        public double MinSurfArea { get; set; }

        /// <summary>
        /// All numbers are parsed with en-US, so a '.' decimal separator reads the same whatever
        /// the machine culture is.
        /// </summary>
        private readonly CultureInfo _swmmCulture = new CultureInfo("en-US");
        /// <summary>
        /// ISO-8859-1 maps each byte to exactly one character, so any byte sequence in the file
        /// decodes without error.
        /// </summary>
        private Encoding encoding = Encoding.GetEncoding("ISO-8859-1");
        /// <summary>
        /// All parsing happens here. The lists are created before the readers run so that each
        /// reader can append to them, and a missing section simply leaves its list empty.
        /// File.ReadAllText is inside the try, so a missing file is also reported as
        /// InvalidDataException.
        /// </summary>
        public SwmmDataFileReader(string fileName)
        {
            try
            {
                _fileText = File.ReadAllText(fileName,encoding);
                _nodes = new List<Node>();
                _pipes = new List<Pipe>();
                _vertices = new List<NamedGeometry>();
                _catchments = new List<Catchment>();
                _junctions = new List<Junction>();
                _outFalls = new List<OutFall>();
                _dataCurves = new List<StromWaterDataCurve>();
                _storageUnits = new List<StorageUnit>();
                _divider = new List<Divider>();
                _pumps = new List<Pump>();
                _weir = new List<Weir>();
                _outlets = new List<Outlet>();
                _orifices = new List<Orifice>();
                _pollutants = new List<string>();
                _linkCoordinates = new Dictionary<string, IList<Coordinate>>();
                _titleLines = new List<string>();
                _crossSections = new List<CrossSection>();
                _transects = new List<Transect>();
                _patternLines = new List<string>();
                _timeSeriesLines = new List<string>();
                _inflowLines = new List<string>();
                ReadTitle();
                ReadOptions();
                ReadMapDimensions();
                // Nodes must come before every reader that resolves node names: conduits,
                // junctions, outfalls, storage units, dividers, pumps, weirs, outlets and
                // orifices.
                ReadNodes();
                ReadConduits();
                // Needs the pipes from ReadConduits, because cross sections attach to pipes by
                // name.
                ReadCrossSections();
                ReadTransects();
                ReadVertices();
                ReadSubcatchments();
                ReadJunctions();
                ReadOutFalls();
                // Curves must be read before storage units, because a tabular storage unit looks
                // its shape curve up in this list.
                ReadDataCurves();
                ReadStorageUnits();
                ReadDividers();
                ReadPumps();
                ReadWeirs();
                ReadOutlets();
                ReadOrifices();
                ReadPollutantsNames();
                // Vertex coordinates must be loaded before any of the geometry builds below.
                ReadLinkCoordinates();
                ReadPatterns();
                ReadTimeSeries();
                ReadInflows();
                // Each link becomes a line string that runs from its start node, through its bend
                // points, to its end node. Pumps get the same treatment in their own method.
                BuildLinkGeometry(_pipes.Cast<Link>().ToList());
                BuildLinkGeometry(_orifices.Cast<Link>().ToList());
                BuildLinkGeometry(_weir.Cast<Link>().ToList());
                BuildLinkGeometry(_outlets.Cast<Link>().ToList());
                BuildPumpGeometry();
            }
            catch (Exception e)
            {
                // The caught exception is printed and kept as InnerException, so the cause of a
                // parse failure stays available to callers.
                System.Console.WriteLine(e);
                throw new InvalidDataException("Invalid SWMM file format",e);
            }
        }

        /// <summary>
        /// Works on line positions rather than on the cut-out block. GetSwimBlockLines gives
        /// indexes into the split file text for the lines after the header, and those lines are
        /// read from a fresh split of the whole file. A zero start or end means the section was not
        /// found.
        /// </summary>
        private void ReadTitle()
        {
            var start = 0;
            var end = 0;
            GetSwimBlockLines(_fileText, "TITLE", ref start, ref end);
            var lines = splitLines(_fileText);
            if (start != 0 && end != 0)
            {
                for (int i = start; i < end; i++)
                {
                    // Lines starting with ';' are comments and are skipped. Everything else,
                    // including blank lines inside the section, is kept verbatim.
                    if (!lines[i].StartsWith(";"))
                    {
                        _titleLines.Add(lines[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Each key is matched with StartsWith on the untrimmed line, so an indented key is not
        /// recognised. The value is the second whitespace-separated token; for example, "FLOW_UNITS
        /// CMS" sets FlowUnits to "CMS". A key line with no value throws on the index and fails the
        /// load.
        /// </summary>
        private void ReadOptions()
        {
            var start = 0;
            var end = 0;
            GetSwimBlockLines(_fileText, "OPTIONS", ref start, ref end);
            var lines = splitLines(_fileText);
            if (start != 0 && end != 0)
            {
                for (int i = start; i < end; i++)
                {
                    if (!lines[i].StartsWith(";"))
                    {
                        if (lines[i].StartsWith("FLOW_UNITS"))
                        {
                            var flowLines = splitValues(lines[i]);
                            FlowUnits = flowLines[1];
                        }
                        if (lines[i].StartsWith("LINK_OFFSETS"))
                        {
                            var offsetLines = splitValues(lines[i]);
                            LinkOffsets = offsetLines[1];
                        }

                        if (lines[i].StartsWith("START_DATE"))
                        {
                            var startDatearr = splitValues(lines[i]);
                            StartDate = startDatearr[1];
                        }

                        if (lines[i].StartsWith("END_DATE"))
                        {
                            var endDatearr = splitValues(lines[i]);
                            EndDate = endDatearr[1];
                        }

                        if (lines[i].StartsWith("START_TIME"))
                        {
                            var startTimearr = splitValues(lines[i]);
                            StartTime = startTimearr[1];
                        }

                        if (lines[i].StartsWith("END_TIME"))
                        {
                            var endTimearr = splitValues(lines[i]);
                            EndTime = endTimearr[1];
                        }
                        if (lines[i].StartsWith("MIN_SURFAREA"))
                        {
                            var minSurfAreaarr = splitValues(lines[i]);
                            // A non-numeric value throws here and fails the whole load through the
                            // constructor's catch.
                            MinSurfArea = Convert.ToDouble(minSurfAreaarr[1], _swmmCulture);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Comment lines are not skipped here. Only lines starting with DIMENSIONS, or with the
        /// case-sensitive "Units", are used.
        /// </summary>
        private void ReadMapDimensions()
        {
            var start = 0;
            var end = 0;
            GetSwimBlockLines(_fileText, "MAP", ref start, ref end);
            var lines = splitLines(_fileText);
            if (start != 0 && end != 0)
            {
                for (int i = start; i < end; i++)
                {
                    if (lines[i].StartsWith("DIMENSIONS"))
                    {
                        var dimLines = splitValues(lines[i]);
                        // Example: "DIMENSIONS 0 0 100 50" gives a lower-left corner of (0, 0) and
                        // an upper-right corner of (100, 50).
                        MapLowerLeft = new Coordinate(double.Parse(dimLines[1], _swmmCulture), double.Parse(dimLines[2], _swmmCulture));
                        MapUpperRight = new Coordinate(double.Parse(dimLines[3], _swmmCulture), double.Parse(dimLines[4], _swmmCulture));
                    }
                    if (lines[i].StartsWith("Units"))
                    {
                        var unitsLines = splitValues(lines[i]);
                        MapUnits = unitsLines[1];
                    }
                }
            }
        }

        /// <summary>
        /// The block is split into one flat stream of tokens. Token 0 is the section header, and
        /// each node after it is a name, x, y triple. For example, "[COORDINATES] N1 10.5 20 N2 3
        /// 4" gives N1 at (10.5, 20) and N2 at (3, 4). A token count that is not 1 plus a multiple
        /// of 3 runs the index past the end and fails the load.
        /// </summary>
        private void ReadNodes()
        {
            var nodesBlock = GetSwimBlock(_fileText, "COORDINATES");
            clearComentLines(ref nodesBlock);
            var nodesValues = splitValues(nodesBlock);
            for (int i = 1; i < nodesValues.Length; i += 3)
            {
                var coordinate = parseLine(nodesValues, new[] { i + 1, i + 2 });
                if (coordinate.Length == 2)
                {
                    _nodes.Add(new Node(nodesValues[i], new NetTopologySuite.Geometries.Point(coordinate[0], coordinate[1])));
                }
                else
                {
                    throw new Exception("Error in swim file invalid coordinate at: " + nodesValues[i].ToString() + " " + nodesValues[i + 1] + " " + nodesValues[i + 2]);
                }
            }
        }

        /// <summary>
        /// Columns are name, inlet node, outlet node, length, roughness, inlet offset, outlet
        /// offset, initial flow and maximum flow. Nodes are matched by exact name, and
        /// SingleOrDefault also throws if two nodes share a name. A line with fewer than nine
        /// tokens, including a blank line, throws on the index.
        /// </summary>
        private void ReadConduits()
        {
            var conduitsBlock = GetSwimBlock(_fileText, "CONDUITS");
            clearComentLines(ref conduitsBlock);
            // The first split line is the section header, so data starts at index 1.
            var lines = splitLines(conduitsBlock);
            for (int i = 1; i < lines.Length; i++)
            {
                var lineValues = splitValues(lines[i].Trim());
                string inNode = lineValues[1];
                string outNode = lineValues[2];
                var inNodeObj = _nodes.SingleOrDefault(x => x.Name == inNode);
                var outNodeObj = _nodes.SingleOrDefault(x => x.Name == outNode);
                if (inNodeObj == null || outNodeObj == null)
                {
                    throw new Exception("Error in SWMM file, unable to find nodes for pipe " + lineValues[0]);
                }
                Pipe pipe = new Pipe(lineValues[0], inNodeObj, outNodeObj)
                {
                    Length = double.Parse(lineValues[3], _swmmCulture),
                    Rugosity = double.Parse(lineValues[4], _swmmCulture)
                };
                double offset = 0;
                // Offsets use TryParse, so a non-numeric offset leaves the pipe's default in place
                // instead of failing. The flow columns below use Parse and throw on bad text.
                if (double.TryParse(lineValues[5], NumberStyles.Any, _swmmCulture, out offset))
                {
                    pipe.InOffset = offset;
                }
                if (double.TryParse(lineValues[6], NumberStyles.Any, _swmmCulture, out offset))
                {
                    pipe.OutOffset = offset;
                }
                pipe.InitFlow = double.Parse(lineValues[7], _swmmCulture);
                pipe.MaxFlow = double.Parse(lineValues[8], _swmmCulture);
                _pipes.Add(pipe);
            }
        }

        /// <summary>
        /// Columns are link name, shape, four geometry values, barrel count and an optional culvert
        /// code. Lines that name anything other than a parsed pipe are skipped, so cross sections
        /// of other links are not kept in this list.
        /// </summary>
        private void ReadCrossSections()
        {
            var crossSectionsBlock = GetSwimBlock(_fileText, "XSECTIONS");
            clearComentLines(ref crossSectionsBlock);
            var lines = splitLines(crossSectionsBlock);
            
            for (int i = 1; i < lines.Length; i++)
            {
                var values = splitValues(lines[i].Trim());
                // The name is matched after trimming, and only against the pipes read by
                // ReadConduits.
                var pipe = _pipes.SingleOrDefault(x => x.Name == values[0].Trim());
                if (pipe != null)
                {
                    var cs = new CrossSection
                    {
                        Link = pipe
                    };
                    if (values[1].Trim() == "CUSTOM")
                    {
                        // A CUSTOM shape aborts the whole load through the constructor's catch.
                        throw new Exception("CUSTOM section are currently not supported.");
                    }
                    cs.Type = values[1].Trim();
                    // An irregular section names its transect in the third column.
                    if (cs.Type == "IRREGULAR")
                    {
                        pipe.TransectName = values[2];
                    }
                    else
                    {
                        cs.Geometry1 = double.Parse(values[2], _swmmCulture);
                    }
                    // These columns are read for every shape, IRREGULAR included, so each line
                    // needs at least seven tokens. Geometry1 stays unset for IRREGULAR.
                    cs.Geometry2 = double.Parse(values[3], _swmmCulture);
                    cs.Geometry3 = double.Parse(values[4], _swmmCulture);
                    cs.Geometry4 = double.Parse(values[5], _swmmCulture);
                    // Convert.ToInt32 parses integer text only, so a value such as "1.0" throws.
                    cs.Barrels = Convert.ToInt32(values[6]);
                    if (values.Length > 7)
                    {
                        cs.CulvertCode = values[7].ToString();
                    }

                    _crossSections.Add(cs);
                }

            }
        }

        /// <summary>
        /// Records are keyed by their first token, compared case-insensitively. NC opens a new
        /// transect with left, right and channel roughness; X1 gives its name and station count; GR
        /// adds elevation-station pairs. Lines with any other key are ignored.
        /// </summary>
        private void ReadTransects()
        {
            var transectBlock = GetSwimBlock(_fileText, "TRANSECTS");
            clearComentLines(ref transectBlock);
            var lines = splitLines(transectBlock);
            var currTransect = new Transect();

            for (int i = 1; i < lines.Length; i++)
            {
                var values = splitValues(lines[i].Trim());
                if (values[0].ToLower() == "nc")
                {
                    // The transect under construction is stored when the next NC arrives. On the
                    // first data line there is nothing to store yet, so the initial empty object
                    // is dropped.
                    if (i != 1)
                    {
                        _transects.Add(currTransect);
                    }

                    currTransect = new Transect();
                    currTransect.ManningLeft = double.Parse(values[1], _swmmCulture);
                    currTransect.ManningRight = double.Parse(values[2], _swmmCulture);
                    currTransect.ManningChannel = double.Parse(values[3], _swmmCulture);
                }
                else if (values[0].ToLower() == "x1")
                {
                    currTransect.Name = values[1];
                    currTransect.NumberStations = int.Parse(values[2], _swmmCulture);
                }
                else if (values[0].ToLower() == "gr")
                {
                    // Values after GR are taken two at a time. For example, "GR 10 0 8 5" adds the
                    // pairs (10, 0) and (8, 5). An odd number of values throws on j + 1.
                    for (int j = 1; j < values.Length; j += 2)
                    {
                        currTransect.ElevationStationPairs.Add(new KeyValuePair<double, double>(
                                    double.Parse(values[j], _swmmCulture),
                                    double.Parse(values[j + 1], _swmmCulture)));
                    }
                }
            }

            // The last transect is never closed by a following NC, so it is added here whenever
            // the section has any data line.
            if (lines.Length > 1)
            {
                _transects.Add(currTransect);
            }
        }

        /// <summary>
        /// Replaces the empty list with the section's lines minus the header. Comment-only lines
        /// are already gone, and the remaining lines are not split into tokens. An absent section
        /// leaves the list empty.
        /// </summary>
        private void ReadPatterns()
        {
            var patternsBlock = GetSwimBlock(_fileText, "PATTERNS");
            clearComentLines(ref patternsBlock);
            if (!string.IsNullOrEmpty(patternsBlock))
            {
                _patternLines = splitLines(patternsBlock).ToList();
                _patternLines.RemoveAt(0);
            }
        }

        /// <summary>
        /// Same as ReadPatterns, applied to the TIMESERIES section.
        /// </summary>
        private void ReadTimeSeries()
        {
            var timeSerieBlock = GetSwimBlock(_fileText, "TIMESERIES");
            clearComentLines(ref timeSerieBlock);
            if (!string.IsNullOrEmpty(timeSerieBlock))
            {
                _timeSeriesLines = splitLines(timeSerieBlock).ToList();
                _timeSeriesLines.RemoveAt(0);
            }
        }

        /// <summary>
        /// Same as ReadPatterns, applied to the INFLOWS section.
        /// </summary>
        private void ReadInflows()
        {
            var inflowBlock = GetSwimBlock(_fileText, "INFLOWS");
            clearComentLines(ref inflowBlock);
            if (!string.IsNullOrEmpty(inflowBlock))
            {
                _inflowLines = splitLines(inflowBlock).ToList();
                _inflowLines.RemoveAt(0);
            }
        }

        /// <summary>
        /// Reads the same name, x, y token triples as ReadNodes and stores them as named points.
        /// Any exception is swallowed, so a malformed section keeps the vertices parsed before the
        /// error and the load carries on.
        /// </summary>
        private void ReadVertices()
        {
            try
            {
                var verticesBlock = GetSwimBlock(_fileText, "VERTICES");
                clearComentLines(ref verticesBlock);
                var verticesValues = splitValues(verticesBlock);
                for (int i = 1; i < verticesValues.Length; i += 3)
                {
                    var coordinate = parseLine(verticesValues, new[] { i + 1, i + 2 });
                    if (coordinate.Length == 2)
                    {
                        _vertices.Add(new NamedGeometry(verticesValues[i], new NetTopologySuite.Geometries.Point(coordinate[0], coordinate[1])));
                    }
                    else
                    {
                        throw new Exception("Error in SWMM file invalid coordinate at: " + verticesValues[i].ToString() + " " + verticesValues[i + 1] + " " + verticesValues[i + 2]);
                    }
                }
            }
            catch (Exception e)
            {
                // Skip;
            }
        }

        /// <summary>
        /// The Polygons header is found in any letter case. Each line holds a catchment name
        /// followed by one x, y vertex, and consecutive lines with the same name form one
        /// catchment's point list.
        /// </summary>
        private void ReadSubcatchments()
        {
            var sbcBlock = GetSwimBlock(_fileText, "Polygons");
            clearComentLines(ref sbcBlock);
            var geoms = new List<IGeometry>();
            var lines = splitLines(sbcBlock);
            for (int i = 1; i < lines.Length; i++)
            {
                var lineValues = splitValues(lines[i].Trim());
                if (i == 1 && !lineValues[0].Trim().StartsWith(";"))
                {
                    geoms.Add(new Point(double.Parse(lineValues[1].Trim(), _swmmCulture), double.Parse(lineValues[2].Trim(), _swmmCulture)));
                }

                if (i > 1 && !lineValues[0].Trim().StartsWith(";"))
                {
                    var prevLineValues = splitValues(lines[i - 1].Trim());
                    // A name change closes the previous run. For example, with lines "S1 0 0", "S1
                    // 1 0", "S2 5 5", reaching S2 turns [(0, 0), (1, 0)] into catchment S1, and a
                    // fresh list starts with (5, 5).
                    if (prevLineValues[0] == lineValues[0])
                    {
                        geoms.Add(new Point(double.Parse(lineValues[1].Trim(), _swmmCulture), double.Parse(lineValues[2].Trim(), _swmmCulture)));
                    }
                    else
                    {
                        _catchments.Add(new Catchment(prevLineValues[0], null) { GeometryPoints = geoms });
                        geoms = new List<IGeometry>();
                        geoms.Add(new Point(double.Parse(lineValues[1].Trim(), _swmmCulture), double.Parse(lineValues[2].Trim(), _swmmCulture)));
                    }

                    if (i == lines.Length - 1)
                    {
                        _catchments.Add(new Catchment(prevLineValues[0], null) { GeometryPoints = geoms });
                    }
                }
            }
        }

        /// <summary>
        /// Columns are name, invert elevation, maximum depth, initial depth, surcharge depth and
        /// ponded area. A junction whose name has no coordinate entry is skipped without error, and
        /// its point is taken from the matching node.
        /// </summary>
        private void ReadJunctions()
        {
            var junctionsBlock = GetSwimBlock(_fileText, "JUNCTIONS");
            clearComentLines(ref junctionsBlock);
            var lines = splitLines(junctionsBlock);
            for (int i = 1; i < lines.Length; i++)
            {
                var lineValues = splitValues(lines[i]);
                var node = _nodes.SingleOrDefault(x => x.Name.Trim() == lineValues[0].Trim());
                if (node != null)
                {
                    _junctions.Add(
                        new Junction()
                        {
                            Name = lineValues[0],
                            Elevation = double.Parse(lineValues[1], _swmmCulture),
                            MaxDepth = double.Parse(lineValues[2], _swmmCulture),
                            InitialDepth = double.Parse(lineValues[3], _swmmCulture),
                            SurchargeDepth = double.Parse(lineValues[4], _swmmCulture),
                            PondedArea = double.Parse(lineValues[5], _swmmCulture),
                            Geometry = node.Geometry
                        });
                }
            }
        }

        /// <summary>
        /// Column 2 holds the outfall type, and it decides where the later columns sit:
        /// stage-bearing types put a stage value in column 3, before the gate flag.
        /// </summary>
        private void ReadOutFalls()
        {
            var outFallBlock = GetSwimBlock(_fileText, "OUTFALLS");
            clearComentLines(ref outFallBlock);
            var lines = splitLines(outFallBlock);
            for (int i = 1; i < lines.Length; i++)
            {
                var lineValues = splitValues(lines[i]);
                var node = _nodes.SingleOrDefault(x => x.Name.Trim() == lineValues[0].Trim());
                if (node != null)
                {
                    var outFall = new OutFall
                    {
                        Name = lineValues[0],
                        InvertLevel = double.Parse(lineValues[1], _swmmCulture),
                        Geometry = node.Geometry
                    };
                    outFall.Type = OutFall.ParseOutfallType(lineValues[2]);
                    // Example: "O1 0.5 FIXED 1.2 NO R1" sets StageData to "1.2", TidalGate to
                    // false and RouteTo to "R1". "O2 0 FREE YES" has no stage column, so YES sits
                    // in column 3 and sets the gate.
                    if (outFall.Type == OutFall.OutFallTypes.Fixed || outFall.Type == OutFall.OutFallTypes.Tidal ||
                        outFall.Type == OutFall.OutFallTypes.TimeSeries)
                    {
                        outFall.StageData = lineValues[3];
                        // Only the exact uppercase text YES counts as gated; any other spelling
                        // gives false.
                        outFall.TidalGate = lineValues[4].Trim() == "YES";
                        if (lineValues.Length > 5)
                        {
                            outFall.RouteTo = lineValues[5];
                        }
                    }
                    else
                    {
                        outFall.TidalGate = lineValues[3].Trim() == "YES";
                        if (lineValues.Length > 4)
                        {
                            outFall.RouteTo = lineValues[4];
                        }
                    }

                    _outFalls.Add(outFall);
                }
            }
        }


        /// <summary>
        /// A four-token line starts a new curve with its name, type and first point. Any other line
        /// names an existing curve and adds one x, y point to it. For example, "C1 STORAGE 0 10"
        /// followed by "C1 1 20" gives C1 with X [0, 1] and Y [10, 20].
        /// </summary>
        private void ReadDataCurves()
        {
            var dataCurveBlock = GetSwimBlock(_fileText, "CURVES");
            if (string.IsNullOrEmpty(dataCurveBlock))
            {
                return;
            }
            clearComentLines(ref dataCurveBlock);
            var lines = splitLines(dataCurveBlock);
            for (int i = 1; i < lines.Length; i++)
            {
                var lineValues = splitValues(lines[i]);
                if (lineValues.Count() == 4)
                {
                    _dataCurves.Add(new StromWaterDataCurve()
                    {
                        CurveName = lineValues[0],
                        CurveType = StromWaterDataCurve.GetTypeFromString(lineValues[1]),
                        XData = new List<double>(),
                        YData = new List<double>()
                    }
                            );
                    // The curve just added is the last entry, so its first point is appended to it
                    // directly.
                    var curve = _dataCurves.Last();
                    curve.XData.Add(double.Parse(lineValues[2], _swmmCulture));
                    curve.YData.Add(double.Parse(lineValues[3], _swmmCulture));
                }
                else
                {
                    // Points for a name that has no curve yet are dropped. Two curves with the
                    // same name make SingleOrDefault throw and fail the load.
                    var curve = _dataCurves.SingleOrDefault(x => x.CurveName.Trim() == lineValues[0].Trim());
                    if (curve != null)
                    {
                        curve.XData.Add(double.Parse(lineValues[1], _swmmCulture));
                        curve.YData.Add(double.Parse(lineValues[2], _swmmCulture));
                    }
                }
            }
        }

        /// <summary>
        /// Columns are name, elevation, maximum depth, initial depth and curve type. They are
        /// followed by curve data whose layout depends on the type.
        /// </summary>
        private void ReadStorageUnits()
        {
            var unitsBlock = GetSwimBlock(_fileText, "STORAGE");
            clearComentLines(ref unitsBlock);
            var lines = splitLines(unitsBlock);
            for (int i = 1; i < lines.Length; i++)
            {
                var values = splitValues(lines[i]);
                var node = _nodes.SingleOrDefault(x => x.Name == values[0].Trim());
                if (node != null)
                {
                    var storUnit = new StorageUnit
                    {
                        Name = values[0].Trim(),
                        Elevation = double.Parse(values[1], _swmmCulture),
                        MaxDepth = double.Parse(values[2], _swmmCulture),
                        InitialDepth = double.Parse(values[3], _swmmCulture),
                        CurveType = StorageUnit.ParseStorageUnitCurveType(values[4])
                    };
                    switch (storUnit.CurveType)
                    {
                        case StorageUnit.StorageUnitCurveTypes.Functional:
                            // The three functional coefficients are kept as one space-joined
                            // string, for example "1000 0 0".
                            storUnit.CurveNameParams = values[5] + ' ' + values[6] + ' ' + values[7];
                            break;
                        case StorageUnit.StorageUnitCurveTypes.Tabular:
                            storUnit.CurveNameParams = values[5];
                            // The tabular curve name is kept, and the parsed curve is linked to
                            // it; the link is null when no curve has that name.
                            storUnit.ShapeCurve =
                                _dataCurves.SingleOrDefault(x => x.CurveName.Trim() == values[5].Trim());
                            break;
                        default:
                            // Any other curve type aborts the load through the constructor's
                            // catch.
                            throw new ArgumentOutOfRangeException();
                    }
                    storUnit.Geometry = node.Geometry;
                    _storageUnits.Add(storUnit);
                }
            }
        }

        /// <summary>
        /// Columns are name, elevation, diverted link and divider type. Every remaining token is
        /// kept unparsed in Parameters, so the tokens "0.2 0 0" after the type become the string
        /// "0.2 0 0".
        /// </summary>
        private void ReadDividers()
        {
            var dividersBlock = GetSwimBlock(_fileText, "DIVIDERS");
            clearComentLines(ref dividersBlock);
            var lines = splitLines(dividersBlock);
            for (int i = 1; i < lines.Length; i++)
            {
                var lineValues = splitValues(lines[i].Trim());
                var node = _nodes.SingleOrDefault(x => x.Name == lineValues[0].Trim());
                if (node != null)
                {
                    var divider = new Divider
                    {
                        Name = lineValues[0],
                        Geometry = node.Geometry,
                        Elevation = double.Parse(lineValues[1], _swmmCulture),
                        DivertedLink = lineValues[2],
                        DividerType = Divider.ParseDividerType(lineValues[3]),
                        Parameters = string.Join(" ", lineValues.Skip(4))
                    };
                    _divider.Add(divider);
                }
            }
        }

        /// <summary>
        /// Columns are name, inlet node, outlet node, pump curve, initial status, startup depth and
        /// shutoff depth. Missing nodes abort the load, and the status counts as on only for the
        /// exact text ON.
        /// </summary>
        private void ReadPumps()
        {
            var pumpBlock = GetSwimBlock(_fileText, "PUMPS");
            clearComentLines(ref pumpBlock);
            var lines = splitLines(pumpBlock);
            for (int i = 1; i < lines.Length; i++)
            {
                var lineValues = splitValues(lines[i].Trim());
                string inNode = lineValues[1];
                string outNode = lineValues[2];
                var inNodeObj = _nodes.SingleOrDefault(x => x.Name == inNode);
                var outNodeObj = _nodes.SingleOrDefault(x => x.Name == outNode);
                if (inNodeObj == null || outNodeObj == null)
                {
                    throw new Exception("Error in SWMM file, unable to find nodes for pump " + lineValues[0]);
                }
                var pump = new Pump
                {
                    Name = lineValues[0],
                    StartNode = inNodeObj,
                    EndNode = outNodeObj,
                    PumpCurve = lineValues[3],
                    PumpStatus = lineValues[4].Trim() == "ON",
                    PumpStartDepth = double.Parse(lineValues[5], _swmmCulture),
                    PumpShutdownDepth = double.Parse(lineValues[6], _swmmCulture)
                };
                _pumps.Add(pump);
            }
        }

        /// <summary>
        /// Only columns 0 to 4 are read: name, the two end nodes, weir type and crest height. Any
        /// later columns are ignored.
        /// </summary>
        private void ReadWeirs()
        {
            var weirBlock = GetSwimBlock(_fileText, "WEIRS");
            clearComentLines(ref weirBlock);
            var lines = splitLines(weirBlock);
            for (int i = 1; i < lines.Length; i++)
            {
                var lineValues = splitValues(lines[i].Trim());
                string inNode = lineValues[1];
                string outNode = lineValues[2];
                var inNodeObj = _nodes.SingleOrDefault(x => x.Name == inNode);
                var outNodeObj = _nodes.SingleOrDefault(x => x.Name == outNode);

                var weir = new Weir()
                {
                    Name = lineValues[0],
                    StartNode = inNodeObj,
                    EndNode = outNodeObj,
                    WeirType = Weir.ParseWeirType(lineValues[3]),
                    CrestHeight = double.Parse(lineValues[4], _swmmCulture)

                };
                _weir.Add(weir);
            }
        }

        /// <summary>
        /// Columns are name, inlet node, outlet node, offset and outlet type, then data that
        /// depends on the type. Functional types carry a coefficient, kept as text, and an exponent
        /// before the gate flag; other types carry a curve name before it.
        /// </summary>
        private void ReadOutlets()
        {
            var outletsBlock = GetSwimBlock(_fileText, "OUTLETS");
            clearComentLines(ref outletsBlock);
            var lines = splitLines(outletsBlock);
            for (int i = 1; i < lines.Length; i++)
            {
                var lineValues = splitValues(lines[i].Trim());
                string inNode = lineValues[1];
                string outNode = lineValues[2];
                var inNodeObj = _nodes.SingleOrDefault(x => x.Name == inNode);
                var outNodeObj = _nodes.SingleOrDefault(x => x.Name == outNode);
                if (inNodeObj == null || outNodeObj == null)
                {
                    throw new Exception("Error in SWMM file, unable to find nodes for pump " + lineValues[0]);
                }
                var outlet = new Outlet(lineValues[0], inNodeObj, outNodeObj);
                double offset = 0;
                // As with conduits, a non-numeric offset leaves the default in place.
                if(double.TryParse(lineValues[3], NumberStyles.Any, _swmmCulture, out offset))
                {
                    outlet.Offset = offset;
                }
                
                outlet.OutletType = Outlet.ParseOutletType(lineValues[4]);
                if (outlet.OutletType == Outlet.OutletTypes.FunctionalHead ||
                    outlet.OutletType == Outlet.OutletTypes.FunctionalDepth)
                {
                    outlet.QTableQCoef = lineValues[5];
                    outlet.QExpon = double.Parse(lineValues[6], _swmmCulture);
                    outlet.Gated = lineValues[7].Trim() == "YES";
                }
                else
                {
                    outlet.CurveName = lineValues[5];
                    outlet.Gated = lineValues[6].Trim() == "YES";
                }

                _outlets.Add(outlet);
            }
        }

        /// <summary>
        /// Columns are name, inlet node, outlet node, orifice type (kept as text), offset,
        /// discharge coefficient, gate flag and close time. Only the offset may be non-numeric
        /// without failing the load.
        /// </summary>
        private void ReadOrifices()
        {
            var orificeBlock = GetSwimBlock(_fileText, "ORIFICES");
            clearComentLines(ref orificeBlock);
            var lines = splitLines(orificeBlock);
            for (int i = 1; i < lines.Length; i++)
            {
                var lineValues = splitValues(lines[i].Trim());
                string inNode = lineValues[1];
                string outNode = lineValues[2];
                var inNodeObj = _nodes.SingleOrDefault(x => x.Name == inNode);
                var outNodeObj = _nodes.SingleOrDefault(x => x.Name == outNode);
                if (inNodeObj == null || outNodeObj == null)
                {
                    throw new Exception("Error in SWMM file, unable to find nodes for orfices " + lineValues[0]);
                }
                var orifice = new Orifice(lineValues[0], inNodeObj, outNodeObj);
                orifice.OrificeType = lineValues[3];
                double offset = 0;
                if (double.TryParse(lineValues[4], NumberStyles.Any, _swmmCulture, out offset))
                {
                    orifice.Offset = offset;
                }
                orifice.DischargeCoefficient = double.Parse(lineValues[5], _swmmCulture);
                orifice.Gated = lineValues[6].Trim() == "YES";
                orifice.CloseTime = double.Parse(lineValues[7], _swmmCulture);
                _orifices.Add(orifice);
            }
        }

        /// <summary>
        /// Re-scans the XSECTIONS text instead of using the parsed list, so it also answers for
        /// links that ReadCrossSections skipped. It returns the shape of the first line whose name
        /// equals the argument exactly, or an empty string when no line does.
        /// </summary>
        public string GetCrossSectionType(string pipeIdSearch)
        {
            string csType = "";
            var crossSectionsBlock = GetSwimBlock(_fileText, "XSECTIONS");
            clearComentLines(ref crossSectionsBlock);
            var lines = splitLines(crossSectionsBlock);
            for (int i = 1; i < lines.Length; i++)
            {
                var lineValues = splitValues(lines[i].Trim());
                if (lineValues[0] == pipeIdSearch)
                {
                    csType = lineValues[1];
                    break;
                }
            }
            return csType;
        }

        private void BuildPipeGeometry()
        {
            foreach (var pipe in _pipes)
            {
                var coords = new List<Coordinate>();
                coords.Add(pipe.StartNode.Geometry.Coordinate); // agrego coordenada de la cabeza
                if (_linkCoordinates.ContainsKey(pipe.Name)) // si tiene puntos medios de inflexion los agrego
                {
                    foreach (var coordinate in _linkCoordinates[pipe.Name])
                    {
                        coords.Add(coordinate);
                    }
                }
                coords.Add(pipe.EndNode.Geometry.Coordinate);// agrego coordenada del final
                pipe.Geometry = NetTopologySuite.Geometries.GeometryFactory.Default.CreateLineString(coords.ToArray());
            }
        }

        /// <summary>
        /// Same as pipes
        /// </summary>
        private void BuildPumpGeometry()
        {
            // Both pump end nodes are required. The line runs from the start node, through the
            // bend points in file order, to the end node; nodes at (0, 0) and (5, 5) with one
            // vertex at (2, 3) give LINESTRING (0 0, 2 3, 5 5).
            foreach (var pump in _pumps)
            {
                var coords = new List<Coordinate>();
                coords.Add(pump.StartNode.Geometry.Coordinate); // agrego coordenada de la cabeza
                if (_linkCoordinates.ContainsKey(pump.Name)) // si tiene puntos medios de inflexion los agrego
                {
                    foreach (var coordinate in _linkCoordinates[pump.Name])
                    {
                        coords.Add(coordinate);
                    }
                }
                coords.Add(pump.EndNode.Geometry.Coordinate);// agrego coordenada del final
                pump.Geometry = NetTopologySuite.Geometries.GeometryFactory.Default.CreateLineString(coords.ToArray());
            }
        }

        /// <summary>
        /// Same as pipes
        /// </summary>
        /// <param name="links"></param>
        private void BuildLinkGeometry(IList<Link> links)
        {
            // End nodes are cast to Node to read their points. A link with no VERTICES entry
            // becomes a straight two-point line.
            foreach (var link in links)
            {
                var coords = new List<Coordinate>();
                coords.Add(((Node)link.StartNode).Geometry.Coordinate); // agrego coordenada de la cabeza
                if (_linkCoordinates.ContainsKey(link.Name)) // si tiene puntos medios de inflexion los agrego
                {
                    foreach (var coordinate in _linkCoordinates[link.Name])
                    {
                        coords.Add(coordinate);
                    }
                }
                coords.Add(((Node)link.EndNode).Geometry.Coordinate);// agrego coordenada del final
                link.Geometry = NetTopologySuite.Geometries.GeometryFactory.Default.CreateLineString(coords.ToArray());
            }
        }

        /// <summary>
        /// Bounding box of the node points only, passed as min x, max x, min y, max y; vertices and
        /// catchment outlines are not included. Min and Max throw InvalidOperationException when
        /// there are no nodes.
        /// </summary>
        public Envelope GetEnvelope()
        {
            return new Envelope(_nodes.Min(x => x.Geometry.Coordinate.X), _nodes.Max(x => x.Geometry.Coordinate.X), _nodes.Min(x => x.Geometry.Coordinate.Y), _nodes.Max(x => x.Geometry.Coordinate.Y));
        }

        /// <summary>
        /// Reads the same VERTICES section line by line and groups the points under their link name
        /// in file order. For example, "C1 2 3" followed by "C1 4 5" gives C1 the points [(2, 3),
        /// (4, 5)]. Errors are swallowed, and the points read so far are kept.
        /// </summary>
        private void ReadLinkCoordinates()
        {
            try
            {
                var verticesBlock = GetSwimBlock(_fileText, "VERTICES");
                clearComentLines(ref verticesBlock);
                var lines = splitLines(verticesBlock);
                for (int i = 1; i < lines.Length; i++)
                {
                    var lineValues = splitValues(lines[i].Trim());
                    if (!_linkCoordinates.Keys.Contains(lineValues[0]))
                    {
                        _linkCoordinates.Add(lineValues[0], new List<Coordinate>());
                    }

                    _linkCoordinates[lineValues[0]].Add(new Coordinate(double.Parse(lineValues[1], _swmmCulture),
                                                                        double.Parse(lineValues[2], _swmmCulture)));
                }
            }
            catch (Exception e)
            {
                //skip
            }
        }

        /// <summary>
        /// Keeps only the first token of each line, which is the pollutant name.
        /// </summary>
        private void ReadPollutantsNames()
        {
            var pollutantsBlock = GetSwimBlock(_fileText, "POLLUTANTS");
            clearComentLines(ref pollutantsBlock);
            var lines = splitLines(pollutantsBlock);
            for (int i = 1; i < lines.Length; i++)
            {
                var lineValues = splitValues(lines[i].Trim());
                _pollutants.Add(lineValues[0]);
            }
        }

        /// <summary>
        /// Matches '[', optional whitespace, the keyword in any letter case, and then everything up
        /// to the next '[' anywhere in the text. It returns the first such match, trimmed. The
        /// result starts with the header line, which is why readers begin at line or token 1; when
        /// nothing matches, the result is an empty string.
        /// </summary>
        public string GetSwimBlock(string fileText, string keyword)
        {
            var matches = Regex.Match(fileText, "\\[\\s*" + keyword + @"[^\[]+",RegexOptions.IgnoreCase);
            return matches.Value.Trim();
        }

        public void GetSwimBlockLines(string fileText, string keyword, ref int lineStart, ref int lineEnd)
        {
            var allLines = splitLines(fileText);
            lineStart = lineEnd = 0;
            var candidates = allLines.Select((text, index) => new { text, lineNumber = index + 1 })
                .Where(x => x.text.Contains("[" + keyword + "]"));
            foreach (var candidate in candidates)
            {
                if (candidate != null)
                {
                    lineStart = candidate.lineNumber;
                }
            }

            if (lineStart != 0)
            {
                var section = GetSwimBlock(fileText, keyword);
                var sectionLines = splitLines(section);
                lineEnd = lineStart + sectionLines.Length - 1;
            }
            
        }
        
        private void clearComentLines(ref string lines)
        {
            // Deletes every line whose first non-blank character is ';', the last line too, and
            // trims the block again, so a section holding only comments reads as empty.
            lines = Regex.Replace(lines, @"^\s*;(.*)(\r?\n)?", "", RegexOptions.Multiline).Trim();
        }

        private string[] splitValues(string input)
        {
            // Each line's inline comment (from its ';') is dropped first. Then newlines, tabs and
            // runs of whitespace all collapse to single spaces so a block can be tokenised as one
            // flat stream, e.g. "N1\t10.5  20\r\nN2 3 4" becomes "N1 10.5 20 N2 3 4".
            input = Regex.Replace(input, @";[^\r\n]*", "");
            input = Regex.Replace(input, @"(\r?\n)", " ");
            input = Regex.Replace(input, @"\t", " ");
            input = Regex.Replace(input, @"\s+", " ");
            return input.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Every LF or CRLF becomes a break. The result always has at least one element, and an
        /// empty input gives one empty string, so for an absent section the readers' loops from
        /// index 1 do nothing.
        /// </summary>
        private string[] splitLines(string input)
        {
            input = Regex.Replace(input, @"(\r?\n)", "@");
            return input.Split('@');
        }

        /// <summary>
        /// Returns one slot per requested index. Parsing stops at the first token that is not an
        /// en-US float and leaves that slot and all later ones at 0; for example, the tokens "7"
        /// and "x" give [7, 0].
        /// </summary>
        private double[] parseLine(string[] values, int[] indexes)
        {
            var res = new double[indexes.Length];
            for (int i = 0; i < indexes.Length; i++)
            {
                double val;
                if (Double.TryParse(values[indexes[i]], NumberStyles.Float, _swmmCulture, out val))
                {
                    res[i] = val;
                }
                else
                {
                    return res;
                }
            }
            return res;
        }

        private OutFall.OutFallTypes parseOutfallType(string value)
        {
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "Free"))
            {
                return OutFall.OutFallTypes.Free;
            }

            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "Fixed"))
            {
                return OutFall.OutFallTypes.Fixed;
            }

            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "Normal"))
            {
                return OutFall.OutFallTypes.Normal;
            }

            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "Tidal"))
            {
                return OutFall.OutFallTypes.Tidal;
            }

            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "TimeSeries"))
            {
                return OutFall.OutFallTypes.TimeSeries;
            }

            throw new NotImplementedException("Unable to parse swim outfall Type: " + value);
        }

        /// <summary>
        /// Maps each outfall type to its uppercase file keyword. An undefined enum value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string GetOutfallString(OutFall.OutFallTypes outFall)
        {
            switch (outFall)
            {
                case OutFall.OutFallTypes.Free:
                    return "FREE";
                case OutFall.OutFallTypes.Normal:
                    return "NORMAL";
                case OutFall.OutFallTypes.Fixed:
                    return "FIXED";
                case OutFall.OutFallTypes.Tidal:
                    return "TIDAL";
                case OutFall.OutFallTypes.TimeSeries:
                    return "TIMESERIES";
                default:
                    throw new ArgumentOutOfRangeException("outFall", outFall, null);
            }
        }
        
        /// <summary>
        /// Este método obtiene todos los timeseries dentro del archivo Swmm,
        /// ya que dentro del mismo archivo se guardan todas las timseries.
        /// Antes se hacia agrupando por time serie, pero caida muchos problemas
        /// ya que las timeseries se guardan por punto, y no seran siempre eficientes
        /// las consultas ya que pueden haber miles. Este metodo toma el actual
        /// y los agrupa de forma que devuelve una lista de timeseries.
        /// </summary>
        /// <param name="fileText"></param>
        /// <returns></returns>
        public IList<TimeSeries> GetTimeSeries(string fileText)
        
        {
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            List<TimeSeries> timeSeries = new List<TimeSeries>();
            // The ']' limits the match to a header whose name is followed directly by ']', in any
            // letter case. After the header token at index 0, tokens are read in groups of four
            // (name, date, time, value), so every entry must carry a date or the grouping shifts.
            var timeSeriesBlock = GetSwimBlock(fileText, "TimeSerieS]");
            clearComentLines(ref timeSeriesBlock);
            var tsLine = splitValues(timeSeriesBlock);
            // An absent or empty section leaves no token at index 1, so this line throws.
            string currspName = tsLine[1];
            var date = tsLine[2] + ' ' + tsLine[3];
            var value = tsLine[4];
            var  valueDate = Convert.ToDateTime(date);
            var valueData = Convert.ToDouble(value.ToString(_swmmCulture));
            var tseries = new TimeSeries()
            {
                Parameter = ParameterManager.Instance.GetByName(currspName)

            };
            var tserValue = new TimeSeriesValue(valueDate, valueData);
            tseries.AddSeriesValue(tserValue);

            // Consecutive groups with the same name, compared ignoring case, feed one TimeSeries;
            // a different name stores the current series and starts another. For example, groups
            // TS1, TS1, TS2 give two series holding two values and one value. A name that
            // reappears later starts a new series rather than rejoining its first one.
            for (int i = 5; i < tsLine.Length; i += 4)
            {
                var spName = tsLine[i];
                if (StringComparer.InvariantCultureIgnoreCase.Equals(spName, currspName))
                {
                    date = tsLine[i + 1] + ' ' + tsLine[i + 2];
                    value = tsLine[i + 3];
                    valueDate = Convert.ToDateTime(date);
                    valueData = Convert.ToDouble(value.ToString(_swmmCulture));
                    tserValue = new TimeSeriesValue(valueDate, valueData);
                    tseries.AddSeriesValue(tserValue);
                }
                else
                {
                    timeSeries.Add(tseries);
                    currspName = tsLine[i];
                    date = tsLine[i + 1] + ' ' + tsLine[i + 2];
                    value = tsLine[i + 3];
                    valueDate = Convert.ToDateTime(date);
                    valueData = Convert.ToDouble(value.ToString(_swmmCulture));
                    tseries = new TimeSeries()
                    {
                        Parameter = ParameterManager.Instance.GetByName(currspName)
                    };
                    tserValue = new TimeSeriesValue(valueDate, valueData);
                    tseries.AddSeriesValue(tserValue);
                }                
            }
            // The last run has no following name change to close it, so it is stored here.
            timeSeries.Add(tseries);
            return timeSeries;
        }
        /// <summary>
        /// Collects every value of the named series from the whole section. serieno numbers runs of
        /// consecutive groups with the same name, compared case-sensitively, and the result's ID is
        /// the run number of the last matching run. For example, runs A, B, A searched for "a"
        /// collect both A runs, with value IDs 1, 2 and so on, and give series ID 3. When nothing
        /// matches, the series is empty and its ID stays 1.
        /// </summary>
        public TimeSeries GetTimeSeries(string fileText, string TimeSeriesName)
        {
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            var tseries = new TimeSeries();
            var currseries = 1;
            var serieno = 1;
            var tsvalueno = 1;
            var timeSeriesBlock = GetSwimBlock(fileText, "TimeSerieS]");
            clearComentLines(ref timeSeriesBlock);
            var tsLine = splitValues(timeSeriesBlock);
            var date = string.Empty;
            var valueDate = new DateTime();
            var valueData = 0.0;
            var tserValue = new TimeSeriesValue();
            var currspName = tsLine[1];
            for (int i = 1; i < tsLine.Length; i += 4)
            {
                var spName = tsLine[i];
                if (!currspName.Equals(spName))
                {
                    currspName = tsLine[i];
                    serieno = serieno + 1;
                }
                if (StringComparer.InvariantCultureIgnoreCase.Equals(spName, TimeSeriesName))
                {
                    currseries = serieno;
                    date = tsLine[i + 1] + ' ' + tsLine[i + 2];
                    var value = tsLine[i + 3];
                    valueDate = Convert.ToDateTime(date);
                    valueData = Convert.ToDouble(value.ToString(_swmmCulture));
                    tserValue = new TimeSeriesValue(valueDate, valueData) { ID = tsvalueno };
                    tseries.AddSeriesValue(tserValue);
                    tsvalueno = tsvalueno + 1;
                }
            }
            tseries.ID = currseries;
            // The parameter is looked up by the requested name, not by the spelling used in the
            // file.
            tseries.Parameter = ParameterManager.Instance.GetByName(TimeSeriesName);
            return tseries;
        }

        #region Utility Methods

        /// <summary>
        /// Static and independent of any parsed file. proj starts as the WGS 1984 Proj4 string from
        /// DotSpatial and is passed by reference to GetData for the PROJ4_STRING entry, so that
        /// starting value is what gets returned unless GetData replaces it.
        /// </summary>
        public static string GetSWMMProj4String(string fileName)
        {
            string proj = KnownCoordinateSystems.Geographic.World.WGS1984.ToProj4String(); 
            var reader = new CalviNor.Utils.EnterData(fileName, FileAccess.Read, true);

            reader.GetData("PROJ4_STRING", ref proj);
           

            return proj;
        }

        #endregion

    }
}
