/*
 * Joins descriptions and wildcard patterns into the pipe-separated filter text; the string[]
 * overload turns each array into a Filter and hands them to the Filter overload.
 */
using System.Collections.Generic;
using System.Linq;

namespace Selraren.IO {
  // builds the Filter string of FileDialog: "description (*.a;*.b)|*.a;*.b|..."
  public static class FileDialogFilter {
    public class Filter {
      internal string Description { get; private set; }
      internal string[] Patterns { get; private set; }

      public Filter(string description, params string[] patterns)
      {
        this.Description = description;
        this.Patterns = patterns;
      }
    }

    // each array: description, then its patterns
    public static string CreateFilterString(IEnumerable<string[]> filters)
    {
      // Element 0 is the description and Skip(1) takes the rest, so an array holding only a
      // description gives an empty pattern list.
      return CreateFilterString(filters.Select(f => new Filter(f[0], f.Skip(1).ToArray())));
    }

    public static string CreateFilterString(IEnumerable<Filter> filters)
    {
      return string.Join("|", filters.Select(f => {
        var patterns = string.Join(";", f.Patterns);
        // The patterns appear twice, e.g. Wave (*.wav;*.wave)|*.wav;*.wave: first for display,
        // then as the matching part.
        return string.Format("{0} ({1})|{1}", f.Description, patterns);
      }));
    }
  }
}
