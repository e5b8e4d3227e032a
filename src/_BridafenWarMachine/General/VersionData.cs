/*
 * Holds server, static-data and manifest version numbers as a database record.
 */
using UnityEngine;

public class VersionData : DatabaseObject
{
    public float m_serverVersion;
    public int m_staticVersion;
    public int m_manifestVersion;
}
