/*
 * Collects a found count and a list of unmatched paths, with flags that report whether either one
 * is non-empty.
 */
using System.Collections.Generic;

namespace Indexing.Entities;

public class SelectionMarkingResult
{
    public int FoundCount { get; set; } = 0;

    public List<string> NotFoundPaths { get; set; } = new List<string>();

    public bool HasFoundItems
    {
        get
        {
            return FoundCount > 0;
        }
    }

    public bool HasNotFoundPaths
    {
        get
        {
            return NotFoundPaths.Count > 0;
        }
    }
}
