/*
 * Creates and caches one process-wide IBDManagerBaseClass, choosing by reflection which assembly
 * and type to load from the static CompanyType. Set CompanyType before the first GetInstance or
 * Instance call, because once an instance exists, later changes to CompanyType do not replace it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PT.FrameworkIntegration.DAL
{
    public class BDManagerBaseClass
    {
        public enum CompanyTypes { ActionModulers = 1, Caldetia = 2 };

        private static CompanyTypes companyType;

        public static CompanyTypes CompanyType
        {
            get { return companyType; }
            set
            {
                companyType = value;
            }
        }

        #region Singleton

        private static IBDManagerBaseClass _instance;

        public static void CreateNamedBDManager(string name, string connectionString)
        {

        }



        /// <summary>
        /// Synchronized locks on the type, so two threads making the first call cannot both load
        /// and create a manager.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static IBDManagerBaseClass GetInstance()
        {
            if (_instance == null)
            {
                string directory = AppDomain.CurrentDomain.RelativeSearchPath;
                // An empty or null private probing path falls back to the application base
                // directory.
                if (directory == string.Empty || (directory == null))
                {
                    directory = AppDomain.CurrentDomain.BaseDirectory;
                }

                // CompanyType starts at 0, which matches no member, so calling this before setting
                // it throws NotSupportedException.
                switch (CompanyType)
                {
                    case CompanyTypes.ActionModulers:

                        Assembly dll = Assembly.LoadFrom(Path.Combine(directory, "CalviNor.DALManager.dll"));
                        object managerType = dll.GetType("CalviNor.BDManager.BDManagerBaseClassNH");
                        // The true argument lets a non-public parameterless constructor be used.
                        _instance = (IBDManagerBaseClass)Activator.CreateInstance((Type)managerType, true);
                        break;
                    case CompanyTypes.Caldetia:
                        dll = Assembly.LoadFrom(Path.Combine(directory, "DALManager.DLL"));
                        managerType = dll.GetType("PT.Caldetia.XTraN.BDManager.BDManagerBaseClass2");
                        _instance = (IBDManagerBaseClass)Activator.CreateInstance((Type)managerType, true);
                        break;
                    default:
                        throw new NotSupportedException("Invalid Company Type");

                }
                return _instance;
            }
            return _instance;
        }
        #endregion

        #region Singleton
        public static IBDManagerBaseClass Instance
        {
            get { return GetInstance(); }
        }
        #endregion
    }
}
