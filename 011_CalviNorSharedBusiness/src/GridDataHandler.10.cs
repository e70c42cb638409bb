using System.Security.Cryptography;
using CalviNor.Shared.Extensions;
using CalviNor.Shared.HydraulicEngines;
using CalviNor.Shared.Business;
using GeoAPI.Geometries;
using HDF5DotNet;
using MathNet.Numerics.LinearAlgebra.Double;
using NetTopologySuite.Geometries;
using SharpMap;
using SharpMap.Converters.WellKnownText;

namespace CalviNor.Shared.Business
{
    public static partial class GridDataHandler
    {
    }
}
