/*
 * Converts a folder of ASCII result grids into one HDF5 file: each grid is read, stamped with an
 * instant, and all of them are written together under one parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CalviNor.Shared.Domain;
using System.IO;

namespace CalviNor.Shared.Business
{
    public class HDFFileFactory
    {
        public static GridBasedHDFFile ConstructFromGridData(
            Grid targetGrid,
            IList<GridData> originalGrids )
        {
            return null;
        }

        public static void ConvertASCGridsToHDF()
        {
            var files = Directory.GetFiles(@"D:\MohidProjects\Test Data File Management\Amersfoort\exe", "results_*.asc");
            IList<GridData> gridDatas = new List<GridData>();
            DateTime inst = new DateTime(2000, 1, 1);
            foreach (var file in files)
            {
                var gridData = GridDataFactory.CreateFromASCIIGrid(file, 5, 1.0, double.MinValue, double.MaxValue);
                gridData.Instant = inst;
                gridDatas.Add(gridData);
                // Instants follow the order Directory.GetFiles returns the files, each 300 seconds
                // after the one before, so the third file is stamped 600 seconds after the start.
                inst = inst.AddSeconds(300);
            }
            HDFFileHandler.WriteGridBasedHDFFile(@"D:\MohidProjects\Test Data File Management\Amersfoort\exe\result.hdf5",
                new Parameter("Water Column"), gridDatas, null);
        }
    }
}
