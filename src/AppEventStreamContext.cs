/*
 * Stores per-user context values (IP, country, session count, app version, platform, level, local
 * id) in a Unity asset that can be created from the editor menu.
 */
using UnityEngine;
using Net.Zenlevel;

[CreateAssetMenu(fileName="AppEventStreamContext", menuName="Context scriptable object")]
public class AppEventStreamContext : EventStreamContext
{
    public string ip;

    public string country;

    public int session_count;

    public string app_version;

    public string platform_game;

    public int level;

    public string local_id;
}
