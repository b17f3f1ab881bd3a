// Stand-in for the maker's shared library: removes characters that file names may not hold.
namespace FenleNex.Win.SharedDependencies.Utilities.Formatting;

public static class CharacterFormatting
{
    // The characters Windows forbids in file names, whatever the platform this runs on.
    private static readonly char[] ForbiddenFileCharacters = { '<', '>', ':', '"', '/', '\\', '|', '?', '*' };

    /// <summary>
    /// Removes the characters forbidden in Windows file names and control characters; with
    /// removeWhiteSpace, the white space at either end goes too (the filter splits extensions at
    /// the spaces between them).
    /// </summary>
    public static string RemoveForbiddenFileCharacters(string text, bool removeWhiteSpace)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        var result = new string(text.Where(c => !ForbiddenFileCharacters.Contains(c) && !char.IsControl(c)).ToArray());
        return removeWhiteSpace ? result.Trim() : result;
    }
}
