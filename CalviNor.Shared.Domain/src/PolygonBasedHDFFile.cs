using System;
using System.Collections.Generic;
using System.Linq;

using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using HDF5DotNet;
using NetTopologySuite.Utilities;
using CalviNor.Utils;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Represents a HDF file with polygon based data
    /// </summary>
    public class PolygonBasedHDFFile : HDFFile
    {
        #region constructors
        /// <summary>
        /// Creates an uninitialized polygon based HDFFile
        /// </summary>
        public PolygonBasedHDFFile()
        {
        }
        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets the polygon based hdf file polygons collection
        /// </summary>
		public virtual IList<IPolygon> Polygons { get; set; }

        #endregion

        #region public methods
        /// <summary>
        /// Gets the polygon based hdf file polygons collection, reading it from the file on first use
        /// </summary>
        /// <returns>The polygons list</returns>
        public IList<IPolygon> GetPolygons()
        {
            // Polygons are read from the file only once. Setting Polygons to null forces a fresh
            // read.
            if (Polygons == null)
            {
                Polygons = new List<IPolygon>();
                using (HDFReader reader = new HDFReader(this.path))
                {
                    H5GroupId groupId;
                    long numObjects;
                    // Each native HDF5 call is wrapped in the shared lock, so access to the
                    // library is serialized across threads.
                    lock (HDFReader.HdfLocker)
                    {
                        groupId = H5G.open(reader.FileId, "/Polygons");
                    }
                    lock (HDFReader.HdfLocker)
                    {
                        numObjects = H5G.getNumObjects(groupId);
                    }
                    for (ulong i = 0; i < (ulong)numObjects; i++)
                    {
                        string groupName;
                        lock (HDFReader.HdfLocker)
                        {
                            // Child groups are listed in increasing name order, so polygons follow
                            // the order of their names, not the order they were created.
                            groupName = H5L.getNameByIndex(groupId, "/Polygons", H5IndexType.NAME, H5IterationOrder.INCREASING, i);
                        }

                        double[] xVector = reader.ReadDataSet1D_D("/Polygons/"+groupName+"/X");
                        double[] yVector = reader.ReadDataSet1D_D("/Polygons/" + groupName + "/Y");
                        // The X and Y datasets must be the same length. The ring is built exactly
                        // from the stored points, so the file has to close the ring itself.
                        Coordinate[] coords = new Coordinate[xVector.Count()];
                        for (int l = 0; l < xVector.Count(); l++)
                        {
                            coords[l] = new Coordinate(xVector[l], yVector[l]);
                        }
                        IPolygon polygon = GeometryFactory.Default.CreatePolygon(GeometryFactory.Default.CreateLinearRing(coords),null);
                        // The group name is kept as UserData so each polygon can be matched to its
                        // source group.
                        polygon.UserData = groupName;
                        Polygons.Add(polygon);
                    }
                    lock (HDFReader.HdfLocker)
                    {
                        H5G.close(groupId);
                    }
                }
            }
            return this.Polygons;
        }

        /// <summary>
        /// Retrieves the polygon based data values for a specifica dataset
        /// </summary>
        /// <param name="dataSetName">The name of the data set</param>
        /// <returns>The list of data values</returns>
        public IList<double> GetPolygonValues(string dataSetName)
        {
            using (HDFReader reader = new HDFReader(this.path))
            {
                // The reader is disposed when the block ends, and the values are copied into a new
                // list before that.
                return reader.ReadDataSet1D_D(dataSetName).ToList();
            }
        }

        /// <summary>
        /// Gets the instants defined in the file
        /// </summary>
        /// <returns>The collection of instants</returns>
        public virtual IList<DateTime> GetInstantsInFileInstant()
        {
            // The whole read runs inside the HDF lock because it calls H5 directly without an
            // HDFReader.
            lock (HDFReader.HdfLocker)
            {
                IList<DateTime> instants = new List<DateTime>();
                H5FileId fId = null;
                H5GroupId groupId = null;
                H5DataSetId dataId = null;
                try
                {
                    fId = H5F.open(this.Path, H5F.OpenMode.ACC_RDONLY);
                    groupId = H5G.open(fId, "/Time");
                    long numObjs = H5G.getNumObjects(groupId);
                    for (ulong i = 0; i < (ulong)numObjs; i++)
                    {
                        string name = H5L.getNameByIndex(
                            groupId, "/Time", H5IndexType.NAME, H5IterationOrder.INCREASING, i);
                        dataId = H5D.open(groupId, name);
                        // Each time dataset is read as six floats and converted by
                        // TimeFunctions.MohidToDotNetTime.
                        float[] dataRead = new float[6];
                        H5D.read(dataId, new H5DataTypeId(H5T.H5Type.NATIVE_FLOAT),
                            new H5Array<float>(dataRead));
                        H5D.close(dataId);
                        dataId = null;
                        instants.Add(TimeFunctions.MohidToDotNetTime(dataRead));
                    }
                    H5G.close(groupId);
                    groupId = null;
                    H5F.close(fId);
                    fId = null;
                }
                catch (Exception ex)
                {
                    // Any failure is rethrown as ApplicationException with the file path and the
                    // inner exception. If the failure happens partway, the handles that were
                    // opened are closed in the finally block.
                    throw new ApplicationException("Time Group Invalid in file " + this.path + "'", ex); 
                }
                finally
                {
                    if (dataId != null) H5D.close(dataId);
                    if (groupId != null) H5G.close(groupId);
                    if (fId != null) H5F.close(fId);
                }
                return instants;
            }
        }
        #endregion
    }
}
