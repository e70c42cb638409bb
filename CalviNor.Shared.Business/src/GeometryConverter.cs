/*
 * Converts geometry files by loading the source into a NamedGeometryCollection and saving it to
 * the target path. Every method follows the same load-then-save pattern, catches any exception,
 * logs it with the exception attached and returns false instead of throwing. The methods share no
 * state, so they can be called in any order.
 */
using CalviNor.Shared.Domain;
using Common.Logging;
using System;

namespace CalviNor.Shared.Business
{
  public static class GeometryConverter
  {
    public static Boolean ConvertPolyonToNamedGeometry(String polygonFile, String namedGeometryFile)
    {
      try
      {
        // Nothing here selects a format; only the two paths are passed on, so these methods differ
        // only in argument order and log message.
        var polygons = NamedGeometryCollection.Load(polygonFile);
        polygons.SaveAs(namedGeometryFile);
      }
      catch (Exception ex)
      {
        // The logger is fetched only on failure, so a successful conversion does no logging work.
        var log = LogManager.GetLogger(typeof(GeometryConverter));
        log.Error("Error Converting Polygon File", ex);
        // The caller gets only false; the exception detail survives only in the log.
        return false;
      }

      return true;
    }

    public static Boolean ConvertLinesToNamedGeometry(String lineFile, String namedGeometryFile)
    {
      try
      {
        var lines = NamedGeometryCollection.Load(lineFile);
        lines.SaveAs(namedGeometryFile);
      }
      catch (Exception ex)
      {
        var log = LogManager.GetLogger(typeof(GeometryConverter));
        log.Error("Error Converting Line File", ex);
        return false;
      }

      return true;
    }

    public static Boolean ConvertPointsToNamedGeometry(String pointFile, String namedGeometryFile)
    {
      try
      {
        var points = NamedGeometryCollection.Load(pointFile);
        points.SaveAs(namedGeometryFile);
      }
      catch (Exception ex)
      {
        var log = LogManager.GetLogger(typeof(GeometryConverter));
        log.Error("Error Converting Named Point File", ex);
        return false;
      }

      return true;
    }

    public static Boolean ConvertNamedGeometryToPoints(String namedGeometryFile, String pointFile)
    {
      try
      {
        // The named geometry file is the input here and the point file the output, the reverse of
        // ConvertPointsToNamedGeometry.
        var points = NamedGeometryCollection.Load(namedGeometryFile);
        points.SaveAs(pointFile);
      }
      catch (Exception ex)
      {
        var log = LogManager.GetLogger(typeof(GeometryConverter));
        log.Error("Error Converting Named Point File", ex);
        return false;
      }
      return true;
    }

    public static Boolean ConvertNamedGeometryToLines(String namedGeometryFile, String lineFile)

    {
      try
      {
        var lines = NamedGeometryCollection.Load(namedGeometryFile);
        lines.SaveAs(lineFile);
      }
      catch (Exception ex)
      {
        var log = LogManager.GetLogger(typeof(GeometryConverter));
        log.Error("Error Converting Named Line File", ex);
        return false;
      }

      return true;
    }

    public static Boolean ConvertNamedGeometryToPolygons(String namedGeometryFile, String lineFile)
    {
      try
      {
        // The second path is the output file, as in the other conversions.
        var lines = NamedGeometryCollection.Load(namedGeometryFile);
        lines.SaveAs(lineFile);
      }
      catch (Exception ex)
      {
        var log = LogManager.GetLogger(typeof(GeometryConverter));
        log.Error("Error Converting Named Line File", ex);
        return false;
      }

      return true;
    }
  }
}
