/*
 * Shows the queued announcements in s_announcements one at a time, starting from index 0 on each
 * open. Refresh picks the layout for the current entry. CloseWindow records the highest
 * announcement ID seen in PlayerPrefs under "LastAnnID", advances the index, and either shows the
 * next entry or closes the window. Event and province entries need an active event and load their
 * picture first, through LoadTexture and TextureLoaded. Other entries show a title and
 * description.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AnnouncementUI : CModalWindow
{
    public static AnnouncementUI s_announcementUI;
    public GameObject m_eventPopup;
    public UITexture m_uiTexture;
    public GameObject m_eventButton;
    public GameObject m_provButton;
    public GameObject m_xButton;
    public GameObject m_otherPopup;
    public UILabel m_title;
    public UILabel m_description;
    public static List<Announcement> s_announcements = new List<Announcement>();

    private int m_currentIndex = 0;
    private Texture2D m_texture;
    private string m_picPath;

    public override void OnOpen()
    {
        m_currentIndex = 0;
        Refresh();
    }

    public void Refresh()
    {
        // An index outside the list closes the window at once.
        if (m_currentIndex > -1 && m_currentIndex < s_announcements.Count)
        {
            Announcement t_ann = s_announcements[m_currentIndex];
            switch (t_ann.m_annType)
            {
                case eAnnouncementType.kEvent:
                    // When no event is active, event and province entries are skipped.
                    // CR_WaitToClose calls CloseWindow a frame later, which moves on to the next
                    // announcement.
                    if (BridafenState.Singleton.eventActive)
                    {
                        m_eventPopup.SetActive(false);
                        m_otherPopup.SetActive(false);
                        m_eventButton.SetActive(true);
                        m_provButton.SetActive(false);
                        m_xButton.SetActive(true);
                        // The popup is hidden here and shown only in TextureLoaded, after the
                        // download finishes.
                        StartCoroutine(LoadTexture());
                    }
                    else
                    {
                        StartCoroutine(CR_WaitToClose());
                    }
                    break;
                case eAnnouncementType.kProvince:
                    if (BridafenState.Singleton.eventActive)
                    {
                        m_eventPopup.SetActive(false);
                        m_otherPopup.SetActive(false);
                        m_eventButton.SetActive(false);
                        m_provButton.SetActive(true);
                        m_xButton.SetActive(false);
                        StartCoroutine(LoadTexture());
                    }
                    else
                    {
                        StartCoroutine(CR_WaitToClose());
                    }
                    break;
                case eAnnouncementType.kOther:
                default:
                    m_eventPopup.SetActive(false);
                    m_otherPopup.SetActive(true);
                    // Title and description are text keys and are not shown as literal text.
                    m_title.textKey = t_ann.m_title;
                    m_description.textKey = t_ann.m_desc;
                    CUIManager.Singleton.DisableDialog();
                    break;
            }
        }
        else
        {
            CloseWindow();
        }
    }

    public IEnumerator CR_WaitToClose()
    {
        yield return null;
        CloseWindow();
    }

    public IEnumerator LoadTexture()
    {
        // The waiting dialog stays up until TextureLoaded disables it.
        CUIManager.Singleton.EnableWaitingDialog();
        string picPath = s_announcements[m_currentIndex].m_image;
        m_texture = null;
        string url = "https://images.example/announcements/" + picPath + ".png";
        WWW request = new WWW(url);
        yield return request;
        // On failure m_texture stays null, and the popup is still shown, with no picture.
        if (string.IsNullOrEmpty(request.error))
        {
            m_picPath = picPath;
            m_texture = request.texture;
        }
        else
        {
            DebugConsole.LogError("Error loading announcement image");
        }
        TextureLoaded();
        request.Dispose();
    }

    public void TextureLoaded()
    {
        CUtilFunctions.SetUITexture(m_uiTexture, m_texture, false);
        m_eventPopup.SetActive(true);
        CUIManager.Singleton.DisableDialog();
    }

    public void JoinEventClicked()
    {
        string annID = PlayerPrefs.GetString("LastAnnID");
        // IDs are compared as integers, so both the stored value and each announcement ID must
        // parse as numbers. The stored ID only ever moves up.
        if (string.IsNullOrEmpty(annID) ||
            (m_currentIndex < s_announcements.Count && Int32.Parse(s_announcements[m_currentIndex].ID) > Int32.Parse(annID)))
        {
                PlayerPrefs.SetString("LastAnnID", s_announcements[m_currentIndex].ID);
        }
        // Uses the base close, so any announcements left in the queue are not shown after joining.
        base.CloseWindow();
        EventWindow t_eventWindow = (EventWindow)CWindowManager.Singleton.GetWindow("EventWindow");
        t_eventWindow.WindowMode = EventWindow.WindowState.kMainWindow;
        CWindowManager.Singleton.OpenWindow("EventWindow");
    }
    
    /// <summary>
    /// Close the window
    /// </summary>
    public override void CloseWindow()
    {
        CUIManager.Singleton.DisableDialog();
        string annID = PlayerPrefs.GetString("LastAnnID");
        // Checks the index bound before reading the list; an index past the end records nothing.
        if (m_currentIndex < s_announcements.Count &&
            (string.IsNullOrEmpty(annID) || Int32.Parse(s_announcements[m_currentIndex].ID) > Int32.Parse(annID)))
        {
                PlayerPrefs.SetString("LastAnnID", s_announcements[m_currentIndex].ID);
        }
        // The index advances on every close, so each entry is shown at most once per open.
        m_currentIndex++;
        if (m_currentIndex < s_announcements.Count)
        {
            Refresh();
        }
        else
        {
            base.CloseWindow();
        }
    }
}
