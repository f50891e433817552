// Stand-in for the game server, which can't be had. It keeps its data in the folder named by the
// environment variable GAME_SERVER_DIR (default "server" in the working folder), a file per ID and
// kind. A request is an int command, the 15-byte ID and password, then the payload; the reply is
// an int status (0 ok, 1 refused, 2 nothing saved) then the answer. Commands: 1 login, 2 save,
// 3 load, 4 score (nickname as int length and bytes, score as long; answers rank and count).
using System;
using System.IO;

namespace J2ME.Classes.com.nttdocomo.ui
{
    public static class GameServer
    {
        public static byte[] handle(byte[] request)
        {
            DataInputStream dis = new DataInputStream(new MemoryStream(request));
            MemoryStream reply = new MemoryStream();
            DataOutputStream dos = new DataOutputStream(reply);
            int cmd = dis.readInt();
            sbyte[] id = new sbyte[15], pass = new sbyte[15];
            dis.readFully(id);
            dis.readFully(pass);
            string dir = Environment.GetEnvironmentVariable("GAME_SERVER_DIR") ?? "server";
            Directory.CreateDirectory(dir);
            string user = Path.Combine(dir, hex(id));
            if (!login(user, id, pass))
            {
                dos.writeInt(1);
                return reply.ToArray();
            }
            if (cmd == 2)
            {
                File.WriteAllBytes(user + ".save", rest(request, 34));
            }
            else if (cmd == 3)
            {
                if (!File.Exists(user + ".save"))
                {
                    dos.writeInt(2);
                    return reply.ToArray();
                }
                dos.writeInt(0);
                byte[] data = File.ReadAllBytes(user + ".save");
                reply.Write(data, 0, data.Length);
                return reply.ToArray();
            }
            else if (cmd == 4)
            {
                sbyte[] nick = new sbyte[dis.readInt()];
                dis.readFully(nick);
                long score = dis.readLong();
                if (!File.Exists(user + ".score") || best(user + ".score") < score)
                {
                    MemoryStream entry = new MemoryStream();
                    DataOutputStream eos = new DataOutputStream(entry);
                    eos.writeLong(score);
                    eos.write(nick, 0, nick.Length);
                    File.WriteAllBytes(user + ".score", entry.ToArray());
                }
                long mine = best(user + ".score");
                int rank = 1, count = 0;
                foreach (string f in Directory.GetFiles(dir, "*.score"))
                {
                    count++;
                    if (best(f) > mine) rank++;
                }
                dos.writeInt(0);
                dos.writeInt(rank);
                dos.writeInt(count);
                return reply.ToArray();
            }
            dos.writeInt(0);
            return reply.ToArray();
        }

        /// <summary>An empty ID is refused; an unknown one is registered; a known one must match.</summary>
        private static bool login(string user, sbyte[] id, sbyte[] pass)
        {
            if (id[0] == 0) return false;
            byte[] p = (byte[])(Array)pass;
            if (!File.Exists(user + ".pass")) File.WriteAllBytes(user + ".pass", p);
            return Convert.ToBase64String(File.ReadAllBytes(user + ".pass")) == Convert.ToBase64String(p);
        }

        private static long best(string file)
        {
            return new DataInputStream(new MemoryStream(File.ReadAllBytes(file))).readLong();
        }

        private static string hex(sbyte[] id)
        {
            string s = "";
            for (int i = 0; i < id.Length && id[i] != 0; i++) s += ((byte)id[i]).ToString("x2");
            return s;
        }

        private static byte[] rest(byte[] a, int off)
        {
            byte[] r = new byte[a.Length - off];
            Array.Copy(a, off, r, 0, r.Length);
            return r;
        }
    }
}
