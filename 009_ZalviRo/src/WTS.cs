/*
 * Session change event kinds numbered 1 to 9, covering connect, disconnect, logon, lock and remote
 * control.
 */
namespace ZalviRo
{
    public enum WTS
    {
        CONSOLE_CONNECT = 1,
        CONSOLE_DISCONNECT = 2,
        REMOTE_CONNECT = 3,
        REMOTE_DISCONNECT = 4,
        Logon = 5,
        Logoff = 6,
        SESSION_LOCK = 7,
        SESSION_UNLOCK = 8,
        SESSION_REMOTE_CONTROL = 9
    }
}
