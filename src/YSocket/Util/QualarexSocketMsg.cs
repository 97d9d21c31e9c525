/*
 * Formats Korean status sentences from an owner name, an optional action and a Yun구동상태 value,
 * which string.Format prints as its member name.
 */
namespace YSocket.Util
{
    public class QualarexSocketMsg
    {
        public static string Get상태Msg(Yun구동상태 상태, string 소유자)
        {

            return string.Format("{0} 은/는 '{1}' 되었습니다.", 소유자, 상태);

        }

        public static string Get상태Msg(Yun구동상태 상태, string 소유자, string 동작)
        {

            return string.Format("'{0}'  '{1}'   '{2}' 했습니다.", 소유자,동작, 상태);

        }


    }


    public enum Yun구동상태
    {
        시작,
        종료,
        실패,
        성공,
        미가동
    }
}
