/*
 * Licensing-state types: three plain classes that have only empty constructors, and one exception
 * for failed license-server calls that takes a status code and a message.
 */
using System;
using System.Net;

namespace QuaveVex.Revit.XRAY.Exceptions.Licensing
{
    public class GracePeriodExceeded
    {
        public GracePeriodExceeded()
        {
        }
    }

    public class InitialVerification
    {
        public InitialVerification()
        {
        }
    }

    public class LicenseExpired
    {
        public LicenseExpired()
        {
        }
    }

    public class LicenseServerCommunicationException : Exception
    {
        public LicenseServerCommunicationException(HttpStatusCode code, string message) : base(message)
        {
        }
    }
}
