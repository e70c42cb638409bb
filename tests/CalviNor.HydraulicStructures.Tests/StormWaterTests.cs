/*
 * Checks the SWMM keyword helpers of the storm-water types. Values written to their keywords must
 * parse back to themselves, and a few spellings in other case or wording map to known values.
 * Unknown keywords raise exceptions whose type differs per helper. A weir built between two nodes
 * gets a straight-line geometry.
 */
using System;
using System.IO;
using CalviNor.HydraulicStructures.Domain;
using CalviNor.HydraulicStructures.Domain.StormWater;
using NetTopologySuite.Geometries;
using Xunit;

namespace CalviNor.HydraulicStructures.Tests
{
    public class StormWaterTests
    {
        [Fact]
        public void SwmmKeywordsParseBackToTheTypesTheyWereWrittenFrom()
        {
            // Only these five outfall types are round-tripped; GetOutfallString throws for
            // Boundary_Element, as UnknownKeywordsThrow shows.
            foreach (var t in new[] { OutFall.OutFallTypes.Free, OutFall.OutFallTypes.Normal, OutFall.OutFallTypes.Fixed, OutFall.OutFallTypes.Tidal, OutFall.OutFallTypes.TimeSeries })
                Assert.Equal(t, OutFall.ParseOutfallType(OutFall.GetOutfallString(t)));
            foreach (Outlet.OutletTypes t in Enum.GetValues(typeof(Outlet.OutletTypes)))
                Assert.Equal(t, Outlet.ParseOutletType(" " + Outlet.GetStringFromType(t) + " "));
            foreach (Weir.WeirTypes t in Enum.GetValues(typeof(Weir.WeirTypes)))
                Assert.Equal(t, Weir.ParseWeirType(Weir.GetWeirString(t)));
            foreach (Divider.DividerTypes t in Enum.GetValues(typeof(Divider.DividerTypes)))
                Assert.Equal(t, Divider.ParseDividerType(Divider.GetDividerString(t)));
            foreach (StorageUnit.StorageUnitCurveTypes t in Enum.GetValues(typeof(StorageUnit.StorageUnitCurveTypes)))
                Assert.Equal(t, StorageUnit.ParseStorageUnitCurveType(StorageUnit.GetStorageUnitCurveType(t)));
            foreach (StromWaterDataCurve.CurveTypes t in Enum.GetValues(typeof(StromWaterDataCurve.CurveTypes)))
                Assert.Equal(t, StromWaterDataCurve.GetTypeFromString(StromWaterDataCurve.GetStringFromType(t)));

            // Lower-case free parses, so outfall parsing ignores case, whereas pump speed parsing
            // below does not: Variavel gives Variable but variavel gives Undefined.
            Assert.Equal(OutFall.OutFallTypes.Free, OutFall.ParseOutfallType("free"));
            Assert.Equal(Weir.WeirTypes.VNotch, Weir.ParseWeirType("v-notch"));
            Assert.Equal(Pipe.SectionTypes.Arch, Pipe.GetSectionTypeValue("Arco"));
            // A null section name maps to Undefined instead of throwing, unlike the null divider
            // case below.
            Assert.Equal(Pipe.SectionTypes.Undefined, Pipe.GetSectionTypeValue(null));
            Assert.Equal(Pump.PumpStatusTypes.Reserve, Pump.GetPumpStatusTypeValue("Reserva"));
            Assert.Equal(Pump.PumpSpeedTypes.Variable, Pump.GetPumpSpeedTypeValue("Variavel"));
            Assert.Equal(Pump.PumpSpeedTypes.Undefined, Pump.GetPumpSpeedTypeValue("variavel"));
        }

        [Fact]
        public void UnknownKeywordsThrow()
        {
            // Failures differ by helper: NotImplementedException for an unknown outfall keyword
            // and a null divider, ArgumentOutOfRangeException for an enum value with no keyword
            // and an unknown curve, InvalidDataException for an outlet.
            Assert.Throws<NotImplementedException>(() => OutFall.ParseOutfallType("TIMESERIE"));
            Assert.Throws<ArgumentOutOfRangeException>(() => OutFall.GetOutfallString(OutFall.OutFallTypes.Boundary_Element));
            Assert.Throws<InvalidDataException>(() => Outlet.ParseOutletType("tabular/head"));
            Assert.Throws<ArgumentOutOfRangeException>(() => StromWaterDataCurve.GetTypeFromString("pump1"));
            Assert.Throws<NotImplementedException>(() => Divider.ParseDividerType(null));
        }

        [Fact]
        public void WeirBetweenTwoNodesIsAStraightLine()
        {
            var weir = new Weir("W1", new Node("J1", new Point(0, 0)), new Node("J2", new Point(3, 4)));
            // Nodes at (0, 0) and (3, 4) give a two-point WKT line in node order, and its length
            // is sqrt(9 + 16) = 5.
            Assert.Equal("LINESTRING (0 0, 3 4)", weir.WktGeometry);
            Assert.Equal(5, weir.Geometry.Length, 9);
        }
    }
}
