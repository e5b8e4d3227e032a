using UnityEngine;
using System.Collections;

/// <summary>
/// Class that controls attributes for a single item in the leaderboard window list. 
/// </summary>
public class LeaderboardItem : MonoBehaviour 
{
    /// <summary>
    /// Prefabs
    /// </summary>
    public UILabel m_score;
    public UILabel m_playerName;
    public UITexture m_playerImage;
    public GameObject m_loading;
    public UILabel m_playerRank;

    /// <summary>
    /// Variables
    /// </summary>
    private string m_previousPicPath;
    private LeaderboardEntry m_data;
    private Texture2D m_texture;

    private Color c_defaultColor = Color.white;
    private Color c_highlightColor = new Color32(255, 234, 0, 255);

    /// <summary>
    /// Access a the attributes of a single entry
    /// </summary>
    public LeaderboardEntry data
    {
        get
        {
            return m_data;
        }

        set
        {
            // Disable highlighting
            DisableHighlight();
            // Reused items always start unhighlighted, so a caller that wants a highlight must
            // call EnableHighlight after assigning data.
            m_data = value;
            RefreshItem();
        }
    }

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    public void Initialize()
    {
        Reset();
    }

    /// <summary>
    /// Refreshs each item with the correct information.
    /// </summary>
    public void RefreshItem()
    {
        // Set data if it exists
        if (m_data != null)
        {
            // Check to see if name exists
            if (m_data.m_name != null)
            {
                        // Truncate name to fit into the UILabel 
                    // without exceeding its bounds
                string truncName = NGUIText.TruncateWithEllipsis(m_data.m_name, m_playerName.width);
                        // Set string to UILabel
                m_playerName.text = truncName;
            }
            // Default name
            else
            {
                m_playerName.text = "N/A";
            }

            // Check to see if picture URL exist and that we are active
            if (m_data.m_picPath != null && gameObject.activeInHierarchy)
            {
                // Check if we a new picture
                if (m_data.m_picPath != m_previousPicPath)
                {
                    // Save New picture path
                    m_previousPicPath = m_data.m_picPath;

                    // Load the profile picture
                    StartCoroutine(LoadProfilePic());
                }
            }
            // Default Picture
            else
            {
                // Also reached while the object is inactive, because Unity cannot start a
                // coroutine on an inactive object. Clearing the path here makes the next refresh
                // reload the picture.
                Unload();
            }

            // Format score to have a comma for every 1000
                // Example: 1000000 -> 1,000,000
            m_score.text = m_data.m_score.ToString("N0");

            // Set player rank
            m_playerRank.text = m_data.m_rank.ToString();
        }
        // Set to default settings
        else
        {
            Reset();
        }
    }

    /// <summary>
    /// Mananges the coroutine for loading the profile Pic.
    /// </summary>
    /// <returns>The profile pic.</returns>
    public IEnumerator LoadProfilePic()
    {
        // Create the texture if no texture is found
        if(m_texture == null)
        {
            // Small placeholder only; LoadImageIntoTexture resizes it to the downloaded image.
            m_texture = new Texture2D(4, 4, TextureFormat.PVRTC_RGBA4, false);
        }       

        // Captured before the download yields: if the data changes meanwhile, m_previousPicPath no
        // longer matches this path and the late image is discarded instead of overwriting the
        // newer one.
        string picPath = m_data.m_picPath;
        WWW www = new WWW(picPath);

                // Wait until the website finish loading
            while(www.isDone == false)
            {
                yield return www.progress;
            }

            // If there are no errors loading the website
                // set the picture found onto the UITexture
            if(string.IsNullOrEmpty(www.error) && picPath == m_previousPicPath)
            {
                www.LoadImageIntoTexture(m_texture);        
                
                // Have the texture finish loading
                TextureLoadDone();
            }

        // Reached on error and on stale downloads too, so the request is always released.
        www.Dispose();
    }

    /// <summary>
    /// Sets the UI picture with texture loaded.
    /// </summary>
    public void TextureLoadDone()
    {
        // Set texture into UITexture
        CUtilFunctions.SetUITexture(m_playerImage, m_texture, false);
        m_loading.SetActive(false);
    }

    /// <summary>
    /// Disables the highlight colors.
    /// </summary>
    protected void DisableHighlight()
    {
        m_playerRank.color = c_defaultColor;
        m_playerName.color = c_defaultColor;
        m_score.color = c_defaultColor;
    }

    /// <summary>
    /// Enables the highlight colors.
    /// </summary>
    public void EnableHighlight()
    {
        m_playerRank.color = c_highlightColor;
        m_playerName.color = c_highlightColor;
        m_score.color = c_highlightColor;
    }

    /// <summary>
    /// Unloads UITexture data
    /// </summary>
    protected void Unload()
    {
        m_texture = null;
        m_playerImage.mainTexture = null;
        // A null path never equals a real one, so any download still running is ignored, and the
        // next refresh reloads even an unchanged URL.
        m_previousPicPath = null;

        // The loading indicator stays visible until TextureLoadDone hides it.
        m_loading.SetActive(true);
    }

    /// <summary>
    /// Resets this instance.
    /// </summary>
    public void Reset()
    {
        Unload();

        // Disable Highlight
        DisableHighlight();

        m_data = null;

        // The item is hidden after a reset, and pictures only load while it is active, so it must
        // be reactivated before data is assigned.
        gameObject.SetActive(false);
        m_playerName.text = "N/A";
        m_score.text = "N/A";
        m_playerRank.text = "X";
    }
}
