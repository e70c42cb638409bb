// The HDF5 path joining
// shared by HDFReader and HDFWriter.
namespace CalviNor.Utils.HDF
{
    public static class HDFPath
    {
        /// <summary>
        /// Joins a group and a child name into a full path from the root; the group may be given with
        /// or without a leading "/" ("Results/x" and "/Results/x" both give "/Results/x/name").
        /// </summary>
        public static string Combine(string group, string name)
        {
            string parent = group.Trim('/');
            return parent.Length == 0 ? "/" + name : "/" + parent + "/" + name;
        }
    }
}
