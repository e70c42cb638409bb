using System.Security.Cryptography;
using CalviNor.Shared.Business;
using GeoAPI.Geometries;
using HDF5DotNet;
using MathNet.Numerics.LinearAlgebra.Double;
using NetTopologySuite.Geometries;
using SharpMap;

namespace CalviNor.Shared.Business
{
    public static partial class GridDataHandler
    {
    }
}
