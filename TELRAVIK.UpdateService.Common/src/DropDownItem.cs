/*
 * Pairs a fixed display label with a number; ToString returns only the label, so controls that
 * display items through ToString show just the text.
 */
namespace TELRAVIK.UpdateService.Common
{
    public class DropDownItem
    {
        private readonly string label;
        private readonly int number;

        public DropDownItem(string label, int number)
        {
            this.label = label;
            this.number = number;
        }

        public string Label { get { return this.label; } }
        public int Number { get { return this.number; } }

        public override string ToString()
        {
            return label;
        }
    }
}
