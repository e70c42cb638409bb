using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CalviNor.GIS.LayerManager;
using CalviNor.GIS.LayerManager.Style;
using CalviNor.HydraulicStructures.Domain;
using CalviNor.HydraulicStructures.Domain.StormWater;
using CalviNor.Models.Swmm.Utils.Properties;
using CalviNor.Shared.Business;
using CalviNor.Shared.Domain;
using CalviNor.Utils;
using DotSpatial.Projections;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using Pump = CalviNor.HydraulicStructures.Domain.Pump;
using CrossSection = CalviNor.HydraulicStructures.Domain.StormWater.CrossSection;

namespace CalviNor.Models.Swmm.Utils
{
    public class SwmmDataFileEditor
    {
        public static void WriteSWMMInputFile(string fileName, WaterDrainageSystem waterDrainageSystem, string proj4, DateTime start, DateTime end)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("[TITLE]");
            sb.AppendLine("Automaticly generated INP file from: " + waterDrainageSystem.Name);
            sb.AppendLine("PROJ4_STRING  : " + proj4);
            sb.AppendLine("");
            sb.AppendLine("[OPTIONS]");
            sb.AppendLine("FLOW_UNITS           CMS");
            sb.AppendLine("INFILTRATION         GREEN_AMPT");
            sb.AppendLine("FLOW_ROUTING         DYNWAVE");
            sb.AppendLine("START_DATE           " + start.ToString("MM/dd/yyyy"));
            sb.AppendLine("START_TIME           " + start.ToString("HH:mm:ss"));
            sb.AppendLine("REPORT_START_DATE    " + start.ToString("MM/dd/yyyy"));
            sb.AppendLine("REPORT_START_TIME    " + start.ToString("HH:mm:ss"));
            sb.AppendLine("END_DATE             " + end.ToString("MM/dd/yyyy"));
            sb.AppendLine("END_TIME             " + end.ToString("HH:mm:ss"));
            sb.AppendLine("SWEEP_START           01/01");
            sb.AppendLine("SWEEP_END            12/31");
            sb.AppendLine("DRY_DAYS             0");
            sb.AppendLine("REPORT_STEP          00:05:00");
            sb.AppendLine("WET_STEP             00:02:00");
            sb.AppendLine("DRY_STEP             00:02:00");
            sb.AppendLine("ROUTING_STEP         0:00:05 ");
            sb.AppendLine("ALLOW_PONDING        YES");
            sb.AppendLine("INERTIAL_DAMPING     NONE");
            sb.AppendLine("VARIABLE_STEP        0.75");
            sb.AppendLine("LENGTHENING_STEP     1");
            sb.AppendLine("MIN_SURFAREA         0");
            sb.AppendLine("NORMAL_FLOW_LIMITED  BOTH");
            sb.AppendLine("SKIP_STEADY_STATE    NO");
            sb.AppendLine("FORCE_MAIN_EQUATION  H-W");
            sb.AppendLine("LINK_OFFSETS         ELEVATION");
            sb.AppendLine("MIN_SLOPE            0");
            sb.AppendLine("IGNORE_RAINFALL      YES");
            sb.AppendLine("");
            sb.AppendLine("[EVAPORATION]");
            sb.AppendLine(";;Evap Data      Parameters");
            sb.AppendLine(";;-------------- ----------------");
            sb.AppendLine("CONSTANT         0.0");
            sb.AppendLine("DRY_ONLY NO");
            sb.AppendLine("");
            sb.AppendLine("[JUNCTIONS]");
            sb.AppendLine(";ID              Invert     MaxDepth   InitDepth  SurDepth   Aponded     ");
            foreach (Junction junction in waterDrainageSystem.Junctions)
            {
                sb.AppendLine(junction.ExternalId + "    " + junction.Elevation.ToString("F2") + "    " + junction.MaxDepth.ToString("F6") + "    " + junction.InitialDepth.ToString("F6") + "    " + junction.SurchargeDepth.ToString("F6") + "    " + junction.PondedArea.ToString("F6"));
            }
            sb.AppendLine("");
            sb.AppendLine("[OUTFALLS]");
            sb.AppendLine(";ID              Invert     Type       Stage Data       Gated     ");
            foreach (OutFall outfall in waterDrainageSystem.Outfalls)
            {
                string gated = outfall.TidalGate ? "YES" : "NO";
                sb.AppendLine(outfall.ExternalId + "    " + outfall.InvertLevel.ToString("F2") + "    " + outfall.Type + "    " + outfall.StageData + "    " + gated);
            }
            sb.AppendLine("");
            sb.AppendLine("[STORAGE]");
            sb.AppendLine(";ID              Invert   MaxDepth   InitDepth  Shape      Curve Name/Params                     Fevap    Seepage     ");
            foreach (StorageUnit storageUnit in waterDrainageSystem.StorageUnits)
            {
                string shapeParam = storageUnit.Coefficient.ToString("F2") + " " + storageUnit.Exponent.ToString("F2")
                         + " " + storageUnit.Constant.ToString("F2") + " 0 0";
                if (storageUnit.CurveType == StorageUnit.StorageUnitCurveTypes.Tabular)
                {
                   shapeParam = storageUnit.CurveNameParams + " 0 0";
                }
                sb.AppendLine(storageUnit.ExternalId + "    " + storageUnit.Elevation.ToString("F2") + "    " + storageUnit.MaxDepth.ToString("F6") + "    " + storageUnit.InitialDepth.ToString("F6") + "    " + storageUnit.CurveType.ToString() + "    " + shapeParam);
            }
            sb.AppendLine("");
            sb.AppendLine("[CONDUITS]");
            sb.AppendLine(";ID              	Node1           	Node2           	Length      	Roughness   	InOffset   OutOffset  InitFlow   MaxFlow");
            foreach (Pipe pipe in waterDrainageSystem.Pipes)
            {
                string flow = "FreeSurface";
                if (pipe.FlowType == Pipe.FlowTypes.Pressurized)
                {
                    flow = "Pressurized";
                }

                string invertOff = "*";
                if (pipe.ElevationStartInvert > 0 || pipe.ElevationStartInvert < 0)
                {
                    invertOff = pipe.ElevationStartInvert.ToString("F2");
                }

                string exitInv = "*";
                if (pipe.ElevationStopInvert > 0 || pipe.ElevationStopInvert < 0)
                {
                    exitInv = pipe.ElevationStopInvert.ToString("F2");
                }

                string flowString = "0";
                if (!pipe.Service)
                {
                    flowString = "0.000000000001";
                }

                sb.AppendLine(pipe.ExternalId + "   " + pipe.StartNode.ExternalId + "   " + pipe.EndNode.ExternalId + "   " + pipe.Geometry.Length.ToString("F2") + "   " + pipe.Rugosity.ToString() + "   " + invertOff + " " + exitInv + " 0 "+ flowString + ";" + pipe.Material + " " + pipe.InstallationYear + " " + flow);
            }
            sb.AppendLine("");
            if (waterDrainageSystem.Pumps.Count > 0)
            {
                sb.AppendLine("[PUMPS]");
                sb.AppendLine(";ID      From Node        To Node          Pump Curve       Status   Sartup Shutoff");
                foreach (Pump pump in waterDrainageSystem.Pumps)
                {
                    string status = pump.PumpStatus ? "ON" : "OFF";
                    sb.AppendLine(pump.ExternalId + "   " + pump.StartNode.ExternalId + "   " + pump.EndNode.ExternalId + "   " + pump.PumpCurve + "   " + status + "   " + pump.PumpStartDepth.ToString("F2") + "   " + pump.PumpShutdownDepth.ToString("F2"));
                }
                sb.AppendLine("");
            }
            sb.AppendLine("[XSECTIONS]");
            sb.AppendLine(";;Link            Shape        Geom1            Geom2      Geom3      Geom4      Barrels");
            sb.AppendLine(";;-------------- ------------ ---------------- ---------- ---------- ---------- ----------");
            foreach (Pipe pipe in waterDrainageSystem.Pipes)
            {
                string type = null;
                if (pipe.FlowType == Pipe.FlowTypes.Pressurized)
                {
                    type = "FORCE_MAIN";
                }
                else if (pipe.SectionType == Pipe.SectionTypes.Irregular)
                {
                    type = "IRREGULAR";
                }
                else if (pipe.SectionType == Pipe.SectionTypes.RectangularOpen)
                {
                    type = "RECT_OPEN";
                }
                else
                {
                    type = pipe.SectionType == Pipe.SectionTypes.Circular ? "CIRCULAR" : "RECT_CLOSED";
                }

                string g1 = "0";
                string g2 = "0";
                string g3 = "0";
                string g4 = "0";

                switch (pipe.SectionType)
                {
                    case Pipe.SectionTypes.Circular:
                        g1 = (pipe.Diameter / 1000d).ToString();
                        if (pipe.FlowType == Pipe.FlowTypes.Pressurized)
                        {
                            g2 = (1 / pipe.Rugosity).ToString("F2"); 
                        }
                        break;
                    case Pipe.SectionTypes.Rectangular:
                        g1 = pipe.Height.ToString("F2");
                        g2 = pipe.Width.ToString("F2");
                        if (pipe.FlowType == Pipe.FlowTypes.Pressurized)
                        {
                           g3 = (1 / pipe.Rugosity).ToString("F2"); 
                        }
                        break;
                    case Pipe.SectionTypes.RectangularOpen:
                        g1 = pipe.Height.ToString("F2");
                        g2 = pipe.Width.ToString("F2");
                        break;
                    case Pipe.SectionTypes.Irregular:
                        g1 = pipe.TransectName;
                        break;
                }

                sb.AppendLine(pipe.ExternalId + "   " + type + "   " + g1 + "   " + g2 + "   " + g3 + "  " + g4 + "  1");
            }

            sb.AppendLine("");

            if (waterDrainageSystem.Transects.Count > 0)
            {
                sb.AppendLine("[TRANSECTS]");
                sb.AppendLine(";;Transect Data in HEC-2 format");
                sb.AppendLine(";;");

                foreach (Transect transect in waterDrainageSystem.Transects)
                {
                    sb.AppendLine("NC  " + transect.ManningLeft + "    " + transect.ManningRight + "     " + transect.ManningChannel);
                    sb.AppendLine("X1  " + transect.Name + "    " + transect.ElevationStationPairs.Count + "    " + transect.StationEndLeftOverbank.ToString("F2") + "     " + transect.StationEndRightOverbank.ToString("F2") + "  0    0    0    0     0     0");
                    foreach (List<double> doubles in splitList(transect.ElevationStationPairs.SelectMany(x => new List<double>() { x.Key, x.Value }).ToList(), 10))
                    {
                        sb.AppendLine("GR " + string.Join(" ", doubles.Select(f => f.ToString("F4"))));
                    }
                    sb.AppendLine(";");
                }
            }


            sb.AppendLine("[INFLOWS]");
            sb.AppendLine(";;                                                 Param    Units    Scale    Baseline Baseline");
            sb.AppendLine(";;Node           Parameter        Time Series      Type     Factor   Factor   Value    Pattern");

            foreach (Junction junction in waterDrainageSystem.Lateralnflows)
            {
                sb.AppendLine(junction.ExternalId + "              FLOW             DefaultDischarge FLOW     1.0      1 ");
            }
            sb.AppendLine("");

            sb.AppendLine("[DWF]");
            sb.AppendLine(";;Node           Parameter        BaseDWF    Patterns");

            foreach (Junction junction in waterDrainageSystem.Junctions)
            {
                if (junction.BaseDWF > 0)
                {
                    string pattern = "DefaultPattern";
                    if (!string.IsNullOrEmpty(junction.PatternName))
                    {
                        pattern = junction.PatternName;
                    }
                    sb.AppendLine(junction.ExternalId + " FLOW " + (junction.BaseDWF).ToString("F6") + " " + pattern);
                }
            }
            sb.AppendLine("");

            sb.AppendLine("[CURVES]");

            sb.AppendLine(";Curve          Type       X-Value    Y-Value   ");

            foreach (PumpCurve pumpCurve in waterDrainageSystem.PumpCurves)
            {
                sb.AppendLine(";" + pumpCurve.Description);
                for (int j = 0; j < pumpCurve.CurveData.Count; j++)
                {
                    if (j == 0)
                    {
                        sb.AppendLine(pumpCurve.Name + "    " + pumpCurve.Type + "    " + pumpCurve.CurveData[j].Key.ToString("F2") + "    " + pumpCurve.CurveData[j].Value.ToString("F2"));
                    }
                    else
                    {
                        sb.AppendLine(pumpCurve.Name + "                 " + pumpCurve.CurveData[j].Key.ToString("F2") + "    " + pumpCurve.CurveData[j].Value.ToString("F2"));
                    }
                }
            }
            sb.AppendLine("");


            sb.AppendLine("[TIMESERIES]");
            sb.AppendLine(";Time Series    Date       Time       Value");
            sb.AppendLine("DefaultDischarge 10/9/2005  00:00        0");
            sb.AppendLine("DefaultDischarge 10/10/2005  00:00        0");
            sb.AppendLine("");


            sb.AppendLine("[PATTERNS]");
            sb.AppendLine(";Pattern        Type       Multipliers");
            if (!waterDrainageSystem.Patterns.Any(x => x.Oid == "DefaultPattern"))
            {
                sb.AppendLine("DefaultPattern HOURLY        1.0 1.0 1.0 1.0 1.0 1.0");
                sb.AppendLine("DefaultPattern               1.0 1.0 1.0 1.0 1.0 1.0");
                sb.AppendLine("DefaultPattern               1.0 1.0 1.0 1.0 1.0 1.0");
                sb.AppendLine("DefaultPattern               1.0 1.0 1.0 1.0 1.0 1.0");
            }
            foreach (Pattern pattern in waterDrainageSystem.Patterns)
            {
                var splitterList = splitList(pattern.DataValues.Select(x => x.Factor).ToList(), 6);
                int i = 0;
                foreach (var splitter in splitterList)
                {
                    if (i == 0)
                    {
                        sb.AppendLine(pattern.Oid + " HOURLY        " + string.Join(" ", splitter.Select(f => f.ToString("F6"))));

                    }
                    else
                    {
                        sb.AppendLine(pattern.Oid + "               " + string.Join(" ", splitter.Select(f => f.ToString("F6"))));
                    }
                    i++;
                }
                sb.AppendLine(";");
            }
            sb.AppendLine("");

            sb.AppendLine("[REPORT]");
            sb.AppendLine(";;Reporting Options");
            sb.AppendLine("INPUT NO");
            sb.AppendLine("CONTROLS NO");
            sb.AppendLine("SUBCATCHMENTS ALL");
            sb.AppendLine("NODES ALL");
            sb.AppendLine("LINKS ALL");
            sb.AppendLine("");

            sb.AppendLine("[COORDINATES]");
            sb.AppendLine(";Node            	X-Coord         	Y-Coord");

            foreach (Junction junction in waterDrainageSystem.Junctions)
            {
                IPoint point = junction.Geometry as IPoint;
                sb.AppendLine(junction.ExternalId + "   " + point.X.ToString("F6") + "    " + point.Y.ToString("F6"));
            }
            foreach (StorageUnit storage in waterDrainageSystem.StorageUnits)
            {
                IPoint point = storage.Geometry as IPoint;
                sb.AppendLine(storage.ExternalId + "   " + point.X.ToString("F6") + "    " + point.Y.ToString("F6"));
            }
            foreach (OutFall outFall in waterDrainageSystem.Outfalls)
            {
                IPoint point = outFall.Geometry as IPoint;
                sb.AppendLine(outFall.ExternalId + "   " + point.X.ToString("F6") + "    " + point.Y.ToString("F6"));
            }
            sb.AppendLine("");
            sb.AppendLine("[VERTICES]");
            sb.AppendLine(";Link            	X-Coord         	Y-Coord");
            foreach (Pipe pipe in waterDrainageSystem.Pipes)
            {
                if (pipe.Geometry is ILineString)
                {
                    for (int i = 1; i < pipe.Geometry.Coordinates.Length - 1; i++)
                    {
                        sb.AppendLine(pipe.ExternalId + "   " + pipe.Geometry.Coordinates[i].X.ToString("F6") + "    " + pipe.Geometry.Coordinates[i].Y.ToString("F6"));
                    }
                }
            }
            foreach (Pump pump in waterDrainageSystem.Pumps)
            {
                if (pump.Geometry is ILineString)
                {
                    for (int i = 1; i < pump.Geometry.Coordinates.Length - 1; i++)
                    {
                        sb.AppendLine(pump.ExternalId + "   " + pump.Geometry.Coordinates[i].X.ToString("F6") + "    " + pump.Geometry.Coordinates[i].Y.ToString("F6"));
                    }
                }
            }
            sb.AppendLine("");

            File.WriteAllText(fileName, sb.ToString());
        }
        public static void ProcessAndConnectSWMMProject(string swmmProjectInput, string swmmProjectOutput, string connectionPoints, GridData dtm, string dtmCoordinateSystem, string[] dischargeList, string swmmCoordinateSystem, DateTime? start = null, DateTime? end = null, IProgress<Tuple<int,string>>progress = null)
        {

            if (progress != null)
            {
                progress.Report(new Tuple<int, string>(0, "Starting Task..."));
            }

            try
            {
                SwmmDataFileReader reader = new SwmmDataFileReader(swmmProjectInput);

                ProjectionInfo dtmProjectionInfo = null;
                if (!String.IsNullOrEmpty(dtmCoordinateSystem))
                {
                    dtmProjectionInfo = ProjectionInfo.FromProj4String(dtmCoordinateSystem);
                }

                ProjectionInfo swmmProjectionInfo = null;
                if (!String.IsNullOrEmpty(swmmCoordinateSystem))
                {
                    swmmProjectionInfo = ProjectionInfo.FromProj4String(swmmCoordinateSystem);
                }

                if (progress != null)
                {
                    progress.Report(new Tuple<int, string>(5, "Setting up Coordinate Transformation..."));
                }


                DotSpatial.Projections.CoordinateTransformation coordinateTransformation = null;
                if (dtmProjectionInfo != null && swmmProjectionInfo != null && (dtmProjectionInfo.ToProj4String() != swmmProjectionInfo.ToProj4String()))
                {
                    coordinateTransformation = new CoordinateTransformation
                    {
                        Target = dtmProjectionInfo,
                        Source = swmmProjectionInfo
                    };
                }

                double metricConversionFactor = 1;
                double flowConversionFactor = 1;
                double areaConversionFactor = 1;
                double loadingConversionFactor = 1;
                if (reader.FlowUnits.Trim() == "CFS")
                {
                    flowConversionFactor = 0.028316846592000004;
                    metricConversionFactor = 0.3048;
                    areaConversionFactor = 0.092903040;
                    loadingConversionFactor = 0.028316846592000004;
                }
                else if (reader.FlowUnits.Trim() == "GPM")
                {
                    flowConversionFactor = 1 / 15850.32;
                    metricConversionFactor = 0.3048;
                    areaConversionFactor = 0.092903040;
                    loadingConversionFactor = 0.028316846592000004;
                }
                else if (reader.FlowUnits.Trim() == "MGD")
                {
                    flowConversionFactor = 0.043813;
                    metricConversionFactor = 0.3048;
                    areaConversionFactor = 0.092903040;
                    loadingConversionFactor = 0.028316846592000004;
                }
                else if (reader.FlowUnits.Trim() == "CMS")
                {
                    flowConversionFactor = 1;
                }
                else if (reader.FlowUnits.Trim() == "LPS")
                {
                    flowConversionFactor = 0.001;
                }
                else if (reader.FlowUnits.Trim() == "MLD")
                {
                    flowConversionFactor = 0.011574;
                }

                if (coordinateTransformation != null)
                {
                    
                    if (progress != null)
                    {
                        progress.Report(new Tuple<int, string>(10, "Applying up Coordinate Transformation..."));
                    }


                    foreach (Node node in reader.Nodes)
                    {
                        node.Geometry = GeometryTransform.TransformGeometry(node.Geometry, coordinateTransformation.Source, coordinateTransformation.Target, NetTopologySuite.Geometries.GeometryFactory.Default);
                    }

                    foreach (NamedGeometry vertex in reader.Vertices)
                    {
                        vertex.Geometry = GeometryTransform.TransformGeometry(vertex.Geometry, coordinateTransformation.Source, coordinateTransformation.Target, NetTopologySuite.Geometries.GeometryFactory.Default);
                    }

                    foreach (Junction junction in reader.Junctions)
                    {
                        junction.Geometry = GeometryTransform.TransformGeometry(junction.Geometry, coordinateTransformation.Source, coordinateTransformation.Target, NetTopologySuite.Geometries.GeometryFactory.Default);
                    }
                }

                if (progress != null)
                {
                    progress.Report(new Tuple<int, string>(15, "Finding grid cells..."));
                }

                GridData ponded = GridDataFactory.CreateBaseMatrix(dtm, -99,0);

                foreach (Junction junction in reader.Junctions)
                {
                    GridPoint gridPoint = ponded.Grid.GetGridPoint(junction.Geometry as IPoint);
                    if (gridPoint != null)
                    {
                        ponded.Values[gridPoint.I, gridPoint.J] += 1;
                        junction.GridI = gridPoint.I;
                        junction.GridJ = gridPoint.J;
                    }
                }

                if (progress != null)
                {
                    progress.Report(new Tuple<int, string>(35, "Calculating ponded area..."));
                }

                for (int i = 0; i < ponded.Grid.IUB; i++)
                {
                    for (int j = 0; j < ponded.Grid.JUB; j++)
                    {
                        if (ponded.Values[i, j] >= 1)
                        {
                            IPolygon gridPolygon = ponded.Grid.GetPolygon(i, j);
                            var nodesInside = reader.Junctions.Where(n => n.GridI == i && n.GridJ == j).ToList();
                        
                            double cellArea = 0;
                            if (dtm.Grid.GeographicCoordinates)
                            {
                                cellArea = GPSUtility.CalculateDistanceBetweenGPSCoordinates(gridPolygon.Coordinates[0], gridPolygon.Coordinates[3]) *
                                        GPSUtility.CalculateDistanceBetweenGPSCoordinates(gridPolygon.Coordinates[0], gridPolygon.Coordinates[1]);
                            }
                            else
                            {
                                cellArea = gridPolygon.Area;
                            }

                            if (Math.Abs(ponded.Values[i, j] - nodesInside.Count) > 0.00001 && Debugger.IsAttached)
                            {
                                Debugger.Break();
                            }

                            foreach (Junction junction in nodesInside)
                            {
                                junction.PondedArea = cellArea / Convert.ToDouble(ponded.Values[i, j]);
                            }
                        }
                    }
                }

                if (progress != null)
                {
                    progress.Report(new Tuple<int, string>(50, "Writing new file..."));
                }

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("[TITLE]");
                sb.AppendLine(";;Project Title/Notes");
                foreach (string line in reader.TitleLines.Where(l => dtmProjectionInfo == null || !l.Trim().StartsWith("PROJ4_STRING")))
                {
                    sb.AppendLine(line);
                }
                sb.AppendLine("Automatic updated file to connect to MOHID Land - DO NOT EDIT");
                
                if (dtmProjectionInfo!=null)
                {
                    sb.AppendLine("PROJ4_STRING               : " + dtmProjectionInfo.ToProj4String());
                }

                sb.AppendLine("SOURCE_MODEL               : " + swmmProjectInput.Replace(".tmp.inp",""));
                sb.AppendLine("");

                string startDateToPut = reader.StartDate;
                string startTimeToPut = reader.StartTime;
                if (start.HasValue)
                {
                    startDateToPut = start.Value.ToString("MM/dd/yyyy");
                    startTimeToPut = start.Value.Hour.ToString("00") + ":" +
                                     start.Value.Minute.ToString("00") + ":" +
                                     start.Value.Second.ToString("00");
                }
                string endDateToPut = reader.EndDate;
                string endTimeToPut = reader.EndTime;
                if (end.HasValue)
                {
                    endDateToPut = end.Value.ToString("MM/dd/yyyy");
                    endTimeToPut = end.Value.Hour.ToString("00") + ":" +
                                     end.Value.Minute.ToString("00") + ":" +
                                     end.Value.Second.ToString("00");
                }

                sb.AppendLine("[OPTIONS]");
                sb.AppendLine(";;Option Value");
                sb.AppendLine("FLOW_UNITS           CMS");
                sb.AppendLine("INFILTRATION         GREEN_AMPT");
                sb.AppendLine("FLOW_ROUTING         DYNWAVE");
                sb.AppendLine("START_DATE           " + startDateToPut);
                sb.AppendLine("START_TIME           " + startTimeToPut);
                sb.AppendLine("REPORT_START_DATE    " + startDateToPut);
                sb.AppendLine("REPORT_START_TIME    " + startTimeToPut);
                sb.AppendLine("END_DATE             " + endDateToPut);
                sb.AppendLine("END_TIME             " + endTimeToPut);
                sb.AppendLine("SWEEP_START           01/01");
                sb.AppendLine("SWEEP_END            12/31");
                sb.AppendLine("DRY_DAYS             0");
                sb.AppendLine("REPORT_STEP          00:05:00");
                sb.AppendLine("WET_STEP             00:02:00");
                sb.AppendLine("DRY_STEP             00:02:00");
                sb.AppendLine("ROUTING_STEP         0:00:05 ");
                sb.AppendLine("ALLOW_PONDING        YES");
                sb.AppendLine("INERTIAL_DAMPING     NONE");
                sb.AppendLine("VARIABLE_STEP        0.75");
                sb.AppendLine("LENGTHENING_STEP     1");
                sb.AppendLine("MIN_SURFAREA         " + reader.MinSurfArea.ToString());
                sb.AppendLine("NORMAL_FLOW_LIMITED  BOTH");
                sb.AppendLine("SKIP_STEADY_STATE    NO");
                sb.AppendLine("FORCE_MAIN_EQUATION  H-W");
                sb.AppendLine("LINK_OFFSETS         " + (String.IsNullOrEmpty(reader.LinkOffsets) ? "DEPTH" : reader.LinkOffsets));
                sb.AppendLine("MIN_SLOPE            0");
                sb.AppendLine("IGNORE_RAINFALL      YES");
                sb.AppendLine("");
                sb.AppendLine("[EVAPORATION]");
                sb.AppendLine(";;Data Source    Parameters      ");
                sb.AppendLine(";;-------------- ----------------");
                sb.AppendLine(String.Format("{0,-17}{1,-16}", "CONSTANT", "0.0"));
                sb.AppendLine(String.Format("{0,-17}{1,-16}", "DRY_ONLY", "NO"));
                sb.AppendLine("");
                sb.AppendLine("[JUNCTIONS]");
                sb.AppendLine(";;Name           Elevation  MaxDepth   InitDepth  SurDepth   Aponded   ");
                sb.AppendLine(";;-------------- ---------- ---------- ---------- ---------- ----------");

                foreach (Junction junction in reader.Junctions)
                {
                    sb.AppendLine(String.Format("{0,-17}", junction.Name) + (junction.Name.Length >= 17 ? " " : "") + String.Format("{0,-11:F3}", junction.Elevation * metricConversionFactor) + String.Format("{0,-11:F3}", junction.MaxDepth * metricConversionFactor) + String.Format("{0,-11:F3}", junction.InitialDepth * metricConversionFactor) + String.Format("{0,-11:F3}", junction.SurchargeDepth * metricConversionFactor) + String.Format("{0,-11:F3}", junction.PondedArea));
                }
                sb.AppendLine("");

                if (reader.OutFalls.Count > 0)
                {
                    sb.AppendLine("[OUTFALLS]");
                    sb.AppendLine(";;Outfall        Invert    	Type      	Stage Data       Gated    Route To");
                    sb.AppendLine(";;-------------- ----------	----------	---------------- -------- ----------------");

                    foreach (OutFall outfall in reader.OutFalls)
                    {
                        string data = "";
                        if (outfall.Type == OutFall.OutFallTypes.Fixed)
                        {
                            data = (Convert.ToDouble(outfall.StageData) * metricConversionFactor).ToString();
                        }
                        else if (outfall.Type == OutFall.OutFallTypes.Free)
                        {
                            data = "";
                        }
                        else if (outfall.Type == OutFall.OutFallTypes.TimeSeries)
                        {
                            data = outfall.StageData;
                        }

                        string gated = outfall.TidalGate ? "YES" : "NO";
                        sb.AppendLine(String.Format("{0,-17}", outfall.Name) + (outfall.Name.Length >= 17 ? " " : "") + String.Format("{0,-11:F3}", outfall.InvertLevel * metricConversionFactor) + String.Format("{0,-11}", OutFall.GetOutfallString(outfall.Type)) + String.Format("{0,-17}", data) + (data.Length >= 17 ? " " : "") + String.Format("{0,-8}", gated));
                    }
                    sb.AppendLine("");
                }


                if (reader.StorageUnits.Count > 0)
                {
                    sb.AppendLine("[STORAGE]");
                    sb.AppendLine(";;Name           Elev.    MaxDepth   InitDepth  Shape      Curve Name/Params            N/A      Fevap    Psi      Ksat     IMD     ");
                    sb.AppendLine(";;-------------- -------- ---------- ----------- ---------- ---------------------------- -------- --------          -------- --------");

                    foreach (StorageUnit storageUnit in reader.StorageUnits)
                    {
                        string cnp = storageUnit.CurveNameParams;
                        if (storageUnit.CurveType == StorageUnit.StorageUnitCurveTypes.Functional)
                        {
                            string[] parts = storageUnit.CurveNameParams.Split(' ');
                            cnp = parts[0] + " " + parts[1] + " " + ((Convert.ToDouble(parts[2]) * areaConversionFactor)).ToString();
                        }

                        sb.AppendLine(String.Format("{0,-17}", storageUnit.Name) + (storageUnit.Name.Length >= 17 ? " " : "") + String.Format("{0,-9:F3}", storageUnit.Elevation * metricConversionFactor) + String.Format("{0,-11:F3}", storageUnit.MaxDepth * metricConversionFactor) + String.Format("{0,-12:F3}", storageUnit.InitialDepth * metricConversionFactor) + String.Format("{0,-11}", StorageUnit.GetStorageUnitCurveType(storageUnit.CurveType)) + String.Format("{0,-29}", cnp) + (cnp.Length >= 29 ? " " : "") + String.Format("{0,-9}", "0") + String.Format("{0,-9}", "0"));
                    }
                    sb.AppendLine("");
                }

                if (reader.Pipes.Count > 0)
                {
                    sb.AppendLine("[CONDUITS]");
                    sb.AppendLine(";;Name           From Node        To Node          Length     Roughness  InOffset   OutOffset  InitFlow   MaxFlow   ");
                    sb.AppendLine(";;-------------- ---------------- ---------------- ---------- ---------- ---------- ---------- ---------- ----------");
                    foreach (Pipe pipe in reader.Pipes)
                    {
                        sb.AppendLine(String.Format("{0,-17}", pipe.Name) + (pipe.Name.Length >= 17 ? " " : "") + String.Format("{0,-17}", pipe.StartNode.Name) + (pipe.StartNode.Name.Length >= 17 ? " " : "") + String.Format("{0,-17}", pipe.EndNode.Name) + (pipe.EndNode.Name.Length >= 17 ? " " : "") + String.Format("{0,-11:F3}", pipe.Length * metricConversionFactor) + String.Format("{0,-11}", pipe.Rugosity) + String.Format("{0,-11:F3}", pipe.InOffset * metricConversionFactor) + String.Format("{0,-11:F3}", pipe.OutOffset * metricConversionFactor) + String.Format("{0,-11:F5}",pipe.InitFlow * flowConversionFactor) + String.Format("{0,-11:F5}", pipe.MaxFlow * flowConversionFactor));
                    }
                    sb.AppendLine("");
                }

                if (reader.Orifices.Count > 0)
                {
                    sb.AppendLine("[ORIFICES]");
                    sb.AppendLine(";;Name           From Node        To Node          Type         Offset     Qcoeff     Gated    CloseTime ");
                    sb.AppendLine(";;-------------- ---------------- ---------------- ------------ ---------- ---------- -------- ----------");

                    foreach (Orifice orifice in reader.Orifices)
                    {

                        sb.AppendLine(String.Format("{0,-17}", orifice.Name) + (orifice.Name.Length >= 17 ? " " : "") + String.Format("{0,-17}", orifice.StartNode.Name) + (orifice.StartNode.Name.Length >= 17 ? " " : "") + String.Format("{0,-17}", orifice.EndNode.Name) + (orifice.EndNode.Name.Length >= 17 ? " " : "") + String.Format("{0,-13}", orifice.OrificeType) + String.Format("{0,-11:F3}", orifice.Offset * metricConversionFactor) + String.Format("{0,-11:F5}", orifice.DischargeCoefficient) + String.Format("{0,-9}", orifice.Gated ? "YES" : "NO") + String.Format("{0,-9}", orifice.CloseTime));
                    }
                    sb.AppendLine("");
                }

                if (reader.Outlets.Count > 0)
                {
                    sb.AppendLine("[OUTLETS]");
                    sb.AppendLine(";;Name           From Node        To Node          Offset     Type            QTable/Qcoeff    Qexpon     Gated   ");
                    sb.AppendLine(";;-------------- ---------------- ---------------- ---------- --------------- ---------------- ---------- --------");

                    foreach (Outlet outlet in reader.Outlets)
                    {
                        string qTableQCoef = "";
                        string qExpon = "";

                        if (outlet.OutletType == Outlet.OutletTypes.FunctionalDepth || outlet.OutletType == Outlet.OutletTypes.FunctionalHead)
                        {
                            qTableQCoef = Math.Round(Convert.ToDouble(outlet.QTableQCoef) * metricConversionFactor, 3).ToString(CultureInfo.InvariantCulture);
                            qExpon = outlet.QExpon.ToString();
                        }
                        else
                        {
                            qTableQCoef = outlet.CurveName;
                            qExpon = "";
                        }

                        sb.AppendLine(String.Format("{0,-17}", outlet.Name) + (outlet.Name.Length >= 17 ? " " : "") + String.Format("{0,-17}", outlet.StartNode.Name) + (outlet.StartNode.Name.Length >= 17 ? " " : "") + String.Format("{0,-17}", outlet.EndNode.Name) + (outlet.EndNode.Name.Length >= 17 ? " " : "") + String.Format("{0,-11:F3}", outlet.Offset * metricConversionFactor) + String.Format("{0,-16}", Outlet.GetStringFromType(outlet.OutletType)) + String.Format("{0,-17}",qTableQCoef) + (qTableQCoef.Length >= 17 ? " " : "")+String.Format("{0,-11}", qExpon) + (qExpon.Length >= 11 ? " " : "") + String.Format("{0,-8}", outlet.Gated ? "YES": "NO"));
                    }
                    sb.AppendLine("");
                }

                if (reader.CrossSections.Count > 0)
                {
                    sb.AppendLine("[XSECTIONS]");
                    sb.AppendLine(";;Link           Shape        Geom1            Geom2      Geom3      Geom4      Barrels    Culvert   ");
                    sb.AppendLine(";;-------------- ------------ ---------------- ---------- ---------- ---------- ---------- ----------");
                    foreach (CrossSection crossSection in reader.CrossSections)
                    {
                        double g1 = crossSection.Geometry1 * metricConversionFactor;
                        double g2;
                        if (crossSection.Type.Trim() == "FORCE_MAIN")
                        {
                            g2 = crossSection.Geometry2;
                        }
                        else
                        {
                            g2 = crossSection.Geometry2 * metricConversionFactor;
                        }

                        double g3;
                        if (crossSection.Type.Trim() == "TRAPEZOIDAL" || crossSection.Type.Trim() == "POWER" || crossSection.Type.Trim() == "FORCE_MAIN" || crossSection.Type.Trim() == "HORIZ_ELLIPSE" || crossSection.Type.Trim() == "VERT_ELLIPSE" || crossSection.Type.Trim() == "ARCH")
                        {
                            g3 = crossSection.Geometry3;
                        }
                        else
                        {
                            g3 = crossSection.Geometry3 * metricConversionFactor;
                        }

                        double g4;
                        if (crossSection.Type.Trim() == "TRAPEZOIDAL")
                        {
                            g4 = crossSection.Geometry4;
                        }
                        else
                        {
                            g4 = crossSection.Geometry4 * metricConversionFactor;
                        }

                        sb.AppendLine(String.Format("{0,-17}", crossSection.Link.Name) + (crossSection.Link.Name.Length >= 17 ? " " : "") + String.Format("{0,-13}", crossSection.Type) + (crossSection.Type.Length >= 13 ? " " : "") + String.Format("{0,-17:F4}", crossSection.Type.Trim() == "IRREGULAR" ? ((Pipe)crossSection.Link).TransectName : (object)g1) + String.Format("{0,-11:F4}", g2) + String.Format("{0,-11:F4}", g3) + String.Format("{0,-11:F4}", g4) + String.Format("{0,-11}", crossSection.Barrels) + String.Format("{0,-17}", crossSection.CulvertCode));
                    }
                }
                sb.AppendLine("");

                if (reader.Transects.Count > 0)
                {
                    sb.AppendLine("[TRANSECTS]");
                    sb.AppendLine(";;Transect Data in HEC-2 format");
                    sb.AppendLine(";;");

                    foreach (Transect transect in reader.Transects)
                    {
                        sb.AppendLine("NC  " + transect.ManningLeft + "    " + transect.ManningRight + "     " + transect.ManningChannel);
                        sb.AppendLine("X1  " + transect.Name + "    " + transect.ElevationStationPairs.Count + "    " + (transect.StationEndLeftOverbank * metricConversionFactor).ToString("F2") + "     " + (transect.StationEndRightOverbank * metricConversionFactor).ToString("F2") + "  0    0    0    0     0     0");

                        foreach (List<double> doubles in splitList(transect.ElevationStationPairs.SelectMany(x => new List<double>() { x.Key * metricConversionFactor, x.Value * metricConversionFactor }).ToList(), 10))
                        {
                            sb.AppendLine("GR " + string.Join(" ", doubles.Select(f => f.ToString("F4"))));
                        }
                        sb.AppendLine(";");
                    }
                }

                
                sb.AppendLine("");
                sb.AppendLine("[INFLOWS]");
                sb.AppendLine(";;Node           Constituent      Time Series      Type     Mfactor  Sfactor  Baseline Pattern");
                sb.AppendLine(";;-------------- ---------------- ---------------- -------- -------- -------- -------- --------");
                foreach (string inflowLine in reader.InflowLines)
                {
                    string[] parts = inflowLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length > 6)
                    {
                        parts[6] = (Convert.ToDouble(parts[6])*flowConversionFactor).ToString();
                    }
                    sb.AppendLine(String.Format("{0,-17}", parts[0]) + (parts[0].Length >= 17 ? " " : "") + String.Format("{0,-17}", parts[1]) + (parts[1].Length >= 17 ? " " : "") + String.Format("{0,-17}", parts[2]) + (parts[2].Length >= 17 ? " " : "") + String.Format("{0,-9}", parts[3]) + (parts[3].Length >= 9 ? " " : "") + String.Format("{0,-9}", parts[4]) + (parts[4].Length >= 9 ? " " : "") + String.Format("{0,-9}", parts[5]) + (parts[5].Length >= 9 ? " " : "") + (parts.Length > 6 ? String.Format("{0,-9}", parts[6]) : " ") + (parts.Length > 7 ? String.Format("{0,-9}", parts[7]): " "));
                }
                sb.AppendLine("");

                if (reader.DataCurves.Count > 0)
                {
                    sb.AppendLine("[CURVES]");
                    sb.AppendLine(";;Name           Type       X-Value    Y-Value   ");
                    sb.AppendLine(";;-------------- ---------- ---------- ----------");

                    foreach (StromWaterDataCurve dataCurve in reader.DataCurves)
                    {
                        double multFlowByThis;
                        double multDepthByThis;
                        switch (dataCurve.CurveType)
                        {
                            case StromWaterDataCurve.CurveTypes.PumpCurve1: case StromWaterDataCurve.CurveTypes.PumpCurve2: case StromWaterDataCurve.CurveTypes.PumpCurve3: case StromWaterDataCurve.CurveTypes.PumpCurve4:
                                multFlowByThis = 1;
                                multDepthByThis = 1;
                                break;
                            case StromWaterDataCurve.CurveTypes.DiversionCurve:
                                multFlowByThis = flowConversionFactor;
                                multDepthByThis = flowConversionFactor;
                                break;
                            case StromWaterDataCurve.CurveTypes.ShapeCurve:
                                multFlowByThis = metricConversionFactor;
                                multDepthByThis = flowConversionFactor;
                                break;
                            case StromWaterDataCurve.CurveTypes.RatingCurve:
                                multFlowByThis = 1;
                                multDepthByThis = 1;
                                break;
                            case StromWaterDataCurve.CurveTypes.StorageCurve:
                                multFlowByThis = metricConversionFactor;
                                multDepthByThis = areaConversionFactor;
                                break;
                            case StromWaterDataCurve.CurveTypes.ControlCurve:
                                multFlowByThis = 1;
                                multDepthByThis = metricConversionFactor;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        sb.AppendLine(String.Format("{0,-17}", dataCurve.CurveName) + (dataCurve.CurveName.Length >= 17 ? " " : "") + String.Format("{0,-11}", StromWaterDataCurve.GetStringFromType(dataCurve.CurveType)) + String.Format("{0,10:F3}", dataCurve.XData[0] * multFlowByThis) + String.Format("{0,10:F3}", dataCurve.YData[0] * multDepthByThis));

                        for (int j = 1; j < dataCurve.XData.Count; j++)
                        {
                            sb.AppendLine(String.Format("{0,-17}", dataCurve.CurveName) + (dataCurve.CurveName.Length >= 17 ? " " : "") + String.Format("{0,-11}", " ") + String.Format("{0,10:F3}",dataCurve.XData[j] * multFlowByThis) +  String.Format("{0,10:F3}", dataCurve.YData[j] * multDepthByThis));
                        }
                    }
                    sb.AppendLine("");

                }

                if (reader.TimeSeriesLines.Count > 0)
                {
                    sb.AppendLine("[TIMESERIES]");
                    sb.AppendLine(";;Name           Date       Time       Value     ");
                    sb.AppendLine(";;-------------- ---------- ---------- ----------");

                    foreach (string line in reader.TimeSeriesLines)
                    {
                        string[] parts = line.Split(new char[]{' ','\t'}, StringSplitOptions.RemoveEmptyEntries);

                        string name = parts[0];
                        double factorMultiply;
                        if (reader.OutFalls.Any(x => x.Type == OutFall.OutFallTypes.TimeSeries && x.StageData.Trim() == name))
                        {
                            factorMultiply = metricConversionFactor;
                        }
                        else
                        {
                            factorMultiply = flowConversionFactor;
                        }
                        int length = parts.Length;
                        parts[length - 1] = (EnterData.ConvertToDouble(parts[length - 1]) * factorMultiply).ToString("F5");
                        if (length == 3)
                        {
                            sb.AppendLine(String.Format("{0,-17}", parts[0])+ (parts[0].Length >= 17 ? " " : "") + String.Format("{0,-11}", " ") + String.Format("{0,-11}", parts[1]) + (parts[1].Length >= 11 ? " " : "") + String.Format("{0,-9}", parts[2]));

                        }
                        else
                        {
                            sb.AppendLine(String.Format("{0,-17}", parts[0]) + (parts[0].Length >= 17 ? " " : "") + String.Format("{0,-11}", parts[1])+ String.Format("{0,-11}", parts[2]) + String.Format("{0,-9}", parts[3]));

                        }
                    }
                }

                if (reader.PatternLines.Count > 0)
                {
                    sb.AppendLine("[PATTERNS]");
                    sb.AppendLine(";;Name           Type       Multipliers");
                    sb.AppendLine(";;-------------- ---------- -----------");

                    foreach (string pattern in reader.PatternLines)
                    {
                        sb.AppendLine(pattern);
                    }
                    sb.AppendLine("");
                }
                sb.AppendLine("");

                sb.AppendLine("[COORDINATES]");
                sb.AppendLine(";;Node          	X-Coord           	Y-Coord           ");
                sb.AppendLine(";;--------------	------------------	------------------");

                foreach (Node node in reader.Nodes)
                {
                    IPoint p = node.Geometry as IPoint;
                    sb.AppendLine(String.Format("{0,-17}", node.Name) + (node.Name.Length >= 17 ? " " : "") + String.Format("{0,18:F6}", p.X) + String.Format("{0,18:F6}", p.Y));
                }

                if (reader.Vertices.Count > 0)
                {
                    sb.AppendLine("[VERTICES]");
                    sb.AppendLine(";;Link          	X-Coord           	Y-Coord           ");
                    sb.AppendLine(";;--------------	------------------	------------------");

                    foreach (NamedGeometry vertex in reader.Vertices)
                    {
                        IPoint p = vertex.Geometry as IPoint;
                        sb.AppendLine(String.Format("{0,-17}", vertex.Name) + (vertex.Name.Length >= 17 ? " " : "") + String.Format("{0,18:F6}", p.X) + String.Format("{0,18:F6}", p.Y));
                    }
                }
                sb.AppendLine("");
                sb.AppendLine("[REPORT]");
                sb.AppendLine(";;Reporting Options");
                sb.AppendLine("INPUT NO");
                sb.AppendLine("CONTROLS NO");
                sb.AppendLine("SUBCATCHMENTS NONE");
                sb.AppendLine("NODES ALL");
                sb.AppendLine("LINKS ALL");
                sb.AppendLine("");

                if (progress != null)
                {
                    progress.Report(new Tuple<int, string>(75, "Saving first file..."));
                }

                File.WriteAllText(swmmProjectOutput, sb.ToString());

                if (progress != null)
                {
                    progress.Report(new Tuple<int, string>(90, "Saving second file..."));
                }

                ponded.SaveAs(connectionPoints);

                if (progress != null)
                {
                    progress.Report(new Tuple<int,string>(99, "Finishing..."));
                }
            }
            catch (Exception e)
            {
                throw new InvalidDataException("Invalid data found during conversion", e);
            }
        }
        public static void ProcessSWMMProjectOLD(string swmmProjectInput, string swmmProjectOutput, string swmmNetworkOutput, string dtmFile, string[] dischargeList, DateTime? start=null, DateTime? end=null)
        {
        }
        
        /// <summary>
        /// Convert a SWMM .inp file from one coordinate system to another
        /// </summary>
        /// <param name="swmmProjectInput">The input file (swmm format)</param>
        /// <param name="swmmProjectOutput">The output file (swmm format)</param>
        /// <param name="source">Source Coordinate system</param>
        /// <param name="target">Target Coordinate system</param>
        public static void ConvertSWMMProjectCoordinates(string swmmProjectInput, string swmmProjectOutput, ProjectionInfo source, ProjectionInfo target)
        {
            Encoding fileEncoding = Encoding.GetEncoding("ISO-8859-1");

            CoordinateTransformation ct = new CoordinateTransformation();
            ct.Target = target;
            ct.Source = source;

            SwmmDataFileReader reader = new SwmmDataFileReader(swmmProjectInput );
            IList<Node> nodesList = reader.Nodes;
            IList<Catchment> catchmentsList = reader.Catchments;
            IList<NamedGeometry> vertices = reader.Vertices;

            Network network = new Network();
            int nodeId = 1;
            foreach (Node node in nodesList)
            {
                IPoint point = node.Geometry as IPoint;
                NetworkNode networkNode = new NetworkNode(network, nodeId, new Coordinate(point.X, point.Y));
                networkNode.Name = node.Name;
                networkNode.CrossSection = new CalviNor.Shared.Domain.CrossSection();
                networkNode.CrossSection.SectionType = CalviNor.Shared.Domain.CrossSection.CrossSectionTypes.Trapezoidal;
                network.Nodes.Add(networkNode);
                nodeId++;
            }

            foreach (NetworkNode networkNode in network.Nodes)
            {
                networkNode.Coordinate = GeometryTransform.TransformCoordinate(networkNode.Coordinate, ct.Source, ct.Target);
            }

            File.Copy(swmmProjectInput, swmmProjectOutput, true);
            IList<string> inputListLines = new List<string>(File.ReadAllLines(swmmProjectOutput, fileEncoding));
            int startLine = 0;
            int endLine = 0;
            string fileText = File.ReadAllText(swmmProjectOutput, fileEncoding);

            reader.GetSwimBlockLines(fileText, "MAP", ref startLine, ref endLine);
            if (startLine != 0 && endLine != 0)
            {
                for (int i = startLine; i < endLine; i++)
                {
                    if (inputListLines[i].StartsWith("DIMENSIONS"))
                    {
                        string[] values = splitValues(inputListLines[i]);
                        Coordinate lowerLeft = new Coordinate(Convert.ToDouble(values[1]), Convert.ToDouble(values[2]));
                        Coordinate upperRight = new Coordinate(Convert.ToDouble(values[3]), Convert.ToDouble(values[4]));
                        lowerLeft = GeometryTransform.TransformCoordinate(lowerLeft, ct.Source, ct.Target);
                        upperRight = GeometryTransform.TransformCoordinate(upperRight, ct.Source, ct.Target);
                        inputListLines[i] = "DIMENSIONS " + lowerLeft.X + " " + lowerLeft.Y + " " + upperRight.X + " " + upperRight.Y;
                        break;
                    }
                }
            }

            reader.GetSwimBlockLines(fileText, "SYMBOLS", ref startLine, ref endLine);
            if (startLine != 0 && endLine != 0)
            {
                for (int i = startLine; i < endLine; i++)
                {
                    if (!inputListLines[i].StartsWith(";"))
                    {
                        string[] values = splitValues(inputListLines[i]);
                        Coordinate coordinate = new Coordinate(Convert.ToDouble(values[1]), Convert.ToDouble(values[2]));
                        coordinate = GeometryTransform.TransformCoordinate(coordinate, ct.Source, ct.Target);
                        inputListLines[i] = inputListLines[i].Replace(values[1], Convert.ToString(coordinate.X));
                        inputListLines[i] = inputListLines[i].Replace(values[2], Convert.ToString(coordinate.Y));
                    }
                }
            }

            reader.GetSwimBlockLines(fileText, "LABELS", ref startLine, ref endLine);
            if (startLine != 0 && endLine != 0)
            {
                for (int i = startLine; i < endLine; i++)
                {
                    if (!inputListLines[i].StartsWith(";"))
                    {
                        string[] values = splitValues(inputListLines[i]);
                        Coordinate coordinate = new Coordinate(Convert.ToDouble(values[0]), Convert.ToDouble(values[1]));
                        coordinate = GeometryTransform.TransformCoordinate(coordinate, ct.Source, ct.Target);
                        inputListLines[i] = inputListLines[i].Replace(values[0], Convert.ToString(coordinate.X));
                        inputListLines[i] = inputListLines[i].Replace(values[1], Convert.ToString(coordinate.Y));
                    }
                }
            }

            File.WriteAllLines(swmmProjectOutput, inputListLines);

            fileText = File.ReadAllText(swmmProjectOutput, fileEncoding);
            reader.GetSwimBlockLines(fileText, "COORDINATES", ref startLine, ref endLine);
            if (startLine != 0 && endLine != 0)
            {
                for (int i = startLine - 1; i < endLine; i++)
                {
                    inputListLines.RemoveAt(startLine - 1);
                }
            }
            File.WriteAllLines(swmmProjectOutput, inputListLines);

            fileText = File.ReadAllText(swmmProjectOutput, fileEncoding);
            reader.GetSwimBlockLines(fileText, "VERTICES", ref startLine, ref endLine);
            if (startLine != 0 && endLine != 0)
            {
                for (int i = startLine - 1; i < endLine; i++)
                {
                    inputListLines.RemoveAt(startLine - 1);
                }
            }
            File.WriteAllLines(swmmProjectOutput, inputListLines);

            fileText = File.ReadAllText(swmmProjectOutput, fileEncoding);
            reader.GetSwimBlockLines(fileText, "Polygons", ref startLine, ref endLine);
            if (startLine != 0 && endLine != 0)
            {
                for (int i = startLine - 1; i < endLine; i++)
                {
                    inputListLines.RemoveAt(startLine - 1);
                }
            }
            File.WriteAllLines(swmmProjectOutput, inputListLines);

            StreamWriter writer = new StreamWriter(swmmProjectOutput, true);
            writer.AutoFlush = false;
            writer.WriteLine("");
            writer.WriteLine("");
            writer.WriteLine("[COORDINATES]");
            writer.WriteLine(";;Node           X-Coord            Y-Coord  ");
            writer.WriteLine(";;-------------- ------------------ ------------------");
            foreach (NetworkNode networkNode in network.Nodes)
            {
                writer.WriteLine(networkNode.Name + "  " + networkNode.Coordinate.X.ToString() + "   " + networkNode.Coordinate.Y.ToString());
            }

            writer.WriteLine("");
            writer.WriteLine("");
            writer.WriteLine("[VERTICES]");
            writer.WriteLine(";;Link           X-Coord            Y-Coord           ");
            writer.WriteLine(";;-------------- ------------------ ------------------");
            foreach (NamedGeometry vertex in vertices)
            {
                IPoint point = GeometryTransform.TransformGeometry(vertex.Geometry, ct.Source, ct.Target, NetTopologySuite.Geometries.GeometryFactory.Default) as IPoint;
                writer.WriteLine(vertex.Name + "  " + point.X + "  " + point.Y);
            }

            writer.WriteLine("");
            writer.WriteLine("");
            writer.WriteLine("[Polygons]");
            writer.WriteLine(";;Subcatchment   X-Coord            Y-Coord           ");
            writer.WriteLine(";;-------------- ------------------ ------------------");
            foreach (Catchment catchment in catchmentsList)
            {
                foreach (IGeometry geometry in catchment.GeometryPoints)
                {
                    IPoint point = GeometryTransform.TransformGeometry(geometry, ct.Source, ct.Target, NetTopologySuite.Geometries.GeometryFactory.Default) as IPoint;
                    writer.WriteLine(catchment.Name + "  " + point.X + "  " + point.Y);
                }
            }

            writer.Close();
            writer.Dispose();
        }

        public static void SetAndFixTargetCoordinateSystem(ProjectionInfo source, out ProjectionInfo target)
        {
            target = source;
            if (target.Name == "Datum_73_Modified_Portuguese_Grid" ||
                target.Name == "Datum_73_Hayford_Gauss_IPCC" ||
                target.ToString() == "Gauss_Kruger" ||
                target.ToString() == "Transverse_Mercator")
            {
                target.FalseEasting = 105.75;
                target.FalseNorthing = -179.75;
            }
        }

        public static void CreateSWMMInteraction(string dtmFileName, string swmmInputFile, string outputFileInteraction, string gutterNodesPattern = null, string outputFileGutter = null, bool linkToSurchargedNodes = false)
        {
            CoordinateTransformation ct = new CoordinateTransformation();

            ct.Target = KnownCoordinateSystems.Geographic.World.WGS1984;
            ct.Source = KnownCoordinateSystems.Geographic.World.WGS1984;
           
            EnterData ed = new EnterData(swmmInputFile, FileAccess.Read, true);

            string projection = string.Empty;
            ed.GetData("PROJ4_STRING", ref projection);

            if (projection != string.Empty)
            {
                ProjectionInfo info;
                SetAndFixTargetCoordinateSystem(ProjectionInfo.FromProj4String(projection), out info);
                ct.Source = info;
            }

            GridData dtm = new GridData(dtmFileName);

            GridData juridicalGridFile = GridDataFactory.CreateBaseMatrix(dtm, -99, 0);
            GridData gutterGridFile = GridDataFactory.CreateBaseMatrix(dtm, -99, 0);

            SwmmDataFileReader reader = new SwmmDataFileReader(swmmInputFile);


            foreach (Junction junction in reader.Junctions)
            {
                if (junction.SurchargeDepth < 0.00001 || linkToSurchargedNodes)
                {
                    GridPoint gridPoint = juridicalGridFile.Grid.GetGridPoint(DotSpatial.Projections.GeometryTransform.TransformGeometry(junction.Geometry, ct.Source, ct.Target, ct.SourceFactory) as IPoint);
                    if (gridPoint != null)
                {
                        juridicalGridFile.Values[gridPoint.I, gridPoint.J] += 1;
                        if (!String.IsNullOrEmpty(gutterNodesPattern))
                    {
                            if (Regex.IsMatch(junction.Name, gutterNodesPattern))
                        {
                                gutterGridFile.Values[gridPoint.I, gridPoint.J] += 1;
                            }
                        }
                    }
                }
            }
            juridicalGridFile.SaveAs(outputFileInteraction);

            if (!String.IsNullOrEmpty(gutterNodesPattern))
            {
                gutterGridFile.Grid.Comment1 = "Street gutter interaction Grid Data created with regular expression:";
                gutterGridFile.Grid.Comment2 = gutterNodesPattern;
                gutterGridFile.SaveAs(outputFileGutter);
            }
        }

        public void MakeReachesInactive(string originalDN, string inactivatedDN, int[] nodesToStartInactive)
        {
            File.Copy(originalDN, inactivatedDN, true);
            Network network = new Network(inactivatedDN);
            
            //turn off all reaches
            for (int i = 0; i < network.Reaches.Count; i++)
            {
                network.Reaches[i].Active = false;
            }
            
            //make active all downstream until we reanimate (i.e. a previous deactivated reach, activate again)
            for (int i = 0; i < network.Nodes.Count; i++)
            {
                var nodeToTest = network.Nodes[i];
                IList<NetworkReach> reachesToActivate = new List<NetworkReach>();
                while (nodeToTest.DownStreamReach != null)
                {
                    if (nodesToStartInactive.Contains(nodeToTest.ID))
                    {
                        foreach (NetworkReach reachToActivate in reachesToActivate)
                        {
                            reachToActivate.Active = true;
                        }
                        break;
                    }

                    if (nodeToTest.DownStreamReach.Active)
                    {
                        foreach (NetworkReach reachToActivate in reachesToActivate)
                        {
                            reachToActivate.Active = true;
                        }
                        break;
                    }
                    else
                    {
                        reachesToActivate.Add(nodeToTest.DownStreamReach);
                    }
                    nodeToTest = nodeToTest.DownStreamReach.DownStreamNode;
                }
            }
            network.Save();
        }

        #region INP Auxiliary functions

        public static string GetDates(string swmmFile, ref DateTime start, ref DateTime end)
        {
            string result = "";

            string options = GetSwimBlock(File.ReadAllText(swmmFile), "OPTIONS");
            clearComentLines(ref options);
            string[] lines = splitLines(options);

            for (int i = 1; i < lines.Length; i++)
            {
                string[] keyword = splitValues(lines[i].Trim());
                if (keyword[0].StartsWith("START_DATE"))
                {
                    start=DateTime.ParseExact(keyword[1], "MM/dd/yyyy", CultureInfo.InvariantCulture);
                }
                else if (keyword[0].StartsWith("START_TIME"))
                {
                    TimeSpan timeSpan = TimeSpan.ParseExact(keyword[1], "c",CultureInfo.InvariantCulture);
                    start = start.Add(timeSpan);
                }
                else if (keyword[0].StartsWith("END_DATE"))
                {
                    end = DateTime.ParseExact(keyword[1], "MM/dd/yyyy", CultureInfo.InvariantCulture);
                }
                else if (keyword[0].StartsWith("END_TIME"))
                {
                    TimeSpan timeSpan = TimeSpan.ParseExact(keyword[1], "c", CultureInfo.InvariantCulture);
                    end = end.Add(timeSpan);
                }
            }

            return result;
        }

        public static string SetDates(string swmmFile, DateTime start, DateTime end)
        {
            string result = "";
            string fileText = File.ReadAllText(swmmFile);
            string options = GetSwimBlock(fileText, "OPTIONS");
            clearComentLines(ref options);
            string[] lines = splitLines(options);
            string newLine;
            string newfileText = fileText;
            for (int i = 1; i < lines.Length; i++)
            {
                string[] keyword = splitValues(lines[i].Trim());
                if (keyword[0].StartsWith("START_DATE"))
                {
                    keyword[1] = start.Date.ToString("MM/dd/yyyy");
                    newLine = string.Join(" ", keyword);
                    newfileText = newfileText.Replace(lines[i], newLine);
                }
                else if (keyword[0].StartsWith("START_TIME"))
                {
                    keyword[1] = start.TimeOfDay.ToString("c");
                    newLine = string.Join(" ", keyword);
                    newfileText = newfileText.Replace(lines[i], newLine);
                }
                else if (keyword[0].StartsWith("REPORT_START_DATE"))
                {
                    keyword[1] = start.Date.ToString("MM/dd/yyyy");
                    newLine = string.Join(" ", keyword);
                    newfileText = newfileText.Replace(lines[i], newLine);
                }
                else if (keyword[0].StartsWith("REPORT_START_TIME"))
                {
                    keyword[1] = start.TimeOfDay.ToString("c");
                    newLine = string.Join(" ", keyword);
                    newfileText = newfileText.Replace(lines[i], newLine);
                }
                else if (keyword[0].StartsWith("END_DATE"))
                {
                    keyword[1] = end.Date.ToString("MM/dd/yyyy");
                    newLine = string.Join(" ", keyword);
                    newfileText = newfileText.Replace(lines[i], newLine);
                }
                else if (keyword[0].StartsWith("END_TIME"))
                {
                    keyword[1] = end.TimeOfDay.ToString("c");
                    newLine = string.Join(" ", keyword);
                    newfileText = newfileText.Replace(lines[i], newLine);
                }
            }

            File.WriteAllText(swmmFile, newfileText);

            return result;
        }
        public static string SetInitialFile(string swmmFile, string file)
        {
            string result = "";
            string fileText = File.ReadAllText(swmmFile);
            string filesBlock = GetSwimBlock(fileText, "FILES");
            if (filesBlock != "")
            {
                clearComentLines(ref filesBlock);
                string[] lines = splitLines(filesBlock);
                bool foundAndUpdated = false;
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] keyword = splitValues(lines[i].Trim());
                    if (keyword[0].StartsWith("USE"))
                    {
                        keyword[2] = "\"" + file + "\"";
                        if (keyword.Count() > 3)
                        {
                            for (int j = 3; j < keyword.Count(); j++)
                            {
                                keyword[j] = "";
                            }
                        }
                        string newLine = string.Join(" ", keyword);
                        var newfileText = fileText.Replace(lines[i], newLine);
                        File.WriteAllText(swmmFile, newfileText);
                        foundAndUpdated = true;
                        break;
                    }
                }

                if (!foundAndUpdated)
                {
                    string[] inputLines = splitLines(fileText);
                    List<string> inputListLines = inputLines.ToList();
                    var index = inputListLines.FindIndex(x => x.StartsWith("SAVE HOTSTART"));
                    if (index >= 0)
                    {
                        inputListLines.Insert(index + 1, "USE HOTSTART \"" + file + "\"");
                    }
                    else
                    {
                        throw new Exception("Could not find SAVE HOTSTART");
                    }

                    inputLines = inputListLines.ToArray();
                    File.WriteAllLines(swmmFile, inputLines);
                }
            }
            else
            {
                result = "Could not find FILES block";
            }

            return result;
        }
        public static string SetFinalFile(string swmmFile, string file)
        {
            string result = "";
            string fileText = File.ReadAllText(swmmFile);
            string filesBlock = GetSwimBlock(fileText, "FILES");
            if (filesBlock != "")
            {
                clearComentLines(ref filesBlock);
                string[] lines = splitLines(filesBlock);
                bool foundAndUpdated = false;
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] keyword = splitValues(lines[i].Trim());
                    if (keyword[0].StartsWith("SAVE"))
                    {
                        keyword[2] = "\"" + file + "\"";
                        if (keyword.Count() > 3)
                        {
                            for (int j = 3; j < keyword.Count(); j++)
                            {
                                keyword[j] = "";
                            }
                        }
                        string newLine = string.Join(" ", keyword);
                        var newfileText = fileText.Replace(lines[i], newLine);
                        File.WriteAllText(swmmFile, newfileText);
                        foundAndUpdated = true;
                        break;
                    }
                }

                if (!foundAndUpdated)
                {
                    result = "Could not find SAVE HOTSTART file";
                }
            }
            else
            {
                result = "Could not find FILES block";
            }

            return result;
        }

        public static string EditPumpStatus(string swmmFile, string pumpID, string status, double startupDepth = 0,
            double shutdownDepth = 0)
        {
            string result = "";
            if (status != "ON" && status != "OFF")
            {
                return "Error in imposing status. Can be ON, OFF";
            }
            string fileText = File.ReadAllText(swmmFile);
            string pumpsBlock = GetSwimBlock(fileText, "PUMPS");
            if (pumpsBlock != "")
            {
                clearComentLines(ref pumpsBlock);
                string[] lines = splitLines(pumpsBlock);
                string newLine;
                string newfileText = fileText;
                bool pumpFound = false;
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] parts = splitValues(lines[i].Trim());
                    if (parts[0] == pumpID)
                    {
                        if (status == "ON")
                        {
                            parts[4] = status;
                            parts[5] = startupDepth.ToString();
                            parts[6] = shutdownDepth.ToString();
                        }
                        else
                        {
                            parts[4] = status;
                            parts[5] = "0";
                            parts[6] = "0";
                        }
                        newLine = string.Join(" ", parts);
                        newfileText = fileText.Replace(lines[i], newLine);
                        File.WriteAllText(swmmFile, newfileText);
                        pumpFound = true;
                        break;
                    }
                }

                if (!pumpFound)
                {
                    result = "Could not find pump id";
                }
            }
            else
            {
                result = "Could not find PUMPS block";
            }

            return result;
        }
        public string SetNodesConsumption(string swmmFile, IList<Junction> junctions)
        {
            string result = "";

            string fileText = File.ReadAllText(swmmFile);
            string lines = GetSwimBlock(fileText, "DWF");
            clearComentLines(ref lines);
            var parts = splitLines(lines);
            if (parts.Length > 1)
            {
                for (int i = 1; i < parts.Length; i++)
                {
                    var p = splitValues(parts[i].Trim());
                    var id = p[0];
                    var junc = junctions.FirstOrDefault(x => x.Name == id);
                    if (junc == null)
                    {
                        return "not found junction " + id + "in list of junctions";
                    }
                    if (!String.IsNullOrEmpty(junc.PatternName))
                    {
                        // A line without a pattern column gets one.
                        if (p.Length < 4) Array.Resize(ref p, 4);
                        p[2] = junc.BaseDWF.ToString("F6");
                        p[3] = "\"" + junc.PatternName + "\"";
                    }

                    string newLine = string.Join(" ", p);
                    fileText = fileText.Replace(parts[i], newLine);
                }

                File.WriteAllText(swmmFile, fileText);
            }

            return result;
        }
        public string SetPatterns(string swmmFile, IList<Pattern> patterns)
        {
            string result = "";

            string fileText = File.ReadAllText(swmmFile);
            int startLine = 0;
            int endLine = 0;
            GetSwmmBlockLines(fileText, "PATTERNS", ref startLine, ref endLine);

            string lines = GetSwimBlock(fileText, "PATTERNS");
            clearComentLines(ref lines);


            foreach (var pattern in patterns)
            {
                fileText = File.ReadAllText(swmmFile);
                GetSwmmBlockLines(fileText, "PATTERNS", ref startLine, ref endLine);
                List<List<double>> splitter6 = splitList(pattern.DataValues.Select(x => x.Factor).ToList(), 6).ToList();

                List<string> splits = new List<string>();
                int i = 0;
                foreach (var splitter in splitter6)
                {
                    if (i == 0)
                    {
                        splits.Add(" " + pattern.Oid + "  HOURLY    " +
                                   string.Join(" ", splitter.Select(f => f.ToString("F6"))));
                    }
                    else
                    {
                        splits.Add(" " + pattern.Oid + "            " +
                                   string.Join(" ", splitter.Select(f => f.ToString("F6"))));
                    }
                    i++;
                }
                var newPattern = string.Join(Environment.NewLine, splits);

                var currentPattern = Regex.Matches(lines, @"\s*" + pattern.Oid + @"\s.*")
                            .Cast<Match>()
                            .Select(match => Regex.Replace(match.Value, @"(\r?\n?)", ""))
                            .ToList();
                if (currentPattern.Count > 0)
                {
                    var joinedCurrentPattern = string.Join(Environment.NewLine, currentPattern);
                    fileText = fileText.Replace(joinedCurrentPattern, newPattern);
                    File.WriteAllText(swmmFile, fileText);
                }
                else
                {
                    List<string> newPatternList = splitLines(fileText).ToList();
                    newPatternList.Insert(endLine, newPattern);
                    File.WriteAllLines(swmmFile, newPatternList);
                }
            }

            return result;
        }

        public void SetJunctions(string swmmFile, IList<Junction> junctions, GridData dtm)
        {
            string fileText = File.ReadAllText(swmmFile);
            int startLine = 0;
            int endLine = 0;
            GetSwmmBlockLines(fileText, "JUNCTIONS", ref startLine, ref endLine);
            IList<string> inputListLines = splitLines(fileText).ToList();

            for (int i = startLine+1; i < endLine; i++)
            {
                inputListLines.RemoveAt(startLine + 1);
            }
            int currentIndex = startLine;
            foreach (Junction junction in junctions)
            {
                inputListLines.Insert(currentIndex + 1, junction.ExternalId + "    " + junction.Elevation.ToString("F2") + "    " + junction.MaxDepth.ToString("F6") + "    " + junction.InitialDepth.ToString("F6") + "    " + junction.SurchargeDepth.ToString("F6") + "    " + junction.PondedArea.ToString("F6"));
                currentIndex++;
            }

            File.WriteAllLines(swmmFile, inputListLines);

            fileText = File.ReadAllText(swmmFile);
             startLine = 0;
             endLine = 0;
            GetSwmmBlockLines(fileText, "COORDINATES", ref startLine, ref endLine);
            for (int i = startLine + 1; i < endLine; i++)
            {
                inputListLines.RemoveAt(startLine + 1);
            }
            currentIndex = startLine;
            foreach (Junction junction in junctions)
            {
                IPoint p = junction.Geometry as IPoint;
                inputListLines.Insert(currentIndex + 1, junction.ExternalId + "   " + p.X.ToString().Replace(",", ".") + "    " + p.Y.ToString().Replace(",","."));
                currentIndex++;
            }

            File.WriteAllLines(swmmFile, inputListLines);

            SetPondedArea(swmmFile, dtm, junctions);
        }
        public string SetPondedArea(string swmmFile, GridData dtm, IList<Junction> junctions)
        {
            string result = "";

            string fileText = File.ReadAllText(swmmFile, Encoding.GetEncoding("ISO-8859-1"));
            int startLine = 0;
            int endLine = 0;
            GetSwmmBlockLines(fileText, "JUNCTIONS", ref startLine, ref endLine);
            string[] inputLines = splitLines(fileText);

            if (startLine != 0 && endLine != 0)
            {

                GridData juridicalGridFile = GridDataFactory.CreateBaseMatrix(dtm, -99, 0);

                foreach (Junction junction in junctions)
                {
                    GridPoint gridPoint = juridicalGridFile.Grid.GetGridPoint(junction.Geometry as IPoint);
                    if (gridPoint != null)
                    {
                        juridicalGridFile.Values[gridPoint.I, gridPoint.J] += 1;
                    }
                }

                for (int i = 0; i < juridicalGridFile.Grid.IUB; i++)
                {
                    for (int j = 0; j < juridicalGridFile.Grid.JUB; j++)
                    {
                        if (juridicalGridFile.Values[i, j] >= 1)
                        {
                            IPolygon gridPolygon = juridicalGridFile.Grid.GetPolygon(i, j);
                            IList<Junction> nodesInside =
                                junctions.Where(n => gridPolygon.Intersects(n.Geometry)).ToList();


                            double cellArea = GPSUtility.CalculateDistanceBetweenGPSCoordinates(gridPolygon.Coordinates[0], gridPolygon.Coordinates[3]) *
                                              GPSUtility.CalculateDistanceBetweenGPSCoordinates(gridPolygon.Coordinates[0], gridPolygon.Coordinates[1]);


                            if (juridicalGridFile.Values[i, j] != nodesInside.Count)
                            {
                                result = "ERROR: number of nodes do not match";
                            }

                            foreach (Junction junction in nodesInside)
                            {
                                junction.PondedArea = cellArea / Convert.ToDouble(juridicalGridFile.Values[i, j]);
                            }
                        }
                    }
                }

                foreach (Junction junction in junctions)
                {
                    if (junction.PondedArea < 0.0000000001)
                    {
                        junction.PondedArea = 0;
                    }
                }

                for (int i = startLine; i < endLine; i++)
                {
                    if (!inputLines[i].StartsWith(";"))
                    {
                        string[] parts=splitValues(inputLines[i]);
                        string nodeName = parts[0].Trim();
                        Junction junction =
                            junctions.Where(n => n.ExternalId == nodeName).FirstOrDefault();
                        if (junction != null)
                        {
                            if (EnterData.ConvertToDouble(parts[4]) < 0.00001)
                            {
                                parts[5] = junction.PondedArea.ToString();
                                inputLines[i] = rebuildLine(parts, 0, parts.Length - 1);
                            }
                        }
                        else
                        {
                            inputLines[i] = ";" + inputLines[i];
                        }
                    }
                }

                File.WriteAllLines(swmmFile, inputLines);

            }

            return result;
        }

        public void SetPipes(string swmmFile, IList<Pipe> pipes)
        {
            string fileText = File.ReadAllText(swmmFile);
            int startLine = 0;
            int endLine = 0;
            GetSwmmBlockLines(fileText, "CONDUITS", ref startLine, ref endLine);
            IList<string> inputListLines = splitLines(fileText).ToList();

            for (int i = startLine + 1; i < endLine; i++)
            {
                inputListLines.RemoveAt(startLine + 1);
            }             
            
            int currentIndex = startLine;
            foreach (Pipe pipe in pipes)
            {
                string flow = "FreeSurface";
                if (pipe.FlowType == Pipe.FlowTypes.Pressurized)
                {
                    flow = "Pressurized";
                }

                string invertOff = "*";
                if (pipe.ElevationStartInvert > 0 || pipe.ElevationStartInvert < 0)
                {
                    invertOff = pipe.ElevationStartInvert.ToString();
                }

                string exitInv = "*";
                if (pipe.ElevationStopInvert > 0 || pipe.ElevationStopInvert < 0)
                {
                    exitInv = pipe.ElevationStopInvert.ToString();
                }

                string flowString = "0";
                if (!pipe.Service)
                {
                    flowString = "0.000000000001";
                }

                var distance = GPSUtility.CalculateDistanceBetweenGPSCoordinates(pipe.StartNode.Geometry.Coordinate,
                    pipe.EndNode.Geometry.Coordinate);
                inputListLines.Insert(currentIndex + 1, pipe.ExternalId + "   " + pipe.StartNode.ExternalId + "   " + pipe.EndNode.ExternalId +
                     "   " + distance.ToString("F2") + "   " + pipe.Rugosity + "   " + invertOff + " " + exitInv + " 0 " + flowString + ";" +
                     pipe.Material + " " + pipe.InstallationYear + " " + flow);

                currentIndex++;
            }

            File.WriteAllLines(swmmFile, inputListLines);

            fileText = File.ReadAllText(swmmFile);
            startLine = 0;
            endLine = 0;
            GetSwmmBlockLines(fileText, "VERTICES", ref startLine, ref endLine);
            for (int i = startLine + 1; i < endLine; i++)
            {
                inputListLines.RemoveAt(startLine + 1);
            } 
            currentIndex = startLine;


            foreach (Pipe pipe in pipes)
            {
                if (pipe.Geometry is ILineString)
                {

                    for (int i = 1; i < pipe.Geometry.Coordinates.Length - 1; i++)
                    {
                        inputListLines.Insert(currentIndex + 1, pipe.ExternalId + "   " + pipe.Geometry.Coordinates[i].X.ToString().Replace(",", ".") + "    " + pipe.Geometry.Coordinates[i].Y.ToString().Replace(",", "."));
                        currentIndex++;
                    }
                }
            }

            File.WriteAllLines(swmmFile, inputListLines);

            fileText = File.ReadAllText(swmmFile);
            int startLine2 = 0;
            int endLine2 = 0;
            GetSwmmBlockLines(fileText, "XSECTIONS", ref startLine2, ref endLine2);
            for (int i = startLine2 + 1; i < endLine2; i++)
            {
                inputListLines.RemoveAt(startLine2 + 1);
            }
            currentIndex = startLine2;


            foreach (Pipe pipe in pipes)
            {
                string type = pipe.SectionType == Pipe.SectionTypes.Circular ? "CIRCULAR" : pipe.SectionType == Pipe.SectionTypes.RectangularOpen ? "RECT_OPEN" : pipe.SectionType == Pipe.SectionTypes.Irregular ? "IRREGULAR" : "RECT_CLOSED";
                if (pipe.FlowType == Pipe.FlowTypes.Pressurized)
                {
                    type = "FORCE_MAIN";
                }

                double g1 = 0;
                double g2 = 0;
                double g3 = 0;
                double g4 = 0;

                switch (pipe.SectionType)
                {
                    case Pipe.SectionTypes.Circular:
                        g1 = pipe.Diameter / 1000d;
                        if (pipe.FlowType == Pipe.FlowTypes.Pressurized)
                        {
                            g2 = 1 / pipe.Rugosity;
                        }
                        break;
                    case Pipe.SectionTypes.Rectangular:
                        g2 = pipe.Width;
                        g1 = pipe.Height;
                        if (pipe.FlowType == Pipe.FlowTypes.Pressurized)
                        {
                            g3 = 1 / pipe.Rugosity;
                        }
                        break;
                    case Pipe.SectionTypes.RectangularOpen:
                        g2 = pipe.Width;
                        g1 = pipe.Height;
                        break;
                }
                // An irregular section names its transect in place of the first geometry.
                inputListLines.Insert(currentIndex + 1, pipe.ExternalId + "   " + type + "   " + (pipe.SectionType == Pipe.SectionTypes.Irregular ? pipe.TransectName : (object)g1) + "   " + g2 + "   " + g3 + "  " + g4 + "  1");
                currentIndex++;
            }

            File.WriteAllLines(swmmFile, inputListLines);
        }
        public void SetPumps(string swmmFile, IList<Pump> pumps)
        {
            string fileText = File.ReadAllText(swmmFile);
            int startLine = 0;
            int endLine = 0;
            GetSwmmBlockLines(fileText, "PUMPS", ref startLine, ref endLine);
            IList<string> inputListLines = splitLines(fileText).ToList();

            for (int i = startLine + 1; i < endLine; i++)
            {
                inputListLines.RemoveAt(startLine + 1);
            }
            int currentIndex = startLine;

            foreach (Pump pump in pumps)
            {
                string status = pump.PumpStatus ? "ON" : "OFF";
                inputListLines.Insert(currentIndex + 1, pump.ExternalId + "   " + pump.StartNode.ExternalId + "   " + pump.EndNode.ExternalId + "   " + pump.PumpCurve + "   " + status + "   " + pump.PumpStartDepth.ToString() + "   " + pump.PumpShutdownDepth.ToString());
                currentIndex++;
            }

            File.WriteAllLines(swmmFile, inputListLines);


            fileText = File.ReadAllText(swmmFile);
            int startLineVertices = 0;
            int endLineVertices = 0;
            GetSwmmBlockLines(fileText, "VERTICES", ref startLineVertices, ref endLineVertices);

            int currentVertixIndex = endLineVertices - 1;

            foreach (Pump pump in pumps)
            {
                if (pump.Geometry is ILineString)
                {
                    for (int i = 1; i < pump.Geometry.Coordinates.Length - 1; i++)
                    {

                        inputListLines.Insert(currentVertixIndex + 1, pump.ExternalId + "   " + pump.Geometry.Coordinates[i].X.ToString().Replace(",", ".") + "    " + pump.Geometry.Coordinates[i].Y.ToString().Replace(",", "."));
                        currentVertixIndex++;
                    }
                }
            }

            File.WriteAllLines(swmmFile, inputListLines);
        }

        public void SetStorageUnits(string swmmFile, IList<StorageUnit> storages)
        {
            string fileText = File.ReadAllText(swmmFile);
            int startLine = 0;
            int endLine = 0;
            GetSwmmBlockLines(fileText, "STORAGE", ref startLine, ref endLine);
            IList<string> inputListLines = splitLines(fileText).ToList();

            for (int i = startLine + 1; i < endLine; i++)
            {
                inputListLines.RemoveAt(startLine + 1);
            }
            int currentIndex = startLine;

            foreach (StorageUnit storageUnit in storages)
            {
                string shapeParam = storageUnit.CurveNameParams + " 0 0";
                inputListLines.Insert(currentIndex + 1,
                  storageUnit.ExternalId + "    " + storageUnit.Elevation.ToString("F2") + "    " + storageUnit.MaxDepth.ToString("F6") + "    " +
                  storageUnit.InitialDepth.ToString("F6") + "    " + storageUnit.CurveType.ToString() + "    " + shapeParam);
            

                currentIndex++;
            }

            File.WriteAllLines(swmmFile, inputListLines);


            fileText = File.ReadAllText(swmmFile);
            int startLineCoordinates = 0;
            int endLineCoordinates = 0;
            GetSwmmBlockLines(fileText, "COORDINATES", ref startLineCoordinates, ref endLineCoordinates);

            int currentCoordinateIndex = endLineCoordinates - 1;
            foreach (StorageUnit storageUnit in storages)
            {
                IPoint p = storageUnit.Geometry as IPoint;
                inputListLines.Insert(currentCoordinateIndex + 1, storageUnit.ExternalId + "   " + p.X.ToString().Replace(",", ".") + "    " + p.Y.ToString().Replace(",", "."));
                currentCoordinateIndex++;
            }

            File.WriteAllLines(swmmFile, inputListLines);
        }

        public void SetOutfalls(string swmmFile, IList<OutFall> outfalls)
        {
            string fileText = File.ReadAllText(swmmFile);
            int startLine = 0;
            int endLine = 0;
            GetSwmmBlockLines(fileText, "OUTFALLS", ref startLine, ref endLine);
            IList<string> inputListLines = splitLines(fileText).ToList();

            for (int i = startLine + 1; i < endLine; i++)
            {
                inputListLines.RemoveAt(startLine + 1);
            }
            int currentIndex = startLine;

            foreach (OutFall outfall in outfalls)
            {
                string gated = outfall.TidalGate ? "YES" : "NO";
                inputListLines.Insert(currentIndex + 1, outfall.ExternalId + "    " + outfall.InvertLevel.ToString("F2") + "    " + outfall.Type + "    " + outfall.StageData + "    " + gated);
                currentIndex++;
            }

            File.WriteAllLines(swmmFile, inputListLines);


            fileText = File.ReadAllText(swmmFile);
            int startLineCoordinates = 0;
            int endLineCoordinates = 0;
            GetSwmmBlockLines(fileText, "COORDINATES", ref startLineCoordinates, ref endLineCoordinates);

            int currentCoordinateIndex = endLineCoordinates - 1;
            foreach (OutFall outfall in outfalls)
            {
                IPoint p = outfall.Geometry as IPoint;
                inputListLines.Insert(currentCoordinateIndex + 1, outfall.ExternalId + "   " + p.X.ToString().Replace(",", ".") + "    " + p.Y.ToString().Replace(",", "."));
                currentCoordinateIndex++;
            }

            File.WriteAllLines(swmmFile, inputListLines);
        }

        public static string GetFinalFile(string swmmFile, ref string file)
        {
            string result = "";
            string fileText = File.ReadAllText(swmmFile);
            string filesBlock = GetSwimBlock(fileText, "FILES");
            if (filesBlock != "")
            {
                clearComentLines(ref filesBlock);
                string[] lines = splitLines(filesBlock);
                bool foundAndUpdated = false;
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] keyword = splitValues(lines[i].Trim());
                    if (keyword[0].StartsWith("SAVE"))
                    {
                        file = keyword[2].Replace("\"","");
                        foundAndUpdated = true;
                        break;
                    }
                }

                if (!foundAndUpdated)
                {
                    result = "Could not find SAVE HOTSTART file";
                }
            }
            else
            {
                result = "Could not find FILES block";
            }

            return result;
        }

        #endregion
        #region SWMM Block methods

        public void GetSwmmBlockLines(string fileText, string keyword, ref int lineStart, ref int lineEnd)
        {
            string[] lines = splitLines(fileText);
            lineStart = 0;
            lineEnd = 0;
            foreach (var tuple in lines.Select((text, index) => new { text, lineNumber = index + 1 }).Where(x => x.text.Contains("[" + keyword + "]")))
            {
                if (tuple != null) lineStart = tuple.lineNumber;
            }

            if (lineStart != 0)
            {
                string[] keywordLines = splitLines(GetSwimBlock(fileText, keyword));
                lineEnd = lineStart + keywordLines.Length - 1;
            }
        }
        private static void clearComentLines(ref string lines)
        {
            lines = Regex.Replace(lines, @"^\s*;(.*)(\r?\n)", "", RegexOptions.Multiline);

        }
        private static string[] splitValues(string input)
        {
            input = Regex.Replace(input, @"(\r?\n)", " ");
            input = Regex.Replace(input, @"\s+", " ");
            return input.Split(new char[] { ' ' });
        }
        private static string[] splitLines(string input)
        {
            input = Regex.Replace(input, @"(\r?\n)", "@");
            return input.Split(new char[] { '@' });
        }
        private static string rebuildLine(string[] values, int startIndex, int endIndex)
        {
            string composedLine = string.Empty;
            for (int i = startIndex; i <= endIndex; i++)
            {
                composedLine += values[i] + " ";
            }

            return composedLine.Trim();
        }

        private static IEnumerable<List<T>> splitList<T>(List<T> locations, int nSize = 30)
        {
            for (int i = 0; i < locations.Count; i += nSize)
            {
                yield return locations.GetRange(i, Math.Min(nSize, locations.Count - i));
            }
        }

        public static string GetSwimBlock(string fileText, string keyword)
        {
            string result;
            Match m = Regex.Match(fileText, @"\[\s*" + keyword + "[^\\[]+", RegexOptions.IgnoreCase);

            if (m.Success)
            {
                result = m.Value.Trim();
            }
            else
            {
                result = "";
            }

            return result;
        }
        #endregion

        public static PresistableLayer CreateSwmmLayersFromFile(string fileName)
        {
            SwmmDataFileReader reader = new SwmmDataFileReader(fileName);
            IList<PresistableLayer> listOfLayers = new List<PresistableLayer>();

            SimpleVectorLayerStyle style = new SimpleVectorLayerStyle("PipeStyle", SimpleVectorLayerStyle.GeometryTypes.Polyline);
            style.LineColor = System.Drawing.Color.LightGray;
            style.LineWidth = 2;
            style.EnableOutline = true;
            style.OutLineColor = System.Drawing.Color.DarkGray;
            style.OutlineWidth = 4;
            VectorLayer pipeLayer = new VectorLayer("Pipes - " + fileName, new BusinessObjectProvider<Pipe>(new System.ComponentModel.BindingList<Pipe>(reader.Pipes)));
            listOfLayers.Add(new PresistableLayer(PresistableLayer.LayerTypes.Simple, pipeLayer, style));

            if (reader.Junctions.Count > 0)
            {
                string nodeDescription = "Junctions";
                VectorLayer nodeLayer = new VectorLayer(nodeDescription + " - " + fileName, new BusinessObjectProvider<Junction>(new System.ComponentModel.BindingList<Junction>(reader.Junctions)));

                SimpleVectorLayerStyle styleNode = new SimpleVectorLayerStyle(nodeDescription + " Style", SimpleVectorLayerStyle.GeometryTypes.Point, Resources.Node);
                styleNode.SymbolOffSetX = 0;
                styleNode.SymbolOffSetY = 0;
                listOfLayers.Add(new PresistableLayer(PresistableLayer.LayerTypes.Simple, nodeLayer, styleNode));
            }

            if (reader.Weirs.Count > 0)
            {
                string weirDescription = "Weirs";
                VectorLayer weirLayer = new VectorLayer(weirDescription + " - " + fileName, new BusinessObjectProvider<Weir>(new System.ComponentModel.BindingList<Weir>(reader.Weirs)));
                listOfLayers.Add(new PresistableLayer(PresistableLayer.LayerTypes.Simple, weirLayer, style));

                SimpleVectorLayerStyle styleWeir = new SimpleVectorLayerStyle(weirDescription + " Style", SimpleVectorLayerStyle.GeometryTypes.Polyline, Resources.Weir);
                styleWeir.SymbolOffSetX = 0;
                styleWeir.SymbolOffSetY = 0;

                IList<Node> weirPoints = new List<Node>();
                foreach (Weir weir in reader.Weirs)
                {
                    Coordinate midPoint = MidPoint(weir.Geometry as ILineString);
                    weirPoints.Add(new Node() {Name = weir.Name, Geometry = new NetTopologySuite.Geometries.Point(midPoint)});
                }


                VectorLayer weirPointLayer = new VectorLayer(weirDescription + "(Point) - " + fileName,
                    new BusinessObjectProvider<Node>(new System.ComponentModel.BindingList<Node>(weirPoints)));
                listOfLayers.Add(new PresistableLayer(PresistableLayer.LayerTypes.Simple, weirPointLayer, styleWeir));

            }

            if (reader.Outlets.Count > 0)
            {
                string outletDescription = "Outlets";
                VectorLayer outletLayer = new VectorLayer(outletDescription + " - " + fileName, new BusinessObjectProvider<Outlet>(new System.ComponentModel.BindingList<Outlet>(reader.Outlets)));
                listOfLayers.Add(new PresistableLayer(PresistableLayer.LayerTypes.Simple, outletLayer, style));

                SimpleVectorLayerStyle styleOutlet = new SimpleVectorLayerStyle(outletDescription + " Style", SimpleVectorLayerStyle.GeometryTypes.Polyline, Resources.Outlet);
                styleOutlet.SymbolOffSetX = 0;
                styleOutlet.SymbolOffSetY = 0;

                IList<Node> outletPoints = new List<Node>();
                foreach (Outlet outlet in reader.Outlets)
                {
                    Coordinate midPoint = MidPoint(outlet.Geometry as ILineString);
                    outletPoints.Add(new Node() { Name = outlet.Name, Geometry = new NetTopologySuite.Geometries.Point(midPoint) });
                }


                VectorLayer outletPointLayer = new VectorLayer(outletDescription + "(Point) - " + fileName,
                    new BusinessObjectProvider<Node>(new System.ComponentModel.BindingList<Node>(outletPoints)));
                listOfLayers.Add(new PresistableLayer(PresistableLayer.LayerTypes.Simple, outletPointLayer, styleOutlet));

            }


            if (reader.Pumps.Count > 0)
            {
                string pumpDescription = "Pumps";
                VectorLayer pumpLayer = new VectorLayer(pumpDescription + " - " + fileName, new BusinessObjectProvider<Pump>(new System.ComponentModel.BindingList<Pump>(reader.Pumps)));
                listOfLayers.Add(new PresistableLayer(PresistableLayer.LayerTypes.Simple, pumpLayer, style));

                SimpleVectorLayerStyle stylePump = new SimpleVectorLayerStyle(pumpDescription + " Style", SimpleVectorLayerStyle.GeometryTypes.Polyline, Resources.Pump);
                stylePump.SymbolOffSetX = 0;
                stylePump.SymbolOffSetY = 0;

                IList<Node> pumpExitNodes = new List<Node>();
                foreach (Pump pump in reader.Pumps)
                {
                    Coordinate midPoint = MidPoint(pump.Geometry as ILineString);
                    pumpExitNodes.Add(new Node() { Name = pump.Name, Geometry = new NetTopologySuite.Geometries.Point(midPoint) });
                }


                VectorLayer pumpPointLayer = new VectorLayer(pumpDescription + "(Point) - " + fileName, 
                    new BusinessObjectProvider<Node>(new System.ComponentModel.BindingList<Node>(pumpExitNodes)));
                listOfLayers.Add(new PresistableLayer(PresistableLayer.LayerTypes.Simple, pumpPointLayer, stylePump));

            }

            if (reader.Orifices.Count > 0)
            {
                string orificeDescription = "Orifices";
                VectorLayer orificesLayer = new VectorLayer(orificeDescription + " - " + fileName, new BusinessObjectProvider<Orifice>(new System.ComponentModel.BindingList<Orifice>(reader.Orifices)));
                listOfLayers.Add(new PresistableLayer(PresistableLayer.LayerTypes.Simple, orificesLayer, style));


                SimpleVectorLayerStyle styleOrifice = new SimpleVectorLayerStyle(orificeDescription + " Style", SimpleVectorLayerStyle.GeometryTypes.Polyline, Resources.Orifice);
                styleOrifice.SymbolOffSetX = 0;
                styleOrifice.SymbolOffSetY = 0;

                IList<Node> orificesPoints = new List<Node>();
                foreach (Orifice orifice in reader.Orifices)
                {
                    Coordinate midPoint = MidPoint(orifice.Geometry as ILineString);
                    orificesPoints.Add(new Node() { Name = orifice.Name, Geometry = new NetTopologySuite.Geometries.Point(midPoint) });
                }

                VectorLayer orificePointLayer = new VectorLayer(orificeDescription + "(Point) - " + fileName,
                    new BusinessObjectProvider<Node>(new System.ComponentModel.BindingList<Node>(orificesPoints)));
                listOfLayers.Add(new PresistableLayer(PresistableLayer.LayerTypes.Simple, orificePointLayer, styleOrifice));

            }

            if (reader.StorageUnits.Count > 0)
            {
                string storagesDescription = "Storage Units";
                VectorLayer storageUnitsLayer = new VectorLayer(storagesDescription + " - " + fileName, new BusinessObjectProvider<StorageUnit>(new System.ComponentModel.BindingList<StorageUnit>(reader.StorageUnits)));

                SimpleVectorLayerStyle styleNode = new SimpleVectorLayerStyle(storagesDescription + " Style", SimpleVectorLayerStyle.GeometryTypes.Point, Resources.Tank);
                styleNode.SymbolOffSetX = 0;
                styleNode.SymbolOffSetY = 0;
                listOfLayers.Add(new PresistableLayer(PresistableLayer.LayerTypes.Simple, storageUnitsLayer, styleNode));

            }


            if (reader.OutFalls.Count > 0)
            {
                string outfallsDescription = "Outfalls";
                VectorLayer outfallsLayer = new VectorLayer(outfallsDescription + " - " + fileName, new BusinessObjectProvider<OutFall>(new System.ComponentModel.BindingList<OutFall>(reader.OutFalls)));

                SimpleVectorLayerStyle styleNode = new SimpleVectorLayerStyle(outfallsDescription + " Style", SimpleVectorLayerStyle.GeometryTypes.Point, Resources.Outfall);
                styleNode.SymbolOffSetX = 0;
                styleNode.SymbolOffSetY = 0;
                listOfLayers.Add(new PresistableLayer(PresistableLayer.LayerTypes.Simple, outfallsLayer, styleNode));
            }

            if (reader.Dividers.Count > 0)
            {
                string dividersDescription = "Dividers";
                VectorLayer dividersLayer = new VectorLayer(dividersDescription + " - " + fileName, new BusinessObjectProvider<Divider>(new System.ComponentModel.BindingList<Divider>(reader.Dividers)));

                SimpleVectorLayerStyle styleNode = new SimpleVectorLayerStyle(dividersDescription + " Style", SimpleVectorLayerStyle.GeometryTypes.Point, Resources.Divider);
                styleNode.SymbolOffSetX = 0;
                styleNode.SymbolOffSetY = 0;
                listOfLayers.Add(new PresistableLayer(PresistableLayer.LayerTypes.Simple, dividersLayer, styleNode));

            }

            PresistableLayer layerGroup = new PresistableLayer(PresistableLayer.LayerTypes.Group);

            LayerGroup newGrp = new LayerGroup(Path.GetFileNameWithoutExtension(fileName));
            foreach (PresistableLayer presistableLayer in listOfLayers)
            {
                newGrp.Layers.Add(presistableLayer.Layer as SharpMap.Layers.Layer);
            }

            layerGroup.LayerName = Path.GetFileNameWithoutExtension(fileName);
            layerGroup.Layer = newGrp;

            try
            {
                string lineWithProj = File.ReadAllLines(fileName).FirstOrDefault(x => x.Trim().StartsWith("PROJ4_STRING"));
                if (!string.IsNullOrEmpty(lineWithProj))
                {
                    string[] parts = lineWithProj.Split(new[] {':'}, StringSplitOptions.RemoveEmptyEntries);
                    layerGroup.ProjectionInfoString = parts[1];
                }
            }
            catch (Exception)
            {
                
            }

            return layerGroup;
        }

        private static Coordinate MidPoint(ILineString line)
        {

            double aDistance = line.Length / 2;
            double distance = 0;
            double dblAddedDistance = 0;
            Coordinate startCoordinate = null;
            Coordinate endCoordinate = null;

            for (int i = 0; i < line.Coordinates.Length - 1; i++)
            {
                startCoordinate = line.Coordinates[i];
                endCoordinate = line.Coordinates[i + 1];
                dblAddedDistance = startCoordinate.Distance(endCoordinate);

                if (dblAddedDistance + distance >= aDistance)
                {
                    break;
                }
                else
                {
                    distance += dblAddedDistance;
                }

            }

            double pointAlong = aDistance - distance;

            LineSegment line1 = new LineSegment(startCoordinate, endCoordinate);
            return line1.PointAlong(pointAlong / line1.Length);
        }
    }
}
