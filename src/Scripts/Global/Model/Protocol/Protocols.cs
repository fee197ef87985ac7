/*
 * Request and response shapes for each server command, grouped by command, plus leaderboard and
 * store-receipt helpers. Every Request constructor fills in its command name and the device UID
 * from DeviceID.GenerateDeviceUID, so a caller only supplies the per-call data. Each Response
 * constructor sets every field it assigns to an empty string, zero, false or an empty array, so a
 * new Response has no null strings or arrays in those fields. The classes derive from
 * SerializableBase, which the store request also uses to parse its receipt string.
 */
using System;
using Solitaire.Utilities;

namespace Solitaire.Global.Model.Protocol
{
    public class AuthenticationProtocol
    {
        [Serializable]
        public class Request : SerializableBase<AuthenticationProtocol.Request>
        {
            public int id;
            public string cmd;
            public string uid;
            public string username;
            public string version;
            public int score;
            public int acc_type;
            public string acc_id;
            public string avatar;
            public string lang;
            public string one_signal_id;
            public int offer;


            /// <summary>
            /// All arguments are optional, so `new Request()` builds an "init" call with an empty
            /// username, acc_type 0 and empty acc_id and avatar; the app version, language and
            /// OneSignal player id are read at construction time.
            /// </summary>
            public Request(string username = "", int acc_type = 0, string acc_id = "", string ava_url = "")
            {
                id = 0;
                cmd = "init";
                score = 0;
                uid = DeviceID.GenerateDeviceUID();
                version = UnityEngine.Application.version;
                lang = TextManager.GetLanguageISO();
                this.username = username;
                this.acc_type = acc_type;
                this.acc_id = acc_id;
                // The constructor parameter is named ava_url but it fills the serialized field
                // avatar.
                avatar = ava_url;
                one_signal_id = StaticModel.OneSignal.PlayerId;
            }

        }
        [Serializable]
        public class Response : SerializableBase<AuthenticationProtocol.Response>
        {
            public string status;
            public string username;
            public int balance;
            public bool ad_enable;
            public string[] disabled_ads;
            public string cmd;
            public int new_mail;
            public int daily_bonus_level;
            public bool new_medals;
            public int second_balance;
            public int medals_reward;
            public bool daily_bonus;
            public int exp;
            public int medal_score;
            public int daily_reward;
            public int id;
            public int[] medals;
            public string avatar;
            public int quest_ver;
            public int[] exps;
            public int lvl;
            public int offer;

            /// <summary>
            /// ad_enable starts as true, unlike the other flags, which start as false.
            /// </summary>
            public Response()
            {
                status = string.Empty;
                username = string.Empty;
                balance = 0;
                ad_enable = true;
                disabled_ads = new string[0];
                cmd = string.Empty;
                new_mail = 0;
                daily_bonus_level = 0;
                new_medals = false;
                second_balance = 0;
                medals_reward = 0;
                daily_bonus = false;
                exp = 0;
                medal_score = 0;
                daily_reward = 0;
                id = 0;
                medals = new int[0];
                avatar = string.Empty;
                quest_ver = 0;
                exps = new int[0];
                lvl = 0;
            }
        }

        /// <summary>
        /// Returns the same value the Request constructor writes into uid, so callers can match a
        /// response to this device without building a request.
        /// </summary>
        public static string GetUID()
        {
            return DeviceID.GenerateDeviceUID();
        }
    }

    public class FriendsProtocol
    {
        [Serializable]
        public class Request : SerializableBase<FriendsProtocol.Request>
        {
            public string cmd;
            public string uid;
            public int type;
            public string[] ids;

            /// <summary>
            /// The caller's array is stored as is, not copied; cmd and type are fixed for this
            /// request.
            /// </summary>
            public Request(string[] friends_ids)
            {
                cmd = "invite";
                uid = DeviceID.GenerateDeviceUID();
                type = 2;
                ids = friends_ids;
            }
        }
        [Serializable]
        public class Response : SerializableBase<FriendsProtocol.Response>
        {
            public string status;
            public string cmd;
            public int id;

            public Response()
            {
                status = string.Empty;
                cmd = string.Empty;
                id = 0;
            }
        }

        public static string GetUID()
        {
            return DeviceID.GenerateDeviceUID();
        }
    }

    public class GetInfoProtocol
    {
        [Serializable]
        public class Request : SerializableBase<GetInfoProtocol.Request>
        {
            public string cmd;
            public string uid;

            public Request()
            {
                cmd = "get_info";
                uid = DeviceID.GenerateDeviceUID();
            }
        }
    }

    public class LeaderboardProtocol
    {
        /// <summary>
        /// The byte values of these members index the types array below, so member order and array
        /// order must stay the same.
        /// </summary>
        public enum LeaderboardType : byte
        {
            Around,
            Monthly,
            Weekly
        };

        /// <summary>
        /// Indexed by (byte)LeaderboardType; adding an enum member without adding its string here
        /// would make the Request constructor throw IndexOutOfRangeException.
        /// </summary>
        static string[] types = new string[] { "around", "monthly", "weekly" };

        [Serializable]
        public class Request : SerializableBase<LeaderboardProtocol.Request>
        {
            public string cmd;
            public string uid;
            public int count;

            /// <summary>
            /// Example: LeaderboardType.Weekly casts to 2, so cmd becomes types[2], "weekly"; count
            /// always asks for 10 entries.
            /// </summary>
            public Request(LeaderboardType type = LeaderboardType.Around)
            {
                cmd = LeaderboardProtocol.types[(byte)type];
                uid = DeviceID.GenerateDeviceUID();
                count = 10;
            }
        }

        [Serializable]
        public class Response : SerializableBase<LeaderboardProtocol.Response>
        {
            public string status;
            public Player player;
            public Player[] top;
            public string cmd;
            public Player[] scores;

            public Response()
            {
                status = string.Empty;
                // player starts as an empty Player object rather than null, so its fields can be
                // read before any data arrives.
                player = new Player();
                top = new Player[0];
                cmd = string.Empty;
                scores = new Player[0];
            }
        }

        [Serializable]
        public class Player : SerializableBase<LeaderboardProtocol.Player>
        {
            public string username;
            public int score;
            public string avatar;
            public int rank;
            public int id;

            /// <summary>
            /// id is not set here and keeps the int default of 0.
            /// </summary>
            public Player()
            {
                username = string.Empty;
                score = 0;
                avatar = string.Empty;
                rank = 0;
            }
        }

        /// <summary>
        /// Reverses the Request constructor's mapping; any string that matches none of the three
        /// entries, including null, yields Around.
        /// </summary>
        public static LeaderboardType LeaderboardTypeFromCmd(string cmd)
        {
            if (cmd == types[0])
                return LeaderboardType.Around;
            else if (cmd == types[1])
                return LeaderboardType.Monthly;
            else if (cmd == types[2])
                return LeaderboardType.Weekly;
            else return LeaderboardType.Around;
        }
    }

    public class OfferProtocol
    {

        [Serializable]
        public class Request : SerializableBase<OfferProtocol.Request>
        {
            public string cmd;
            public string uid;

            public Request()
            {
                cmd = "show_offer";
                uid = DeviceID.GenerateDeviceUID();
            }
        }
        [Serializable]
        public class Response : SerializableBase<OfferProtocol.Response>
        {
            public string status;

            public Response()
            {
                status = string.Empty;
            }
        }
    }

    public class StoreReceiptProtocol
    {
        [Serializable]
        public class IAP : SerializableBase<StoreReceiptProtocol.IAP>
        {
            /// <summary>
            /// All three fields start as empty strings, never null.
            /// </summary>
            public string Store;
            public string TransactionID;
            public string Payload;

            public IAP()
            {
                Store = string.Empty;
                TransactionID = string.Empty;
                Payload = string.Empty;
            }
        }

        [Serializable]
        public class Request : SerializableBase<StoreReceiptProtocol.Request>
        {
            /// <summary>
            /// Holds the receipt once it has been parsed into a json part and a signature part.
            /// </summary>
            [Serializable]
            public class Payload : SerializableBase<Request.Payload>
            {
                public string json;
                public string signature;

                public Payload()
                {
                    json = string.Empty;
                    signature = string.Empty;
                }
            }

            public string uid;
            public string game;
            public string store;
            public Payload receipt;

            /// <summary>
            /// payload is a serialized receipt string; storeName is compared exactly, case
            /// included, against the three names below.
            /// </summary>
            public Request(string storeName, string payload)
            {
                // Logs the full receipt payload along with the store name.
                DebugOut.Log("Store {0}, payload {1}", storeName, payload);
                uid = DeviceID.GenerateDeviceUID();
                game = "solitaire";

                // Maps the store name to a short code. Example: "AmazonApps" gives "amz". Any name
                // other than the three listed falls through to "wp".
                if (storeName == "GooglePlay")
                {
                    store = "gp";
                }
                else if (storeName == "AppleAppStore")
                {
                    store = "gc";
                }
                else if (storeName == "AmazonApps")
                {
                    store = "amz";
                }
                else
                {
                    store = "wp";
                }
                // Parses the payload string with SerializableBase's Deserialize into a Payload
                // object, so the receipt is sent as an object with json and signature fields.
                receipt = Request.Payload.Deserialize(payload);
            }
        }

        [Serializable]
        public class Response : SerializableBase<StoreReceiptProtocol.Response>
        {
            public string status;
            public string msg;
            public string cmd;
            public int balance;
            public int s_balance;

            public Response()
            {
                status = string.Empty;
                msg = string.Empty;
                cmd = string.Empty;
                balance = 0;
                s_balance = 0;
            }
        }

    }

    public class UnbindProtocol
    {
        [Serializable]
        public class Request : SerializableBase<UnbindProtocol.Request>
        {
            public int id;
            public string uuid;
            public string cmd;

            public Request()
            {
                // id is always set to this fixed value, and the device UID goes in a field named
                // uuid rather than uid.
                id = 136;
                uuid = DeviceID.GenerateDeviceUID();
                cmd = "unbind";
            }
        }
    }
}
