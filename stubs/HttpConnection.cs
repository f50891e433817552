// Replacement for the bridge library's HttpConnection: the game server can't be had, so the request
// written to the output stream is handed on connect() to the server stand-in (GameServer.cs).
using System.IO;
using CSBridge;

namespace J2ME.Classes.com.nttdocomo.ui
{
    public class HttpConnection
    {
        public J_String m_sUrl;
        private MemoryStream m_request = new MemoryStream();
        private byte[] m_reply;

        public unsafe HttpConnection(sbyte* url) { m_sUrl = new J_String(url); }

        public Stream openOutputStream() { return m_request; }

        public void connect() { m_reply = GameServer.handle(m_request.ToArray()); }

        public Stream openInputStream() { return new MemoryStream(m_reply); }

        public void close() { }
    }
}
