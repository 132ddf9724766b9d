namespace SYNORIO
{
    /// <summary>
    /// Names for the message types that mensaje, mensajelibre and Mensaje take:
    /// 1 done, 2 error, 3 question, 4 info.
    /// </summary>
    static class SnackType { public const int Warning = 4; public const int Stop = 2; }
    static class MessageType { public const int Question = 3; }
    static class tipomensaje { public const int aviso = 2; }
    static class Mensajes { public const int ERROR = 2; }
}
