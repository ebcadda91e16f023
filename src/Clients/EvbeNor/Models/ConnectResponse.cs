/*
 * Models a connect reply read from JSON with Newtonsoft.Json. It carries a key, credentials sent
 * either as an encrypted string or as a plain object, wallet ids and POS connection settings. The
 * computed Credentials property prefers the encrypted string, decrypting it with the
 * colon-separated parts of Key. Otherwise it falls back to PosCredentials.
 */
using System;
using Clients.EvbeNor.Helpers;
using Newtonsoft.Json;

namespace Clients.EvbeNor.Models
{
    public class ConnectResponse : ResponseBase
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("credentials")]
        public string CredentialsString { get; set; }

        [JsonProperty("pos_credentials")]
        public Credentials PosCredentials { get; set; }

        [JsonIgnore]
        public Credentials Credentials
        {
            get
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(CredentialsString))
                    {
                        // Key must have at least two colon-separated parts: "a:b" passes "a" and
                        // "b". A null Key, or one without a colon, throws and reaches the catch
                        // below.
                        var credentialsInJson = Cryptography.Decrypt(CredentialsString, Key.Split(':')[0], Key.Split(':')[1]);
                        return JsonConvert.DeserializeObject<Credentials>(credentialsInJson);
                    }
                    else
                    {
                        return PosCredentials;
                    }
                }
                catch(Exception)
                {
                    // Any decryption or parsing failure gives null instead of an exception, so
                    // callers must check for null.
                    return null;
                }
            }
        }

        [JsonProperty("wallet_id")]
        public Guid? WalletId { get; set; }

        [JsonProperty("deposit_wallet_id")]
        public Guid? DepositWalletId { get; set; }

        [JsonProperty("pos_enabled")]
        public bool PosEnabled { get; set; }

        [JsonProperty("pos_address")]
        public string PosAddress { get; set; }

        [JsonProperty("pos_port")]
        public int PosPort { get; set; }

        [JsonProperty("restaurant_code")]
        public string RestaurantCode { get; set; }

        [JsonProperty("join_us_url")]
        public string JoinUsUrl { get; set; }
    }
}
