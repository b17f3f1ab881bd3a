/*
 * Carries a page change from NavigationProvider to PageChanged listeners; the two pages always
 * differ, since Navigate raises nothing when they match.
 */
using System;

namespace CanisterUI.Pages
{
    public class PageChangedEventArgs : EventArgs
    {
        public BasePage OldPage { get; }

        public BasePage NewPage { get; }

        public Direction Direction { get; }

        public PageChangedEventArgs(BasePage oldPage, BasePage newPage, Direction direction)
        {
            OldPage = oldPage;
            NewPage = newPage;
            Direction = direction;
        }
    }
}
