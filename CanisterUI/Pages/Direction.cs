/*
 * Which way a page change went; a mode change counts as Back.
 */
namespace CanisterUI.Pages
{
    public enum Direction
    {
        Forward,
        Back,
    }
}
