/*
 * Holds one dialogue string; extraPic stays 0 unless set after construction.
 */
namespace GALVEVEL
{
    public class DialogueLine
    {
        public string line;
        public int extraPic;

        public DialogueLine(string text)
        {
            line = text;
        }
    }
}
