/*
 * Thrown by reading when the server refuses the token, as ReadTests expects.
 */
using System;

namespace BravaLor.Datasources.RUS2015.Exceptions
{
    public class AuthorizationFailedException : Exception
    {
        public AuthorizationFailedException(string message) : base(message)
        {
        }
    }
}
