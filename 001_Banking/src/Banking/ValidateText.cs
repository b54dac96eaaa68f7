using System.Collections.Generic;
using System.Windows.Forms;

namespace Banking
{
    /// <summary>
    /// Configures a text box to accept only a whitelist of characters, up to a length limit.
    /// </summary>
    public static class SulValidateText
    {
        /// <summary>
        /// Limits what can be typed into a text box
        /// </summary>
        /// <param name="pTextBox">The text box</param>
        /// <param name="pMaxLength">The most characters it takes</param>
        /// <param name="pAllowed">The characters it takes, comma separated: x-y is a range, ",," the comma itself</param>
        /// <param name="pAllowControlKeys">Whether control keys (backspace, cut, copy, paste) go through</param>
        public static void initialise(TextBox pTextBox, int pMaxLength, string pAllowed, bool pAllowControlKeys)
        {
            List<char> pChars = new List<char>();

            // Example: "0-9,x" allows the digits 0 to 9 and x. An item that is not of the form x-y
            // adds each of its characters as they stand.
            foreach (string pItem in pAllowed.Split(','))
            {
                // An empty item, made by two adjacent commas, stands for the comma itself.
                if (pItem.Length == 0)
                    pChars.Add(',');
                else if (pItem.Length == 3 && pItem[1] == '-')
                    for (char c = pItem[0]; c <= pItem[2]; c++) pChars.Add(c);
                else
                    pChars.AddRange(pItem);
            }

            pTextBox.MaxLength = pMaxLength;
            pTextBox.KeyPress += delegate(object sender, KeyPressEventArgs e)
            {
                // Setting Handled drops the key. Control characters depend only on
                // pAllowControlKeys; any other character must be in the list.
                e.Handled = char.IsControl(e.KeyChar) ? !pAllowControlKeys : !pChars.Contains(e.KeyChar);
            };
        }
    }
}
