/*
 * Converts between jagged arrays (T[][]) and rectangular arrays (T[,]) by copying the elements one
 * by one with long indices. Both directions return null for null input.
 */
using System.Collections.Generic;
using System.Linq;

namespace CalviNor.Shared.Domain
{
    public static class Extensions
    {
        public static T[,] ConvertJaggedToMultiDimensional<T>(this T[][] origin)
        {
            if(origin != null)
            {
                long k = origin.Length;
                // The column count comes from the first row. So there must be at least one row,
                // and every row must hold at least that many items. Extra items in longer rows are
                // not copied.
                long m = origin[0].Length;

                T[,] results = new T[k, m];
                for (long i = 0; i < k; i++)
                {
                    for (long j = 0; j < m; j++)
                    {
                        results[i, j] = origin[i][j];
                    }
                }

                return results;
            }

            return null;
        }

        public static T[][] ConvertMultiDimensionalToJagged<T>(this T[,] origin)
        {
            if (origin != null)
            {
                long k = origin.GetLongLength(0);
                long m = origin.GetLongLength(1);

                IList<T[]> results = new List<T[]>();
                for (long i = 0; i < k; i++)
                {
                    T[] row = new T[m];
                    for (long j = 0; j < m; j++)
                    {
                        row[j] = origin[i, j];
                    }

                    results.Add(row);
                }

                return results.ToArray();
            }

            return null;
        }
    }
}
