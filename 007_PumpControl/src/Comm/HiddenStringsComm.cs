// Hidden-string accessors of TcpConnector (tf.X()): not decoded; each returns its own name.
namespace PumpControl.Comm
{
    internal static class tf
    {
        public static string TryTcpConnection() => nameof(TryTcpConnection);
        public static string TcpConnected() => nameof(TcpConnected);
        public static string TcpConnectionFail() => nameof(TcpConnectionFail);
        public static string ErrorMessage() => nameof(ErrorMessage);
        public static string StopTcpConnector() => nameof(StopTcpConnector);
    }
}
