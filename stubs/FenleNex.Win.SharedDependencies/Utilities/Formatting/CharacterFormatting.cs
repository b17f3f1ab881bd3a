// Stand-in for the maker's shared library: removes characters that file names may not hold.
namespace FenleNex.Win.SharedDependencies.Utilities.Formatting;

public static class CharacterFormatting
{
    // The characters Windows forbids in file names, whatever the platform this runs on.
    private static readonly char[] ForbiddenFileCharacters = { '<', '>', ':', '"', '/', '\\', '|', '?', '*' };

    /// <summary>
    /// Removes the characters forbidden in Windows file names and control characters; with
    /// removeWhiteSpace, white space goes too.
    /// </summary>
    public static string RemoveForbiddenFileCharacters(string text, bool removeWhiteSpace)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        return new string(text.Where(c => !ForbiddenFileCharacters.Contains(c) && !char.IsControl(c) &&
                                          !(removeWhiteSpace && char.IsWhiteSpace(c))).ToArray());
    }
}
