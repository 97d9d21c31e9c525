/*
 * Holds the port numbers shared by client and server as static fields, plus per-object buffer and
 * header sizes that the factory sets.
 */
using System;

namespace YSocket
{
    [Serializable]
    public class Yun통신규약
    {
        public static int 사용포트a = 9611;
        public static int 사용포트b = 9612;
        public static int 사용포트c = 9613;
        public static int 사용포트d = 9614;
        public static int 사용포트e = 9615;
    

        public int SocketBufferSize { get; set; }
        public int HeaderSize { get; set; }
    }
}
