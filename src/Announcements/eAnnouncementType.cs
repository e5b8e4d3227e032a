/** Announcement kinds: an event or province banner, a text, or a text shown at every login. */
public enum eAnnouncementType
{
	kOther,
	kEvent,
	kProvince,
	kEveryLogin,
}
