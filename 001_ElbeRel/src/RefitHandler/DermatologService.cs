using System;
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

        public static string token = null;

        public static IDermatologApi DermatologRestService
        {
            get
            {
                if (_dermatologRestService == null)
                {
                    _dermatologRestService = RestService.For<IDermatologApi>
                    (
                        DermURL, new RefitSettings(new NewtonsoftJsonContentSerializer())
                        {
                            // A failed connection surfaces as itself, the HttpRequestException the pages catch.
                            TransportExceptionFactory = (request, exception, cancellationToken) => exception
                        }
                    );
                }

                return _dermatologRestService;
            }
        }
    }
}
