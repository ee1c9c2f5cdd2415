/*
 * Sorts strings in natural order by splitting them into digit runs and other text. Digit runs are
 * compared as numbers and other parts ordinally, so "item2" sorts before "item10".
 */
using System.Text.RegularExpressions;

namespace MitaNex.Mobile.Comparers;

public partial class AlphanumericComparer : IComparer<string>
{
    public int Compare(string x, string y)
    {
        // The capturing group keeps the digit runs in the split result; dropping empty entries
        // removes the empty strings that appear at the edges of a digit run.
        string[] xParts = MyRegex().Split(x).Where(p => p != string.Empty).ToArray();
        string[] yParts = MyRegex().Split(y).Where(p => p != string.Empty).ToArray();

        for (int i = 0; i < Math.Min(xParts.Length, yParts.Length); i++)
        {
            // A digit run too large for int fails TryParse and is compared ordinally instead.
            // Equal numbers such as "01" and "1" count as equal.
            if (int.TryParse(xParts[i], out int xNum) && int.TryParse(yParts[i], out int yNum))
            {
                if (xNum != yNum)
                {
                    return xNum.CompareTo(yNum);
                }
            }
            else
            {
                int stringComparison = string.Compare(xParts[i], yParts[i], StringComparison.Ordinal);
                if (stringComparison != 0)
                {
                    return stringComparison;
                }
            }
        }

        // When every shared part matches, the string with fewer parts sorts first.
        return xParts.Length.CompareTo(yParts.Length);
    }
    
    [GeneratedRegex("([0-9]+)")]
    private static partial Regex MyRegex();
}
