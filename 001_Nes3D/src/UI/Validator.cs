namespace Nes3D.UI
{
    public static class Validator
    {
        /// <summary>
        /// An input field filter: keeps digits, one '.', and a '-' in front; returns '\0' for any other character.
        /// </summary>
        public static char RealNumber(string text, int charIndex, char addedChar)
        {
            if (charIndex == 0 && text.StartsWith('-'))
            {
                return '\0';
            }
            if (char.IsAsciiDigit(addedChar) || addedChar == '.' && !text.Contains('.') || addedChar == '-' && charIndex == 0)
            {
                return addedChar;
            }
            return '\0';
        }
    }
}
