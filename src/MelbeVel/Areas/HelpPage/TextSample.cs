namespace MelbeVel.Areas.HelpPage
{
    /// <summary>
    /// A sample given as text, shown as that text.
    /// </summary>
    public class TextSample
    {
        public TextSample(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
