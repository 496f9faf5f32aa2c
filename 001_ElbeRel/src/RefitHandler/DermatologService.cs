using ElbeRel.Model;
using Refit;

namespace ElbeRel.RefitHandler
{
    public class DermatologService
    {
        //Dermatolog API
        private const string DermURL = "http://api.clinic.example/api";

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
                        DermURL
                    );
                }

                return _dermatologRestService;
            }
        }
    }
}
