/*
 * Wraps the app's JSON-over-HTTP backend calls around one shared HttpClient. Each public async
 * method builds an absolute URI from the Constants protocol and host plus a fixed PHP path. It
 * then serializes its input model with Json.NET, POSTs it, and deserializes a success body into
 * the matching response model. A fallback from genericError is made first and returned unchanged
 * when the status code is not a success, so callers can branch on resCode either way.
 * HasConnectivity stands apart as a static check of the device's network state.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

namespace MitaTo
{
    public class ChiamateREST
    {
        /// <summary>
        /// Created once per ChiamateREST instance and reused by every request method, so the limits
        /// set in the constructor apply to all calls made through that instance.
        /// </summary>
        HttpClient httpClient;

        public ChiamateREST()
        {
            httpClient = new HttpClient();
            // PostAsync buffers the whole response body by default. A reply over 256000 bytes
            // therefore makes the call throw rather than return the fallback result.
            httpClient.MaxResponseContentBufferSize = 256000;
            // Set here, before any request, because HttpClient rejects changes to these settings
            // once it has sent one. A request that runs past 30 seconds ends in a cancellation
            // exception, which the request methods do not catch.
            httpClient.Timeout = TimeSpan.FromSeconds(30);
        }

        /// <summary>
        /// Builds the placeholder each request method starts from: resCode 400 and a fixed message,
        /// with every other member left at its default. The new() constraint lets this one helper
        /// serve any out_DM subtype.
        /// </summary>
        private T genericError<T>() where T : out_DM, new()
        {
            T out_data               = new T();
            out_data.resCode         = 400;
            out_data.resMess         = "Internal Error!";

            return out_data;
        }

        /// <summary>
        /// Static and independent of httpClient. None of the request methods below call it, so it
        /// only matters where callers check it before making a request.
        /// </summary>
        public static bool HasConnectivity()
        {

            // If not supported, assume there's connection

            if (!CrossConnectivity.IsSupported)
                return true;


            // This reports the plugin's current network reading. A true result does not show that
            // the backend itself can be reached.
            return CrossConnectivity.Current.IsConnected;
        }

        /// <summary>
        /// Every method below follows this pattern. With a 2xx status the parsed body replaces
        /// out_data entirely, so resCode and resMess come from the server JSON. With any other
        /// status, for example 500, the caller gets resCode 400 and "Internal Error!". Network
        /// failures and timeouts surface as exceptions from PostAsync, not as that fallback.
        /// </summary>
        public async Task<login_out_DM> LoginAsync (login_in_DM input_data)
        {
            login_out_DM out_data = genericError<login_out_DM>();

            // Plain string concatenation with no separator inserted, so the slash before "users/"
            // has to come from Constants.RestUrl.
            var uri         = new Uri(Constants.RestUrlProtocol + Constants.RestUrl + "users/login.php");
            // Default Json.NET settings apply: property names go out exactly as declared on the
            // input model, and null properties are written as null.
            var input       = JsonConvert.SerializeObject(input_data);
            var content     = new StringContent( input, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await httpClient.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var content2 = await response.Content.ReadAsStringAsync();
                // A fresh object is created here, so JSON that lacks some fields leaves them at
                // their type defaults rather than at the fallback values.
                out_data     = JsonConvert.DeserializeObject<login_out_DM>(content2);
            }

            return out_data;
        }

        /// <summary>
        /// Posts the same login input to a different endpoint and reads the reply into
        /// login_out_DM, so this call and LoginAsync yield identically shaped user data.
        /// </summary>
        public async Task<login_out_DM> ReloadUserData(login_in_DM input_data)
        {
            login_out_DM out_data = genericError<login_out_DM>();

            var uri         = new Uri(Constants.RestUrlProtocol + Constants.RestUrl + "users/reload-user-data.php");
            var input       = JsonConvert.SerializeObject(input_data);
            var content     = new StringContent( input, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await httpClient.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var content2 = await response.Content.ReadAsStringAsync();
                out_data     = JsonConvert.DeserializeObject<login_out_DM>(content2);
            }

            return out_data;
        }

        /// <summary>
        /// Sends the profile change and returns the server's values for the image path, team and
        /// shirt fields.
        /// </summary>
        public async Task<Update_User_out_DM> UpdateProfile(Update_User_In input_data)
        {
            Update_User_out_DM out_data = genericError<Update_User_out_DM>();

            var uri         = new Uri(Constants.RestUrlProtocol + Constants.RestUrl + "users/update-profile.php");
            var input       = JsonConvert.SerializeObject(input_data);
            var content     = new StringContent( input, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await httpClient.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var content2 = await response.Content.ReadAsStringAsync();
                out_data     = JsonConvert.DeserializeObject<Update_User_out_DM>(content2);
            }

            return out_data;
        }

        /// <summary>
        /// The reply carries the updated juggle total, last-session count and record for the user.
        /// </summary>
        public async Task<Update_Juggle_out_DM> UpdateJuggle(Update_Juggle_In input_data)
        {
            Update_Juggle_out_DM out_data = genericError<Update_Juggle_out_DM>();

            var uri         = new Uri(Constants.RestUrlProtocol + Constants.RestUrl + "users/update-juggle.php");
            var input       = JsonConvert.SerializeObject(input_data);
            var content     = new StringContent( input, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await httpClient.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var content2 = await response.Content.ReadAsStringAsync();
                out_data     = JsonConvert.DeserializeObject<Update_Juggle_out_DM>(content2);
            }

            return out_data;
        }

        /// <summary>
        /// The parameter type is req_user_DM, so a listfriends_in_DM can be passed too.
        /// </summary>
        public async Task<listfriends_out_DM> GetFriends(req_user_DM input_data)
        {
            listfriends_out_DM out_data = genericError<listfriends_out_DM>();

            var uri         = new Uri(Constants.RestUrlProtocol + Constants.RestUrl + "users/friendslist.php");
            var input       = JsonConvert.SerializeObject(input_data);
            var content     = new StringContent( input, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await httpClient.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var content2 = await response.Content.ReadAsStringAsync();
                out_data     = JsonConvert.DeserializeObject<listfriends_out_DM>(content2);
            }

            return out_data;
        }

        /// <summary>
        /// reg_out_DM adds nothing to login_out_DM, so a signup reply is read with exactly the
        /// login reply's fields.
        /// </summary>
        public async Task<reg_out_DM> SignupAsync(reg_in_DM input_data)
        {
            reg_out_DM out_data = genericError<reg_out_DM>();

            var uri         = new Uri(Constants.RestUrlProtocol + Constants.RestUrl + "users/create.php");
            var input       = JsonConvert.SerializeObject(input_data);
            var content     = new StringContent( input, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await httpClient.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var content2 = await response.Content.ReadAsStringAsync();
                out_data     = JsonConvert.DeserializeObject<reg_out_DM>(content2);
            }

            return out_data;
        }

        /// <summary>
        /// All three friend calls send Richieste_friends_in_DM but read different reply models.
        /// </summary>
        public async Task<Cerca_friends_out_DM> SearchFriends(Richieste_friends_in_DM input_data)
        {
            Cerca_friends_out_DM out_data = genericError<Cerca_friends_out_DM>();

            var uri         = new Uri(Constants.RestUrlProtocol + Constants.RestUrl + "friends/read.php");
            var input       = JsonConvert.SerializeObject(input_data);
            var content     = new StringContent( input, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await httpClient.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var content2 = await response.Content.ReadAsStringAsync();
                out_data     = JsonConvert.DeserializeObject<Cerca_friends_out_DM>(content2);
            }

            return out_data;
        }

        /// <summary>
        /// Only the base envelope comes back, so the outcome is known solely from resCode and
        /// resMess.
        /// </summary>
        public async Task<out_DM> AccettaRifiutaAmicizia(Richieste_friends_in_DM input_data)
        {
            out_DM out_data = genericError<out_DM>();

            var uri         = new Uri(Constants.RestUrlProtocol + Constants.RestUrl + "friends/accetta-request.php");
            var input       = JsonConvert.SerializeObject(input_data);
            var content     = new StringContent( input, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await httpClient.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var content2 = await response.Content.ReadAsStringAsync();
                out_data     = JsonConvert.DeserializeObject<out_DM>(content2);
            }

            return out_data;
        }

        /// <summary>
        /// The reply adds one user's ID, nicename and email to the envelope.
        /// </summary>
        public async Task<Request_friends_out_DM> NewRequestFriends(Richieste_friends_in_DM input_data)
        {
            Request_friends_out_DM out_data = genericError<Request_friends_out_DM>();

            var uri         = new Uri(Constants.RestUrlProtocol + Constants.RestUrl + "friends/new-request.php");
            var input       = JsonConvert.SerializeObject(input_data);
            var content     = new StringContent( input, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await httpClient.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var content2 = await response.Content.ReadAsStringAsync();
                out_data     = JsonConvert.DeserializeObject<Request_friends_out_DM>(content2);
            }

            return out_data;
        }

        /// <summary>
        /// All three battle calls parse their reply as Battles_out_DM. Creating a battle or sending
        /// a juggle count therefore also yields a list-of-battles shape.
        /// </summary>
        public async Task<Battles_out_DM> GetAllMyBattle(req_user_DM input_data)
        {
            Battles_out_DM out_data = genericError<Battles_out_DM>();

            var uri         = new Uri(Constants.RestUrlProtocol + Constants.RestUrl + "battle/read.php");
            var input       = JsonConvert.SerializeObject(input_data);
            var content     = new StringContent( input, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await httpClient.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var content2 = await response.Content.ReadAsStringAsync();
                out_data     = JsonConvert.DeserializeObject<Battles_out_DM>(content2);
            }

            return out_data;
        }

        /// <summary>
        /// Opponents go out as the Battle_users_DM list inside NewBattle_in_DM.
        /// </summary>
        public async Task<Battles_out_DM> NewBattle(NewBattle_in_DM input_data)
        {
            Battles_out_DM out_data = genericError<Battles_out_DM>();

            var uri         = new Uri(Constants.RestUrlProtocol + Constants.RestUrl + "battle/create.php");
            var input       = JsonConvert.SerializeObject(input_data);
            var content     = new StringContent( input, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await httpClient.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var content2 = await response.Content.ReadAsStringAsync();
                out_data     = JsonConvert.DeserializeObject<Battles_out_DM>(content2);
            }

            return out_data;
        }

        /// <summary>
        /// Posts one battle's juggle count for the user named in UpBattle_in_DM.
        /// </summary>
        public async Task<Battles_out_DM> SendBattleJuggle(UpBattle_in_DM input_data)
        {
            Battles_out_DM out_data = genericError<Battles_out_DM>();

            var uri         = new Uri(Constants.RestUrlProtocol + Constants.RestUrl + "battle/update-battle-juggle.php");
            var input       = JsonConvert.SerializeObject(input_data);
            var content     = new StringContent( input, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await httpClient.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                var content2 = await response.Content.ReadAsStringAsync();
                out_data     = JsonConvert.DeserializeObject<Battles_out_DM>(content2);
            }

            return out_data;
        }
    }
}
