/*
 * Reads particle output from an HDF5 file. GetParticles pairs one data set with its matching
 * coordinate data sets to build points. GetInstantsInFileInstant lists the instants stored under
 * /Time, and the file location comes from the HDFFile base class.
 */
using System;
using System.Collections.Generic;
using CalviNor.Utils;
using GeoAPI.Geometries;
using HDF5DotNet;
using NetTopologySuite.Geometries;

namespace CalviNor.Shared.Domain
{
    #region

    public class ParticleBasedHDFFile : HDFFile
    {
        #region Properties

        public virtual IList<IPoint> Particles { get; set; }

        #endregion

        #region Constructors

        public ParticleBasedHDFFile()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Coordinate data set names are built from DataSetName by dropping its last two path
        /// segments and reusing its last five characters. '/Results/Temperature/Temperature_00003'
        /// gives '/Results/Longitude/Longitude_00003' and '/Results/Latitude/Latitude_00003', or
        /// the 'X Pos/X Position_' and 'Y Pos/Y Position_' names when useLatLon is false. Each
        /// point is (x, y, value), with the data value in Z.
        /// </summary>
        public IList<IPoint> GetParticles(string DataSetName, string ParameterName, bool useLatLon)
        {
            var returnValue = new List<IPoint>();

            using (var F = new HDFReader(path))
            {
               
                var longName = "";
                var latName = "";

                if (useLatLon)
                {
                    var part1 = DataSetName.Substring(0, DataSetName.LastIndexOf("/"));
                    longName = part1.Substring(0, part1.LastIndexOf("/")) + @"/Longitude/Longitude_" +
                               DataSetName.Substring(DataSetName.Length - 5);
                    latName = part1.Substring(0, part1.LastIndexOf("/")) + @"/Latitude/Latitude_" +
                              DataSetName.Substring(DataSetName.Length - 5);
                }
                else
                {
                    var part1 = DataSetName.Substring(0, DataSetName.LastIndexOf("/"));
                    longName = part1.Substring(0, part1.LastIndexOf("/")) + @"/X Pos/X Position_" +
                               DataSetName.Substring(DataSetName.Length - 5);
                    latName = part1.Substring(0, part1.LastIndexOf("/")) + @"/Y Pos/Y Position_" +
                              DataSetName.Substring(DataSetName.Length - 5);


                }

                var long1 = F.ReadDataSet1D_D(longName);
                var lat1 = F.ReadDataSet1D_D(latName);
                var data = F.ReadDataSet1D_D(DataSetName);


                // The count comes from the x array, so the y and value arrays must be at least as
                // long.
                for (int i = 0; i <= long1.GetUpperBound(0); i++)
                {
                    returnValue.Add(new Point(long1[i], lat1[i], data[i]));
                }
            }
            return returnValue;
        }

        public virtual IList<DateTime> GetInstantsInFileInstant()
        {
            // Holds HDFReader.HdfLocker for the whole read, so it cannot run at the same time as
            // other code locking that object.
            lock (HDFReader.HdfLocker)
            {
            // Get Time Reference from Results in HDF
            IList<DateTime> DatesInFile = new List<DateTime>();
                try
                {
                    var file = H5F.open(Path, H5F.OpenMode.ACC_RDONLY);
                    var timeGroup = H5G.open(file, "/Time");

                    long numberOfObjects = H5G.getNumObjects(timeGroup);

                    // Instants come out in increasing link-name order, not sorted by time value.
                    for (ulong i = 0; i < (ulong) numberOfObjects; i++)
                    {
                        string name = H5L.getNameByIndex(timeGroup, "/Time", H5IndexType.NAME, H5IterationOrder.INCREASING, i);
                        var dataset = H5D.open(timeGroup, name);
                        // Each /Time data set is read as six floats, which MohidToDotNetTime
                        // converts to a DateTime.
                        var timeValues = new float[6];
                        H5D.read(dataset, new H5DataTypeId(H5T.H5Type.NATIVE_FLOAT), new H5Array<float>(timeValues));
                        H5D.close(dataset);

                        DatesInFile.Add(CalviNor.Utils.TimeFunctions.MohidToDotNetTime(timeValues));
                    }

                    H5G.close(timeGroup);
                    H5F.close(file);
                }
                catch(Exception ex)
                {
                    // Any failure, including a missing /Time group, is rethrown as an
                    // ApplicationException that names the file and keeps the original exception as
                    // the inner one.
                    throw new ApplicationException("Time Group Invalid in file " + path + "'", ex);
                }

            return DatesInFile;
        }
        }

        #endregion

        #region Attributtes

        #endregion
    }

    #endregion
}
