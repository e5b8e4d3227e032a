/*
 * Runs server web requests as coroutines and leaves each outcome in a pooled WWWRequestInstance.
 * Awake registers the singleton and fills a linked list with 10 instances; GetWebRequestInstance
 * hands out the entry at a cursor, clears it and advances the cursor. CR_WWWRequest opens the URL,
 * and on a network error shows a retry dialog and loops until a response arrives or the answer is
 * -1. ProcessResults then decodes the JSON, extracts a status, and either marks success or shows a
 * dialog for known error codes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Web Request Manager should be used for all web request to talk to the server. This web
/// request management will deliver errors to the user on a handy dialog and provide a singular
/// interface for sending web request to the server.
/// </summary>
public class WWWManager : MonoBehaviour
{
    public delegate void boolCallback(bool success);

    /// <summary>
    /// Answer to the network retry dialog: 0 while waiting, 1 from CallbackYes to retry, and -1
    /// from CallbackNo to give up. It is a single field shared by every running request coroutine.
    /// </summary>
    private int m_tryAgain;

    #region public enums
    /// <summary>
    /// Codes the server returns in a result's status field. ProcessResults treats any negative
    /// value as an error and casts it to this enum.
    /// </summary>
    public enum ServerResults
    {
        Success = 1,
        Error_Token = -5,
        Error_playerDBConnect              = -10,
        Error_staticDBConnect              = -11,
        Error_NoEnergy                     = -20,
        Error_BadFriend                    = -21,
        Error_YouTooManyFriends            = -22,
        Error_TheyTooManyFriends           = -23,
        Error_ShredFailed                  = -50,
        Error_GotchaFailed                 = -60,
        Error_RewardFailed                 = -65,
        Error_WrongLevel                   = -70,
        Error_Evolve                       = -80,
        Error_FuseCurrency                 = -90,
        Error_NoHero                       = -91,
        Error_unknownPlayerID              = -100,
        Error_notAuthenticated             = -101,
        Error_IncorrectVersion             = -102,
        Error_NoPlayer                     = -103,
        Error_UpdateServer                 = -104,
        Error_InsufficientFunds            = -200,
        Error_CurlExec                     = -400,
        Error_TransactionClose             = -500,
        Error_TransactionOpen              = -501,
        Error_Security                     = -900,
        Error_BadData                      = -1000,
        Error_EventFinished                = -2000
    }
    #endregion

    #region public fields / properties

    /// <summary>
    /// Set to false on any network error and back to true whenever a response is processed.
    /// </summary>
    public static bool isConnected = true;
    public const int SUCCESS = (int)ServerResults.Success;

    #endregion

    #region private fields

    private static WWWManager s_instance;

    /// <summary>
    /// Update address taken from a RequiredVersion entry in a response; UpdateCallback opens it.
    /// </summary>
    private static string s_versionURL;

    #endregion
    
    #region object pool stuff

    const int c_numRequests = 10;
    /// <summary>
    /// Pool of request instances; m_current is the cursor for the next hand-out.
    /// </summary>
    private LinkedListEx<WWWRequestInstance> m_list = new LinkedListEx<WWWRequestInstance>();
    private LinkedListNodeEx<WWWRequestInstance> m_current;

    #endregion

    #region public properties

    public static WWWManager Singleton
    {
        get
        {
            return s_instance;
        }
    }

    #endregion

    #region Unity methods

    void Awake()
    {
        s_instance = this;
        //object pooling for the web requests will prevent connection errors
        for(int i= 0; i<c_numRequests; ++i)
        {
            WWWRequestInstance entry = new WWWRequestInstance();
            m_list.AddLast(entry);
        }
        // The cursor starts at the first pooled entry.
        m_current = m_list.First;
        m_current.AddBefore(m_list.Last);
    }

    #endregion

    #region public methods

    /// <summary>
    /// this is a secon variable used to keep track of the web request instance.
    /// there may just be so many request available after which they get reused. its
    /// the latter that we need to protect against.
    /// </summary>
    /// <returns></returns>
    public WWWRequestInstance GetWebRequestInstance()
    {
        // Returns the entry at the cursor and moves the cursor to the next node, so successive
        // calls get successive entries. Clear resets that entry's finished, success, json and
        // results before it is returned.
        WWWRequestInstance ret = m_current.Value;
        m_current = m_current.Next;

        ret.Clear();

        return ret;
    }

    public IEnumerator CR_WWWRequest(string url, WWWForm form, WWWRequestInstance ri)
    {        
        while(true)
        {
            // Reset before each attempt so an earlier answer cannot end the wait loop below.
            m_tryAgain = 0;
            WWW www = null;

            // This overload sends the form's data; the yield suspends the coroutine until the WWW
            // completes.
            www = IMGameFace.OpenURL(url, form);

            yield return www;
    
            if (www.error != null)
            {
                DebugConsole.Log("URL " + url + " had an error.\n" + www.error.ToString() + '\n' +
                www.text);

                DebugConsole.Log("Form Data length " + form.data.Length);

                isConnected = false;

                //allow Dialog to finish up if there is one
                while(CUIManager.Singleton.IsDialogActive())
                {
                    yield return null; 
                }
            
                // Loading and waiting overlays are recorded before the error dialog opens and
                // re-enabled after the user answers, so an overlay that was showing before the
                // error comes back.
                bool isLoading  = CUIManager.Singleton.IsLoadingActive(); 
                bool isWaiting  = CUIManager.Singleton.IsWaitingActive(); 

                if(IdolLanguage.Has("wwwman.title"))
                {
                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("wwwman.title") , string.Format( IdolLanguage.Get("wwwman.msg") ,www.error), IdolLanguage.Get("wwwman.retry"), CallbackYes );
                }
                else
                {
                    CUIManager.Singleton.EnableDialog("Connection", 
                        "There was a network error, please ensure that you have network connectivity before retrying", "Retry", CallbackYes );
                }

				// Suspends until a dialog callback sets m_tryAgain. An answer of 1 falls through
				// to the top of the loop and reopens the URL.
				while(m_tryAgain == 0)   
                {
                    yield return null;
                }
                if (isLoading == true)
                {
                    CUIManager.Singleton.EnableLoadingDialog();
                }
                if (isWaiting == true)
                {
                    CUIManager.Singleton.EnableWaitingDialog();
                }

                // Giving up stores the error body, leaves m_success false and ends the coroutine.
                if(m_tryAgain == -1)
                {
                    ri.m_success = false;
                    ri.m_json = www.text;
                    ri.m_finished = true;

                    yield break;
                }
            }
            else
            {	
                // Any completed response, whatever its content, goes to ProcessResults and the
                // coroutine ends.
                ProcessResults(www.text, url, ri);
                yield break;
            }
        }
    }
    /// <summary>
    /// Same retry flow as the form overload, for a plain URL request; it logs no form length and
    /// always uses the localized dialog strings.
    /// </summary>
    public IEnumerator CR_WWWRequest(string url, WWWRequestInstance ri)
    {        
        while(true)
        {
            m_tryAgain = 0;
            WWW www = null;

            www = IMGameFace.OpenURL(url);

            yield return www;
    
            if (www.error != null)
            {
                DebugConsole.Log("URL " + url + " had an error.\n" + www.error.ToString());
                
                isConnected = false;
            
                //allow Dialog to finish up if there is one
                while(CUIManager.Singleton.IsDialogActive())
                {
                    yield return null; 
                }
            
                bool isLoading  = CUIManager.Singleton.IsLoadingActive(); 
                bool isWaiting  = CUIManager.Singleton.IsWaitingActive(); 

                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("wwwman.title") , string.Format( IdolLanguage.Get("wwwman.msg") ,www.error), IdolLanguage.Get("wwwman.retry"), CallbackYes );
            
				while(m_tryAgain == 0)   
                {
                    yield return null;
                }
                if (isLoading == true)
                {
                    CUIManager.Singleton.EnableLoadingDialog();
                }
                if (isWaiting == true)
                {
                    CUIManager.Singleton.EnableWaitingDialog();
                }

                if(m_tryAgain == -1)
                {
                    ri.m_success = false;
                    ri.m_json = www.text;
                    ri.m_finished = true;

                    yield break;
                }
            }
            else
            {	
                ProcessResults(www.text, url, ri);
                yield break;
            }
        }
    }
    #endregion

    #region private methods

    #region WWW Callback

    private void ProcessResults(string json, string URL, WWWRequestInstance ri)
    {
        isConnected = true;
        ri.m_json = json;
        // Zeroed first so a response with no status entry counts as success.
        ri.m_status = 0;

        Hashtable hashResults = null;

        hashResults = MiniJSON.jsonDecode(json) as Hashtable;

        // Parsing fails when the JSON is not an object or its data field is not an array. The
        // request is then finished without setting m_success.
        if(hashResults == null || !(hashResults["data"] is ArrayList))
        {
            DebugConsole.LogWarning("Unable to parse Json file: " + URL);
            DebugConsole.Log( json );                
            ri.m_finished = true;
        }
        else
        {
            ri.m_results = hashResults["data"] as ArrayList;

            //If results back from server return any status from each hash. Process that status in order to decide if we need
            //to show treasure hunt updated client dialog 
            for(int i=0; i <ri.m_results.Count; i++)
            {
                // Each entry may carry a status or a RequiredVersion, and a later status
                // overwrites an earlier one. For example, data [{status:1},{status:-5}] leaves
                // m_status at -5, which is handled as a token error.
                Hashtable currHash = ri.m_results[i] as Hashtable;

                if (currHash.ContainsKey("status"))
                {
                    ri.m_status = System.Convert.ToInt32(currHash["status"]);
                }
                else if(currHash.ContainsKey("RequiredVersion"))
                {
                    s_versionURL = currHash["RequiredVersion"].ToString();
                }
            }
            
            // Only negative statuses are errors, so both 0 and 1 count as success.
            if(ri.m_status < 0)
            {
                //if we are here _status contains an error code
                ServerResults error = (ServerResults)ri.m_status;
                DebugConsole.LogError("Error " + ri.m_status.ToString() + "\n" + json );
                switch(error)
                {
                    // The token, database and server-update cases leave m_finished unchanged; only
                    // the default case and the success branch set it to true.
                    case ServerResults.Error_Token:
                         DebugConsole.LogError("Relog back in");
						CWindowManager.Singleton.CloseWindow("ScreenBlocker");
						CUIManager.Singleton.EnableDialog(IdolLanguage.Get("wwwman.tokenError") , IdolLanguage.Get("wwwman.token.msg"), IdolLanguage.Get("wwwman.ok"), Logout );
                        break;
                    // Either database connection error shows a dialog whose OK restarts the game
                    // flow.
                    case ServerResults.Error_staticDBConnect:
                    case ServerResults.Error_playerDBConnect:
						CUIManager.Singleton.EnableDialog(IdolLanguage.Get("wwwman.mant"), IdolLanguage.Get("wwwman.mant.msg"), IdolLanguage.Get("wwwman.ok"), Restart );
                        break;
                    case ServerResults.Error_IncorrectVersion:
						CWindowManager.Singleton.CloseWindow("ScreenBlocker");
						CUIManager.Singleton.EnableDialog(IdolLanguage.Get("wwwman.version"),IdolLanguage.Get("wwwman.version.msg"), IdolLanguage.Get("wwwman.ok"), UpdateCallback );
                        // A version mismatch keeps the request unfinished and shows a dialog whose
                        // OK runs UpdateCallback.
                        ri.m_finished = false;
                        break;                    
                    case ServerResults.Error_UpdateServer:
						CWindowManager.Singleton.CloseWindow("ScreenBlocker");
						CUIManager.Singleton.EnableDialog(IdolLanguage.Get("wwwman.supdate"), IdolLanguage.Get("wwwman.server.msg"), IdolLanguage.Get("wwwman.ok"), Restart );
                        break;
                    default:
                        // Any other negative code finishes the request with m_success left false.
                        ri.m_finished = true;
                        //unhandled for now
                        break;
                }
            }
            else
            {
                ri.m_success = true;
                ri.m_finished = true;
            }
        }
    }

    #endregion
   
    private void UpdateCallback()
    {
		DebugConsole.Log("Update callback " + s_versionURL);

        // Opens the RequiredVersion address, then CR_Keepup shows the same dialog again, so each
        // OK reopens the update address.
        Application.OpenURL(s_versionURL);
        StartCoroutine(CR_Keepup());
    }

    IEnumerator CR_Keepup()
    {
        // Waits three frames before showing the version dialog again.
        yield return null;
        yield return null;
        yield return null;

        CUIManager.Singleton.EnableDialog(IdolLanguage.Get("wwwman.version"),IdolLanguage.Get("wwwman.version.msg"), IdolLanguage.Get("wwwman.ok"), UpdateCallback );
    }

    private void CallbackYes()
    {
        m_tryAgain = 1;
    }
    
    private void CallbackNo()
    {
        m_tryAgain = -1;
    }

    private void Logout()
    {      
        BridafenGameFlow.Singleton.Logout();
    }

    private void Restart()
    {
       BridafenGameFlow.Singleton.Restart();
    }
   
    #endregion

    #region Inner class

    /// <summary>
    /// helper class so we dont have to pass several variables through call stack to get back the values we need
    /// this allows us to pass back the results.
    /// </summary>
    public class WWWRequestInstance
    {
        /// <summary>
        /// m_finished marks a completed request; m_success is set only for a non-negative status;
        /// m_json holds the raw body or the error text.
        /// </summary>
        public bool m_finished;
        public bool m_success;
        public string m_json;
        /// <summary>
        /// The decoded data array, and the last status read from it.
        /// </summary>
        public ArrayList m_results;
        public int m_status;

        public WWWRequestInstance()
        {

        }

        public void Clear()
        {
            // Prepares a pooled instance for reuse; m_status is reassigned by ProcessResults
            // instead.
            m_finished = false;
            m_success = false;
            m_json = string.Empty;
            m_results = null;
        }
    }
    #endregion
}
