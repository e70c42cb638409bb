// Stand-in for SharpMap's SharpMap.Layers.GdalRasterLayerCachingProxy: a raster layer that opens its
// GdalRasterLayer once and keeps it (with its extent, pixel size and projection) for every query.
using System;

namespace SharpMap.Layers
{
    public class GdalRasterLayerCachingProxy : Layer, IDisposable
    {
        public GdalRasterLayerCachingProxy(string layerName, string imageFilename) : base(layerName)
        {
            InnerLayer = new GdalRasterLayer(layerName, imageFilename);
            Proj4Projection = InnerLayer.Proj4Projection;
        }

        public GdalRasterLayer InnerLayer { get; private set; }

        public Envelope Envelope
        {
            get { return InnerLayer.Envelope; }
        }

        public double GSD
        {
            get { return InnerLayer.GSD; }
        }

        public void Dispose()
        {
            InnerLayer.Dispose();
        }
    }
}
