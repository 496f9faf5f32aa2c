/*
 * Creates, on first access, one shared Refit client for IDermatologApi that serializes with
 * Newtonsoft.Json, and hands that same instance to every later caller.
 */
using System;
using System.Net.Http;
using ElbeRel.Model;
using Refit;

namespace ElbeRel.RefitHandler
{
    public class DermatologService
    {
        //Dermatolog API
        private static readonly string DermURL = Environment.GetEnvironmentVariable("DERMATOLOG_URL") ?? "http://api.clinic.example/api";

        //Dermatolog API service
        static IDermatologApi _dermatologRestService;

        /// <summary>
        /// Public, static and settable by any caller for the life of the process; the client built
        /// below does not read it.
        /// </summary>
        public static string token = null;

        public static IDermatologApi DermatologRestService
        {
            get
            {
                // Built only while still null, so the URL and serializer settings are fixed by the
                // first access.
                if (_dermatologRestService == null)
                {
                    _dermatologRestService = RestService.For<IDermatologApi>
                    (
                        DermURL, new RefitSettings(new NewtonsoftJsonContentSerializer())
                        {
                            // A failed connection surfaces as itself, the HttpRequestException the pages catch;
                            // so does a timeout, which comes as a cancellation that no caller asked for.
                            TransportExceptionFactory = (request, exception, cancellationToken) =>
                                exception is OperationCanceledException && !cancellationToken.IsCancellationRequested ? new HttpRequestException(exception.Message, exception) : exception
                        }
                    );
                }

                return _dermatologRestService;
            }
        }
    }
}
