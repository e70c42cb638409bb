/*
 * Exception raised by the data access layer that carries an ExceptionTypes code in the public type
 * field, set by each of the three constructors alongside the optional message and inner exception.
 */
using System;

namespace PT.FrameworkIntegration.DAL
{
    /// <summary>
    /// Excepciones del BD.
    /// </summary>
    public class DALManagerException : Exception
    {
        /// <summary>
        /// Enumerado con los posibles valores de las excepciones.
        /// </summary>
        public enum ExceptionTypes
        {
            UNKNOWN_ID = 1,
            UNKOWN_ERROR = 2,
            SESSION_SCOPE_ALREADY_CREATED = 3,
            BAD_INITIALIZATION = 4,
            INTERNAL_ERROR = 5
        }

        /// <summary>
        /// Callers can switch on this code; the constructor without a message leaves the base
        /// message at its default.
        /// </summary>
        public ExceptionTypes type;

        public DALManagerException(ExceptionTypes type, string desc, Exception inner) : base(desc, inner)
        {
            this.type = type;
        }

        public DALManagerException(ExceptionTypes type, string desc) : base(desc)
        {
            this.type = type;
        }

        public DALManagerException(ExceptionTypes type)
        {
            this.type = type;
        }
    }
}
