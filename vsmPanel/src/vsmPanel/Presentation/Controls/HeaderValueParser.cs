/*
 * Turns each label into a (title, subtitle) pair by splitting at the first newline. It yields
 * exactly one pair per input label, in order, and a null sequence yields an empty list.
 */
namespace vsmPanel.Presentation.Controls
{
    public class HeaderValueParser
    {
        private const char SEPARATOR_SYMBOL = '\n';

        public static List<Tuple<string, string>> GetItems(IEnumerable<string?>? labels)
        {
            var result = new List<Tuple<string, string>>();
            if (labels == null)
            {
                return result;
            }

            foreach (var currentValue in labels)
            {
                if (string.IsNullOrEmpty(currentValue))
                {
                    // Null or empty labels still produce a pair of empty strings, so pair
                    // positions line up with label positions.
                    result.Add(new (string.Empty, string.Empty));
                    continue;
                }
                
                string title;
                string subtitle;

                if(currentValue.IndexOf(SEPARATOR_SYMBOL) >= 0)
                {
                    // A count of 2 splits only at the first newline: "A\nb\nc" gives the title "A"
                    // and the subtitle "b\nc".
                    var values = currentValue.Split(SEPARATOR_SYMBOL, 2);
                    title = values[0];
                    subtitle = values[1];
                }
                else
                {
                    // A label without a newline is all title, with an empty subtitle.
                    title = currentValue;
                    subtitle = string.Empty;
                }
                
                result.Add(new(title, subtitle));
            }

            return result;
        }
    }
}
