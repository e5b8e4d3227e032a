/*
 * Holds one announcement record: its kind, start and end times, image name, and title and
 * description text keys.
 */
using System;

public class Announcement : DatabaseObject 
{
    public eAnnouncementType m_annType;
    public DateTime m_start;
    public DateTime m_end;
    public string m_image;
    public string m_title;
    public string m_desc;
}
