/*
 * Server replies and pushes, read through GetResponseOfType, with nested classes for the objects
 * inside them. That reader skips missing and null members, so the defaults set here are what a
 * caller sees when the server leaves a member out. Members given new objects or empty arrays stay
 * non-null, and the other arrays and objects stay null. Items() and Users() hand the arrays out as
 * tuples.
 */
using System.Collections.Generic;
using System.Linq;

namespace NorsaVio.Network.Responses
{
    // Wire names are the field names. Arrays that the code walks without a null check start empty.
    public class AuthResponse : APIResponse
    {
        public string uid;
        /// <summary>
        /// Starts as an empty Info, so a reply without info reads as zeros rather than null.
        /// </summary>
        public Info info = new Info();
        /// <summary>
        /// walk and pos stay null when absent.
        /// </summary>
        public string[] walk;
        public string[] pos;
        /// <summary>
        /// Null when the reply carries no craft.
        /// </summary>
        public Craft craft;
        public string client_last_ver;
        public string bid;

        public class Info
        {
            public string sex;
            public int acclvl;
            public int rc;
        }

        public class Craft
        {
            public string work;
            public float tm;
            public float tmr;
        }
    }

    /// <summary>
    /// A map object: x and y are the world x and z, type is its kind letter (w, k, m, h, s) and number.
    /// </summary>
    public class MapItem
    {
        public float x;
        public float y;
        public string type;
    }

    public class MapResponse : APIResponse
    {
        /// <summary>
        /// Starts empty, so Items() on a reply without items yields nothing; "items":null is
        /// skipped and also keeps the empty array.
        /// </summary>
        public MapItem[] items = new MapItem[0];

        public IEnumerable<(float x, float y, string type)> Items() => items.Select(i => (i.x, i.y, i.type));
    }

    /// <summary>
    /// Same shape as MapResponse, read under its own type.
    /// </summary>
    public class SpawnItemsResponse : MapResponse
    {
    }

    public class ScanResponse : APIResponse
    {
        public float tm;
        public MapItem[] items = new MapItem[0];

        /// <summary>
        /// Renames MapItem.y to z in the tuple, since y carries the world z.
        /// </summary>
        public IEnumerable<(float x, float z, string type)> Items() => items.Select(i => (i.x, i.y, i.type));
    }

    public class ListResponse : APIResponse
    {
        public User[] users = new User[0];

        /// <summary>
        /// The tuple keeps field order; pos stays null when a user has none.
        /// </summary>
        public IEnumerable<(string uid, string login, int map, int race, int level, int gender, string[] pos)> Users() =>
            users.Select(u => (u.uid, u.login, u.map, u.race, u.level, u.gender, u.pos));

        public class User
        {
            public string uid;
            public string login;
            public int map;
            public int race;
            public int level;
            public int gender;
            public string[] pos;
        }
    }

    public class PlayerInfoResponse : APIResponse
    {
        public string err_parameter;
        public string nick;
        public string race_short;
        public string lvl;
        public string AvatarPlayer;
        public string AvatarPet;
        public string IconClan;
        public string IconAlliance;
        public string MottoValue;
        public string HobbyValue;
        public string ClanValue;
        public string AllianceValue;
        public string AboutMyselfValue;
        public string PetValue;
        /// <summary>
        /// The only array here with a default; every string stays null when absent.
        /// </summary>
        public string[] ProfessionsValues = new string[0];
        /// <summary>
        /// False when the member is absent.
        /// </summary>
        public bool IsHavePet;
    }

    public class MagicResponse : APIResponse
    {
        /// <summary>
        /// Each list stays null when its member is missing.
        /// </summary>
        public Entry[] abils;
        public Entry[] knight;
        public Entry[] magic;
        public Entry[] bm_book;
        public Entry[] mag_book;

        public class Entry
        {
            public string name;
            public int cnt;
            public int canuse;
            public string cid;
            public string pid;
            public string id;
        }
    }

    /// <summary>
    /// The collected items are the raw "bag" object of the same message, read by BagPanel itself.
    /// </summary>
    public class BagResponse : APIResponse
    {
        public string[] types = new string[0];
        /// <summary>
        /// A value of another shape is skipped: "hp":"abc" leaves hp at 0.
        /// </summary>
        public int hp;
        public int mana;
        /// <summary>
        /// items and wear stay null when absent, unlike types.
        /// </summary>
        public Item[] items;
        public Wear[] wear;

        public class Item
        {
            public int id;
            public int type;
            public string name;
            public string pic;
            public string desc;
            public bool dhand;
        }

        public class Wear
        {
            public int id;
            public int type;
            public string name;
            public string desc;
            public string pic;
            /// <summary>
            /// Starts as an empty Pos, so a wear entry without pos reads as all zeros.
            /// </summary>
            public Pos pos = new Pos();
        }

        public class Pos
        {
            public float w;
            public float h;
            public float x;
            public float y;
            public float z;
        }
    }

    public class GetItemResponse : APIResponse
    {
        /// <summary>
        /// Empty rather than null when absent.
        /// </summary>
        public string type = string.Empty;
        public Item[] items;

        public class Item
        {
            public int money;
            public string name;
            public int cnt;
            public string pic;
        }
    }

    public class AtQuestResponse : APIResponse
    {
        public Quest quest = new Quest();

        public class Quest
        {
            public string header;
            public string description = string.Empty;
            /// <summary>
            /// Jagged array that starts empty, so a quest without replies yields no rows.
            /// </summary>
            public string[][] replies = new string[0][];
        }
    }

    public class StartCraftResponse : APIResponse
    {
        public float tm;
        public string type;
    }

    public class BattleStateResponse : APIResponse
    {
        public string bid;
        public int round;
        public int type;
        public int timer;
        public int fldx;
        public int fldy;
        /// <summary>
        /// unbs and deads start empty, obsts stays null when absent, and log starts as an empty
        /// jagged array.
        /// </summary>
        public Player[] unbs = new Player[0];
        public Obstacle[] obsts;
        public Player[] deads = new Player[0];
        public string[][] log = new string[0][];

        public class Player
        {
            public string id;
            public string nk;
            public int rc;
            public int acclvl;
            public int lvl;
            public int hp;
            public int mhp;
            public int mp;
            public int mmp;
            public int lck;
            public int astral;
            /// <summary>
            /// inj starts empty and pic starts as an empty string; lpc and rpc stay null when
            /// absent.
            /// </summary>
            public int[] inj = new int[0];
            public string pic = string.Empty;
            public string lpc;
            public string rpc;
            public int sd;
            public int x;
            public int y;
            public int freeze;
        }

        public class Obstacle
        {
            public int x;
            public int y;
        }
    }
}
