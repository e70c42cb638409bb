using System;
using System.IO;
using CalviNor.Shared.Domain;

namespace CalviNor.Shared.Business.Tests
{
    /// <summary>
    /// A temp folder per test and small grids built in memory.
    /// </summary>
    public sealed class TestFiles : IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "csb_" + Guid.NewGuid().ToString("N"));

        public TestFiles()
        {
            Directory.CreateDirectory(Folder);
        }

        public string this[string name] => Path.Combine(Folder, name);

        /// <summary>A metric grid of iub rows and jub columns of 10 m cells, origin (0,0).</summary>
        public static Grid MakeGrid(int iub, int jub, double cell = 10)
        {
            return Grid.BuildConstantGrid(0, 0, 0, cell, cell, jub, iub, 5, null);
        }

        /// <summary>Values from f(i,j), all cells mapped.</summary>
        public static GridData MakeGridData(Grid grid, Func<int, int, double> f, DateTime? instant = null)
        {
            var gd = new GridData(grid, 0.0);
            for (int i = 0; i < grid.IUB; i++)
                for (int j = 0; j < grid.JUB; j++)
                    gd.Values[i, j] = f(i, j);
            gd.Instant = instant;
            return gd;
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
