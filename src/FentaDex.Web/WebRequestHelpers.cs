using System.Net;

namespace FentaDex.Web
{
    public static class WebRequestHelpers
    {
        public static bool IsSuccessStatusCode(this HttpWebResponse response)
        {
            // A null response counts as failure; only status codes from 200 to 299 count as
            // success.
            return response != null && response.StatusCode >= HttpStatusCode.OK && !((int) response.StatusCode > 299);
        }
    }
}
