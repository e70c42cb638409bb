using NHibernate;
using System;

namespace PT.FrameworkIntegration.DAL
{
    public interface IBDManagerBaseClass
    {
        /// <summary>
        /// Source of the sessions that every ISessionScope wraps.
        /// </summary>
        ISessionFactory GetSessionFactory();

        /// <summary>
        /// Salber si se esta utilizando SQLLite
        /// </summary>
        bool IsSQLLite { get; }

        /// <summary>
        /// Retorna si es un sql server valido.
        /// </summary>
        bool IsSqlServer { get; }


        /// <summary>
        /// Retorna si es un es PGSQL
        /// </summary>
        bool IsPgSqlServer { get; }


        /// <summary>
        /// Provee un ISessionScope con una Session nueva
        /// Los cambios se hacen en memoria, transaparente para el resto de las sesiones
        /// </summary>        
        /// <example>var scope=BDManager.NewISessionScope();</example>
        /// <returns></returns>
        ISessionScope NewISessionScope();

        /// <summary>
        /// Provee un ISessionScope con una Session nueva
        /// Si el parametro es true, entonces la sesion se maneja con una transaccion, en caso de ser false, una session sin transaccion.
        /// Los transacciones son aisladas donde los cambios se hacen en memoria, transaparente para el resto 
        /// de las sesiones
        /// </summary>     
        /// <example>var scope=BDManager.NewISessionScope(true);</example>
        /// <returns></returns>
        ISessionScope NewISessionScope(bool useTransaction);


        /// <summary>
        /// Crea un scope con nombre
        /// </summary>
        /// <param name="name">Nombre del ISessionScope si es cadena vacia, corresponde a ISessionScope()</param>
        /// <param name="useTransaction"></param>
        /// <example>
        /// 
        /// BDManager.NewNamedISessionScope("Main") <br/>
        /// BDManager.NewNamedISessionScope("Main",true)
        /// </example>
        /// <returns></returns>
        ISessionScope NewNamedISessionScope(string name, bool useTransaction = true);



        /// <summary>
        /// Retorna si se borro toda la base de datos.
        /// Si hay replication, el suscriptor esta en modo read-only por lo que no puede borrar los queues qye van via replication
        /// </summary>
        /// <returns></returns>
        bool ResetDatabase();

        /// <summary>
        /// Retorna si se borro toda la base de datos.
        /// Si hay replication, el suscriptor esta en modo read-only por lo que no puede borrar los queues qye van via replication
        /// </summary>
        /// <param name="dropGeoFeatures">Indica si elimina o no el soporte geografico de la base, es decir se acopla o desacopla la base con respecto a la tabla de geofeatures</param>
        /// <returns></returns>
        bool ResetDatabase(bool dropGeoFeatures);

        /// <summary>
        /// Retorna la version de la base de datos segun los registros guardados en dbversion
        /// </summary>
        /// <returns>Retorno la version de la BD pero solo retorna el Mayor y el Minor y el revision pero sin upgradelevel</returns>
        Version GetDBVersion();

        /// <summary>
        /// Obtiene si da o no la version de la BD, si coincide con la que se le pasa como paramentro
        /// </summary>
        /// <param name="major"></param>
        /// <param name="minor"></param>
        /// <param name="revision"></param>
        /// <returns></returns>
        bool ValidateDBVersion(string major, string minor, string revision);

        /// <summary>
        /// Permite actualizar la version de la BD para poder feriticar cual versiones son las que existen en la BD en version/DBversion
        /// </summary>
        /// <param name="Major"></param>
        /// <param name="Minor"></param>
        /// <param name="Revision"></param>
        void UpdateDBToVersion(string Major, string Minor, string Revision);
    }
}
