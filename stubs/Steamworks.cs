// Stand-in for Steamworks.NET (SteamUser, SteamFriends, SteamUserStats leaderboards, callbacks) and its sample SteamManager: no Steam client; leaderboards live in memory, results arrive at SteamAPI.RunCallbacks().
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    /// <summary>
    /// Steamworks.NET also has k_ELeaderboardSortMethodNone, which this stub lacks.
    /// </summary>
    public enum ELeaderboardSortMethod
    {
        k_ELeaderboardSortMethodAscending = 1,
        k_ELeaderboardSortMethodDescending = 2
    }

    /// <summary>
    /// Steamworks.NET also has None and the time display types in seconds and milliseconds; this
    /// stub has only the numeric one.
    /// </summary>
    public enum ELeaderboardDisplayType
    {
        k_ELeaderboardDisplayTypeNumeric = 1
    }

    /// <summary>
    /// Steamworks.NET also has k_ELeaderboardDataRequestUsers, a request for a given list of users,
    /// which this stub lacks.
    /// </summary>
    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal = 0,
        k_ELeaderboardDataRequestGlobalAroundUser = 1,
        k_ELeaderboardDataRequestFriends = 2
    }

    /// <summary>
    /// Steamworks.NET also has k_ELeaderboardUploadScoreMethodNone, which this stub lacks.
    /// </summary>
    public enum ELeaderboardUploadScoreMethod
    {
        k_ELeaderboardUploadScoreMethodKeepBest = 1,
        k_ELeaderboardUploadScoreMethodForceUpdate = 2
    }

    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong steamID)
        {
            m_SteamID = steamID;
        }

        public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
        public override bool Equals(object other) { return other is CSteamID && Equals((CSteamID)other); }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
        public override string ToString() { return m_SteamID.ToString(); }
        public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
        public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
    }

    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);

        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }

        public override string ToString() { return m_SteamAPICall.ToString(); }
    }

    public struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;

        public SteamLeaderboard_t(ulong value)
        {
            m_SteamLeaderboard = value;
        }

        public override string ToString() { return m_SteamLeaderboard.ToString(); }
    }

    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;

        public SteamLeaderboardEntries_t(ulong value)
        {
            m_SteamLeaderboardEntries = value;
        }

        public override string ToString() { return m_SteamLeaderboardEntries.ToString(); }
    }

    /// <summary>
    /// Steamworks.NET's entry also has m_cDetails and m_hUGC; this one holds only the user, the
    /// rank and the score.
    /// </summary>
    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
    }

    public struct LeaderboardFindResult_t
    {
        public const int k_iCallback = 1104;
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }

    public struct LeaderboardScoresDownloaded_t
    {
        public const int k_iCallback = 1105;
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
        public int m_cEntryCount;
    }

    public struct LeaderboardScoreUploaded_t
    {
        public const int k_iCallback = 1106;
        public byte m_bSuccess;
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public int m_nScore;
        public byte m_bScoreChanged;
        public int m_nGlobalRankNew;
        public int m_nGlobalRankPrevious;
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public static class SteamAPI
    {
        private struct Pending
        {
            public ulong call;
            public object value;
        }

        private static ulong nextCall = 1;
        private static List<Pending> pending = new List<Pending>();
        internal static readonly Dictionary<ulong, CallResultBase> callResults = new Dictionary<ulong, CallResultBase>();
        internal static readonly List<CallbackBase> callbacks = new List<CallbackBase>();

        // Delivers, in order, what was posted before this call: call results to the CallResult set on their call, callbacks to every registered Callback of their type.
        public static void RunCallbacks()
        {
            List<Pending> due = pending;
            pending = new List<Pending>();
            foreach (Pending item in due)
            {
                if (item.call == 0)
                {
                    foreach (CallbackBase callback in callbacks.ToArray())
                    {
                        callback.Deliver(item.value);
                    }
                }
                else
                {
                    CallResultBase callResult;
                    if (callResults.TryGetValue(item.call, out callResult))
                    {
                        callResults.Remove(item.call);
                        callResult.Deliver(item.call, item.value);
                    }
                }
            }
        }

        // Stand-in only: queues a callback (e.g. a GameOverlayActivated_t) for the next RunCallbacks().
        public static void PostCallback<T>(T value) where T : struct
        {
            pending.Add(new Pending { call = 0, value = value });
        }

        internal static SteamAPICall_t PostCallResult<T>(T value) where T : struct
        {
            SteamAPICall_t call = new SteamAPICall_t(nextCall++);
            pending.Add(new Pending { call = call.m_SteamAPICall, value = value });
            return call;
        }

        // Stand-in only: forgets everything (pending results, registrations, leaderboards, friends, names) and says Steam isn't running.
        public static void Reset()
        {
            pending.Clear();
            callResults.Clear();
            callbacks.Clear();
            SteamUserStats.Clear();
            SteamFriends.Clear();
            global::SteamManager.Reset();
        }
    }

    public abstract class CallbackBase
    {
        internal abstract void Deliver(object value);
    }

    public sealed class Callback<T> : CallbackBase, IDisposable where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate func;

        private Callback(DispatchDelegate func)
        {
            this.func = func;
            SteamAPI.callbacks.Add(this);
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }

        public void Unregister()
        {
            SteamAPI.callbacks.Remove(this);
        }

        public void Dispose()
        {
            Unregister();
        }

        internal override void Deliver(object value)
        {
            if (value is T && func != null)
            {
                func((T)value);
            }
        }
    }

    public abstract class CallResultBase
    {
        internal abstract void Deliver(ulong call, object value);
    }

    public sealed class CallResult<T> : CallResultBase, IDisposable where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate func;
        private SteamAPICall_t call = SteamAPICall_t.Invalid;

        private CallResult(APIDispatchDelegate func)
        {
            this.func = func;
        }

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T>(func);
        }

        // Waits for this call's result (one call at a time: a new Set replaces the last).
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
            {
                this.func = func;
            }
            Cancel();
            call = hAPICall;
            if (hAPICall.m_SteamAPICall != 0)
            {
                SteamAPI.callResults[hAPICall.m_SteamAPICall] = this;
            }
        }

        public void Cancel()
        {
            CallResultBase current;
            if (call.m_SteamAPICall != 0 && SteamAPI.callResults.TryGetValue(call.m_SteamAPICall, out current) && current == this)
            {
                SteamAPI.callResults.Remove(call.m_SteamAPICall);
            }
            call = SteamAPICall_t.Invalid;
        }

        public void Dispose()
        {
            Cancel();
        }

        internal override void Deliver(ulong delivered, object value)
        {
            if (delivered != call.m_SteamAPICall)
            {
                return;
            }
            call = SteamAPICall_t.Invalid;
            if (func != null)
            {
                // bIOFailure is always false in this stub, while Steamworks.NET passes true when
                // the call failed on its way through Steam.
                func((T)value, false);
            }
        }
    }

    public static class SteamUser
    {
        /// <summary>
        /// A fixed id in this stub; Steamworks.NET returns the id of the user logged in to the
        /// Steam client.
        /// </summary>
        private static readonly CSteamID localUser = new CSteamID(76561198000000001UL);

        public static CSteamID GetSteamID()
        {
            return localUser;
        }
    }

    public static class SteamFriends
    {
        private const string DefaultPersonaName = "Steam Player";
        private static ulong nextFriend = 76561198000000101UL;
        private static readonly Dictionary<ulong, string> friends = new Dictionary<ulong, string>();

        // Stand-in only: the local user's persona name.
        public static string PersonaName { get; set; } = DefaultPersonaName;

        public static string GetPersonaName()
        {
            return PersonaName;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            if (steamIDFriend == SteamUser.GetSteamID())
            {
                return PersonaName;
            }
            string name;
            return friends.TryGetValue(steamIDFriend.m_SteamID, out name) ? name : "[unknown]";
        }

        // Stand-in only: adds a friend by persona name; give its id to SteamUserStats.SetLeaderboardEntry.
        public static CSteamID AddFriend(string personaName)
        {
            CSteamID id = new CSteamID(nextFriend++);
            friends[id.m_SteamID] = personaName;
            return id;
        }

        internal static bool IsFriendOrSelf(CSteamID id)
        {
            return id == SteamUser.GetSteamID() || friends.ContainsKey(id.m_SteamID);
        }

        internal static void Clear()
        {
            friends.Clear();
            nextFriend = 76561198000000101UL;
            PersonaName = DefaultPersonaName;
        }
    }

    public static class SteamUserStats
    {
        private class Board
        {
            public ulong handle;
            public string name;
            public ELeaderboardSortMethod sortMethod;
            public readonly Dictionary<ulong, int> scores = new Dictionary<ulong, int>();
            public readonly Dictionary<ulong, long> order = new Dictionary<ulong, long>();

            // Best first (ties: the earlier score first), each with its global rank from 1.
            public List<LeaderboardEntry_t> Ranked()
            {
                List<ulong> users = new List<ulong>(scores.Keys);
                bool ascending = sortMethod == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending;
                users.Sort((a, b) =>
                {
                    int byScore = ascending ? scores[a].CompareTo(scores[b]) : scores[b].CompareTo(scores[a]);
                    return byScore != 0 ? byScore : order[a].CompareTo(order[b]);
                });
                List<LeaderboardEntry_t> ranked = new List<LeaderboardEntry_t>();
                for (int i = 0; i < users.Count; i++)
                {
                    ranked.Add(new LeaderboardEntry_t { m_steamIDUser = new CSteamID(users[i]), m_nGlobalRank = i + 1, m_nScore = scores[users[i]] });
                }
                return ranked;
            }

            public int RankOf(ulong user)
            {
                foreach (LeaderboardEntry_t entry in Ranked())
                {
                    if (entry.m_steamIDUser.m_SteamID == user)
                    {
                        return entry.m_nGlobalRank;
                    }
                }
                return 0;
            }

            public bool Better(int score, int than)
            {
                return sortMethod == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? score < than : score > than;
            }

            public void Set(ulong user, int score)
            {
                scores[user] = score;
                order[user] = nextOrder++;
            }
        }

        private static ulong nextBoard = 1;
        private static ulong nextEntries = 1;
        private static long nextOrder = 1;
        private static readonly Dictionary<string, Board> boardsByName = new Dictionary<string, Board>();
        private static readonly Dictionary<ulong, Board> boards = new Dictionary<ulong, Board>();
        private static readonly Dictionary<ulong, List<LeaderboardEntry_t>> downloads = new Dictionary<ulong, List<LeaderboardEntry_t>>();

        private static Board FindOrCreate(string name, ELeaderboardSortMethod sortMethod)
        {
            Board board;
            if (!boardsByName.TryGetValue(name, out board))
            {
                board = new Board { handle = nextBoard++, name = name, sortMethod = sortMethod };
                boardsByName[name] = board;
                boards[board.handle] = board;
            }
            return board;
        }

        /// <summary>
        /// The display type is ignored in this stub, while Steam stores it with a leaderboard that
        /// it creates.
        /// </summary>
        public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
        {
            Board board = FindOrCreate(pchLeaderboardName, eLeaderboardSortMethod);
            return SteamAPI.PostCallResult(new LeaderboardFindResult_t
            {
                m_hSteamLeaderboard = new SteamLeaderboard_t(board.handle),
                m_bLeaderboardFound = 1
            });
        }

        public static string GetLeaderboardName(SteamLeaderboard_t hSteamLeaderboard)
        {
            Board board;
            return boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out board) ? board.name : string.Empty;
        }

        /// <summary>
        /// pScoreDetails and cScoreDetailsCount are ignored in this stub, while Steam stores those
        /// details with the score.
        /// </summary>
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            Board board;
            if (!boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out board))
            {
                return SteamAPI.PostCallResult(new LeaderboardScoreUploaded_t { m_bSuccess = 0, m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore });
            }
            ulong user = SteamUser.GetSteamID().m_SteamID;
            int previousRank = board.RankOf(user);
            int previous;
            bool had = board.scores.TryGetValue(user, out previous);
            bool keepBest = eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest;
            bool changed = false;
            if (!had || (keepBest ? board.Better(nScore, previous) : nScore != previous))
            {
                board.Set(user, nScore);
                changed = true;
            }
            return SteamAPI.PostCallResult(new LeaderboardScoreUploaded_t
            {
                m_bSuccess = 1,
                m_hSteamLeaderboard = hSteamLeaderboard,
                m_nScore = nScore,
                m_bScoreChanged = (byte)(changed ? 1 : 0),
                m_nGlobalRankNew = board.RankOf(user),
                m_nGlobalRankPrevious = previousRank
            });
        }

        // Global: ranks nRangeStart..nRangeEnd; around the user: those ranks relative to the user's; friends: the user and friends (range ignored, as Steam does).
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            Board board;
            if (!boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out board))
            {
                return SteamAPICall_t.Invalid;
            }
            List<LeaderboardEntry_t> chosen = new List<LeaderboardEntry_t>();
            int userRank = board.RankOf(SteamUser.GetSteamID().m_SteamID);
            foreach (LeaderboardEntry_t entry in board.Ranked())
            {
                int rank = entry.m_nGlobalRank;
                bool take;
                switch (eLeaderboardDataRequest)
                {
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
                        take = SteamFriends.IsFriendOrSelf(entry.m_steamIDUser);
                        break;
                    case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
                        take = userRank > 0 && rank >= userRank + nRangeStart && rank <= userRank + nRangeEnd;
                        break;
                    default:
                        take = rank >= nRangeStart && rank <= nRangeEnd;
                        break;
                }
                if (take)
                {
                    chosen.Add(entry);
                }
            }
            ulong entries = nextEntries++;
            downloads[entries] = chosen;
            return SteamAPI.PostCallResult(new LeaderboardScoresDownloaded_t
            {
                m_hSteamLeaderboard = hSteamLeaderboard,
                m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(entries),
                m_cEntryCount = chosen.Count
            });
        }

        /// <summary>
        /// pDetails and cDetailsMax are ignored in this stub, while Steam copies the entry's stored
        /// details into pDetails.
        /// </summary>
        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            List<LeaderboardEntry_t> entries;
            if (downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out entries) && index >= 0 && index < entries.Count)
            {
                pLeaderboardEntry = entries[index];
                return true;
            }
            pLeaderboardEntry = new LeaderboardEntry_t();
            return false;
        }

        // Stand-in only: puts a user's score (e.g. a friend's from SteamFriends.AddFriend) on a leaderboard, made if missing (descending).
        public static void SetLeaderboardEntry(string leaderboardName, CSteamID user, int score)
        {
            FindOrCreate(leaderboardName, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending).Set(user.m_SteamID, score);
        }

        // Stand-in only: a user's score on a leaderboard, or null.
        public static int? GetLeaderboardEntry(string leaderboardName, CSteamID user)
        {
            Board board;
            int score;
            if (boardsByName.TryGetValue(leaderboardName, out board) && board.scores.TryGetValue(user.m_SteamID, out score))
            {
                return score;
            }
            return null;
        }

        internal static void Clear()
        {
            boardsByName.Clear();
            boards.Clear();
            downloads.Clear();
            nextBoard = 1;
            nextEntries = 1;
            nextOrder = 1;
        }
    }
}

// Stand-in for Steamworks.NET's sample SteamManager: reading or setting Initialized makes its object (as the sample does), whose Update
// runs SteamAPI.RunCallbacks(); there is no Steam client, so Initialized is false unless the host or a test sets it.
public class SteamManager : MonoBehaviour
{
    private static SteamManager instance;
    private static bool initialized;

    public static bool Initialized
    {
        get
        {
            EnsureInstance();
            return initialized;
        }
        set
        {
            EnsureInstance();
            initialized = value;
        }
    }

    private static void EnsureInstance()
    {
        if (instance == null)
        {
            GameObject go = new GameObject("SteamManager");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<SteamManager>();
        }
    }

    internal static void Reset()
    {
        initialized = false;
    }

    private void Update()
    {
        if (initialized)
        {
            Steamworks.SteamAPI.RunCallbacks();
        }
    }
}
