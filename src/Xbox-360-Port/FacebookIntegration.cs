/*
 * A Unity component that matches a list of Facebook friends against a backend service and rebuilds
 * the local profile's Facebook buddy entries from the reply. SyncFriends starts DoFakeSyncFriends
 * through Services.CoroutineManager, and a non-null syncCoroutine blocks a second run until the
 * first one ends. The coroutine loads a fixed set of friends and calls populateGentlemen, which
 * posts their ids to /access/ and re-files each matched account. It then calls sendFacebookId,
 * which posts this user's id to /register/. Callers poll Result (0 while running, -1 on failure, 1
 * on success), NumFriendsAdded and LatestError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using MagickaServer.Client.Implementation;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using UnityEngine;
using System.Collections;
using Coroutines;

public class FacebookIntegration : MonoBehaviour
{
    /// <summary>
    /// A display name paired with a Facebook id; the id is what gets posted and what reply lines
    /// are matched against.
    /// </summary>
    public class FacebookFriend
    {
        public string Name = string.Empty;
        public string Id = string.Empty;

        public FacebookFriend(string name, string id)
        {
            Name = name;
            Id = id;
        }
    }

    #region PRIVATE_CLASSES_AND_MEMBERS
    /// <summary>
    /// Wraps a Guid so that lists of account ids can be searched with Contains.
    /// </summary>
    private class GuidHolder
    {
        public Guid guid;

        public GuidHolder(Guid guid)
        {
            this.guid = guid;
        }

        /// <summary>
        /// Scans the list in order and returns true on the first equal guid, so it costs O(n) per
        /// lookup.
        /// </summary>
        public static bool Contains(List<GuidHolder> list, Guid guid)
        {
            foreach (GuidHolder gh in list)
            {
                if (gh.guid == guid)
                {
                    return true;
                }
            }

            return false;
        }
    }
    private List<FacebookFriend> facebookFriends = new List<FacebookFriend>();

    /// <summary>
    /// The base URL is read from an environment variable on every access and falls back to a local
    /// default when the variable is unset.
    /// </summary>
    private static string _url { get { return System.Environment.GetEnvironmentVariable("IMAGICKA_FACEBOOK_SERVER") ?? "http://127.0.0.1:80"; } }

    private string myFacebookId;

    private ICoroutineID syncCoroutine;

    private int loginResult;
    private int getFriendResult;
    private int sendFriendResult;

    private bool cancel;
    #endregion

    #region PUBLIC
    public int Result { get; private set; }
    public int NumFriendsAdded { get; private set; }
    public string LatestError { get; private set; }

    /// <summary>
    /// Unity calls this once, which clears any run handle and the reported counters.
    /// </summary>
    void Start()
    {
        syncCoroutine = null;
        Result = 0;
        NumFriendsAdded = 0;
    }

    public void Cancel()
    {
        cancel = true;
    }

    /// <summary>
    /// Because cancel is reset first, a Cancel made before this call does not carry over into the
    /// new run.
    /// </summary>
    public void SyncFriends(bool relogin)
    {
        cancel = false;

        if (syncCoroutine == null)
        {
            Utility.UnusedVar(cancel);

            Debug.Log("Starting fake facebook sync.");

            Result = 0;
            NumFriendsAdded = 0;
            // LatestError starts as the generic key, and only a failed /access/ call replaces it.
            LatestError = "facebook_error_unknown";
            syncCoroutine = Services.CoroutineManager.StartCoroutine(DoFakeSyncFriends());
        }
        else
        {
            Debug.Log("Tried to start fake facebook sync but system was already syncing.");
        }
    }

    /// <summary>
    /// Each yield return null hands control back for one frame between steps. Any path that ends
    /// the routine sets syncCoroutine to null so that SyncFriends can start again.
    /// </summary>
    IEnumerator DoFakeSyncFriends()
    {
        {
            yield return null;

            Utility.UnusedVar(loginResult);
            Utility.UnusedVar(getFriendResult);
            Utility.UnusedVar(sendFriendResult);

            facebookFriends.Add(new FacebookFriend("Alex Example", "100000000000001"));
            facebookFriends.Add(new FacebookFriend("Sam Sample", "100000000000002"));
            facebookFriends.Add(new FacebookFriend("Robin Tester", "100000000000003"));
            facebookFriends.Add(new FacebookFriend("Bluh Bluhson", "100000000000004"));

            populateGentlemen();

            // populateGentlemen reports a failure only through Result, so Result has to be checked
            // after the call returns.
            if (Result == -1)
            {
                syncCoroutine = null;
                yield break;
            }

            yield return null;

            // myFacebookId has to be set before sendFacebookId runs, because it goes into that
            // request's body.
            myFacebookId = "100000000000005";
            sendFacebookId();

            if (Result == -1)
            {
                syncCoroutine = null;
                yield break;
            }

            yield return null;

            // Result becomes 1 only after both backend calls have passed without setting it to -1.
            Result = 1;

            syncCoroutine = null;
        }
        yield break;
    }
    #endregion
    #region PRIVATE

    /// <summary>
    /// Does nothing and makes no request when the friend list is empty.
    /// </summary>
    private void populateGentlemen()
    {
        if (facebookFriends.Count > 0)
        {
            HttpWebRequest webRequest = (HttpWebRequest)(HttpWebRequest.Create(_url + "/access/"));
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";

            string postData = string.Empty;

            // Builds indexed form fields joined by '&'; for ids A, B and C the body is
            // facebookIds[0]=A&facebookIds[1]=B&facebookIds[2]=C.
            for (int i = 0; i < facebookFriends.Count; i++)
            {
                if (i != 0)
                {
                    postData += "&";
                }

                postData += "facebookIds[" + i + "]=" + facebookFriends[i].Id;
            }

            Byte[] data = UTF8Encoding.UTF8.GetBytes(postData);

            string[] resultList = null;

            try
            {
                using (Stream s = webRequest.GetRequestStream())
                {
                    s.Write(data, 0, data.Length);
                }

                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                StreamReader sr = new StreamReader(webResponse.GetResponseStream());

                string result = sr.ReadToEnd();

                // The reply is read as space-separated entries, each in the form
                // facebookId,accountGuid.
                resultList = result.Split(' ');
            }
            catch
            {
                // Any failure in sending or reading marks the whole sync as failed before the
                // profile is touched.
                Debug.LogError("Response from backend failed when calling method 'access'");
                LatestError = "facebook_error_backend";
                Result = -1;

                return;
            }

            // These snapshots record which accounts were already Facebook friends or blacklisted.
            // They must be taken before ClearAllFacebookFriends so that their status survives the
            // rebuild.
            List<GuidHolder> blackList = new List<GuidHolder>();
            List<GuidHolder> friendsList = new List<GuidHolder>();

            foreach (IBuddy b in Services.LocalProfile.GetFriendlyBuddies())
            {
                if (b.FacebookFriend)
                {
                    friendsList.Add(new GuidHolder(b.Id.Id));
                }
            }

            foreach (IBuddy b in Services.LocalProfile.GetBlacklistedBuddies())
            {
                if (b.FacebookFriend)
                {
                    blackList.Add(new GuidHolder(b.Id.Id));
                }
            }

            Services.LocalProfile.ClearAllFacebookFriends();

            for (int i = 0; i < resultList.Length; i++)
            {
                // An entry with no comma leaves tmp[1] out of range, and a malformed guid fails to
                // parse; both throw and the entry is skipped.
                string[] tmp = resultList[i].Split(',');

                Guid guid = Guid.Empty;
                try
                {
                    guid = new Guid(tmp[1]);
                }
                catch
                {
                    continue;
                }

                // Entries whose guid parses to Guid.Empty are ignored.
                if (guid != Guid.Empty)
                {
                    AccountId aid = new AccountId(guid);

                    string facebookID = tmp[0];

                    // Matches the reply's Facebook id back to the local list to recover the
                    // display name; a reply id that is not in the list is logged and skipped.
                    string name = null;
                    foreach (FacebookFriend fr in facebookFriends)
                    {
                        if (facebookID == fr.Id)
                        {
                            name = fr.Name;

                            break;
                        }
                    }

                    if (name == null)
                    {
                        Debug.LogError("Can't find facebook friend " + facebookID + ".. this should be impossible.");
                    }
                    else
                    {
                        // Known friends are re-added as friends and known blacklisted accounts go
                        // back on the blacklist. Only accounts in neither list count toward
                        // NumFriendsAdded and are created with the last flag set to true.
                        if (GuidHolder.Contains(friendsList, guid))
                        {
                            Services.LocalProfile.AddToFriends(Buddy.CreateBuddy(aid, name, true, false, null));
                        }
                        else if (GuidHolder.Contains(blackList, guid))
                        {
                            Services.LocalProfile.AddToBlacklist(Buddy.CreateBuddy(aid, name, true, false, null));
                        }
                        else
                        {

                            NumFriendsAdded++;
                            Services.LocalProfile.AddToFriends(Buddy.CreateBuddy(aid, name, true, true, null));
                        }
                    }
                }
            }

            // A single SendUpdate runs after all entries are processed; it is not called once per
            // buddy.
            Services.LocalProfile.SendUpdate();
        }
        else
        {
            Debug.Log("No friends from facebook to populate your gentlemen list with.");
        }
    }

    private void sendFacebookId()
    {
        HttpWebRequest webRequest = (HttpWebRequest)(HttpWebRequest.Create(_url + "/register/"));
        webRequest.Method = "POST";
        webRequest.ContentType = "application/x-www-form-urlencoded";

        // Sends this user's Facebook id together with the local profile buddy's account guid.
        string postData = String.Format("facebookId={0}&paradoxId={1}", myFacebookId, Services.LocalProfile.Buddy.Id.Id.ToString());

        Byte[] data = UTF8Encoding.UTF8.GetBytes(postData);

        try
        {
            using (Stream s = webRequest.GetRequestStream())
            {
                s.Write(data, 0, data.Length);
            }

            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            StreamReader sr = new StreamReader(webResponse.GetResponseStream());

            string result = sr.ReadToEnd();

            // Only a body of exactly "OK" counts as success. Anything else, including a failed
            // request, sets Result to -1, which stops the coroutine.
            if (result == "OK")
            {
                Debug.Log("Sent facebook id successfully.");
            }
            else
            {
                Debug.LogError("Backend returned: " + result);
                Result = -1;
                return;
            }
        }
        catch
        {
            Debug.LogError("Couldn't get valid response from backend.");
            Result = -1;
        }
    }

    #endregion
}
